/*
 * Maps a hygro rule element with two RuleBoundary children, upwards and downwards. Either stays
 * null when its element is absent.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Rules
{
    [Serializable]
    [XmlType("hygo_rule", Namespace = "")]
    [XmlRoot("hygro_rule")]
    public class HygroRule : Rule
    {
        [XmlElement("upwards")]
        public RuleBoundary Upwards { get; set; }


        [XmlElement("downwards")]
        public RuleBoundary Downwards { get; set; }
    }
}
