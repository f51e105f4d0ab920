using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces;

namespace Valnelix.Rest.Core.DataModel.Configuration.Network
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("wifi")]
    [XmlType("wifi")]
    public class Wifi : NetworkInterface
    {
    }
}
