using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Features;

namespace Valnelix.Rest.Core.DataModel.Features
{
    /// <summary>
    /// A collection of <see cref="Feature"/> instances.
    /// </summary>
    [Serializable]
    [XmlRoot("license_features")]
    [XmlType("license_features")]
    public class LicenseFeatureCollection : List<Feature>
    {
    }
}
