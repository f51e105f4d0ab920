using System;
using System.Xml.Serialization;
#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements
{
	/// <summary>
	/// A valnelix protocol of the type 'dsmr'.
	/// </summary>
	[Serializable]
	[XmlType("dsmr")]
	[XmlRoot("dsmr")]
	public class Dsmr : Protocol
	{
		/// <summary>
		/// Gets or sets the serial.
		/// </summary>
		[XmlElement("serial")]
		public string Serial { get; set; }
	}
}
