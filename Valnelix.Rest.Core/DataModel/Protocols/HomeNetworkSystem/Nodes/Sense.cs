#region Usings

using System;
using System.Xml.Serialization;

#endregion

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    /// <summary>
    /// A node in the Valnelix stack.
    /// </summary>
    [XmlRoot("sense"), XmlType("sense"), Serializable]
    public class Sense : SleepingEndDevice
    {
    }
}
