/*
 * Describes one wireless access point as an access_point XML element with its SSID, encryption
 * method and signal strength, plus a selection flag that is not serialized. Ordering and equality
 * both look only at the SSID, so two entries with the same name but different strength or
 * encryption count as equal.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi
{
    [Serializable]
    [XmlRoot("access_point")]
    [XmlType("access_point")]
    public class AccessPoint : IComparable<AccessPoint>, IEquatable<AccessPoint>
    {
        #region Properties

        #region SSID

        [XmlElement("ssid")]
        public string Ssid { get; set; }

        #endregion

        #region Encryption

        [XmlElement("encryption")]
        public WifiEncryptionMethod Encryption { get; set; }

        #endregion

        #region Signal Strength

        [XmlElement("signal_strength")]
        public WifiSignalStrength SignalStrength { get; set; }

        #endregion

        #region Selected

        /// <summary>
        /// Not serialized, so the flag is lost on any XML round trip.
        /// </summary>
        [XmlIgnore]
        public bool Selected { get; set; }

        #endregion

        #endregion

        #region Overrides

        public override string ToString()
        {
            return string.Format("Ssid: {0}, Strength: {1}, Encryption: {2}", Ssid, SignalStrength, Encryption);
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Orders by SSID using the current culture's string comparison.
        /// </summary>
        public int CompareTo(AccessPoint ap2)
        {
            return Ssid.CompareTo(ap2.Ssid);
        }

        /// <summary>
        /// Returns false for a null argument; otherwise compares SSIDs exactly, with case
        /// significant.
        /// </summary>
        public bool Equals(AccessPoint ap2)
        {
            if (ap2 == null)
                return false;
            return Ssid.Equals(ap2.Ssid);
        }

        #endregion
    }
}
