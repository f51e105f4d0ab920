/*
 * Wireless operating modes for XML serialization; Master, Managed and Client keep their member
 * names as XML text.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core
{
  [Serializable]
  public enum WirelessMode
  {
    [XmlEnum("")]
    Unknown,
    [XmlEnum("Master")]
    Master,
    [XmlEnum("Managed")]
    Managed,
    [XmlEnum("Client")]
    Client,
  }
}
