/*
 * Holds a device's system state as read from or written to XML under "system": gateway and beacon
 * objects, product, version, kernel, clock, uptime, the wlan0 and eth0 interfaces, mode and time
 * zones. Version, date and time are kept as raw XML text in public underscore-prefixed properties.
 * Typed XmlIgnore properties convert to and from that text on every access.
 */
namespace Valnelix.Rest.Core.DataModel.System
{
    using Valnelix.Rest.Core.DataModel.Clients.Gateways;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Beacons;
    using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces;
    using global::System.Collections.Generic;

    /// <summary>
    /// The <b>system</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("system")]
    [global::System.Xml.Serialization.XmlTypeAttribute("system")]
    public class System
    {
        [global::System.Xml.Serialization.XmlElementAttribute("gateway")]
        public Gateway Gateway { get; set; }

        [global::System.Xml.Serialization.XmlElementAttribute("beacon")]
        public Beacon Beacon { get; set; }

        [global::System.Xml.Serialization.XmlElement("product")]
        public string Product { get; set; }

        /// <summary>
        /// The serialized text behind Version; it stays public because XmlSerializer only reads and
        /// writes public members.
        /// </summary>
        [global::System.Xml.Serialization.XmlElement("version")]
        public string _Version { get; set; }
        [global::System.Xml.Serialization.XmlIgnore()]
        public global::System.Version Version { get { if (string.IsNullOrEmpty(_Version)) { return null; } return new global::System.Version(_Version); } set { if (value == null) { _Version = null; } else { _Version = value.ToString(value.Build < 0 ? 2 : 3); } } }

        [global::System.Xml.Serialization.XmlElement("kernel")]
        public string Kernel { get; set; }

        [global::System.Xml.Serialization.XmlElementAttribute("date")]
        public string _Date { get; set; }
        /// <summary>
        /// Parsed with the current culture, so the same text can read differently on machines with
        /// other regional settings; written as round-trip ISO 8601 text, which reads alike on all.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore()]
        public global::System.DateTime? Date { get { if (!string.IsNullOrEmpty(_Date)) { return global::System.DateTime.Parse(_Date); } return null; } set { if (value == null) { _Date = null; } else { _Date = value.Value.ToString("o"); } } }

        [global::System.Xml.Serialization.XmlElement("time")]
        public string _Time { get; set; }
        /// <summary>
        /// Parsed with the current culture like Date. Unlike Date, the setter also writes with the
        /// current culture's default DateTime format, so the stored text depends on the machine
        /// that wrote it.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore()]
        public global::System.DateTime? Time { get { if (!string.IsNullOrEmpty(_Time)) { return global::System.DateTime.Parse(_Time); } return null; } set { if (value == null) { _Time = null; } else { _Time = value.ToString(); } } }

        [global::System.Xml.Serialization.XmlElement("uptime")]
        public string Uptime { get; set; }

        [global::System.Xml.Serialization.XmlElement("wlan0")]
        public WirelessLan WirelessLan { get; set; }

        [global::System.Xml.Serialization.XmlElement("eth0")]
        public Ethernet Ethernet { get; set; }

        [global::System.Xml.Serialization.XmlElement("mode")]
        public DeviceMode Mode { get; set; }

        [global::System.Xml.Serialization.XmlElement("timezone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// Each entry is written as a "timezone" element inside a "timezones" wrapper; the single
        /// TimeZone above is a separate element directly under "system".
        /// </summary>
        [global::System.Xml.Serialization.XmlArray("timezones")]
        [global::System.Xml.Serialization.XmlArrayItem("timezone")]
        public List<string> TimeZones { get; set; }
    }
}
