using System;
using System.Xml;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.System.NetworkInterfaces.WirelessProperties
{
	/// <summary>
	/// Frequency.
	/// </summary>
	[Serializable]
	[XmlRoot("frequency")]
	[XmlType("frequency")]
    public class Frequency
	{

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        [XmlAttribute("unit")]
        public String _Unit { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [XmlText()]
        public Decimal Value { get; set; }
	}
}
