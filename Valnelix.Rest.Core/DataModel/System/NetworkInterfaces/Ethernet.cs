#region Usings

using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Configuration.Wifi;
using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces.WirelessProperties;

#endregion

namespace Valnelix.Rest.Core.DataModel.System.NetworkInterfaces
{
    /// <summary>
    /// Represents a Ethernet interface.
    /// </summary>
    [Serializable, XmlRoot("eth"), XmlType("eth")]
    public class Ethernet : NetworkInterface
    {
    }
}
