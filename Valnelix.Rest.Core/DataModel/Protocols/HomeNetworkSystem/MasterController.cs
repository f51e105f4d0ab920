/*
 * Node subtype with no members of its own, serialized as a master_controller element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
    [Serializable()]
    [XmlRoot("master_controller")]
    [XmlType("master_controller")]
    public class MasterController : Node
    {
    }
}
