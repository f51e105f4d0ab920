/*
 * Defines the common shape of landscape objects exchanged as XML: a name, a description, a
 * free-form type string, and three polymorphic collections of services, logs and actuators. The
 * XmlArrayItem lists tell XmlSerializer which element name maps to which subclass, so an element
 * such as relay under actuators is built as a Relay, and a new subclass must be listed here to be
 * read into its collection as that type. Relay appears in both the services and the actuators
 * lists, so the same class can arrive through either collection, and Location's Locked and
 * RelayState read only the actuators one. Composite, Location and Rule build on these members, and
 * Name, Description and Type are virtual so subclasses can override them.
 */
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.Services;
using Valnelix.Rest.Core.DataModel.Services.Actuators;
using Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters;
using Valnelix.Rest.Core.DataModel.Services.Meters.IntervalMeters;
using Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters;
using Valnelix.Rest.Core.DataModel.Services.Triggers;

namespace Valnelix.Rest.Core.DataModel.DirectObjects
{
    /// <summary>
    /// Representation of the base landscape object
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("direct_object")]
    [XmlType("direct_object")]
    public class DirectObject : DomainObject
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [XmlElement("name")]
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        [XmlElement("description")]
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the logical type of this direct object within Valnelix configurations
        /// </summary>
        [XmlElement("type")]
        public virtual string Type { get; set; }

        /// <summary>
        /// Gets or sets the collection of services related to this direct object
        /// </summary>
        [XmlArray("services")]
        [XmlArrayItem(ElementName = "service", Type = typeof(Service))]
        [XmlArrayItem(ElementName = "hygro_meter", Type = typeof(HygroMeter))]
        [XmlArrayItem(ElementName = "hygro_trigger", Type = typeof(HygroTrigger))]
        [XmlArrayItem(ElementName = "pressure_meter", Type = typeof(PressureMeter))]
        [XmlArrayItem(ElementName = "motion_trigger", Type = typeof(MotionTrigger))]
        [XmlArrayItem(ElementName = "button", Type = typeof(ButtonTrigger))]
        [XmlArrayItem(ElementName = "gas_interval_meter", Type = typeof(GasIntervalMeter))]
        [XmlArrayItem(ElementName = "relay", Type = typeof(Relay))]
        [XmlArrayItem(ElementName = "motion_meter", Type = typeof(MotionMeter))]
        [XmlArrayItem(ElementName = "thermo_meter", Type = typeof(ThermoMeter))]
        [XmlArrayItem(ElementName = "gas_point_meter", Type = typeof(GasPointMeter))]
        [XmlArrayItem(ElementName = "electricity_cumulative_meter", Type = typeof(ElectricityCumulativeMeter))]
        [XmlArrayItem(ElementName = "thermo_trigger", Type = typeof(ThermoTrigger))]
        [XmlArrayItem(ElementName = "cooling_cumulative_meter", Type = typeof(CoolingCumulativeMeter))]
        [XmlArrayItem(ElementName = "gas_cumulative_meter", Type = typeof(GasCumulativeMeter))]
        [XmlArrayItem(ElementName = "heating_cumulative_meter", Type = typeof(HeatingCumulativeMeter))]
        [XmlArrayItem(ElementName = "water_cumulative_meter", Type = typeof(WaterCumulativeMeter))]
        [XmlArrayItem(ElementName = "electricity_interval_meter", Type = typeof(ElectricityIntervalMeter))]
        [XmlArrayItem(ElementName = "water_interval_meter", Type = typeof(WaterIntervalMeter))]
        [XmlArrayItem(ElementName = "electricity_point_meter", Type = typeof(ElectricityPointMeter))]
        [XmlArrayItem(ElementName = "water_point_meter", Type = typeof(WaterPointMeter))]
        public ServiceCollection Services { get; set; }

        /// <summary>
        /// Gets or sets the logs associated with this direct object
        /// </summary>
        [XmlArray("logs")]
        [XmlArrayItem(ElementName = "log", Type = typeof(Log))]
        [XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
        [XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
        [XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
        public LogCollection Logs { get; set; }

        /// <summary>
        /// Gets or sets the actuators
        /// </summary>
        [XmlArray("actuators")]
        [XmlArrayItem(ElementName = "thermostat", Type = typeof(Thermostat))]
        [XmlArrayItem(ElementName = "relay", Type = typeof(Relay))]
        [XmlArrayItem(ElementName = "scheduler", Type = typeof(Scheduler))]
        [XmlArrayItem(ElementName = "actuator", Type = typeof(Actuator))]
        public ActuatorCollection Actuators { get; set; }

        #endregion

        /// <summary>
        /// Gives a readable summary for debugging and display lists; Location replaces it with name
        /// and creation date.
        /// </summary>
        public override string ToString()
        {
            // Missing values print as empty text, for example Name "Hall" with a null Description
            // gives "Name: Hall, Description: ", so a partly filled object never throws here.
            return string.Format("Name: {0}, Description: {1}", Name ?? string.Empty, Description ?? string.Empty);
        }
    }
}
