#region Usings

using System;
using System.Xml.Serialization;

#endregion

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    /// <summary>
    /// A node in the Valnelix stack.
    /// </summary>
    [XmlRoot("sleeping_end_device"), XmlType("sleeping_end_device"), Serializable]
    public class SleepingEndDevice : Node
    {
    }
}
