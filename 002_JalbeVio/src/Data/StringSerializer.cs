using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace JalbeVio.Data
{
    /// <summary>
    /// One value as text and back, for the XML form of CollectionSerializer. Numbers and booleans are
    /// written culture-free, Vector3 as Str writes it, an IStringSerializer by its own SerializeS, and a
    /// Hashtable as a child XML node (its text is then empty).
    /// </summary>
    public static class StringSerializer
    {
        public static string SerializeS(object value, XmlDocument xmlDoc, XmlNode node)
        {
            if (value == null) return string.Empty;
            if (value is Hashtable)
            {
                ((Hashtable)value).ToXML(xmlDoc, node);
                return string.Empty;
            }
            if (value is IStringSerializer) return ((IStringSerializer)value).SerializeS();
            if (value is Vector3) return Str.ToString((Vector3)value);
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads into member, whose type says what to read, from buffer at idx; idx moves past what
        /// was read (to the end, for a plain value).
        /// </summary>
        public static void UnSerializeS(string buffer, ref int idx, ref object member)
        {
            if (buffer == null) buffer = string.Empty;
            if (member is IStringSerializer)
            {
                ((IStringSerializer)member).UnSerializeS(buffer, ref idx);
                return;
            }

            string text = idx < buffer.Length ? buffer.Substring(Math.Max(idx, 0)) : string.Empty;
            idx = buffer.Length;
            if (member == null || member is string)
            {
                member = text;
            }
            else if (member is Vector3)
            {
                member = Str.FromString(text, (Vector3)member);
            }
            else if (member is bool)
            {
                member = text.Trim().ToLowerInvariant() == "true" || text.Trim() == "1";
            }
            else if (member is Enum)
            {
                member = Enum.Parse(member.GetType(), text.Trim());
            }
            else
            {
                member = Convert.ChangeType(text.Trim(), member.GetType(), CultureInfo.InvariantCulture);
            }
        }
    }
}
