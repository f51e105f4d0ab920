/*
 * Node subtype with no members of its own, serialized as a network_router element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    [Serializable()]
    [XmlType("network_router")]
    [XmlRoot("network_router")]
    public class NetworkRouter : Node
    {
    }
}
