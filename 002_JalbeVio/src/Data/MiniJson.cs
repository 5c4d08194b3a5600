using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace JalbeVio.Data
{
    /// <summary>
    /// JSON text to and from plain collections. Objects decode to Hashtable, arrays to ArrayList, strings
    /// to string, whole numbers to int (as the saves read them back), other numbers to double
    /// (highPrecisionNumber) or float, true/false to bool, null to null. The last decode's success and
    /// error place are kept for the caller.
    /// </summary>
    public static class MiniJson
    {
        private const int c_SnippetLength = 40;

        private static int s_LastErrorIndex = -1;
        private static string s_LastDecode = string.Empty;

        #region Decode
        /// <summary>
        /// The value the text holds, or null when it is not valid JSON (then LastDecodeSuccessful()
        /// is false and GetLastErrorIndex() tells where it failed).
        /// </summary>
        public static object JsonDecode(string json, bool highPrecisionNumber)
        {
            s_LastDecode = json ?? string.Empty;
            s_LastErrorIndex = -1;
            if (json == null)
            {
                s_LastErrorIndex = 0;
                return null;
            }

            Parser parser = new Parser(json, highPrecisionNumber);
            object value;
            bool success = parser.ParseValue(out value);
            if (success)
            {
                parser.SkipWhitespace();
                success = parser.Index == json.Length;
            }
            if (!success)
            {
                s_LastErrorIndex = parser.Index;
                return null;
            }
            return value;
        }

        public static bool LastDecodeSuccessful()
        {
            return s_LastErrorIndex == -1;
        }

        public static int GetLastErrorIndex()
        {
            return s_LastErrorIndex;
        }

        /// <summary>
        /// The text around the place where the last decode failed; empty after a success.
        /// </summary>
        public static string GetLastErrorSnippet()
        {
            if (s_LastErrorIndex == -1) return string.Empty;
            int start = Math.Max(0, s_LastErrorIndex - c_SnippetLength / 2);
            int end = Math.Min(s_LastDecode.Length, s_LastErrorIndex + c_SnippetLength / 2);
            return s_LastDecode.Substring(start, end - start);
        }

        private sealed class Parser
        {
            private readonly string m_Json;
            private readonly bool m_HighPrecision;
            public int Index;

            public Parser(string json, bool highPrecision)
            {
                m_Json = json;
                m_HighPrecision = highPrecision;
            }

            public void SkipWhitespace()
            {
                while (Index < m_Json.Length && char.IsWhiteSpace(m_Json[Index])) Index++;
            }

            private bool Match(string word)
            {
                if (string.CompareOrdinal(m_Json, Index, word, 0, word.Length) != 0) return false;
                Index += word.Length;
                return true;
            }

            public bool ParseValue(out object value)
            {
                value = null;
                SkipWhitespace();
                if (Index >= m_Json.Length) return false;
                char c = m_Json[Index];
                switch (c)
                {
                    case '{': return ParseObject(out value);
                    case '[': return ParseArray(out value);
                    case '"':
                        string s;
                        bool ok = ParseString(out s);
                        value = s;
                        return ok;
                    case 't':
                        value = true;
                        return Match("true");
                    case 'f':
                        value = false;
                        return Match("false");
                    case 'n':
                        return Match("null");
                    default:
                        if (c == '-' || char.IsDigit(c)) return ParseNumber(out value);
                        return false;
                }
            }

            private bool ParseObject(out object value)
            {
                Hashtable table = new Hashtable();
                value = table;
                Index++; // {
                SkipWhitespace();
                if (Index < m_Json.Length && m_Json[Index] == '}')
                {
                    Index++;
                    return true;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (Index >= m_Json.Length || m_Json[Index] != '"') return false;
                    string key;
                    if (!ParseString(out key)) return false;
                    SkipWhitespace();
                    if (Index >= m_Json.Length || m_Json[Index] != ':') return false;
                    Index++;
                    object item;
                    if (!ParseValue(out item)) return false;
                    table[key] = item;
                    SkipWhitespace();
                    if (Index >= m_Json.Length) return false;
                    if (m_Json[Index] == ',')
                    {
                        Index++;
                        continue;
                    }
                    if (m_Json[Index] == '}')
                    {
                        Index++;
                        return true;
                    }
                    return false;
                }
            }

            private bool ParseArray(out object value)
            {
                ArrayList list = new ArrayList();
                value = list;
                Index++; // [
                SkipWhitespace();
                if (Index < m_Json.Length && m_Json[Index] == ']')
                {
                    Index++;
                    return true;
                }
                while (true)
                {
                    object item;
                    if (!ParseValue(out item)) return false;
                    list.Add(item);
                    SkipWhitespace();
                    if (Index >= m_Json.Length) return false;
                    if (m_Json[Index] == ',')
                    {
                        Index++;
                        continue;
                    }
                    if (m_Json[Index] == ']')
                    {
                        Index++;
                        return true;
                    }
                    return false;
                }
            }

            private bool ParseString(out string value)
            {
                value = null;
                StringBuilder builder = new StringBuilder();
                Index++; // opening quote
                while (Index < m_Json.Length)
                {
                    char c = m_Json[Index++];
                    if (c == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    if (Index >= m_Json.Length) break;
                    char e = m_Json[Index++];
                    switch (e)
                    {
                        case '"': builder.Append('"'); break;
                        case '\\': builder.Append('\\'); break;
                        case '/': builder.Append('/'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            int code;
                            if (Index + 4 > m_Json.Length
                                || !int.TryParse(m_Json.Substring(Index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            {
                                Index--;
                                return false;
                            }
                            builder.Append((char)code);
                            Index += 4;
                            break;
                        default:
                            Index--;
                            return false;
                    }
                }
                return false;
            }

            private bool ParseNumber(out object value)
            {
                value = null;
                int start = Index;
                if (m_Json[Index] == '-') Index++;
                while (Index < m_Json.Length && "0123456789+-.eE".IndexOf(m_Json[Index]) >= 0) Index++;
                string text = m_Json.Substring(start, Index - start);
                double number;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    Index = start;
                    return false;
                }
                int whole;
                if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                    value = whole;
                else
                    value = m_HighPrecision ? (object)number : (object)(float)number;
                return true;
            }
        }
        #endregion

        #region Encode
        /// <summary>
        /// indent: -1 writes one line; 0 or more writes one member per line, starting at that
        /// depth. decimalPrecision: digits kept after the point (-1: all that round-trip).
        /// </summary>
        public static string JsonEncode(object obj, int indent, int decimalPrecision)
        {
            StringBuilder builder = new StringBuilder();
            EncodeValue(obj, builder, indent, decimalPrecision);
            return builder.ToString();
        }

        private static void NewLine(StringBuilder builder, int indent)
        {
            if (indent < 0) return;
            builder.Append('\n');
            builder.Append(' ', indent * 2);
        }

        private static void EncodeValue(object obj, StringBuilder builder, int indent, int precision)
        {
            int inner = indent < 0 ? -1 : indent + 1;
            if (obj == null)
            {
                builder.Append("null");
            }
            else if (obj is string || obj is char || obj is Enum)
            {
                EncodeString(obj.ToString(), builder);
            }
            else if (obj is bool)
            {
                builder.Append((bool)obj ? "true" : "false");
            }
            else if (obj is IDictionary)
            {
                IDictionary table = (IDictionary)obj;
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in table)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    NewLine(builder, inner);
                    EncodeString(entry.Key == null ? "null" : Convert.ToString(entry.Key, CultureInfo.InvariantCulture), builder);
                    builder.Append(indent < 0 ? ":" : ": ");
                    EncodeValue(entry.Value, builder, inner, precision);
                }
                if (!first) NewLine(builder, indent);
                builder.Append('}');
            }
            else if (obj is IEnumerable)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)obj)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    NewLine(builder, inner);
                    EncodeValue(item, builder, inner, precision);
                }
                if (!first) NewLine(builder, indent);
                builder.Append(']');
            }
            else if (obj is float || obj is double || obj is decimal)
            {
                double number = Convert.ToDouble(obj, CultureInfo.InvariantCulture);
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    builder.Append("null");
                }
                else if (precision >= 0)
                {
                    builder.Append(Math.Round(number, Math.Min(precision, 15)).ToString("R", CultureInfo.InvariantCulture));
                }
                else
                {
                    builder.Append(obj is float
                        ? ((float)obj).ToString("R", CultureInfo.InvariantCulture)
                        : number.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (obj is IConvertible && IsInteger(obj))
            {
                builder.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
            }
            else
            {
                EncodeString(Convert.ToString(obj, CultureInfo.InvariantCulture), builder);
            }
        }

        private static bool IsInteger(object obj)
        {
            return obj is int || obj is long || obj is short || obj is byte || obj is sbyte
                || obj is uint || obj is ulong || obj is ushort;
        }

        private static void EncodeString(string s, StringBuilder builder)
        {
            builder.Append('"');
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }
        #endregion
    }
}
