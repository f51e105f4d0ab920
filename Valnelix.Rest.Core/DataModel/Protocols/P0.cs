/*
 * Models a p0 protocol element, adding a serial child to the Protocol base.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols {
	[Serializable]
	[XmlRoot("p0")]
	[XmlType("p0")]
	public class P0 : Protocol {

		[XmlElement("serial")]
		public String Serial { get;set; }
	}
}
