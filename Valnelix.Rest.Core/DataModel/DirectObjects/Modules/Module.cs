/*
 * Describes a hardware module by its vendor, model, versions, logs and protocols, read and written
 * by XmlSerializer as a module element. The firmware version travels as text in _FirmwareVersion,
 * and FirmwareVersion converts it to and from a nullable DateTime. The log lists and the protocol
 * list map child element names to concrete types. Name, Selected and Image are ignored by the
 * serializer and exist only on the object.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Modules
{
    using global::System;

    using global::System.Xml.Serialization;
    using DirectObjects;
    using DataModel.Logs.CumulativeLogs;
    using DataModel.Logs.IntervalLogs;
    using DataModel.Logs.PointLogs;
    using Protocols;
    using Protocols.DutchSmartMeterRequirements;
    using Protocols.HomeNetworkSystem;
    using Protocols.HomeNetworkSystem.Nodes;
    using global::System.Drawing;


    [Serializable]
    [XmlRoot("module")]
    [XmlType("module")]
    public class Module : DirectObject
    {
        [XmlElement("vendor_name")]
        public string VendorName { get; set; }

        [XmlElement("vendor_model")]
        public string VendorModel { get; set; }

        [XmlElement("hardware_version")]
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Raw XML text of the firmware version; the serializer fills it, and FirmwareVersion
        /// parses it again on every read.
        /// </summary>
        [XmlElement("firmware_version")]
        public string _FirmwareVersion { get; set; }
        [XmlIgnore]
        public DateTime? FirmwareVersion
        {
            get
            {
                // Empty or missing text gives null; text that DateTime.Parse cannot read makes
                // each get throw FormatException.
                if (!String.IsNullOrEmpty(_FirmwareVersion))
                    return DateTime.Parse(_FirmwareVersion);

                return null;
            }
            set
            {
                // Setting null clears the raw text, so XmlSerializer leaves the firmware_version
                // element out when writing.
                if (value == null)
                {
                    _FirmwareVersion = null;
                    return;
                }

                // Round-trip ISO 8601 text, like the other dates, which DateTime.Parse reads under
                // any culture.
                _FirmwareVersion = value.Value.ToString("o");
            }
        }

        #region Logs

        [XmlArray("cumulative_logs")]
        [XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
        public CumulativeLogCollection CumulativeLogs { get; set; }

        [XmlArray("interval_logs")]
        [XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
        public IntervalLogCollection IntervalLogs { get; set; }

        [XmlArray("point_logs")]
        [XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
        public PointLogCollection PointLogs { get; set; }

        #endregion Logs

        #region Protocol

        /// <summary>
        /// The element name picks the Protocol subtype on read, and the runtime type picks the name
        /// on write; for example, a dsmr_gas child becomes Dsmr_Gas and a dsmrgas child becomes
        /// DsmrGas. An item whose type is not listed here cannot be written, and a child with an
        /// unlisted name is skipped on read.
        /// </summary>
        [XmlArray("protocols")]
        [XmlArrayItem(ElementName = "protocol", Type = typeof(Protocol))]
        [XmlArrayItem(ElementName = "dsmr", Type = typeof(Dsmr))]
        [XmlArrayItem(ElementName = "dsmrgas", Type = typeof(DsmrGas))]
        [XmlArrayItem(ElementName = "dsmr_gas", Type = typeof(Dsmr_Gas))]
        [XmlArrayItem(ElementName = "dsmrmain", Type = typeof(DsmrMain))]
        [XmlArrayItem(ElementName = "dsmr_main", Type = typeof(Dsmr_Main))]
        [XmlArrayItem(ElementName = "s0", Type = typeof(S0))]
        [XmlArrayItem(ElementName = "s0electricity", Type = typeof(S0Electricity))]
        [XmlArrayItem(ElementName = "s0water", Type = typeof(S0Water))]
        [XmlArrayItem(ElementName = "s0gas", Type = typeof(S0Gas))]
        [XmlArrayItem(ElementName = "p1", Type = typeof(P1))]
        [XmlArrayItem(ElementName = "p0", Type = typeof(P0))]
        [XmlArrayItem(ElementName = "portal", Type = typeof(Protocols.Portal))]
        [XmlArrayItem(ElementName = "ethernet", Type = typeof(Ethernet))]
        [XmlArrayItem(ElementName = "network", Type = typeof(Network))]
        [XmlArrayItem(ElementName = "core", Type = typeof(Core))]
        [XmlArrayItem(ElementName = "network_router", Type = typeof(NetworkRouter))]
        [XmlArrayItem(ElementName = "sleeping_end_device", Type = typeof(SleepingEndDevice))]
        [XmlArrayItem(ElementName = "network_coordinator", Type = typeof(NetworkCoordinator))]
        [XmlArrayItem(ElementName = "node", Type = typeof(Node))]
        [XmlArrayItem(ElementName = "master_controller", Type = typeof(MasterController))]
        public ProtocolCollection Protocols { get; set; }

        #endregion Protocol

        [XmlIgnore]
        public override string Name
        {
            // Null vendor or model text becomes empty, so VendorName V with no model gives "V "
            // with a trailing space.
            get { return String.Format("{0} {1}", VendorName ?? "", VendorModel ?? ""); }
        }

        [XmlIgnore]
        public bool Selected { get; set; }

        [XmlIgnore]
        public Image Image { get; set; }

        public override string ToString()
        {
            // Null vendor and model show as <not set>; CreatedDate is inherited from DirectObject.
            return String.Format("Vendor: {0}, Model: {1}, Created: {2}", VendorName ?? "<not set>", VendorModel ?? "<not set>", CreatedDate);
        }

    }
}
