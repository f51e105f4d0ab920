/*
 * Maps beacon XML elements, singly or as a list, to objects. Most typed values are kept as raw
 * text in underscore-prefixed properties, which the serializer reads and writes. Ignored companion
 * properties parse that text on read and format it on write. Timestamps are read through
 * ConversionHelper.Iso8601ToDateTime and written as UTC text ending in Z. Versions are written
 * with two or three parts, and empty address text falls back to IPAddress.Any.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;
using System.Net;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Beacons
{
    [Serializable]
    [XmlRoot("beacons")]
    [XmlType("beacons")]
    public class BeaconCollection : List<Beacon>
    {
    }

    [Serializable]
    [XmlRoot("beacon")]
    [XmlType("beacon")]
    public class Beacon
    {
        #region Properties

        [XmlElement("server_timestamp", IsNullable = true)]
        public string _ServerTimeStamp { get; set; }

        /// <summary>
        /// Port has no backing text and is marked XmlIgnore, so it is never read from or written to
        /// the XML and is only set in code.
        /// </summary>
        [XmlIgnore]
        public int Port { get; set; }

        [XmlIgnore]
        public DateTime ServerTimeStamp
        {
            get
            {
                // Missing or empty text reads as DateTime.MinValue rather than null, so callers
                // test against MinValue.
                if (string.IsNullOrEmpty(_ServerTimeStamp)) return DateTime.MinValue;
                else
                {
                    DateTime? timestamp = ConversionHelper.Iso8601ToDateTime(_ServerTimeStamp);
                    // Text the helper cannot turn into a date also gives MinValue, so a malformed
                    // timestamp reads the same as an absent one.
                    if (!timestamp.HasValue) return DateTime.MinValue;
                    else return timestamp.Value;
                }
            }
            // The format puts a literal Z after the time, so a local time is converted to UTC
            // first.
            set { _ServerTimeStamp = (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).ToString("yyyy-MM-dd\\THH:mm:ss\\Z", CultureInfo.InvariantCulture); }
        }

        [XmlElement("product")]
        public ProductType Product { get; set; }

        [XmlElement("version")]
        public string _Version { get; set; }

        [XmlIgnore]
        public Version Version
        {
            get
            {
                if (string.IsNullOrEmpty(_Version)) return null;
                else return new Version(ConversionHelper.ExtractVersionNumber(_Version));
            }
            set
            {
                if (value == null) _Version = null;
                else _Version = value.ToString(value.Build < 0 ? 2 : 3);
            }
        }

        [XmlElement("lan_ip")]
        public string _LanIP { get; set; }

        [XmlIgnore]
        public IPAddress LanIP
        {
            get
            {
                // Empty text maps to IPAddress.Any, not null. IPAddress.Parse throws
                // FormatException on text that is not an address.
                if (string.IsNullOrEmpty(_LanIP)) return IPAddress.Any;
                else return IPAddress.Parse(_LanIP);
            }
            // Calling ToString on a null value throws, so this setter needs a non-null address.
            set { _LanIP = value.ToString(); }
        }

        [XmlElement("wifi_ip")]
        public string _WifiIP { get; set; }

        [XmlIgnore]
        public IPAddress WifiIP
        {
            get
            {
                // Same rules as LanIP: empty text gives IPAddress.Any, and bad text throws.
                if (string.IsNullOrEmpty(_WifiIP)) return IPAddress.Any;
                else return IPAddress.Parse(_WifiIP);
            }
            set { _WifiIP = value.ToString(); }
        }

        [XmlElement("timestamp")]
        public string _TimeStamp { get; set; }

        [XmlIgnore]
        public DateTime TimeStamp
        {
            get
            {
                // Same parsing rules as ServerTimeStamp: empty or unparseable text gives MinValue.
                if (string.IsNullOrEmpty(_TimeStamp)) return DateTime.MinValue;
                else
                {
                    DateTime? timestamp = ConversionHelper.Iso8601ToDateTime(_TimeStamp);
                    if (!timestamp.HasValue) return DateTime.MinValue;
                    else return timestamp.Value;
                }
            }
            // A value of Unspecified or Utc kind is formatted unchanged; only a Local value is
            // converted before the Z is appended.
            set { _TimeStamp = (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).ToString("yyyy-MM-dd\\THH:mm:ss\\Z", CultureInfo.InvariantCulture); }
        }

        [XmlElement("zoneinfo")]
        public string ZoneInfo { get; set; }

        [XmlElement("rest_root")]
        public string RestRoot { get; set; }

        /// <summary>
        /// LAN first, then WiFi, otherwise Any. The comparison is by value, so both empty text and
        /// a parsed all-zero address are caught.
        /// </summary>
        [XmlIgnore]
        public IPAddress PreferedIP
        {
            get
            {
                // LanIP is parsed again on each read, so a malformed lan_ip throws here before
                // WifiIP is tried.
                if (LanIP != null && !LanIP.Equals(IPAddress.Any)) return LanIP;
                else if (WifiIP != null && !WifiIP.Equals(IPAddress.Any)) return WifiIP;
                else return IPAddress.Any;
            }
        }

        #endregion
    }
}
