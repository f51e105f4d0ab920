namespace Valnelix.Rest.Core.DataModel.Services.Meters.IntervalMeters
{

    /// <summary>
    /// The <b>water_interval_meter</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("water_interval_meter")]
    [global::System.Xml.Serialization.XmlTypeAttribute("water_interval_meter")]
    public class WaterIntervalMeter : IntervalMeter
    {
    }
}
