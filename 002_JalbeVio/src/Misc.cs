/*
 * Static helpers for platform checks, memory cleanup, looking up a type by name and parsing enums.
 * FreeMem keeps two static counters between calls, so how often it collects depends on earlier
 * calls. GetType falls back to an optional resolver delegate when reflection cannot find a type.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using JalbeVio.Asset;

namespace JalbeVio
{
    public static class Misc
    {
        /// <summary>
        /// Signature for a fallback resolver that maps a type name to a Type, or to null.
        /// </summary>
        public delegate Type GetTypeDlg(string name);

        /// <summary>
        /// Consulted by GetType only after Type.GetType fails; while it is null, the failure is
        /// logged instead.
        /// </summary>
        static GetTypeDlg s_GetTypeFromName = null;

        // HD/ folder for iPhone 4 (Retina display) or iPad
        static bool s_Hd = false;

        static int s_GcCounter = 0;
        static int s_GcSkipper = 0;

        static string s_TexPath = "HD/";

        /// <summary>
        /// Get if a smartphone is in use.
        /// </summary>
        public static bool IsSmartPhone
        {
            get
            {
                // True only on iOS or Android players; editor and desktop platforms return false.
                return  Application.platform == RuntimePlatform.IPhonePlayer ||
                        Application.platform == RuntimePlatform.Android;
            }
        }

        static bool s_UseUnityRemote = false;
        public static bool UseUnityRemote {
            // The stored flag counts only inside the editor, so outside it this reads false
            // whatever was set.
            get { return s_UseUnityRemote && IsEditor; }
            set { s_UseUnityRemote=value; }
        }

        /// <summary>
        /// Get if we are in editor.
        /// </summary>
        public static bool IsEditor
        {
            get
            {
                // Reads the platform from GameGeneric.Main instead of Application, so the answer
                // follows whatever that object reports.
                RuntimePlatform platform = GameGeneric.Main.Platform;
                return platform == RuntimePlatform.OSXEditor ||
                       platform == RuntimePlatform.WindowsEditor ||
                       platform == RuntimePlatform.LinuxEditor;
            }
        }

        /// <summary>
        /// Free the unused memory in the game.
        /// </summary>
        /// <param name="gcCollect">True if we have to force the garbage collector</param>
        /// <param name="waitPending">Wait for pending finalizers</param>
        /// <param name="skipCount"></param>
        public static void FreeMem(bool gcCollect = false, bool waitPending = false, int skipCount = 0)
        {
            // Absorbs calls until skipCount is exceeded: with skipCount 2 the first two calls
            // return early, and the third runs and resets the skipper.
            if (++s_GcSkipper <= skipCount)
            {
                return;
            }
            s_GcSkipper = 0;

            Resources.UnloadUnusedAssets();
            if (!gcCollect)
            {
                // Without a forced collection, every eleventh pass that reaches here triggers one
                // anyway; a forced collection leaves this counter unchanged.
                if (++s_GcCounter > 10)
                {
                    gcCollect = true;
                    s_GcCounter = 0;
                }
            }
            if (gcCollect)
            {
                System.GC.Collect();
                if (waitPending)
                {
                    // waitPending only matters when a collection actually runs.
                    System.GC.WaitForPendingFinalizers();
                }
            }
        }

        public static Type GetType(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                if (s_GetTypeFromName != null)
                {
                    type = s_GetTypeFromName(typeName);
                }
                else
                {
                    XKLog.LogRed("CollectionSerializer::Unserialized type: " + typeName + " - Maybe you should consider using the Misc.TypeGetter delegate");
                }
            }
            return type;
        }

        public static T ParseEnum<T>(string value, T defaultValue = default(T)) where T : struct
        {
            return ParseEnum(value, defaultValue, false);
        }

        public static T ParseEnum<T>(string value, T defaultValue, bool log) where T : struct
        {
            T res = defaultValue;
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric strings; a null, empty or
                // unknown name throws, and the catch keeps defaultValue.
                res = (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                if (log)
                {
                    XKLog.Log("Error", value + " is not found in " + typeof(T));
                }
            }
            return res;
        }
    }
} // namespace
