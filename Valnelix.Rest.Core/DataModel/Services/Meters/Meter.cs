using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;

namespace Valnelix.Rest.Core.DataModel.Services.Meters
{
    /// <summary>
    /// Model representation of meters
    /// </summary>
    [global::System.Serializable()]
    [XmlType("meter")]
    [XmlRoot("meter")]
    public class Meter : Service
    {
        /// <summary>
        /// Gets or sets the logging type, like INTERVAL, POINT, CUMULATIVE
        /// </summary>
        [XmlAttribute("log_type")]
        public string LogType { get; set; }

        /// <summary>
        /// Gets or sets a collection of logs and corresponding measurements provided by the meter
        /// </summary>
        [XmlArray("functionalities")]
        [XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
        [XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
        [XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
        public LogCollection Logs { get; set; }
    }
}
