/*
 * Wraps license features so that each item in the collection is written as data_subscription or
 * mercury, chosen by its runtime type.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Features.Wrappers
{
    [Serializable]
    [XmlRoot("license_feature_wrapper")]
    [XmlType("license_feature_wrapper")]
    public class LicenseFeaturesWrapper
    {
        [XmlElement("data_subscription", typeof(DataSubscription))]
        [XmlElement("mercury", typeof(Mercury))]
        public LicenseFeatureCollection LicenceFeatures { get; set; }
    }
}
