/*
 * Holds a Wi-Fi signal reading, serialized as element text with its unit in an attribute.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi
{
	[Serializable]
	[XmlRoot("wifi_signal_strength")]
	[XmlType("wifi_signal_strength")]
	public class WifiSignalStrength
	{
		[XmlAttribute("unit")]
		public SignalUnit Unit { get; set; }

		[XmlText]
		public int Value { get; set; }

		public override string ToString()
		{
			// Prints the number, a space, then the unit's own text.
			return string.Format("{0} {1}", Value, Unit);
		}
	}
}
