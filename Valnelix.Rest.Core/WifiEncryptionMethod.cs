using System;
using System.Xml.Serialization;



namespace Valnelix.Rest.Core
{
  /// <summary>
  /// Represents the different wifi security options supported
  /// </summary>
  [Serializable]
  public enum WifiEncryptionMethod
  {
    /// <summary>
    /// The quoted XmlEnum names are the device's XML text; changing one breaks reading existing
    /// messages, while member names can be renamed freely.
    /// </summary>
    [XmlEnum("none")]
    None,

    [XmlEnum("open")]
    Open,
    /// <summary>
    /// WEP, legacy modes wireless encryption method.  Insecure.  Should be avoided and replaced by PSK2 or MixedPSK.
    /// </summary>
    [XmlEnum("wep")]
    Wep,

    [XmlEnum("psk")]
    Psk,

    [XmlEnum("psk2")]
    Psk2,

    [XmlEnum("mixed-psk")]
    MixedPsk,

    [XmlEnum("default")]
    Default,
  }
}
