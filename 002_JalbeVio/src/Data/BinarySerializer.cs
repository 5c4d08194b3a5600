/*
 * Encodes unsigned integers in a variable-length big-endian form and writes strings as such a
 * length followed by their UTF-8 bytes. The top two bits of the first byte select a total of 1, 2,
 * 4 or 5 bytes. Decoding reads from a byte array at a cursor that each call advances past what it
 * consumed, so values must be read back in the order they were written.
 */
using System.Collections.Generic;
using System.Text;

namespace JalbeVio.Data
{
    public static class BinarySerializer
    {
        // 00xxxxxx - value up to 63 [0, 63]
        // 01xxxxxx xxxxxxxx - value up to 16K [0, 16383]
        // 10xxxxxx xxxxxxxx xxxxxxxx xxxxxxxx - value up to 1G
        // 11000000 xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx - any other value
        public static List<byte> SerializeB(this int value)
        {
            // The cast keeps the bits, so any negative int exceeds 0x3FFFFFFF and takes the 5-byte
            // form; decoding and casting back restores it, e.g. -1 becomes C0 FF FF FF FF.
            return SerializeB((uint)value);
        }
        public static List<byte> SerializeB(this uint value)
        {
            byte b1 = (byte)(value >> 24);
            byte b2 = (byte)(value >> 16);
            byte b3 = (byte)(value >> 8);
            byte b4 = (byte)(value);

            List<byte> result;
            if (value <= 0x3F) // 00111111             - 63 
                result = new List<byte>() { b4 };
            else if (value <= 0x3FFF) // 0011111111111111     - 16K
                result = new List<byte>() { (byte)(0x40 | b3), b4 };
            else if (value <= 0x3FFFFFFF) // 111111111111111111111111111111 - 1G
                result = new List<byte>() { (byte)(0x80 | b1), b2, b3, b4 };
            else
                result = new List<byte>() { 0xC0, b1, b2, b3, b4 };
            // 4 bytes : int has 30 bits + 2 informational bits

            return result;
        }
        public static List<byte> SerializeB(this string value)
        {
            // http://msdn.microsoft.com/library/s9ts558h
            byte[] strBytes = s_Encoding.GetBytes(value);
            List<byte> result = new List<byte>();
            // The prefix counts encoded bytes, not characters, which is what the decoder needs to
            // slice the buffer.
            result.AddRange(SerializeB(strBytes.Length));
            result.AddRange(strBytes);

            return result;
        }

        public static void UnSerializeB(this byte[] buffer, ref int idx, out int res)
        {
            uint tmp;
            UnSerializeB(buffer, ref idx, out tmp);
            res = (int)tmp;
        }
        public static void UnSerializeB(this byte[] buffer, ref int idx, out uint res)
        {
            byte bInf = buffer[idx++];
            // Tags 0 and 1 mean that many extra bytes, and tag 2 is bumped to 3. Example: 300
            // encodes as 0x41 0x2C; tag 1, low bits 0x01, then 0x01 << 8 | 0x2C = 300. For tag 3
            // the low bits of 0xC0 are zero and four bytes follow.
            uint nbByte = (uint)(bInf >> 6);
            if (nbByte > 1)
                ++nbByte;
            res = (uint)(bInf & 0x3F); // 00111111
            for (; nbByte > 0; --nbByte)
            {
                res = res << 8;
                // Reading past the end of the buffer throws IndexOutOfRangeException; idx has
                // already moved past the bytes read.
                res = res | buffer[idx++];
            }
        }
        public static void UnSerializeB(this byte[] buffer, ref int idx, out string res)
        {
            // http://msdn.microsoft.com/library/s9ts558h
            int nbByte;
            UnSerializeB(buffer, ref idx, out nbByte);
            UTF8Encoding strBytes = new UTF8Encoding();
            res = strBytes.GetString(buffer, idx, nbByte);
            // Moves the cursor past the string bytes so the next value starts right after them.
            idx += nbByte;
        }

        private static readonly UTF8Encoding s_Encoding = new System.Text.UTF8Encoding();
    }
}
