/*
 * List of Protocol items that XmlSerializer reads and writes under the element name protocol.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    [Serializable]
    [XmlRoot("protocol")]
    [XmlType("protocol")]
    public class ProtocolCollection : List<Protocol>
    {
    }
}
