/*
 * Gives CumulativeMeter the XML name gas_cumulative_meter, adding no members or behavior.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{
    [Serializable()]
    [XmlRoot("gas_cumulative_meter")]
    [XmlType("gas_cumulative_meter")]
    public class GasCumulativeMeter : CumulativeMeter
    {

    }
}
