/*
 * Pairs a Wi-Fi encryption method with its key, written as method and key children of an
 * encryption element.
 */
namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi {
    using global::System;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("encryption")]
    [XmlType("encryption")]
    public class WifiEncryption {
        [XmlElement("method")]
        public WifiEncryptionMethod Method { get; set; }

        [XmlElement("key")]
        public string Key { get; set; }

    }
}
