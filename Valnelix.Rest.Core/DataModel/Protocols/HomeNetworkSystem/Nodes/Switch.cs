using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    /// <summary>
    /// </summary>
    [Serializable()]
    [XmlType("switch")]
    [XmlRoot("switch")]
    public class Switch : SleepingEndDevice
    {
    }
}
