/*
 * Trigger subtype that adds no members and only supplies the XML element name thermo_trigger.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Triggers
{
    [Serializable]
    [XmlType("thermo_trigger")]
    [XmlRoot("thermo_trigger")]
    public class ThermoTrigger : Trigger
    {
    }
}
