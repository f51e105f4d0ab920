/*
 * Wireless role for XML serialization, read and written as "sta" or "ap" text.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core
{
  [Serializable]
  [Obsolete("Will become obsolete in 2.0, Use WirelessMode instead")]
  public enum WifiMode
  {
    [XmlEnum("sta")]
    Client,
    [XmlEnum("ap")]
    AccessPoint
  }
}
