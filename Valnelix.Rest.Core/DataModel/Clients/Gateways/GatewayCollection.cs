/*
 * Gateway list that XmlSerializer reads and writes under a gateways element; Project renames its
 * items to gateway.
 */
namespace Valnelix.Rest.Core.DataModel.Clients.Gateways {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("gateways")]
    [XmlType("gateways")]
    public class GatewayCollection : List<Gateway> {

    }
}
