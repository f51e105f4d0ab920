/*
 * List of Feature items, serialized under a gateway_features element when it is the XML root or a
 * typed element.
 */
namespace Valnelix.Rest.Core.DataModel.Features {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlType("gateway_features")]
    [XmlRoot("gateway_features")]
    public class GatewayFeatureCollection : List<Feature> {

    }
}
