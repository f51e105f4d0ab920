using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
    /// <summary>
    /// A home network of nodes; serialized as "network".
    /// </summary>
    [Serializable()]
    [XmlType("network")]
    [XmlRoot("network")]
    public class Network : HomeNetworkSystem
    {
    }
}
