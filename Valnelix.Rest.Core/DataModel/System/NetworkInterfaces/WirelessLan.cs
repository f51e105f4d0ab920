#region Usings

using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Configuration.Wifi;
using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces.WirelessProperties;

#endregion

namespace Valnelix.Rest.Core.DataModel.System.NetworkInterfaces
{
    /// <summary>
    /// Represents a wireless LAN interface.
    /// </summary>
    [Serializable, XmlRoot("wlan"), XmlType("wlan")]
    public class WirelessLan : NetworkInterface
    {
        #region Properties

        /// <summary>
        /// Gets or sets the encryption.
        /// </summary>
        /// <value>
        /// The encryption.
        /// </value>
        [XmlElement("encryption")]
        public WifiEncryptionMethod Encryption { get; set; }

        /// <summary>
        /// Gets the access point mac address.
        /// </summary>
        /// <value>
        /// The access point mac address.
        /// </value>
        [XmlIgnore]
        public PhysicalAddress AccessPointMacAddress
        {
            // Colons, dashes and spaces are stripped before parsing, e.g. "00:1A:2B:3C:4D:5E"
            // becomes "001A2B3C4D5E"; an empty value gives PhysicalAddress.None, while text that
            // still is not hex digits throws FormatException.
            get { return string.IsNullOrEmpty(_AccessPointMacAddress) ? PhysicalAddress.None : PhysicalAddress.Parse(_AccessPointMacAddress.Replace(":", "").Replace("-", "").Replace(" ", "")); }

            // None is stored as null so the element is omitted; other addresses are written as
            // bare hex with no separators, not in the received format.
            set { _AccessPointMacAddress = value == PhysicalAddress.None? null : value.ToString(); }
        }

        /// <summary>
        /// The xml string for AccessPointMacAddress.
        /// </summary>
        [XmlElement("access_point_mac")]
        public String _AccessPointMacAddress { get; set; }

        /// <summary>
        /// The xml string for Standards.
        /// </summary>
        [XmlElement("ieee")]
        public String _Standards { get; set; }

        /// <summary>
        /// Gets or sets the SSID.
        /// </summary>
        /// <value>
        /// The SSID.
        /// </value>
        [XmlElement("ssid")]
        public String Ssid { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        [XmlElement("mode")]
        public WirelessMode Mode { get; set; }

        /// <summary>
        /// The xml string for LinkQuality.
        /// </summary>
        [XmlElement("link_quality")]
        public String _LinkQuality { get; set; }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>
        /// The frequency.
        /// </value>
        [XmlElement("frequency")]
        public Frequency Frequency { get; set; }

        /// <summary>
        /// Gets or sets the signal strength.
        /// </summary>
        /// <value>
        /// The signal strength.
        /// </value>
        [XmlElement("signal_strength")]
        public SignalStrength SignalStrength { get; set; }

        /// <summary>
        /// Gets or sets the access points.
        /// </summary>
        /// <value>
        /// The access points.
        /// </value>
        [XmlArray("access_point_list"), XmlArrayItem("access_point", typeof(AccessPoint))]
        public AccessPointCollection AccessPoints { get; set; }

        #endregion
    }
}
