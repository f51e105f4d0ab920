/*
 * Log subtype that adds an interval value, kept as plain text from the interval element.
 */
namespace Valnelix.Rest.Core.DataModel.Logs.IntervalLogs
{
    using global::System;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlType("interval_log")]
    [XmlRoot("interval_log")]
    public class IntervalLog : Log
    {
        [XmlElement("interval")]
        public string Interval { get; set; }
    }
}
