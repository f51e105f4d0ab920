using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Actuators
{
    /// <summary>
    /// Actuator serialized under the "scheduler" element.
    /// </summary>
    [Serializable]
    [XmlType("scheduler")]
    [XmlRoot("scheduler")]
    public class Scheduler : Actuator
    {
    }
}
