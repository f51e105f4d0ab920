using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valnelix.IO.Utilities
{
	public static class PWHexEncoding
	{

		/// <summary>
		/// Reads two characters per byte with no filtering; an odd length or a non-hex character
		/// throws.
		/// </summary>
		public static List<byte> HexStringToBytes(String pvString)
		{
			List<byte> ret = new List<byte>();
			for (int i = 0; i < pvString.Length; i += 2)
			{
				ret.Add(Convert.ToByte(pvString.Substring(i, 2), 16));
			}
			return ret;
		}

		/// <summary>
		/// Converts a single hex string to a byte[], number of discarded chars (chars that are no
		/// valid hex chars) is returned via out
		/// </summary>
		/// <param name="hexString"></param>
		/// <param name="discarded"></param>
		/// <returns></returns>
		internal static byte[] GetBytes(string hexString, out int discarded)
		{
			discarded = 0;
			if (hexString == null)
				return new byte[0];
			string newString = "";
			char c;
			// strip bad characters (substitute for chop...)
			for (int i = 0; i < hexString.Length; i++)
			{
				c = hexString[i];
				// Non-hex characters are dropped and counted, so "0A:FF" yields bytes 0A and FF
				// with discarded 1.
				if (IsHexDigit(c))
					newString += c;
				else
					discarded++;
			}
			// if odd number of characters, discard last character
			if (newString.Length % 2 != 0)
			{
				discarded++;
				newString = newString.Substring(0, newString.Length - 1);
			}

			int byteLength = newString.Length / 2;
			byte[] bytes = new byte[byteLength];
			string hex;
			int j = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				hex = new string(new char[2] { newString[j], newString[j + 1] });
				bytes[i] = HexToByte(hex);
				j = j + 2;
			}
			return bytes;
		}

		/// <summary>
		/// Creates a hexadecimal string from a byte array. 
		/// </summary>
		/// <param name="bytes">The byte array</param>
		/// <returns>The hex string</returns>
		private static string ToString(byte[] bytes)
		{
			if (bytes == null)
				return "";
			string hexString = "";
			for (int i = 0; i < bytes.Length; i++)
			{
				hexString += bytes[i].ToString("X2", GlobalSettings.Culture);
			}
			return hexString;
		}

		/// <summary>
		/// Determines if given char is hex digit
		/// </summary>
		/// <param name="c">the char to test</param>
		/// <returns>true is c is hex</returns>
		private static bool IsHexDigit(char c)
		{
			int numChar;
			int numA = Convert.ToInt32('A');
			int num1 = Convert.ToInt32('0');
			// Upper-casing lets 'a'..'f' pass the 'A'..'F' range test below.
			c = Char.ToUpper(c, new CultureInfo("nl-NL"));
			numChar = Convert.ToInt32(c);
			if (numChar >= numA && numChar < (numA + 6))
				return true;
			if (numChar >= num1 && numChar < (num1 + 10))
				return true;
			return false;
		}

		/// <summary>
		/// Converts 1 or 2 character string into equivalant byte value
		/// </summary>
		/// <param name="hex">1 or 2 character string</param>
		/// <returns>byte</returns>
		private static byte HexToByte(string hex)
		{
			if (hex.Length > 2 || hex.Length <= 0)
				throw new ArgumentException("hex must be 1 or 2 characters in length");
			return byte.Parse(hex, System.Globalization.NumberStyles.HexNumber, GlobalSettings.Culture);
		}


		/// <summary>
		/// Converts a ushort to a HexString (Big-endian)
		/// </summary>
		/// <param name="pvValue">the value to convert to a hex string</param>
		/// <returns>a hex string equals to the given value, big-endian</returns>
		public static string UInt16ToHexString(this ushort pvValue)
		{
			return PWHexEncoding.ToString(PWHexEncoding.UInt16ToByteArray(pvValue));
		}

		public static string UInt8ToHexString(ushort pvValue)
		{
			// Values of 255 or more saturate to "FF".
			if (pvValue >= 0xFF) return "FF";
			// Keeps the low byte of the big-endian four-digit string, e.g. 0x2A gives "002A" then
			// "2A".
			return PWHexEncoding.UInt16ToHexString(pvValue).Substring(2);
		}

		public static string UInt8ToBCDString(ushort pvValue)
		{
			// Values of 100 or more become "FF"; smaller values are two decimal digits, e.g. 7
			// gives "07".
			if (pvValue >= 100) return "FF";
			return string.Format(GlobalSettings.Culture, "{0:00}", pvValue);
		}

		/// <summary>
		/// Changes a (16 bit) U int16 value to a byte array. The most significant byte will be the first element of the array. 
		/// </summary>
		/// <param name="pvValue">the value that need to be written to a byte array</param>
		/// <returns>an byte array representation of pvValue. MSB is first value in the array</returns>
		private static byte[] UInt16ToByteArray(UInt16 pvValue)
		{
			// Swapping the bytes makes BitConverter's output most significant first on
			// little-endian hosts.
			pvValue = (UInt16)((pvValue >> 8) | (pvValue << 8)); //Reverse bytes
			return BitConverter.GetBytes(pvValue);
		}

		/// <summary>
		/// Converts a uint to a HexString.  
		/// </summary>
		/// <param name="pvValue">the value to convert to a hex string</param>
		/// <returns>a hex string equals to the given value, big-endian</returns>
		public static string UInt32ToHexString(UInt32 pvValue)
		{
			return PWHexEncoding.ToString(PWHexEncoding.UInt32ToByteArray(pvValue));
		}

		/// <summary>
		/// Changes a (32 bit) U int value to a byte array. The most significant byte will be the first element of the array. 
		/// </summary>
		/// <param name="pvValue">the value that need to be written to a byte array</param>
		/// <returns>an byte array representation of pvValue. MSB is first value in the array</returns>
		private static byte[] UInt32ToByteArray(UInt32 pvValue)
		{
			var lvRet = BitConverter.GetBytes(pvValue);
			lvRet = ReverseBytes(lvRet);
			return lvRet;
		}

		/// <summary>
		/// Converts a hexstring with max length of 4 to a valid U short
		/// </summary>
		/// <param name="pvValue">the input string</param>
		/// <returns>the U short</returns>
		public static UInt16 HexStringToUInt16(string pvValue)
		{
			UInt16 value = 0;
			if (pvValue == null)
				return value;

			int discarded = 0;

			//Adjust string
			if (pvValue.Length == 2)
				pvValue = "00" + pvValue;
			if (pvValue.Length != 4)
				return 0;

			byte[] bytes = GetBytes(pvValue, out discarded);
			value = BitConverter.ToUInt16(bytes, 0);
			value = (UInt16)((value >> 8) | (value << 8)); //Reverse bytes

			return value;
		}

		/// <summary>
		/// Converts a hexstring to a U int8 value
		/// </summary>
		/// <param name="pvValue">the hexstring</param>
		/// <returns>the byte value</returns>
		public static byte HexStringToUInt8(String pvValue)
		{
			if (pvValue == null)
				return 0;
			int discarded = 0;
			//Adjust string
			if (pvValue.Length != 2)
				return 0;

			byte[] bytes = GetBytes(pvValue, out discarded);
			// Non-hex characters are removed by GetBytes and can leave this array empty, which
			// throws here.
			return bytes[0];
		}

		public static string UInt8ToHexString(byte pvValue)
		{
			return PWHexEncoding.ToString(new byte[] { pvValue });
		}

		/// <summary>
		/// Converts a BCD string to a U int16 value. The string should have a valid BCD formatting and have a max length of 2.
		/// </summary>
		/// <param name="pvValue">the BCD string</param>
		/// <returns>the UInt16 representing the BCD string</returns>
		public static UInt16 BCDStringToUInt16(string pvValue)
		{
			if (pvValue == null) return 0;
			// Throws when the string is shorter than two characters; anything after the first two
			// is ignored.
			pvValue = pvValue.Substring(0, 2);
			int i = 0;
			if (int.TryParse(pvValue, out i))
			{
				return (UInt16)i;
			}
			return 0;
		}

		/// <summary>
		/// Converts a Single value to a hex string.
		/// </summary>
		/// <param name="pvValue">Single value</param>
		/// <returns>The hex string</returns>
		public static string SingleToHexString(float pvValue)
		{
			return PWHexEncoding.ToString(PWHexEncoding.SingleToByteArray(pvValue));
		}

		/// <summary>
		/// Changes a Single value to a byte array. The most significant byte will be the first element of the array.
		/// </summary>
		/// <param name="pvValue">the value that need to be written to a byte array</param>
		/// <returns>an byte array representation of pvValue. MSB is first value in the array</returns>
		private static byte[] SingleToByteArray(float pvValue)
		{
			var lvRet = BitConverter.GetBytes(pvValue);
			lvRet = ReverseBytes(lvRet);
			return lvRet;
		}

		/// <summary>
		/// Converts a 2 hexstring to a signed integer 16
		/// </summary>
		/// <param name="pvValue">the hexstring</param>
		/// <returns>the short</returns>
		public static Int16 HexStringToInt16(String pvValue)
		{
			Int16 value = 0;
			int discarded = 0;

			if (pvValue == null)
				return value;
			//Adjust string
			while (pvValue.Length < 4)
				pvValue = "0" + pvValue;
			if (pvValue.Length != 4)
				return 0;

			byte[] bytes = GetBytes(pvValue, out discarded);
			bytes = ReverseBytes(bytes);
			value = System.BitConverter.ToInt16(bytes, 0);
			return value;
		}

		/// <summary>
		/// Converts an 8 char hexstring to an unsigned integer
		/// </summary>
		/// <param name="pvValue">the hexstring</param>
		/// <returns>the unsigned integer</returns>
		public static UInt32 HexStringToUInt32(String pvValue)
		{
			UInt32 value = 0;
			int discarded = 0;

			if (pvValue == null)
				return value;
			//Adjust string
			while (pvValue.Length < 8)
				pvValue = "0" + pvValue;
			if (pvValue.Length != 8)
				return 0;

			byte[] bytes = GetBytes(pvValue, out discarded);
			bytes = ReverseBytes(bytes);
			value = System.BitConverter.ToUInt32(bytes, 0);
			return value;
		}

		/// <summary>
		/// Converts an 8 char hexstring to a signed integer
		/// </summary>
		/// <param name="pvValue">the hexstring</param>
		/// <returns>the integer</returns>
		public static Int32 HexStringToInt32(String pvValue)
		{
			Int32 value = 0;
			int discarded = 0;

			if (pvValue == null)
				return value;
			//Adjust string
			while (pvValue.Length < 8)
				pvValue = "0" + pvValue;

			if (pvValue.Length != 8)
				return 0;


			byte[] bytes = GetBytes(pvValue, out discarded);
			bytes = ReverseBytes(bytes);
			value = System.BitConverter.ToInt32(bytes, 0);
			return value;
		}

		/// <summary>
		/// Converts a UInt64 value to a hex string.
		/// </summary>
		/// <param name="pvValue">UInt64 value</param>
		/// <returns>The hex string</returns>
		public static string UInt64ToHexString(this UInt64 pvValue)
		{
			return PWHexEncoding.ToString(PWHexEncoding.UInt64ToByteArray(pvValue));
		}

		/// <summary>
		/// Changes an (64 bit) U long value to a byte array. The most significant byte will be the first element of the array. 
		/// </summary>
		/// <param name="pvValue">the value that need to be written to a byte array</param>
		/// <returns>an byte array representation of pvValue. MSB is first value in the array</returns>
		private static byte[] UInt64ToByteArray(UInt64 pvValue)
		{
			var lvRet = BitConverter.GetBytes(pvValue);
			lvRet = ReverseBytes(lvRet);
			return lvRet;
		}

		/// <summary>
		/// Converts a 16 char hexstring to a U long
		/// </summary>
		/// <param name="pvValue">the hexstring</param>
		/// <returns></returns>
		public static UInt64 HexStringToUInt64(this String pvValue)
		{
			UInt64 value = 0;
			int discarded = 0;

			if (pvValue == null)
				return value;
			//Adjust string
			while (pvValue.Length < 16)
				pvValue = "0" + pvValue;
			byte[] bytes = GetBytes(pvValue, out discarded);
			bytes = ReverseBytes(bytes);
			value = System.BitConverter.ToUInt64(bytes, 0);
			return value;
		}

		/// <summary>
		/// Converts a hex string to a Single.
		/// </summary>
		/// <param name="pvValue">The hex string</param>
		/// <returns>Single value</returns>
		public static float HexStringToSingle(String pvValue)
		{
			Single value;
			int discarded = 0;
			byte[] bytes = GetBytes(pvValue, out discarded);
			bytes = ReverseBytes(bytes);
			value = System.BitConverter.ToSingle(bytes, 0);
			return value;
		}

		private static byte[] ReverseBytes(byte[] lvBytes)
		{
			// Swaps pairs from both ends in place; the caller's array is modified and returned.
			for (int i = 0; i <= (Math.Round((double)(lvBytes.Length / 2)) - 1.0); i++)
			{
				byte lvTempValue = lvBytes[lvBytes.Length - (1 + i)];
				lvBytes[lvBytes.Length - (1 + i)] = lvBytes[i];
				lvBytes[i] = lvTempValue;
			}
			return lvBytes;
		}

		/// <summary>
		/// Converts a byte to a boolean value that represents the 'withAck' value
		/// </summary>
		/// <param name="pvValue">A byte</param>
		/// <returns>True if pvValue != '00', otherwise pvValue = false</returns>
		public static bool HexStringToBoolean(String pvValue)
		{
			if (pvValue == null)
				return false;
			if (pvValue == "00")
				return false;
			return true;
		}

		/// <summary>
		/// Converts a 4 byte hex string holding the seconds since the Unix epoch to a UTC timestamp (DateTime).
		/// An optional '0x' prefix is ignored.
		/// </summary>
		/// <param name="pvValue">The 4 byte hex string</param>
		/// <returns>The timestamp, or null when pvValue is "00000000" or has an invalid length</returns>
		public static DateTime? HexStringToTimestampDateTime(String pvValue)
		{
			// All zeros means no timestamp was set.
			if (pvValue == "00000000")
			{ //Geen tijdsaanduiding
				return null;
			}
			else
			{
				if (pvValue.StartsWith("0x")) pvValue = pvValue.Substring(2);
				int discarded = 0;
				byte[] bytes = GetBytes(pvValue, out discarded);
				bytes = ReverseBytes(bytes);
				return BytesToTimestampDateTime(bytes);
			}
		}

		private static DateTime? BytesToTimestampDateTime(byte[] pvBytes)
		{
			// Only exactly four bytes are read as signed seconds since the Unix epoch.
			if (pvBytes.Length != 4)
				return null;
			int timeSinceEpoch = 0;
			timeSinceEpoch = System.BitConverter.ToInt32(pvBytes, 0);
			return DateTimeCalc.UnixDateSecondsToUtcDateTime(timeSinceEpoch);
		}

		public static DateTime? ReadTimestampFromStream(Stream pvStream)
		{
			Int32 headcount = 6;
			bool reverse;
			byte[] bytes = new byte[4];
			if ((pvStream == null) || (!pvStream.CanRead) || (pvStream.Length <= 12))
				return null;

			// Two marker bytes at offset 6 select where the timestamp lies and its byte order.
			pvStream.Position = headcount;
			pvStream.Read(bytes, 0, 2);
			if ((bytes[0] == 0xE3) && (bytes[1] == 0x50))
			{
				//Buffersize = 48
				headcount = 48;
				reverse = false;
			}
			else if ((bytes[0] == 0xE2) && (bytes[1] == 0x50))
			{
				//Buffersize = 8
				headcount = 8;
				reverse = true;
			}
			else
			{
				return null;
			}

			// The stream must extend past the four timestamp bytes, otherwise null is returned.
			if ((pvStream.Length > (headcount + 4)))
			{
				pvStream.Position = headcount;
				pvStream.Read(bytes, 0, 4);
			}
			else
			{
				return null;
			}

			if (reverse)
			{
				bytes = ReverseBytes(bytes);
			}
			return BytesToTimestampDateTime(bytes);
		}

		public static DateTime? ReadTimestampFromFile(string pvFullFileName)
		{
			Stream s = null;
			try
			{
				s = File.Open(pvFullFileName, FileMode.Open, FileAccess.Read);
				return ReadTimestampFromStream(s);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception occured: " + ex.Message);
				// The message is traced and the exception is rethrown unchanged.
				throw;
			}
			finally
			{
				if (s != null) s.Close();
				s = null;
			}
		}
	}
}
