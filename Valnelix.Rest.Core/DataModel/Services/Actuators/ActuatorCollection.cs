/*
 * A list of actuators that serializes under an actuator element name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Actuators
{
    [Serializable, XmlRoot("actuator"), XmlType("actuator")]
    public class ActuatorCollection : List<Actuator>
    {
    }
}
