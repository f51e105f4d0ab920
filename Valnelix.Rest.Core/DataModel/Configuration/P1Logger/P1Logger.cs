/*
 * Holds the XML model of a p1logger element. Factor and BaudRate are typed properties that the
 * serializer ignores. The serializer reads and writes the string shadow properties _Factor and
 * _BaudRate instead, and these convert between element text and the typed values. Text that cannot
 * be parsed quietly leaves the typed value null or NotSet. Pulse elements sit directly under the
 * root and are collected into Pulses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Configuration.P1Logger {

	[Serializable]
	[XmlType("p1logger")]
	[XmlRoot("p1logger")]
	public class P1Logger {

		[XmlElement("device_mode")]
		public DeviceMode DeviceMode { get; set; }

		[XmlElement("key")]
		public String Key { get; set; }

		[XmlElement("factor")]
		public String _Factor {
			// A null Factor returns null, so the factor element is left out of the output.
			get { return Factor.HasValue ? Factor.Value.ToString(CultureInfo.InvariantCulture) : null; }
			set {
				// Factor is cleared first, so text that is empty or fails to parse, such as "abc",
				// leaves it null rather than keeping an earlier value.
				Factor = default(Double?);
				if(String.IsNullOrEmpty(value)) return;
				var f = 0D;
				// TryParse uses the invariant culture, so "0.5" parses the same on every
				// machine locale.
				if(Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					Factor = f;
			}
		}

		[XmlIgnore]
		public Double? Factor { get; set; }

		[XmlElement("baudrate")]
		public String _BaudRate {
			get {
				// NotSet, and any value without a case here, returns null, so no baudrate element
				// is written.
				switch(BaudRate) {

					case Rest.Core.BaudRate.Auto: return "auto";
					case Rest.Core.BaudRate.Baud300: return "300";
					case Rest.Core.BaudRate.Baud600: return "600";
					case Rest.Core.BaudRate.Baud1200: return "1200";
					case Rest.Core.BaudRate.Baud4800: return "4800";
					case Rest.Core.BaudRate.Baud9600: return "9600";
					case Rest.Core.BaudRate.Baud19200: return "19200";
				}
				return null;
			}
			set {
				// Matching is exact and case-sensitive, so "AUTO" or an unlisted rate such as
				// "2400" ends as NotSet.
				if(String.IsNullOrEmpty(value)) {
					BaudRate = Rest.Core.BaudRate.NotSet;
					return;
				}
				switch(value) {
					case "auto": BaudRate = Rest.Core.BaudRate.Auto; return;
					case "300": BaudRate = Rest.Core.BaudRate.Baud300; return;
					case "600": BaudRate = Rest.Core.BaudRate.Baud600; return;
					case "1200": BaudRate = Rest.Core.BaudRate.Baud1200; return;
					case "4800": BaudRate = Rest.Core.BaudRate.Baud4800; return;
					case "9600": BaudRate = Rest.Core.BaudRate.Baud9600; return;
					case "19200": BaudRate = Rest.Core.BaudRate.Baud19200; return;
				}
				BaudRate = Rest.Core.BaudRate.NotSet;
			}
		}

		[XmlIgnore]
		public BaudRate BaudRate { get; set; }

		/// <summary>
		/// There is no wrapper element, so each pulse element is repeated directly inside p1logger.
		/// </summary>
		[XmlElement("pulse", Type = typeof(Pulse))]
		public List<Pulse> Pulses { get; set; }
	}
}
