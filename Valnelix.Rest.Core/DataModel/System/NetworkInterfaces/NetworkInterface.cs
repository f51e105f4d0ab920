#region Usings

using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Configuration.Wifi;
using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces.WirelessProperties;

#endregion

namespace Valnelix.Rest.Core.DataModel.System.NetworkInterfaces
{
    /// <summary>
    /// Represents a NetworkInterface.
    /// </summary>
    [Serializable, XmlRoot("network_interface"), XmlType("network_interface")]
    public class NetworkInterface
    {
        #region Properties

        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        /// <value>
        /// The MAC address.
        /// </value>
        [XmlElement("mac")]
        public String _MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the IP.
        /// </summary>
        /// <value>
        /// The IP.
        /// </value>
        [XmlElement("ip")]
        public String _Ip { get; set; }

        /// <summary>
        /// Gets or sets the broadcast.
        /// </summary>
        /// <value>
        /// The broadcast.
        /// </value>
        [XmlElement("bcast")]
        public String _Broadcast { get; set; }

        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        /// <value>
        /// The mask.
        /// </value>
        [XmlElement("mask")]
        public String _SubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        [XmlElement("proto")]
        public String _Protocol { get; set; }

        /// <summary>
        /// Gets or sets the gateway.
        /// </summary>
        /// <value>
        /// The gateway.
        /// </value>
        [XmlElement("gateway")]
        public String _DefaultGateway { get; set; }

        #endregion
    }
}
