using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Logs.Measurements;

namespace Valnelix.Rest.Core.DataModel.Services
{
    /// <summary>
    /// Representation of services with a list of meters and/or actuators
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("services")]
    [XmlType("service")]
    public class Service : DomainObject
    {
        /// <summary>
        /// Gets or sets a collection of measurements associated with this service
        /// </summary>
        [XmlElement("measurement")]
        public MeasurementCollection Measurements { get; set; }
    }
}
