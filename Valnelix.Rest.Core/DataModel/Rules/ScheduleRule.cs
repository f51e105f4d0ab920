/*
 * Rule subtype carrying a Schedule, which XML serialization writes as a schedule element holding
 * edge items.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Rules.ScheduleRules;

namespace Valnelix.Rest.Core.DataModel.Rules
{
    [Serializable()]
    [XmlRoot("schedule_rule")]
    [XmlType("schedule_rule", Namespace = "")]
    public class ScheduleRule : Rule
    {
        [XmlArrayItem("edge", typeof(Edge))]
        [XmlArray("schedule")]
        public Schedule Schedule { get; set; }
    }
}
