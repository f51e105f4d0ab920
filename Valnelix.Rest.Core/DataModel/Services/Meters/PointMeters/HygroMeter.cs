/*
 * A PointMeter subtype serialized as a hygro_meter element, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
    [Serializable, XmlType("hygro_meter"), XmlRoot("hygro_meter")]
    public class HygroMeter : PointMeter
    {
    }
}
