/*
 * Maps a p1 protocol element, adding only a serial text element to Protocol.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    [Serializable]
    [XmlRoot("p1")]
    [XmlType("p1")]
    public class P1 : Protocol
    {
        [XmlElement("serial")]
        public string Serial { get; set; }
    }
}
