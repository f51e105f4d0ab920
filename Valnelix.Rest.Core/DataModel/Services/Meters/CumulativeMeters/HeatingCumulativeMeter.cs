using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{
    /// <summary>
    /// </summary>
    [Serializable()]
    [XmlType("heating_cumulative_meter")]
    [XmlRoot("heating_cumulative_meter")]
    public class HeatingCumulativeMeter : CumulativeMeter
    {

    }
}
