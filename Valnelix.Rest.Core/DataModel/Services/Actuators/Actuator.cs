/*
 * Service subtype serialized as an actuator element, adding no members.
 */
namespace Valnelix.Rest.Core.DataModel.Services.Actuators {
    using global::System;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("actuator")]
    [XmlType("actuator")]
    public class Actuator : Service {

    }
}
