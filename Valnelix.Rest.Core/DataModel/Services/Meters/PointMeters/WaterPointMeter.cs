/*
 * Maps a water_point_meter element, adding nothing to the inherited PointMeter members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
    [Serializable]
    [XmlType("water_point_meter")]
    [XmlRoot("water_point_meter")]
    public class WaterPointMeter : PointMeter
    {

    }
}
