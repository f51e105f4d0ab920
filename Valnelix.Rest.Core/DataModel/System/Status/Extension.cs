/*
 * Models an extension's status element. Each XML value is kept as the raw string that gets
 * serialized, and typed wrappers that the serializer skips sit on top of it. The wrappers parse
 * the string on every read and write back into it, so setting one changes what is serialized.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.System.Status
{
	[Serializable]
	[XmlType("extension")]
	[XmlRoot("extension")]
	public class Extension
	{
		[XmlElement("version")]
		public string _Version { get; set; }

		[XmlIgnore]
		public Version Version
		{
			get
			{
				if (string.IsNullOrEmpty(_Version)) { return null; }
				// The Version constructor throws if the helper's result is not a valid dotted
				// version string.
				return new Version(_Version.ExtractVersionNumber());
			}
			set
			{
				if (value == null)
				{
					_Version = null;
				}
				else
				{
					// Writes two parts when Build is unset (-1), as in 1.2, and three otherwise,
					// as in 1.2.3. Any Revision is dropped.
					_Version = value.ToString(value.Build < 0 ? 2 : 3);
				}
			}
		}

		[XmlElement("release")]
		public string Release { get; set; }

		[XmlElement("features")]
		public string _Features { get; set; }

		[XmlIgnore]
		public string[] Features
		{
			get
			{
				if (string.IsNullOrEmpty(_Features)) { return null; }
				// Trims the outer spaces, then splits on single spaces, so two adjacent spaces
				// yield an empty entry.
				return _Features.Trim().Split(' ');
			}
			set
			{
				_Features = (value == null ? null : string.Join(" ", value));
			}
		}


		[XmlElement("flags")]
		public string _Flags { get; set; }

		[XmlElement("counters")]
		public string _Counters { get; set; }

		[XmlIgnore]
		public int[] Counters
		{
			get
			{
				if (_Counters == null) { return null; }
				// A trailing comma is appended before the string is handed to the helper for
				// parsing.
				return (_Counters + ",").StringToIntArray();
			}
			set
			{
				_Counters = value.IntArrayToString();
			}
		}

		[XmlElement("lns")]
		public string _Lines { get; set; }

		[XmlElement("rtc")]
		public string _RealTimeClock { get; set; }

		[XmlIgnore]
		public DateTime? RealTimeClock
		{
			get
			{
				if (!string.IsNullOrEmpty(_RealTimeClock))
				{
					return _RealTimeClock.UtcToDateTime();
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value == null)
				{
					_RealTimeClock = null;
				}
				else
				{
					// Written in the current culture's default DateTime format, unlike LocalClock,
					// which uses the round-trip format.
					_RealTimeClock = value.ToString();
				}
			}
		}

		[XmlElement("loc")]
		public string _LocalClock { get; set; }

		[XmlIgnore]
		public DateTime? LocalClock
		{
			get
			{
				if (!string.IsNullOrEmpty(_LocalClock))
				{
					// Parsed with the current culture, so text in another format can throw
					// FormatException.
					return DateTime.Parse(_LocalClock);
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value == null)
				{
					_LocalClock = null;
				}
				else
				{
					// Uses the round-trip o format, which does not depend on the culture.
					_LocalClock = value.Value.ToString("o");
				}
			}
		}

		[XmlElement("sync")]
		public string _Sync { get; set; }
	}
}
