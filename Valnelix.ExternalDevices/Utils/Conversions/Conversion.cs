using System;
using System.Collections;
using System.Text;

namespace Valnelix.Utils.Conversions
{
    /// <summary>
    /// Byte, hex, BCD and type-name conversions used by the external device protocols.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// Hex digits of each byte separated by a space, e.g. { 0x01, 0xAB } gives "01 AB".
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            if (data == null) return string.Empty;
            StringBuilder sb = new StringBuilder(data.Length * 3);
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads pairs of hex digits, e.g. "0130" gives { 0x01, 0x30 }; spaces are skipped. Digit
        /// strings such as a formatted date therefore become BCD bytes.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }

        /// <summary>
        /// M-Bus BCD: the least significant byte comes first, e.g. { 0x45, 0x23, 0x01 } gives 12345.
        /// </summary>
        public static long GetLongFromBcd(byte[] data)
        {
            long result = 0;
            for (int i = data.Length - 1; i >= 0; i--)
                result = result * 100 + ((data[i] >> 4) & 0x0F) * 10 + (data[i] & 0x0F);
            return result;
        }

        /// <summary>
        /// Index 0 is the highest bit of the first byte, index 8 the highest bit of the second.
        /// </summary>
        public static byte[] BitArrayToByteArray(BitArray bits)
        {
            byte[] result = new byte[(bits.Length + 7) / 8];
            for (int i = 0; i < bits.Length; i++)
                if (bits[i]) result[i / 8] |= (byte)(0x80 >> (i % 8));
            return result;
        }

        /// <summary>
        /// Hex dump with bytesPerLine bytes on each line, every line starting with prefix.
        /// </summary>
        public static string HexifyBlock(byte[] data, int bytesPerLine, string prefix)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i += bytesPerLine)
            {
                byte[] line = new byte[Math.Min(bytesPerLine, data.Length - i)];
                Array.Copy(data, i, line, 0, line.Length);
                if (i > 0) sb.Append("\r\n");
                sb.Append(prefix).Append(ByteArrayToString(line));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The value type a register holds, from its stored name: "System.UInt32", "UInt32" or
        /// "double" (any case). An empty name gives null, which leaves that reading unset.
        /// </summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            return Type.GetType(typeName, false, true) ?? Type.GetType("System." + typeName, false, true);
        }
    }
}
