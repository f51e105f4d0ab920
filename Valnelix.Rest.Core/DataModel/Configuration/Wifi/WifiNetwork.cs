/*
 * Describes a wifi network by mode, SSID and encryption for XML serialization. Sorting and
 * equality go by Ssid alone, so two entries with the same Ssid but different encryption compare as
 * equal.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi
{
    /// <summary>
    /// </summary>
    [Serializable()]
    [XmlRoot("wifi")]
    [XmlType("wifi")]
    public class WifiNetwork : IComparable<WifiNetwork>, IEquatable<WifiNetwork>
    {
        #region Public Properties

        [XmlElement("mode")]
        public WifiMode Mode { get; set; }

        [XmlElement("ssid")]
        public string Ssid { get; set; }

        [XmlElement("encryption")]
        public WifiEncryption Encryption { get; set; }

        #endregion Public Properties

        public override string ToString()
        {
            // A missing Encryption is shown as method value 0, cast to WifiEncryptionMethod.
            return string.Format("Ssid: {0}, Encryption: {1}, Mode: {2}", Ssid, (WifiEncryptionMethod)
                (Encryption != null ? Encryption.Method : 0), Mode);
        }

        public int CompareTo(WifiNetwork n2)
        {
            // Throws NullReferenceException when n2 or this network's Ssid is null.
            return Ssid.CompareTo(n2.Ssid);
        }

        public bool Equals(WifiNetwork n2)
        {
            if (n2 == null) return false;
            return Ssid.Equals(n2.Ssid);
        }
    }
}
