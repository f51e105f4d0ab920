using System;
using System.Xml.Serialization;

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
