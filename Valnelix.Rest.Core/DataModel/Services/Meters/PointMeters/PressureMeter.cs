/*
 * Maps a pressure_meter element, adding nothing to the inherited PointMeter members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
    [Serializable]
    [XmlType("pressure_meter")]
    [XmlRoot("pressure_meter")]
    public class PressureMeter : PointMeter
    {
    }
}
