/*
 * An XML scan node that adds nothing to SleepingEndDevice except its element name.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes
{
    [Serializable()]
    [XmlType("scan")]
    [XmlRoot("scan")]
    public class Scan : SleepingEndDevice
    {

    }
}
