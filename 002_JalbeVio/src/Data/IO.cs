/*
 * Routes file access through a per-platform switch: on WebGL, PS4 and Xbox One, existence checks,
 * loads and string saves go to the SaveManager singleton as key-value pairs, while other platforms
 * use System.IO files. On those key-value platforms the byte overloads go through the string ones,
 * widening each byte to one char on save and truncating each char back to one byte on load.
 * Directory creation, deletion and the seek-based save throw an IOException on WebGL and do
 * nothing on the consoles. Reader is a separate forward-only cursor over a string.
 */
using System.IO;
using System.Text;

using UnityEngine;

namespace JalbeVio.Data
{
    public static class IO
    {
        public static string DataPath
        {
            get
            {
                return Application.persistentDataPath;
            }
        }

        private static void DisplayWarning()
        {
            // Throws rather than logs, so any WebGL call that reaches here aborts with an
            // IOException.
            throw new IOException("System.IO is forbidden in webplayer application");
        }

        public static bool FileExists(string path)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.PS4:
                case RuntimePlatform.XboxOne:
                    // On these platforms the path is a SaveManager key; SaveFile stores under path
                    // + "/" + fileName, so callers must pass that same combined string.
                    return Singleton<SaveManager>.Instance.HasKey(path);

                default:
                    return File.Exists(path);
            }
             
        }
        public static void CreateDirectory(string path)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                    IO.DisplayWarning();
                    break;
                case RuntimePlatform.PS4:
                    break;
                case RuntimePlatform.XboxOne:
                    break;

                default:
                    // The path is treated as a file path and only its parent is created:
                    // "saves/slot1/data.xml" creates saves/slot1, while "saves/slot1" creates only
                    // saves.
                    path = Path.GetFullPath(path);
                    path = Path.GetDirectoryName(path);
                    var dirInfo = new DirectoryInfo(path);
                    if (!dirInfo.Exists)
                        dirInfo.Create();
                    break;
            }

        }
        /// <summary>
        /// Get file pathes from the given folder path with the desired extension
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="searchPattern">eg: "*.txt"</param>
        public static void GetFilePathes(string path, string searchPattern, out string[] filespaths)
        {
            filespaths = null;

            // A missing folder is created and the method returns with filespaths still null, so
            // callers must check for null rather than an empty array.
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
                return;
            }

            filespaths = Directory.GetFiles(path, searchPattern);
        }

        /// <summary>
        /// Load a file from the given folder path, it support string or byte[] based on the given byte[] as out pramater
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="content">string as return pramater</param>
        public static void LoadFile(string path, out string content)
        {
            content = "";
            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.PS4:
                case RuntimePlatform.XboxOne:
                    // A missing key throws FileNotFoundException, the same exception FileStream
                    // raises for a missing file in the other branch.
                    if(!Singleton<SaveManager>.Instance.HasKey(path))
                    {
                        throw new FileNotFoundException(path + " not found");
                    }
                    content = Singleton<SaveManager>.Instance.GetSaveDataValue(path);
                    break;

                default:
                    // Delegates to the byte overload and decodes the result as UTF-8, the encoding
                    // SaveFile uses for strings.
                    byte[] data;
                    IO.LoadFile(path, out data);
                    if (data != null)
                    {
                        content = Encoding.UTF8.GetString(data);
                    }
                    break;
            }
            
        }
        /// <summary>
        /// Load a file from the given folder path, it support string or byte[] based on the given byte[] as out pramater
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="content">byte[] as return pramater</param>
        public static void LoadFile(string path, out byte[] content)
        {
            content = null;

            switch (Application.platform) {
            case RuntimePlatform.WebGLPlayer:
            case RuntimePlatform.PS4:
            case RuntimePlatform.XboxOne:
                string name;
                // Truncating each char to a byte undoes BytesToString, so data saved through the
                // byte overload comes back unchanged.
                IO.LoadFile(path, out name);
                content = IO.StringToBytes(name);
                return;
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                int length = (int)fileStream.Length;
                content = new byte[length];
                int readImmediate =0;
                int read =0;
                // Read may return fewer bytes than requested, so reading repeats until it returns
                // 0, once all length bytes are in or the stream ends.
                do
                {
                    readImmediate = fileStream.Read(content, read, length - read);
                    read += readImmediate;
                }while (readImmediate > 0);
                fileStream.Close();
            }
        }
        /// <summary>
        /// Save data into file of the given folder path
        /// </summary>
        /// <param name="path">folder path</param>
        public static void SaveFile(string path, string fileName, byte[] content)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.PS4:
                case RuntimePlatform.XboxOne:
                    // Bytes are widened one per char and stored through the string overload under
                    // path/fileName.
                    IO.SaveFile(path, fileName, IO.BytesToString(content));
                    return;
            }
            
            IO.SaveFile(path, fileName, content, SeekOrigin.Begin);
        }
        public static void SaveFile(string path, string fileName, string content)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.PS4:
                case RuntimePlatform.XboxOne:
                    Singleton<SaveManager>.Instance.SetSaveDataValue(path + "/" + fileName, content);
                    return;
            }
            IO.SaveFile(path, fileName, System.Text.Encoding.UTF8.GetBytes(content), SeekOrigin.Begin);
        }
        private static string BytesToString(byte[] bytes)
        {
            var chars = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                chars[i] = (char)bytes[i];
            return new string(chars);
        }
        private static byte[] StringToBytes(string str)
        {
            var bytes = new byte[str.Length];
            for (int i = 0; i < str.Length; i++)
                bytes[i] = (byte)str[i];
            return bytes;
        }
        public static void SaveFile(string path, string fileName, byte[] content, SeekOrigin seek)
        {
            switch (Application.platform) {
            case RuntimePlatform.WebGLPlayer:
                IO.DisplayWarning();
                break;
            default:
                // The target folder is created first, including missing parents, because
                // FileStream does not create directories.
                var dirInfo = new DirectoryInfo(path);
                if(!dirInfo.Exists)
                    dirInfo.Create();

                path = Path.Combine(path, fileName);
                // FileMode.Create truncates an existing file, so the stream is empty and an offset
                // of 0 lands at position 0 from any origin; the content always replaces the whole
                // file.
                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Seek(0, seek);
                    fileStream.Write(content, 0, content.Length);
                    fileStream.Close();
                }
                break;
            // The consoles do nothing here; the byte and string overloads send their saves to
            // SaveManager before reaching this method.
            case RuntimePlatform.PS4:
            case RuntimePlatform.XboxOne:
                break;
            }
        }

        public static void DeleteFile(string path)
        {
            switch (Application.platform) {
            case RuntimePlatform.WebGLPlayer:
                IO.DisplayWarning();
                break;
            case RuntimePlatform.PS4:
            case RuntimePlatform.XboxOne:
                break;
            default:
                // A missing file is ignored, not reported.
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                    fileInfo.Delete();
                break;
            }
        }
        
    }


    /// <summary>
    /// Holds a position that only moves forward and never passes m_Length.
    /// </summary>
    public class Reader : XKObject
    {
        private readonly string m_Str;
        private readonly int m_Length;
        private int m_Idx;

        public Reader(string str)
        {
            m_Str = str;
            m_Length = str.Length;
            m_Idx = 0;
        }

        public int Peek()
        {
            // Returns the current char code without advancing, or -1 at the end, so callers can
            // tell end of input from any char value.
            if (m_Idx < m_Length)
            {
                return m_Str[m_Idx];
            }
            return -1;
        }

        public int Read()
        {
            if (m_Idx < m_Length)
            {
                // Post-increment returns the current char, then advances; at the end it returns -1
                // and m_Idx stays put.
                return m_Str[m_Idx++];
            }
            return -1;
        }
    }
}
