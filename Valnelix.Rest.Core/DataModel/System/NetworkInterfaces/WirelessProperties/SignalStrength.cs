/*
 * Models a signal strength read from XML, with the integer as element text and the unit as an
 * attribute. ToString gives the value, a space, then the unit.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.System.NetworkInterfaces.WirelessProperties {

	[Serializable]
	[XmlType("signal_strength")]
	[XmlRoot("signal_strength")]
	public class SignalStrength {

		[XmlAttribute("unit")]
		public SignalUnit Unit { get; set; }

		[XmlText]
		public Int32 Value { get; set; }

		public override String ToString() {
			return String.Format("{0} {1}", Value, Unit);
		}
	}
}
