/*
 * Static helpers convert between strings, bytes and hex text: UTF-8 Base64 round trips, an
 * uppercase hex MD5 digest, hex text to printable characters, unsigned integers to big-endian hex
 * and back, and a 4-byte hex Unix timestamp. Every hex parser goes through GetBytes, which keeps
 * only hex digits, pads on the right to a multiple of four characters and pairs digits into bytes
 * with HexToByte. The integer and timestamp readers then call ReverseBytes so that the first hex
 * digits become the high-order bytes BitConverter reads on a little-endian machine. Integer-to-hex
 * output runs the other way, reversing or swapping BitConverter bytes before ToString prints each
 * byte as two uppercase digits.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;

namespace Valnelix.Util
{
    public class PWBin
    {
        #region encode / decode base64

        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
            return returnValue;
        }

        #endregion

        #region MD5

        public static string MD5(string str)
        {
            // ASCII encoding writes one byte per char and turns non-ASCII characters into '?', so
            // "é" and "?" give the same digest.
            Encoder enc = System.Text.Encoding.ASCII.GetEncoder();
            byte[] buffer = new byte[str.Length];
            enc.GetBytes(str.ToCharArray(), 0, str.Length, buffer, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] data = md5.ComputeHash(buffer);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // "X2" makes the result 32 uppercase hex characters.
                sb.Append(data[i].ToString("X2"));
            }

            return sb.ToString();
        }

        #endregion

        #region convert hex strings to string

        public static string CheckHexStringToString(string val)
        {
            // Any character outside 0-9, a-f and A-F returns the input unchanged. Otherwise an
            // odd-length string makes the last Substring throw.
            foreach (char c in val)
            {
                if (!char.IsDigit(c))
                {
                    if (c < 'a' || c > 'f')
                    {
                        if (c < 'A' || c > 'F')
                            return val;
                    }                        
                }
            }
            StringBuilder sb = new StringBuilder(val.Length / 2);
            for (int i = 0; i < val.Length; i += 2)
            {
                byte b = HexToByte(val.Substring(i, 2));
                // Keeps a byte only when its low seven bits are 32 or more. For example, 0x41
                // gives 'A', while 0x0A and 0x8A are dropped. 0xC1 is kept as the char U+00C1.
                if ((b & 0x7F) >= 32)
                {
                    sb.Append(Convert.ToChar(b));
                }
            }
            return sb.ToString();
        }

        public static string HexStringToString(string val)
        {
            StringBuilder sb = new StringBuilder(val.Length / 2);
            for (int i = 0; i < val.Length; i += 2)
            {
                byte b = HexToByte(val.Substring(i, 2));
                if ((b & 0x7F) >= 32)
                {
                    sb.Append(Convert.ToChar(b));
                }
            }
            return sb.ToString();
        }

        public static Nullable<DateTime> HexStringToTimeStampDateTime(string pvVal)
        {
            // Only this exact string maps to null. Other all-zero strings such as "0" still decode
            // to the epoch value.
            if (pvVal == "00000000")
            {
                return null;
            }
            int discarded = 0;
            // Eight hex digits give four bytes. A shorter string is padded on the right, so
            // "1A2B3C" is read as "1A2B3C00".
            byte[] lvBytes = GetBytes(pvVal, out discarded);
            // For example, "5F5E1000" becomes bytes 00 10 5E 5F, which ToInt32 reads as
            // 0x5F5E1000.
            lvBytes = ReverseBytes(lvBytes);
            return BytesToTimeStampDateTime(lvBytes);
        }

        public static Nullable<DateTime> BytesToTimeStampDateTime(byte[] pvBytes)
        {
            // Any length other than four bytes, such as a 12-digit string giving six bytes,
            // returns null instead of a date.
            if (pvBytes.Length == 4)
            {
                int lvTimeStamp = 0;
                lvTimeStamp = BitConverter.ToInt32(pvBytes, 0);
                return PWFormat.UnixDateSecondsToUTCDateTime(lvTimeStamp);
            }
            else
            {
                return null;
            }
        }


        #endregion

        public static string Reverse(string s)
        {
            // Reverses UTF-16 code units one at a time. An empty string returns empty.
            string reverse = "";
            int len = s.Length;
            for (int i = len - 1; i >= 0; i--)
                reverse = reverse + s[i];
            return reverse;
        }

        public static bool IsHex(string hx)
        {
            hx = hx.ToUpper();

            // Matches any run of characters that is not a hex digit after uppercasing, so an empty
            // string counts as hex.
            Regex re = new Regex("([^0123456789ABCDEF]+)");
            return !re.IsMatch(hx);
        }

        #region Convert Strings (UTF8/ASCII) to ByteArray and Back

        public static byte[] StrToByteArray(string pvString)
        {
            return Encoding.UTF8.GetBytes(pvString);
        }

        public static string ByteArrayToStr(byte[] pvBytes)
        {
            // Invalid UTF-8 sequences decode to U+FFFD rather than throwing.
            UTF8Encoding enc = new UTF8Encoding();
            return enc.GetString(pvBytes);
        }

        public static byte[] AsciiStrToByteArray(string pvString)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            // Characters above U+007F encode as '?'.
            return asciiEncoding.GetBytes(pvString);
        }

        public static string AsciiByteArrayToStr(byte[] pvBytes)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            // Bytes above 0x7F decode as '?'.
            return asciiEncoding.GetString(pvBytes);
        }

        #endregion

        #region Convert ByteArray and back to HexString

        private static string ToString(byte[] bytes)
        {
            // A null array yields an empty string rather than throwing.
            if (bytes == null) { return ""; }
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        public static string UInt16ToHexString(UInt16 pvValue)
        {
            return ToString(UInt16ToByteArray(pvValue));
        }

        private static byte[] UInt16ToByteArray(UInt16 pvValue)
        {
            // Swaps the two bytes so the little-endian GetBytes puts the high byte first. For
            // example, 0x1234 becomes 0x3412, then bytes 12 34, then "1234".
            pvValue = (ushort)(pvValue >> 8 | pvValue << 8);
            return BitConverter.GetBytes(pvValue);
        }

        public static string UInt32ToHexString(UInt32 pvValue)
        {
            return ToString(UInt32ToByteArray(pvValue));
        }

        private static byte[] UInt32ToByteArray(UInt32 pvValue)
        {
            // For example, 0x01020304 gives bytes 04 03 02 01, which are reversed to 01 02 03 04
            // and printed as "01020304". The output is always eight characters.
            byte[] bytes = BitConverter.GetBytes(pvValue);
            bytes = ReverseBytes(bytes);
            return bytes;
        }

        public static string UInt64ToHexString(UInt64 pvValue)
        {
            return ToString(UInt64ToByteArray(pvValue));
        }

        private static byte[] UInt64ToByteArray(UInt64 pvValue)
        {
            byte[] bytes = BitConverter.GetBytes(pvValue);
            bytes = ReverseBytes(bytes);
            return bytes;
        }

        private static byte[] ReverseBytes(byte[] lvBytes)
        {
            // The integer division runs before the cast, so the loop swaps Length/2 pairs in
            // place. The middle byte of an odd-length array stays put, and the same array is
            // returned.
            for (int lvCounter = 0; lvCounter <= Math.Round((double)(lvBytes.Length / 2)) - 1; lvCounter++)
            {
                byte lvTemp1 = lvBytes[lvBytes.Length - (1 + lvCounter)];
                lvBytes[lvBytes.Length - (1 + lvCounter)] = lvBytes[lvCounter];
                lvBytes[lvCounter] = lvTemp1;
            }
            return lvBytes;
        }

        #endregion

        public static UInt32 HexStringToUInt32(string pvValue)
        {
            UInt32 result = 0;
            if (pvValue == null) { return result; }
            int discarded = 0;
            // Left-padding right-aligns short values. For example, "1F" becomes "0000001F", then
            // bytes 00 00 00 1F, reversed and read as 31. A null input returns 0.
            while(pvValue.Length < 8)
            {
                pvValue = "0"+pvValue;
            }
            byte[] bytevalue = GetBytes(pvValue, out discarded);
            bytevalue = ReverseBytes(bytevalue);
            result = BitConverter.ToUInt32(bytevalue, 0);
            return result;
        }

        public static UInt64 HexStringToUInt64(string pvValue)
        {
            UInt64 result = 0;
            try
            {
                // A null input throws inside Trim, and the catch returns 0 for it.
                pvValue = pvValue.Trim();
                if (pvValue == null) { return result; }
                int discarded = 0;
                while (pvValue.Length < 16)
                {
                    pvValue = "0" + pvValue;
                }
                byte[] bytevalue = GetBytes(pvValue, out discarded);
                bytevalue = ReverseBytes(bytevalue);
                result = BitConverter.ToUInt64(bytevalue, 0);
            }
            catch { }
            return result;
        }

        private static bool IsHexDigit(char c)
        {
            int charAsInt;
            int charA = (int)'A';
            int char0 = (int)'0';

            // Only ASCII 0-9 and A-F pass after uppercasing. Full-width or other Unicode digits
            // are rejected.
            c = Char.ToUpper(c);
            charAsInt = (int)c;
            if (charAsInt >= charA && charAsInt < charA + 6)
            {
                return true;
            }
            if (charAsInt >= char0 && charAsInt < char0 + 10)
            {
                return true;
            }
            return false;
        }

        private static byte HexToByte(string hex)
        {
            // Accepts one or two characters. byte.Parse then throws FormatException for anything
            // that is not hex.
            if (hex.Length > 2 || hex.Length <= 0)
            {
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            }
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }

        private static byte[] GetBytes(string hexString, out int discarded)
        {
            discarded = 0;
            // A null string gives an empty array with discarded left at 0.
            if (hexString == null) { return new byte[] { }; }

            string newString = "";
            char c;
            for (int i = 0; i < hexString.Length; i++)
            {
                c = hexString[i];
                // discarded counts the skipped characters. Callers in this class pass it out and
                // ignore it.
                if (IsHexDigit(c))
                    newString += c;
                else
                    discarded++;
            }
            // pad with zeros up to a multiple of four characters
            if (newString.Length % 4 != 0)
            {
                // Zeros go on the right, so "ABC" becomes "ABC0" and yields bytes AB C0. An empty
                // string stays empty and gives an empty array.
                while (newString.Length % 4 != 0)
                    newString += "0";
            }

            // The padding above guarantees an even length, so every pair read below is complete.
            int byteLength = newString.Length / 2;
            byte[] bytes = new byte[byteLength];
            string hex;
            int j = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex = new String(new Char[] { newString[j], newString[j + 1] });
                bytes[i] = HexToByte(hex);
                j = j + 2;
            }
            return bytes;
        }



    }
}
