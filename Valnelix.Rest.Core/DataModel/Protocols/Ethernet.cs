/*
 * Adds a MAC address to Protocol for XML. The address is kept in the serialized _MacAddress string
 * and exposed as a PhysicalAddress through MacAddress.
 */
using System;
using System.Xml.Serialization;
using System.Net.NetworkInformation;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("ethernet")]
    [XmlType("ethernet")]
    public class Ethernet : Protocol
    {

        #region XmlElement

        [XmlIgnore()]
        public PhysicalAddress MacAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(_MacAddress))
                {
                    // Each read parses the string again and returns a new instance. A string that
                    // PhysicalAddress cannot parse raises FormatException.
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
                    // The address is stored in ToString's form, hex digits without separators,
                    // which Parse reads back.
                    _MacAddress = value.ToString();
                }
            }
        }

        [XmlElement("mac_address")]
        public string _MacAddress { get; set; }


        #endregion XmlElement

    }
}
