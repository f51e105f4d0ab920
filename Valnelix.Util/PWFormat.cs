/*
 * Formats dates and week keys, converts Unix seconds, and pads and matches hex MAC strings against
 * a 16-character base, plus a check on name characters. ToMac does the padding that IsValnelixMac
 * and both MatchMac overloads rely on, and FindMac scans a list with MatchMac while holding a lock
 * on that list.
 */
using System.Collections.Concurrent;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;


namespace Valnelix.Util
{
	public class PWFormat
	{
		/// <summary>
		/// Only this formatter pins InvariantCulture; the others format with the current culture,
		/// whose calendar and time separator can change their output.
		/// </summary>
		public static string ISODateStringTZ(System.DateTime dt)
		{
			return dt.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
		}


		public static string ISODateTimeString(System.DateTime dt)
		{
			return dt.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string ISODateString(System.DateTime dt)
		{
			return dt.ToString("yyyy-MM-dd");
		}

		public static string ISOUTCDateString(System.DateTime dt)
		{
			return dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string CompactDateString(System.DateTime dt)
		{
			return dt.ToString("yyyyMMdd");
		}

		public static string CompactDateTimeString(System.DateTime dt)
		{
			return dt.ToString("yyyyMMddHHmmss");
		}

		public static string LocalDateString(System.DateTime dt)
		{
			return dt.ToShortDateString();
		}

		public static string LocalTimeString(System.DateTime dt)
		{
			return dt.ToShortTimeString();
		}

		/// <summary>
		/// Returns year*100+week. A day outside December that the current UI culture's calendar
		/// puts in week 51 or later counts for the previous year, so it gives (Y-1)*100+52 rather
		/// than Y*100+52. If the calendar call throws, Y*100+1 is returned.
		/// </summary>
		public static int WeekNumber(System.DateTime date)
		{
			try
			{
				CultureInfo ci = CultureInfo.CurrentUICulture;
				int week = ci.DateTimeFormat.Calendar.GetWeekOfYear(date, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
				return week > 50 && date.Month < 12 ? ((date.Year - 1) * 100) + week : (date.Year * 100) + week;
			}
			catch
			{
			}
			return (date.Year * 100) + 1;
		}

		public static System.DateTime UnixDateSecondsToUTCDateTime(double sec)
		{
			return Constant.UNIX_EPOCH.AddSeconds(sec);
		}

		/// <summary>
		/// Kinds other than Utc go through ToUniversalTime, which treats Unspecified as local time.
		/// Instants before Constant.UNIX_EPOCH clamp to 0, and the result is truncated to int.
		/// </summary>
		public static int UtcDateTimeToUnixDateSeconds(System.DateTime utcDateTime)
		{
			if(utcDateTime.Kind != System.DateTimeKind.Utc)
				utcDateTime = utcDateTime.ToUniversalTime();
			DateTime dt = Constant.UNIX_EPOCH;
			return (int)Math.Max((utcDateTime - dt).TotalSeconds, 0);
		}

		private static string _baseMac = "000D6F0000000000";

		public static string BaseMac { get { return _baseMac; } }
		
		private static char[] _macleadchars = {' ', '0' };

		/// <summary>
		/// Only 16-character hex strings with either prefix are shortened: characters 6-7 are
		/// dropped, 8-9 lose leading zeros or spaces, and 10-15 are kept, so 000D6F0001ABCDEF
		/// becomes 1ABCDEF. Any other input comes back unchanged.
		/// </summary>
		public static string ToShortMac(string mac)
		{
			if(mac.Length == 16 && PWBin.IsHex(mac))
			{
				if(mac.StartsWith("000D6F") || mac.StartsWith("000474"))
				{
					mac = mac.Substring(8,2).TrimStart(_macleadchars) + mac.Substring(10);
				}
			}
			return mac;
		}

		/// <summary>
		/// A mac of eight characters or fewer is padded with _baseMac's own first eight, so it
		/// always passes; a longer one must carry that prefix itself.
		/// </summary>
		public static bool IsValnelixMac(string mac)
		{
			mac = ToMac(_baseMac, mac);
			return mac.Substring(0,8) == _baseMac.Substring(0,8);
		}

		/// <summary>
		/// Left-pads mac with the leading characters of basemac up to basemac's length, so ABC
		/// becomes 000D6F0000000ABC with _baseMac. Input longer than 16 is cut to its first 16
		/// characters.
		/// </summary>
		public static string ToMac(string basemac, string mac)
		{
			if(mac.Length > 16)
			{
				return mac.Substring(0,16);
			}
			return basemac.Substring(0, basemac.Length - mac.Length) + mac;
		}

		public static string ToMac(string mac)
		{
			return ToMac(_baseMac, mac);
		}

		public static int FindMac(IList<string> macs, string mac1)
		{
			lock(macs)
			{
				for(int i = 0; i < macs.Count; i++)
				{
					if(MatchMac(mac1, macs[i]))
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// When the shorter string has at least five characters, only that many trailing characters
		/// are compared, so ABCDEF matches 000D6F0000ABCDEF. Shorter inputs are padded; if they
		/// differ, their tails from ix are compared whenever either has '0' just before ix. For
		/// example, 1ABC pads to 000D6F0000001ABC, which has '0' at index 11, so it matches
		/// 0000000000001ABC.
		/// </summary>
		public static bool MatchMac(string mac1, string mac2)
		{
			int ix0 = Math.Min(mac1.Length, mac2.Length);
			if(ix0 >= 5)
			{
				mac1 = mac1.Substring(mac1.Length - ix0);
				mac2 = mac2.Substring(mac2.Length - ix0);
				return mac1 == mac2;
			}
			
			int ix = 16 - Math.Min(mac1.Length, mac2.Length);
			
			if(mac1.Length != 16)
				mac1 = ToMac(mac1);
			if(mac2.Length != 16)	
				mac2 = ToMac(mac2);

			if(mac1 != mac2)
			{
				if(ix > 0)
				{
					if(mac1[ix-1] == '0' || mac2[ix-1] == '0')
						return mac1.Substring(ix) == mac2.Substring(ix);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlike the two-argument overload, this one has no five-character suffix shortcut, and
		/// padding always uses basemac.
		/// </summary>
		public static bool MatchMac(string basemac, string mac1, string mac2)
		{
			int ix = 16 - Math.Min(mac1.Length, mac2.Length);
			
			if(mac1.Length != 16)
				mac1 = ToMac(basemac, mac1);
			if(mac2.Length != 16)	
				mac2 = ToMac(basemac, mac2);

			if(mac1 != mac2)
			{
				if(ix > 0)
				{
					if(mac1[ix-1] == '0' || mac2[ix-1] == '0')
						return mac1.Substring(ix) == mac2.Substring(ix);
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Null returns false. An empty name, or any character other than word characters, space
		/// and the listed punctuation, throws PWException.
		/// </summary>
		public static bool ValidateName(string name)
		{
			if(name == null)
				return false;
			if(name.Length == 0)
				throw new PWException("{Name may not be empty}");
			Regex regexp = new Regex("[^\\w\\x20`\\!@#\\$%\\^&\\*\\(\\)\\-_\\+\\=\\{\\}\\[\\]\\:\\;\\\'\\,\\.\\<\\>\\/\\\\\\?]+");
			Match mt = regexp.Match(name);
			if(mt.Success)
				throw new PWException("{Invalid characters in name {0}}");
			return true;
		}
	}
}
