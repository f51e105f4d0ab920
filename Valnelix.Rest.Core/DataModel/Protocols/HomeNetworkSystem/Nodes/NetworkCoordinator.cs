/*
 * Node subtype serialized as network_coordinator that adds a single search_nodes flag, written as
 * a boolean XML element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    [Serializable]
    [XmlRoot("network_coordinator")]
    [XmlType("network_coordinator")]
    public class NetworkCoordinator : Node
    {
        [XmlElement("search_nodes")]
        public bool SearchNodes { get; set; }
    }
}
