/*
 * CumulativeMeter subtype with no added members; it maps the electricity_cumulative_meter element
 * name to this type.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{
    [Serializable]
    [XmlRoot("electricity_cumulative_meter")]
    [XmlType("electricity_cumulative_meter")]
    public class ElectricityCumulativeMeter : CumulativeMeter
    {
    }
}
