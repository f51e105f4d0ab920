/*
 * Actuator subtype that adds no members and only supplies the XML element name thermostat.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Actuators
{
    [Serializable]
    [XmlType("thermostat")]
    [XmlRoot("thermostat")]
    public class Thermostat : Actuator
    {
    }
}
