using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects;

namespace Valnelix.Rest.Core.DataModel.Rules
{
    /// <summary>
    /// Semantic representations of rules
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("rule")]
    [XmlType("rule")]
    [XmlInclude(typeof(FirmwareRule))]
    [XmlInclude(typeof(SwitchRule))]
    [XmlInclude(typeof(ButtonRule))]
    [XmlInclude(typeof(HygroRule))]
    [XmlInclude(typeof(MotionRule))]
    [XmlInclude(typeof(ScheduleRule))]
    [XmlInclude(typeof(ThermoRule))]
    public class Rule : DirectObject
    {
    }
}
