using System;
using System.Drawing;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.Protocols;
using Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes;
using Valnelix.Rest.Core.DataModel.Services.Actuators;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups
{
	/// <summary>
	/// A valnelix direct object component of the type 'group'.
	/// </summary>
	[Serializable]
	[XmlRoot("group")]
    [XmlType("group")]
	public class Group : Composite
	{


		/// <summary>
		/// Gets or sets the appliances.
		/// </summary>
		[XmlArray("appliances")]
		[XmlArrayItem("appliance")]
		public ApplianceCollection Appliances { get; set; }

		/// <summary>
		/// Gets or sets the cumulative logs.
		/// </summary>
		[XmlArray("cumulative_logs")]
		[XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
		public CumulativeLogCollection CumulativeLogs { get; set; }

		/// <summary>
		/// Gets or sets the interval logs.
		/// </summary>
		[XmlArray("interval_logs")]
		[XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
		public IntervalLogCollection IntervalLogs { get; set; }

		/// <summary>
		/// Gets or sets the point logs.
		/// </summary>
		[XmlArray("point_logs")]
		[XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
		public PointLogCollection PointLogs { get; set; }

        /// <summary>
        /// Gets or sets the protocols.
        /// </summary>
        [XmlArray("protocols")]
        [XmlArrayItem(ElementName = "network", Type = typeof(Network))]
        [XmlArrayItem(ElementName = "node", Type = typeof(Node))]
        [XmlArrayItem(ElementName = "master_controller", Type = typeof(MasterController))]
        [XmlArrayItem(ElementName = "network_coordinator", Type = typeof(NetworkCoordinator))]
        [XmlArrayItem(ElementName = "network_router", Type = typeof(NetworkRouter))]
        [XmlArrayItem(ElementName = "sleeping_end_device", Type = typeof(SleepingEndDevice))]
        [XmlArrayItem(ElementName = "dsmr", Type = typeof(Dsmr))]
        [XmlArrayItem(ElementName = "ethernet", Type = typeof(Ethernet))]
        [XmlArrayItem(ElementName = "core", Type = typeof(Protocols.Core))]
        [XmlArrayItem(ElementName = "portal", Type = typeof(Protocols.Portal))]
        [XmlArrayItem(ElementName = "p0", Type = typeof(Protocols.P0))]
        [XmlArrayItem(ElementName = "s0electricity", Type = typeof(Protocols.S0Electricity))]
        [XmlArrayItem(ElementName = "dsmrgas", Type = typeof(Protocols.DutchSmartMeterRequirements.DsmrGas))]
        [XmlArrayItem(ElementName = "dsmrmain", Type = typeof(Protocols.DutchSmartMeterRequirements.DsmrMain))]
        [XmlArrayItem(ElementName = "dsmr_gas", Type = typeof(Protocols.DutchSmartMeterRequirements.Dsmr_Gas))]
        [XmlArrayItem(ElementName = "dsmr_main", Type = typeof(Protocols.DutchSmartMeterRequirements.Dsmr_Main))]
        [XmlArrayItem(ElementName = "p1", Type = typeof(Protocols.P1))]
        [XmlArrayItem(ElementName = "s0", Type = typeof(Protocols.S0))]
        [XmlArrayItem(ElementName = "protocol", Type = typeof(Protocol))]
        public ProtocolCollection Protocols { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups.Group"/> is locked.
        /// </summary>
        [XmlIgnore]
        public Boolean Locked {
            // The lock is read from the first actuator whose exact type is Relay; subclasses of
            // Relay are skipped.
            get {
                // With no actuators the group reports itself as unlocked.
                if(Actuators == null) return false;
                foreach(var actuator in Actuators)
                {
                    if(actuator == null || actuator.GetType() != typeof(Relay)) continue;
                    // A missing lock value reads as false.
                    return ((Relay)actuator).Lock.GetValueOrDefault();
                }
                return false;
            }
            set {
                // Setting creates an actuator list with one Relay when none exists, so the value
                // can always be stored.
                if(Actuators == null) Actuators = new ActuatorCollection();
                // A Relay is added only to an empty list; if the list holds only non-Relay
                // actuators, the value is silently dropped.
                if(Actuators.Count <= 0) Actuators.Add(new Relay());
                foreach(var actuator in Actuators)
                {
                    // Every exact Relay receives the value, while the getter reads only the first
                    // one.
                    if(actuator == null || actuator.GetType() != typeof(Relay)) continue;
                    ((Relay)actuator).Lock = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the relay state.
        /// </summary>
        [XmlIgnore]
        public RelayState RelayState {
            get {
                // With no actuators or no Relay the state reads as On.
                if(Actuators == null) return RelayState.On;
                foreach(var actuator in Actuators)
                {
                    if(actuator == null || actuator.GetType() != typeof(Relay)) continue;
                    return ((Relay)actuator).State;
                }
                return RelayState.On;
            }
            set {
                if(Actuators == null) Actuators = new ActuatorCollection();
                // The same rule as Locked applies: a Relay is added only when the list is empty.
                if(Actuators.Count <= 0) Actuators.Add(new Relay());
                foreach(var actuator in Actuators)
                {
                    if(actuator == null || actuator.GetType() != typeof(Relay)) continue;
                    ((Relay)actuator).State = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups.Group"/> is selected.
        /// </summary>
        [XmlIgnore]
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        [XmlIgnore]
        public Image Image { get; set; }


        /// <summary>
        /// Returns the name and creation date of the group in the form of a string
        /// </summary>
        /// <returns>Group Name and creation date as a string</returns>
        public override string ToString()
        {
            // Placeholder {1} is skipped, so Type is passed but never shown; the output holds only
            // the name and created date.
            return string.Format("Name: {0}, Created: {2}", this.Name, this.Type, this.CreatedDate);
        }
	}
}
