using System.Globalization;
using UnityEngine;

namespace JalbeVio.Data
{
    /// <summary>
    /// Vectors and rotations as text and back, in one fixed, culture-free form: the components separated by
    /// commas, e.g. "1.5,0,-2" for a Vector3 and "0,0,0,1" for a Quaternion (x,y,z,w). Reading also accepts
    /// Unity's "(1.5, 0, -2)" and falls back on the given default.
    /// </summary>
    public static class Str
    {
        private const char c_Separator = ',';

        public static string ToString(Vector3 v)
        {
            return Join(v.x, v.y, v.z);
        }

        public static string ToString(Quaternion q)
        {
            return Join(q.x, q.y, q.z, q.w);
        }

        public static Vector3 FromString(string text, Vector3 defaultValue)
        {
            float[] values = Split(text, 3);
            return values == null ? defaultValue : new Vector3(values[0], values[1], values[2]);
        }

        public static Quaternion FromString(string text, Quaternion defaultValue)
        {
            float[] values = Split(text, 4);
            return values == null ? defaultValue : new Quaternion(values[0], values[1], values[2], values[3]);
        }

        private static string Join(params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parts[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
            }
            return string.Join(c_Separator.ToString(), parts);
        }

        /// <summary>
        /// The count numbers of text, or null when it holds anything else.
        /// </summary>
        private static float[] Split(string text, int count)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(c_Separator);
            if (parts.Length != count) return null;
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return null;
            }
            return values;
        }
    }
}
