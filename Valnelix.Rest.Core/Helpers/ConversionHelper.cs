/*
 * Converts between XML byte data and model objects, and between several text formats and .NET
 * values. Incoming bytes are wrapped in a MemoryStream and passed to XmlSerializationHelper, and
 * the result is cast to the model type. ObjectToData goes the other way through
 * RemoveRestContainer. Most of the text helpers answer null, 0 or a minimum date for null, empty
 * or unreadable input instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using GroupCollection = Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups.GroupCollection;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;

namespace Valnelix.Rest.Core.Helpers
{
    public static class ConversionHelper
    {
        /// <summary>
        /// Each DataTo* method has the same shape: the stream lives only for the deserialize call.
        /// The cast throws InvalidCastException if the helper returns an object of another type,
        /// while a null result passes through as null.
        /// </summary>
        public static Error DataToError(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (Error)XmlSerializationHelper.DeserializeObject(stream, typeof(Error));
            }
        }

        public static ApplianceCollection DataToAppliances(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (ApplianceCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ApplianceCollection));
            }
        }

        public static GroupCollection DataToGroups(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (GroupCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(GroupCollection));
            }
        }

        public static LocationCollection DataToLocations(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (LocationCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(LocationCollection));
            }
        }

        public static ModuleCollection DataToModules(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (ModuleCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ModuleCollection));
            }
        }

        public static Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.NetworkCollection DataToNetworks(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.NetworkCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.NetworkCollection));
            }
        }

        public static Valnelix.Rest.Core.DataModel.Services.Actuators.Relay DataToRelay(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (Valnelix.Rest.Core.DataModel.Services.Actuators.Relay)XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.Services.Actuators.Relay));
            }
        }

        public static TelegramCollection DataToTelegrams(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (TelegramCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(TelegramCollection));
            }
        }

        public static ProjectCollection DataToProjects(byte[] data)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return (ProjectCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ProjectCollection));
            }
        }

        public static object DataToObject(byte[] data, Type type)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(data))
            {
                return XmlSerializationHelper.DeserializeObject(stream, type);
            }
        }

        /// <summary>
        /// A null object gives null, not an empty array. Otherwise the array is sized to the Length
        /// of the stream that RemoveRestContainer returns.
        /// </summary>
        public static byte[] ObjectToData(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            using (System.IO.Stream dataStream = new System.IO.MemoryStream())
            {
                XmlSerializationHelper.SerializeObject(dataStream, obj);
                dataStream.Flush();
                // Writing leaves the position at the end, so the stream is rewound before
                // RemoveRestContainer receives it.
                dataStream.Seek(0, System.IO.SeekOrigin.Begin);
                System.IO.Stream temp = XmlSerializationHelper.RemoveRestContainer(dataStream);
                byte[] restStream = new byte[temp.Length];
                temp.Read(restStream, 0, restStream.Length);
                return restStream;
            }
        }

        /// <summary>
        /// Reads the first three runs of digits as degrees, minutes and seconds and adds them as
        /// decimal degrees; null, empty or fewer than three runs gives 0. Example: 52° 5' 30" gives
        /// 52 + 5/60 + 30/3600 = 52.0917. A minus sign is not part of a run, so the result is never
        /// negative.
        /// </summary>
        public static double GeoStringToDouble(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            MatchCollection matches = Regex.Matches(str, "[0-9]+");
            if (matches == null || matches.Count < 3)
            {
                return 0;
            }
            double x = Convert.ToDouble(matches[0].Value);
            double y = Convert.ToDouble(matches[1].Value);
            double z = Convert.ToDouble(matches[2].Value);
            return x + y / 60 + z / 3600;
        }

        /// <summary>
        /// Degrees keep their sign through Math.Truncate, while minutes and seconds come from the
        /// absolute remainder. Example: 52.091667 gives 187530 total seconds and 52 degrees,
        /// leaving a remainder of 330 seconds, which is 5 minutes and 30 seconds, so 52° 5' 30".
        /// Likewise -4.5 gives -4° 30' 0".
        /// </summary>
        public static string DoubleToGeoString(double coords)
        {
            double totalSeconds = coords * 3600;
            double degrees = totalSeconds / 3600;
            totalSeconds = Math.Abs(totalSeconds % 3600);
            double minutes = totalSeconds / 60;
            totalSeconds %= 60;
            return string.Format("{0}° {1}' {2}\"", Math.Truncate(degrees), Math.Floor(minutes), Math.Round(totalSeconds));
        }

        /// <summary>
        /// Removes every character that is not a hexadecimal digit and keeps the case of the
        /// letters, so 0x1F-a becomes 01Fa.
        /// </summary>
        public static string ExtractHexNumbers(string str)
        {
            if (str == null)
            {
                return null;
            }
            return Regex.Replace(str, "[^a-fA-F0-9]", "");
        }

        /// <summary>
        /// Keeps only the part before the first dash, then strips everything but digits and dots
        /// and collapses a double dot. Example: FW 2.10.3-rc1 becomes FW 2.10.3 and then 2.10.3.
        /// </summary>
        public static string ExtractVersionNumber(this string str)
        {
            if (str == null)
            {
                return null;
            }
            //remove anything after the dash
            str = str.Split('-')[0];
            //1X.34.5 1.34.5 (modbus/smips)
            str = Regex.Replace(str, "[^0-9.-]", "");
            str = str.Replace("-", ".");
            //Remove incorrect separators
            str = str.Replace("..", ".");
            return str;
        }

        /// <summary>
        /// Non-hex characters are removed first, so separators such as spaces or colons are
        /// accepted: 0A ff becomes 0Aff, giving the bytes 0x0A and 0xFF. An odd digit count after
        /// filtering gives null, and a string with no hex digits gives an empty array.
        /// </summary>
        public static byte[] StringToByteArray(string str)
        {
            if (str == null)
            {
                return null;
            }
            //make sure the string only contains hex numbers
            str = ExtractHexNumbers(str);
            //make sure the number of characters is divisible by 2
            if (str.Length % 2 != 0)
            {
                return null;
            }
            byte[] data = new byte[str.Length / 2];
            for (int i = 0; i < str.Length / 2; i++)
            {
                string part = str.Substring(i * 2, 2);
                data[i] = Byte.Parse(part, System.Globalization.NumberStyles.HexNumber);
            }
            return data;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, separated by single spaces with no trailing
        /// space, so 0x0A and 0xFF become 0A FF, which StringToByteArray reads back. Null and empty
        /// arrays both give null.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            string result = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                result += bytes[i].ToString("X2");
                if (i < bytes.Length - 1)
                {
                    result += " ";
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on commas and parses each part. A part that fails to parse becomes 0 rather than
        /// failing the whole string, so 1,2,x gives 1, 2 and 0. Null or empty input gives null.
        /// </summary>
        public static int[] StringToIntArray(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            string[] strs = str.Split(',');
            int[] nums = new int[strs.Length];
            for (int i = 0; i < nums.Length; i++)
            {
                if (!int.TryParse(strs[i], out nums[i]))
                {
                    nums[i] = 0;
                }
            }
            return nums;
        }

        /// <summary>
        /// Joins with commas and no spaces, the form StringToIntArray splits; an empty array gives
        /// an empty string.
        /// </summary>
        public static string IntArrayToString(this int[] nums)
        {
            if (nums == null)
            {
                return null;
            }
            string[] strs = new string[nums.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                strs[i] = nums[i].ToString();
            }
            return string.Join(",", strs);
        }

        /// <summary>
        /// Each byte becomes two hex digits plus a space, the last byte included, and the text is
        /// padded to width. PadRight never shortens, so longer output is kept whole. Example: 0x0A
        /// and 0x1B with width 8 give 0A 1B followed by three spaces.
        /// </summary>
        public static string Hexify(byte[] data, int width)
        {
            if (data == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sb.AppendFormat("{0:X2} ", data[i]);
            }
            return sb.ToString().ToUpper().PadRight(width, ' ');
        }

        /// <summary>
        /// Reads the first twelve characters as two-digit year, month, day, hour, minute and
        /// second. The current culture's calendar widens the year, the values are treated as UTC,
        /// and the result is returned in local time. A string that does not match
        /// RegexHelper.Timestamp gives DateTime.MinValue.
        /// </summary>
        public static DateTime TimestampToDate(string timestamp)
        {
            if (!RegexHelper.Timestamp.IsMatch(timestamp))
            {
                return DateTime.MinValue;
            }
            int year = Convert.ToInt32(timestamp.Substring(0, 2));
            int month = Convert.ToInt32(timestamp.Substring(2, 2));
            int day = Convert.ToInt32(timestamp.Substring(4, 2));
            int hour = Convert.ToInt32(timestamp.Substring(6, 2));
            int min = Convert.ToInt32(timestamp.Substring(8, 2));
            int sec = Convert.ToInt32(timestamp.Substring(10, 2));
            year = Thread.CurrentThread.CurrentCulture.Calendar.ToFourDigitYear(year);
            DateTime tsDate = new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);
            return tsDate.ToLocalTime();   
        }

        /// <summary>
        /// Replaces the CET and CEST abbreviations with numeric offsets so the zzz specifier can
        /// read them, then parses the exact layout in the invariant culture. Any failure, including
        /// a null string, is caught and gives null.
        /// </summary>
        public static DateTime? Rfc1123ToDateTime(string str)
        {
            try
            {
                //Fix for a bug
                str = str.Replace("CET", "+01:00");
                str = str.Replace("CEST", "+02:00");

                return DateTime.ParseExact(str, "ddd MMM dd HH:mm:ss yyyy zzz", CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// The same abbreviation replacement runs first, and a null string stops there with null.
        /// Parsing then tries the current culture's general parser and two exact UTC layouts, with
        /// and without milliseconds. When none succeeds, dt holds DateTime.MinValue and that value
        /// is returned.
        /// </summary>
        public static DateTime? Iso8601ToDateTime(string str)
        {
            try
            {
                //Fix for a bug
                str = str.Replace("CET", "+01:00");
                str = str.Replace("CEST", "+02:00");
            }
            catch 
            {
                return null;
            }
            DateTime dt;
            if (DateTime.TryParse(str, out dt))
            {
                return dt;
            }
            if (DateTime.TryParseExact(str, "yyyy-MM-dd\\THH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
            {
                return dt;
            }
            if (DateTime.TryParseExact(str, "yyyy-MM-dd\\THH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
            {
                return dt;
            }
            return dt;
        }

        /// <summary>
        /// Rewrites each " UTC" marker as +00:00 so the parser sees an offset, then parses with the
        /// invariant culture and converts to UTC. Null, empty or unparsable input gives null.
        /// </summary>
        public static DateTime? UtcToDateTime(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            try
            {
                str = str.Replace(" UTC", "+00:00");
                return DateTime.Parse(str, CultureInfo.InvariantCulture).ToUniversalTime();
            }
            catch 
            {
            }
            return null;
        }

        /// <summary>
        /// Adds 113 and clamps to 0..100: -113 dBm or lower gives 0, -60 gives 53, and -13 or
        /// higher gives 100.
        /// </summary>
        public static int ConvertDbmToPct(int dbm)
        {
            int pct = dbm + 113;
            if (pct < 0)
            {
                pct = 0;
            }
            if (pct > 100)
            {
                pct = 100;
            }
            return pct;
        }

        /// <summary>
        /// The zzz offset follows the value's Kind, so a UTC value is written with +00:00 and a
        /// local or unspecified one with the machine's local offset.
        /// </summary>
        public static string ISODateStringTZ(DateTime dt)
        {
            return dt.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        public static string ISODateString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string UrlEncode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }

        public static string UrlDecode(string str)
        {
            return HttpUtility.UrlDecode(str);
        }

        /// <summary>
        /// Rows may arrive joined on one line, so line breaks are put back before each row label.
        /// The first Mem: row whose next five columns all parse supplies Total, Used, Free, Shared
        /// and Buffers, in that order. Example: Mem: 1000 600 400 0 50 gives Total 1000, Used 600,
        /// Free 400, Shared 0 and Buffers 50. Otherwise the result is null.
        /// </summary>
        public static GatewayMemory StringToMemory(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            //create two lines out of one mashed up row
            str = str.Replace(" Mem:", "\r\nMem:");
            str = str.Replace(" -/+ buffers:", "\r\n-/+ buffers:");
            str = str.Replace(" Swap:", "\r\nSwap:");

            string[] rows = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (rows == null)
            {
                return null;
            }
            foreach (string row in rows)
            {
                string[] cols = row.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cols == null || cols.Length <= 0 || cols[0] != "Mem:")
                {
                    continue;
                }
                int total = 0;
                int used = 0;
                int free = 0;
                int shared = 0;
                int buffers = 0;
                //process the row
                if (int.TryParse(cols[1], out total) && 
                    int.TryParse(cols[2], out used) &&
                    int.TryParse(cols[3], out free) &&
                    int.TryParse(cols[4], out shared) &&
                    int.TryParse(cols[5], out buffers))
                {
                    return new GatewayMemory()
                    {
                        Total = total,
                        Used = used,
                        Free = free,
                        Shared = shared,
                        Buffers = buffers
                    };
                }
            }
            return null;
        }
    }
}
