using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.GeoCoordinates
{
    /// <summary>
    /// Position of a location; serialized as "geo_coordinate".
    /// </summary>
    [Serializable]
    [XmlRoot("geo_coordinate")]
    [XmlType("geo_coordinate")]
    public class GeoCoordinate
    {
    }
}
