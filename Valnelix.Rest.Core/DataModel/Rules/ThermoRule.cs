/*
 * Rule with upward and downward boundaries, serialized as upwards and downwards children of a
 * thermo_rule element in no namespace.
 */
namespace Valnelix.Rest.Core.DataModel.Rules
{
    using global::System;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("thermo_rule")]
    [XmlType("thermo_rule", Namespace = "")]
    public class ThermoRule : Rule
    {

        [XmlElement("upwards")]
        public RuleBoundary Upwards { get; set; }

        [XmlElement("downwards")]
        public RuleBoundary Downwards { get; set; }
    }
}
