/*
 * DomainObject subtype with no added members, serialized as a protocol element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    [Serializable()]
    [XmlType("protocol")]
    [XmlRoot("protocol")]
    public class Protocol : DomainObject
    {
    }
}
