/*
 * Maps an appliance element, adding log lists and a polymorphic protocol list to the inherited
 * leaf data. Each protocol child is matched to a concrete class by its element name, so the
 * XmlArrayItem list decides which elements are read. Locked and RelayState are views over the
 * Relay actuators in the inherited Actuators list. Their getters read the first Relay, and their
 * setters create one when the list is empty, then write to every Relay. The reading methods all
 * forward the inherited Logs to LogHelper.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.Protocols;
using Valnelix.Rest.Core.DataModel.Services.Actuators;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances
{
    [Serializable]
    [XmlType("appliance")]
    [XmlRoot("appliance")]
    public class Appliance : Leaf
    {
        #region Properties

        /// <summary>
        /// Left null when cumulative_logs is absent from the XML, so callers check for null before
        /// iterating. The same holds for the other two log lists.
        /// </summary>
        [XmlArray("cumulative_logs")]
        [XmlArrayItem(Type = typeof (CumulativeLog), ElementName = "cumulative_log")]
        public CumulativeLogCollection CumulativeLogs { get; set; }

        [XmlArray("interval_logs")]
        [XmlArrayItem(Type = typeof (IntervalLog), ElementName = "interval_log")]
        public IntervalLogCollection IntervalLogs { get; set; }

        [XmlArray("point_logs")]
        [XmlArrayItem(Type = typeof (PointLog), ElementName = "point_log")]
        public PointLogCollection PointLogs { get; set; }

        /// <summary>
        /// A child whose name is not listed here matches no item type, so it goes to the
        /// serializer's unknown-element handling instead of the list. Both dsmrgas and dsmr_gas,
        /// and both dsmrmain and dsmr_main, are listed, each with its own class. The global::
        /// prefix resolves each type from the root namespace rather than relative to the enclosing
        /// one.
        /// </summary>
        [XmlArray("protocols")]
        [XmlArrayItem(Type = typeof (Protocol), ElementName = "protocol")]
        [XmlArrayItem(Type = typeof (Ethernet), ElementName = "ethernet")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.Core), ElementName = "core")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Network), ElementName = "network")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.MasterController), ElementName = "master_controller")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Node), ElementName = "node")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes.NetworkCoordinator), ElementName = "network_coordinator")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes.NetworkRouter), ElementName = "network_router")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes.SleepingEndDevice), ElementName = "sleeping_end_device")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.Portal), ElementName = "portal")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements.Dsmr), ElementName = "dsmr")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements.DsmrGas), ElementName = "dsmrgas")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements.DsmrMain), ElementName = "dsmrmain")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements.Dsmr_Gas), ElementName = "dsmr_gas")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements.Dsmr_Main), ElementName = "dsmr_main")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.P0), ElementName = "p0")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.P1), ElementName = "p1")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.S0), ElementName = "s0")]
        [XmlArrayItem(Type = typeof (global::Valnelix.Rest.Core.DataModel.Protocols.S0Electricity), ElementName = "s0electricity")]
        public ProtocolCollection Protocols { get; set; }

        /// <summary>
        /// Locks the <see cref="Relay"/> state, so that it cannot be brought to another state.
        /// </summary>
        [XmlIgnore]
        public bool Locked
        {
            get
            {
                // With no actuator list at all, the appliance reads as unlocked.
                if (Actuators == null) return false;
                foreach (Actuator actuator in Actuators)
                {
                    // GetType() == typeof(Relay) matches only Relay itself, not subclasses. The
                    // first such relay decides, and a null Lock reads as false.
                    if (actuator != null && actuator.GetType() == typeof (Relay))
                        return ((Relay) actuator).Lock ?? false;
                }
                // A list without any exact Relay also reads as unlocked.
                return false;
            }
            set
            {
                // A missing or empty list gets one new Relay so the value has somewhere to go. A
                // non-empty list with no Relay is left as it is, and the value is not stored.
                if (Actuators == null) Actuators = new ActuatorCollection();
                if (Actuators.Count <= 0) Actuators.Add(new Relay());

                // Every exact Relay in the list receives the value, while the getter reads only
                // the first one.
                foreach (Actuator actuator in Actuators)
                {
                    if (actuator != null && actuator.GetType() == typeof (Relay))
                        ((Relay) actuator).Lock = value;
                }
            }
        }

        /// <summary>
        /// Determents if the relay is off or on
        /// </summary>
        [XmlIgnore]
        public RelayState RelayState
        {
            get
            {
                // No actuator list, or no exact Relay in it, gives RelayState.NotSet.
                if (Actuators == null) return RelayState.NotSet;
                foreach (Actuator actuator in Actuators)
                {
                    if (actuator != null && actuator.GetType() == typeof (Relay)) return ((Relay) actuator).State;
                }
                return RelayState.NotSet;
            }
            set
            {
                // Uses the same creation and write-to-every-Relay rules as the Locked setter.
                if (Actuators == null) Actuators = new ActuatorCollection();
                if (Actuators.Count <= 0) Actuators.Add(new Relay());

                foreach (Actuator actuator in Actuators)
                {
                    if (actuator != null && actuator.GetType() == typeof (Relay)) ((Relay) actuator).State = value;
                }
            }
        }

        /// <summary>
        /// Selected and Image are held in memory only; XmlIgnore keeps them out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool Selected { get; set; }

        [XmlIgnore]
        public Image Image { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a string representation of an <see cref="Appliance"/>.
        /// </summary>
        /// <returns>A string representation of an <see cref="Appliance"/>.</returns>
        public override string ToString()
        {
            // CreatedDate is formatted by string.Format with the current culture's default date
            // formatting.
            return string.Format("Name: {0}, Created: {1}", Name, CreatedDate);
        }

        /// <summary>
        /// Gets the current <see cref="RelayState"/> of the <see cref="Relay"/>.
        /// </summary>
        /// <returns>The current <see cref="RelayState"/> of the <see cref="Relay"/>.</returns>
        public RelayState GetRelayState()
        {
            // This value is derived from the inherited Logs through LogHelper. The RelayState
            // property instead reads the Relay actuator.
            return LogHelper.GetRelayState(Logs);
        }

        /// <summary>
        /// Each electricity reader passes the same inherited Logs collection to its LogHelper
        /// counterpart and returns its result unchanged.
        /// </summary>
        public double GetCurrentElectricityConsuming()
        {
            return LogHelper.GetCurrentElectricityConsuming(Logs);
        }

        public double GetCurrentElectricityProducing()
        {
            return LogHelper.GetCurrentElectricityProducing(Logs);
        }

        public double GetTotalElectricityConsumed()
        {
            return LogHelper.GetTotalElectricityConsumed(Logs);
        }

        public double GetTotalElectricityProduced()
        {
            return LogHelper.GetTotalElectricityProduced(Logs);
        }


        /// <summary>
        /// The gas readers follow the electricity ones, passing the same Logs to their LogHelper
        /// counterparts.
        /// </summary>
        public double GetCurrentGasConsuming()
        {
            return LogHelper.GetCurrentGasConsuming(Logs);
        }

        public double GetCurrentGasProducing()
        {
            return LogHelper.GetCurrentGasProducing(Logs);
        }

        public double GetTotalGasConsumed()
        {
            return LogHelper.GetTotalGasConsumed(Logs);
        }

        public double GetTotalGasProduced()
        {
            return LogHelper.GetTotalGasProduced(Logs);
        }


        /// <summary>
        /// The water readers follow the same pattern, passing Logs to LogHelper.
        /// </summary>
        public double GetCurrentWaterConsuming()
        {
            return LogHelper.GetCurrentWaterConsuming(Logs);
        }

        public double GetCurrentWaterProducing()
        {
            return LogHelper.GetCurrentWaterProducing(Logs);
        }

        public double GetTotalWaterConsumed()
        {
            return LogHelper.GetTotalWaterConsumed(Logs);
        }

        public double GetTotalWaterProduced()
        {
            return LogHelper.GetTotalWaterProduced(Logs);
        }


        /// <summary>
        /// The date comes from LogHelper over the same Logs collection as the meter readers.
        /// </summary>
        public DateTime GetLastLogDate()
        {
            return LogHelper.GetLastLogDate(Logs);
        }

        #endregion
    }
}
