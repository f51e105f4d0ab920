/*
 * List of GeoCoordinate items serialized under the geo_coordinates element name, with no behaviour
 * beyond the base list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.GeoCoordinates
{
    [Serializable]
    [XmlRoot("geo_coordinates")]
    [XmlType("geo_coordinates")]
    public class GeoCoordinateColection : List<GeoCoordinate>
    {
    }
}
