/*
 * Maps a switch_rule element; all its content is inherited from Rule.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Rules
{
    [Serializable]
    [XmlType("switch_rule", Namespace = "")]
    [XmlRoot("switch_rule")]
    public class SwitchRule : Rule
    {
    }
}
