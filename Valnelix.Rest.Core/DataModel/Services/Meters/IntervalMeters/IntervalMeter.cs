using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.IntervalMeters
{
    /// <summary>
    /// Representation of interval meters
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("interval_meter")]
    [XmlType("interval_meter")]
    public class IntervalMeter : Meter
    {
    }

    /// <summary>
    /// Representation of gas interval meters
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("gas_interval_meter")]
    [XmlType("gas_interval_meter")]
    public class GasIntervalMeter : IntervalMeter
    {
    }
}
