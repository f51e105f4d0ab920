/*
 * Models a home-network node for XML serialization. The typed MacAddress and SightedDate
 * properties are ignored by the serializer and act as views over the string properties _MacAddress
 * and _SightedDate, which hold the only stored state: setters convert to text, and getters parse
 * that text again on every read. Type derives a short kind label from the runtime class name, so a
 * subclass gets its label without overriding anything.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using System.Xml.Serialization;
using System.Net.NetworkInformation;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
    /// <summary>
    /// A home-network node, with its MAC address and sighted date stored as strings for XML.
    /// </summary>
    [Serializable()]
    [XmlType("node")]
    [XmlRoot("node")]
    public class Node : HomeNetworkSystem
    {
        [XmlIgnore()]
        public PhysicalAddress MacAddress
        {
            get
            {
                // PhysicalAddress.Parse throws on a malformed stored string rather than returning
                // null.
                if (!string.IsNullOrEmpty(_MacAddress))
                {
                    return PhysicalAddress.Parse(_MacAddress);
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    _MacAddress = null;
                }
                else
                {
                    // PhysicalAddress.ToString writes the hex digits with no separators, a form
                    // that Parse reads back.
                    _MacAddress = value.ToString();
                }
            }
        }

        /// <summary>
        /// Public because XmlSerializer only handles public read/write members; it is the stored
        /// form behind both MacAddress and Name.
        /// </summary>
        [XmlElement("mac_address")]
        public string _MacAddress { get; set; }

        [XmlIgnore()]
        public DateTime? SightedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(_SightedDate))
                {
                    // Parsed with the current culture; the setter writes the round-trip format.
                    return DateTime.Parse(_SightedDate);
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    _SightedDate = null;
                }
                else
                {
                    // The "o" format is ISO 8601 with seven fractional digits, a form that
                    // DateTime.Parse recognises.
                    _SightedDate = value.Value.ToString("o");
                }
            }
        }

        [XmlElement("sighted_date")]
        public string _SightedDate { get; set; }

        [XmlElement("network")]
        public Network Network { get; set; }

        [XmlElement("module")]
        public Module Module { get; set; }

        /// <summary>
        /// The display name is the raw stored MAC string.
        /// </summary>
        [XmlIgnore()]
        public string Name
        {
            get
            {
                return _MacAddress;
            }
        }

       
        /// <summary>
        /// Returned type
        /// </summary>
        [XmlIgnore()]
        public string Type
        {
            get {
                // Name gives the class name without its namespace, so a subclass missing from this
                // list, or renamed, falls through to the "node" default.
                string typeName = GetType().Name;
                switch (typeName)
                {
                    case "MasterController":
                        return "stick";
                    case "NetworkCoordinator":
                        return "circle_plus";
                    case "NetworkRouter":
                        return "circle";
                    case "Scan":
                        return "scan";
                    case "Sense":
                        return "sense";
                    case "Switch":
                        return "switch";
                    default:
                        return "node";
                }
            }
        }

        public override string ToString()
        {
            // MacAddress parses the stored string here, so a malformed _MacAddress makes ToString
            // throw.
            return string.Format("{0}, MacAddress: {1}", GetType(), MacAddress);
        }

    }
}
