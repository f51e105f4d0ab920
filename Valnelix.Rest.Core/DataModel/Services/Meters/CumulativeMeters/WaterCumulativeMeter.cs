namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{

    /// <summary>
    /// The <b>water_cumulative_meter</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("water_cumulative_meter")]
    [global::System.Xml.Serialization.XmlTypeAttribute("water_cumulative_meter")]
    public class WaterCumulativeMeter : CumulativeMeter
    {
    }
}
