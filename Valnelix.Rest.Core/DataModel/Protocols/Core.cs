/*
 * A Protocol subtype serialized as a core element, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    [Serializable, XmlRoot("core"), XmlType("core")]
    public class Core : Protocol
    {
    }
}
