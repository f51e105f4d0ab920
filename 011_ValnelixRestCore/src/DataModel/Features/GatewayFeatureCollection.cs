namespace Valnelix.Rest.Core.DataModel.Features {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root element "gateway_features" for a list of features.
    /// </summary>
    [Serializable]
    [XmlType("gateway_features")]
    [XmlRoot("gateway_features")]
    public class GatewayFeatureCollection : List<Feature> {

    }
}
