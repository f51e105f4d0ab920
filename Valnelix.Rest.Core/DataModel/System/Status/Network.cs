/*
 * Maps a network status element to host, type and address data. The IP and MAC addresses are kept
 * as raw text for the serializer and parsed on read through ignored companion properties. Empty
 * text reads as null, and a null value is stored as null, which leaves the element out.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.System.Status
{
    [Serializable]
    [XmlType("network")]
    [XmlRoot("network")]
    public class Network
    {
        [XmlElement("hostname")]
        public string Hostname { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("ip_address")]
        public string _IPAddress { get; set; }

        [XmlIgnore]
        public IPAddress IPAddress
        {
            get
            {
                // IPAddress.Parse throws FormatException when the text is not an address.
                if (string.IsNullOrEmpty(_IPAddress)) return null;
                else return IPAddress.Parse(_IPAddress);
            }
            set
            {
                if (value != null) this._IPAddress = value.ToString();
                else this._IPAddress = null;
            }
        }

        [XmlElement("mac_address")]
        public string _MacAddress { get; set; }

        [XmlIgnore]
        public PhysicalAddress MacAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_MacAddress)) return null;
                else
                {
                    // Colons, dashes and spaces are stripped, so six colon-separated hex pairs
                    // become twelve bare hex digits before PhysicalAddress.Parse reads them.
                    string address = _MacAddress.Replace(":", "").Replace("-", "").Replace(" ", "");
                    return PhysicalAddress.Parse(address);
                }
            }
            set
            {
                // PhysicalAddress.ToString writes bare hex digits with no separators, so text
                // written back differs from colon-separated input.
                if (value != null) this._MacAddress = value.ToString();
                else this._MacAddress = null;
            }
        }
    }
}
