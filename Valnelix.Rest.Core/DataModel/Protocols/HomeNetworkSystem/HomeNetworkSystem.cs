/*
 * Protocol subtype with no members of its own, serialized as an hns element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
    [Serializable()]
    [XmlType("hns")]
    [XmlRoot("hns")]
    public class HomeNetworkSystem : Protocol
    {
    }
}
