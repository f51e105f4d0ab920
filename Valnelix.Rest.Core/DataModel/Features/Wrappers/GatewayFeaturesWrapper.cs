#region Usings

using System;
using System.Xml.Serialization;

#endregion
namespace Valnelix.Rest.Core.DataModel.Features.Wrappers
{
    /// <summary>
    /// Features Wrapper for Gateways.
    /// </summary>
    [Serializable, XmlRoot("gateway_feature_wrapper"), XmlType("gateway_feature_wrapper")]
    public class GatewayFeaturesWrapper
    {
        /// <summary>
        /// Gets or sets the gateway features.
        /// </summary>
        /// <value>
        /// The gateway features.
        /// </value>
        [XmlElement("mercury", typeof(Mercury)), 
        XmlElement("data_subscription", typeof(DataSubscription))]
        public GatewayFeatureCollection GatewayFeatures { get; set; }
    }
}
