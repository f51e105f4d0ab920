namespace Valnelix.Rest.Core.DataModel.Clients.Gateways {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root element "gateways" for a list of gateway records.
    /// </summary>
    [Serializable]
    [XmlRoot("gateways")]
    [XmlType("gateways")]
    public class GatewayCollection : List<Gateway> {

    }
}
