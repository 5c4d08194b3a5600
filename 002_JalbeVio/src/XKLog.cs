using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace JalbeVio
{
    public enum EMsgType
    {
        Info,
        Error,
    }

    /// <summary>
    /// The framework's tagged log. Each message carries a log type (a tag such as "Error", "Save", "Net");
    /// only the types switched on with EnableLogType are written, through UnityEngine.Debug.
    /// </summary>
    public static class XKLog
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, bool> s_EnabledTypes = new Dictionary<string, bool>();
        private static string s_ProjectName = string.Empty;

        #region Setup
        public static void SetProjectName(string projectName)
        {
            s_ProjectName = projectName ?? string.Empty;
        }

        public static void EnableLogType(string type, bool enable)
        {
            if (type == null) return;
            lock (s_Lock)
            {
                s_EnabledTypes[type] = enable;
            }
        }

        public static bool IsLogTypeEnabled(string type)
        {
            if (type == null) return false;
            lock (s_Lock)
            {
                bool enabled;
                return s_EnabledTypes.TryGetValue(type, out enabled) && enabled;
            }
        }

        /// <summary>
        /// True while at least one log type is switched on.
        /// </summary>
        public static bool IsLog
        {
            get
            {
                lock (s_Lock)
                {
                    foreach (bool enabled in s_EnabledTypes.Values)
                    {
                        if (enabled) return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Log
        /// <summary>
        /// Untyped message: written whenever logging is on.
        /// </summary>
        public static void Log(object msg)
        {
            if (IsLog) Write(null, msg, false, null, 0);
        }

        public static void Log(string type, object msg)
        {
            Log(type, msg, true);
        }

        /// <summary>
        /// highlight false writes even an error type as a plain line (no "Error:" mark).
        /// </summary>
        public static void Log(string type, object msg, bool highlight)
        {
            if (!IsLogTypeEnabled(type)) return;
            Write(type, msg, highlight, null, IsErrorType(type) ? 2 : 0);
        }

        public static void Log(EMsgType msgType, object msg)
        {
            Log(msgType == EMsgType.Error ? "Error" : "Info", msg);
        }

        public static void LogWithContext(string type, object msg, Object context)
        {
            if (!IsLogTypeEnabled(type)) return;
            Write(type, msg, true, context, IsErrorType(type) ? 2 : 0);
        }

        public static void LogRed(object msg)
        {
            if (IsLog) Write(null, msg, true, null, 2);
        }

        public static void LogRed(string type, object msg)
        {
            if (IsLogTypeEnabled(type)) Write(type, msg, true, null, 2);
        }

        public static void LogRedWithContext(string type, object msg, Object context)
        {
            if (IsLogTypeEnabled(type)) Write(type, msg, true, context, 2);
        }

        public static void LogYellow(object msg)
        {
            if (IsLog) Write(null, msg, true, null, 1);
        }

        public static void LogYellow(string type, object msg)
        {
            if (IsLogTypeEnabled(type)) Write(type, msg, true, null, 1);
        }
        #endregion

        #region Log builders (the message is built only when the type is on)
        public static void LB(string type, params object[] parts)
        {
            if (!IsLogTypeEnabled(type)) return;
            Write(type, Build(parts), true, null, IsErrorType(type) ? 2 : 0);
        }

        public static void LBS(string type, params string[] parts)
        {
            if (!IsLogTypeEnabled(type)) return;
            Write(type, Build(parts), true, null, IsErrorType(type) ? 2 : 0);
        }

        public static void LBError(string type, params object[] parts)
        {
            if (!IsLogTypeEnabled(type)) return;
            Write(type, Build(parts), true, null, 2);
        }

        private static string Build(object[] parts)
        {
            if (parts == null) return string.Empty;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                builder.Append(parts[i] == null ? "null" : parts[i].ToString());
            }
            return builder.ToString();
        }
        #endregion

        #region Output
        private static bool IsErrorType(string type)
        {
            return type == "Error" || type == "Errors" || type == "Exception" || type == "Exceptions";
        }

        /// <summary>
        /// level: 0 plain, 1 warning (yellow), 2 error (red).
        /// </summary>
        private static void Write(string type, object msg, bool highlight, Object context, int level)
        {
            StringBuilder builder = new StringBuilder();
            if (s_ProjectName.Length > 0) builder.Append('[').Append(s_ProjectName).Append(']');
            if (type != null) builder.Append('[').Append(type).Append(']');
            if (builder.Length > 0) builder.Append(' ');
            builder.Append(msg == null ? "null" : msg.ToString());
            string line = builder.ToString();

            if (highlight && level == 2 && !IsErrorType(type)) line = "Error: " + line;
            else if (highlight && level == 1) line = "Warning: " + line;
            if (context != null) line += " (context: " + context.name + ")";
            Debug.Log(line);
        }
        #endregion
    }
}
