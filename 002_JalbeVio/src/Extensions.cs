using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JalbeVio;

/// <summary>
/// The framework's extension methods on Unity's types (validity checks, finding children, vector and colour helpers),
/// in the global namespace so that every file sees them.
/// </summary>
public static class UnityEngineExtensions
{
    #region Validity
    /// <summary>
    /// False for null and for a destroyed Unity object; then logs an "Error" naming what was
    /// checked and, with debugBreak, pauses the player (Debug.Break), as XKScene.CheckAssertion does.
    /// </summary>
    public static bool IsValid(this object o, string name = null, bool debugBreak = true)
    {
        return XKScene.CheckAssertion(!o.IsNull(), (name ?? "Object") + " is invalid (null or destroyed)", debugBreak);
    }

    /// <summary>
    /// "Namespace.Outer+Inner`1[...]" → "Inner".
    /// </summary>
    public static string ClassNameClean(string className)
    {
        if (string.IsNullOrEmpty(className)) return className;
        int generic = className.IndexOf('`');
        if (generic >= 0) className = className.Substring(0, generic);
        int bracket = className.IndexOf('[');
        if (bracket >= 0) className = className.Substring(0, bracket);
        int sep = Math.Max(className.LastIndexOf('.'), className.LastIndexOf('+'));
        return sep >= 0 ? className.Substring(sep + 1) : className;
    }
    #endregion

    #region Finding children (see JalbeVio.Finder)
    public static T FindComponent<T>(this Transform root, string name) where T : Component
    {
        return Finder.FindComponent<T>(root, name);
    }

    public static T FindComponent<T>(this GameObject root, string name) where T : Component
    {
        return Finder.FindComponent<T>(root, name);
    }

    public static GameObject FindGameObject(this Transform root, string name, bool log = true)
    {
        return Finder.FindGameObject(root, name, log);
    }

    public static Transform FindInChildren(this Transform root, string name)
    {
        return Finder.FindInChildren(root, name);
    }

    public static void RotateTowards(this Transform t, Quaternion target, float maxDegreesDelta)
    {
        t.rotation = Quaternion.RotateTowards(t.rotation, target, maxDegreesDelta);
    }
    #endregion

    #region Vectors (see JalbeVio.Matht)
    public static Vector3 X(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 Y(this Vector3 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector3 NoY(this Vector3 v)
    {
        v.y = 0.0f;
        return v;
    }

    public static float SquareDistXY(this Vector3 a, Vector3 b)
    {
        return Matht.SquareDistXY(a, b);
    }

    public static Vector3 SubstractXY(this Vector3 a, Vector3 b)
    {
        return Matht.SubstractXY(a, b);
    }

    public static Vector3 AddXY(this Vector3 a, Vector3 b)
    {
        return Matht.AddXY(a, b);
    }

    public static Vector3 ScaleXY(this Vector3 a, Vector3 b)
    {
        return Matht.ScaleXY(a, b);
    }

    public static Vector3 ScaleXY(this Vector3 a, float scale)
    {
        return Matht.ScaleXY(a, scale);
    }

    /// <summary>
    /// The normalized vector, or zero when v is (nearly) zero.
    /// </summary>
    public static Vector3 NormalizedSafe(this Vector3 v)
    {
        float magnitude = v.magnitude;
        return magnitude > 1e-5f ? v / magnitude : Vector3.zero;
    }

    public static Vector2 NormalizedSafe(this Vector2 v)
    {
        float magnitude = v.magnitude;
        return magnitude > 1e-5f ? v * (1.0f / magnitude) : Vector2.zero;
    }
    #endregion

    #region Colours
    /// <summary>
    /// The inline colour code of a 2D Toolkit text mesh: "^C" then RRGGBBAA in hexadecimal.
    /// </summary>
    public static string ToTk2d(this Color c)
    {
        return string.Format("^C{0:X2}{1:X2}{2:X2}{3:X2}", ToByteChannel(c.r), ToByteChannel(c.g), ToByteChannel(c.b), ToByteChannel(c.a));
    }

    private static int ToByteChannel(float channel)
    {
        return (int)Math.Round(Mathf.Clamp01(channel) * 255.0f);
    }
    #endregion
}

/// <summary>
/// The framework's extension methods on .NET's types (conversions, time spans, collections), in the global namespace.
/// </summary>
public static class SystemExtensions
{
    private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    #region Null
    /// <summary>
    /// True for null and for a destroyed Unity object.
    /// </summary>
    public static bool IsNull(this object o)
    {
        if (o == null) return true;
        UnityEngine.Object unityObject = o as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) && unityObject == null;
    }

    public static bool IsNonNull(this object o)
    {
        return !o.IsNull();
    }
    #endregion

    #region Conversions
    public static byte ToByte(this bool b)
    {
        return b ? (byte)1 : (byte)0;
    }

    public static int ToInt(this bool b)
    {
        return b ? 1 : 0;
    }

    public static bool ToBool(this byte b)
    {
        return b != 0;
    }

    /// <summary>
    /// value clamped into the byte range.
    /// </summary>
    public static byte ToByte(this int value)
    {
        return (byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, value));
    }

    /// <summary>
    /// value clamped into the short range.
    /// </summary>
    public static short ToShort(this int value)
    {
        return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
    }
    #endregion

    #region Time
    /// <summary>
    /// Seconds from 1970-01-01 (UTC) to date.
    /// </summary>
    public static double TotalSeconds(this DateTime date)
    {
        return (date.ToUniversalTime() - s_Epoch).TotalSeconds;
    }

    /// <summary>
    /// Milliseconds elapsed from since to date.
    /// </summary>
    public static double TotalMilliseconds(this DateTime date, DateTime since)
    {
        return (date - since).TotalMilliseconds;
    }
    #endregion

    #region Collections
    public static bool IsInRange(this ICollection collection, int index)
    {
        return collection != null && index >= 0 && index < collection.Count;
    }

    /// <summary>
    /// The list as a dictionary from each index to its value.
    /// </summary>
    public static Dictionary<int, T> ToDictionary<T>(this List<T> list)
    {
        Dictionary<int, T> dictionary = new Dictionary<int, T>();
        if (list == null) return dictionary;
        for (int i = 0; i < list.Count; i++)
        {
            dictionary[i] = list[i];
        }
        return dictionary;
    }

    /// <summary>
    /// A checksum of the elements' invariant text (the same on every machine), nested lists included.
    /// </summary>
    public static int Checksum(this ArrayList list)
    {
        unchecked
        {
            uint hash = 2166136261;
            if (list == null) return (int)hash;
            foreach (object item in list)
            {
                string text;
                ArrayList inner = item as ArrayList;
                if (inner != null) text = inner.Checksum().ToString(CultureInfo.InvariantCulture);
                else if (item == null) text = "null";
                else if (item is IFormattable) text = ((IFormattable)item).ToString(null, CultureInfo.InvariantCulture);
                else text = item.ToString();
                for (int i = 0; i < text.Length; i++)
                {
                    hash = (hash ^ text[i]) * 16777619;
                }
                hash = (hash ^ 0x1F) * 16777619;
            }
            return (int)hash;
        }
    }

    public static bool MoreOrLessEquals(this float a, float b, float epsilon)
    {
        return Matht.MoreOrLessEquals(a, b, epsilon);
    }
    #endregion
}
