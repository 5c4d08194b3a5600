namespace JalbeVio
{
    /// <summary>
    /// A string that the typed binary serializer writes as UTF-16 (two bytes a character, so any text
    /// survives the network), where a plain string is written as single bytes.
    /// </summary>
    public class StringUtf16
    {
        private static readonly StringUtf16 s_Empty = new StringUtf16(string.Empty);

        private readonly string m_Value;

        public StringUtf16(string value)
        {
            m_Value = value ?? string.Empty;
        }

        public static StringUtf16 Empty
        {
            get { return s_Empty; }
        }

        public string Value
        {
            get { return m_Value; }
        }

        public static implicit operator StringUtf16(string value)
        {
            return value == null ? null : new StringUtf16(value);
        }

        public static explicit operator string(StringUtf16 value)
        {
            return value == null ? null : value.m_Value;
        }

        public override bool Equals(object obj)
        {
            StringUtf16 other = obj as StringUtf16;
            return other != null && other.m_Value == m_Value;
        }

        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }

        public override string ToString()
        {
            return m_Value;
        }
    }
}
