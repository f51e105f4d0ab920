/*
 * Models a location in the landscape for XML exchange: its coordinate, appliances, nested
 * locations, protocol registrations and four log collections, with each element name mapped so
 * XmlSerializer builds the right subclass. Locked and RelayState are kept out of the XML and read
 * and write the inherited Actuators collection, picking out entries whose runtime type is exactly
 * Relay. The Get... helpers work from the Logs collection through LogHelper instead, so
 * GetRelayState reports what the logs hold while RelayState reports what the Relay actuator holds.
 * Selected and Image are also kept out of the XML.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites;
using Valnelix.Rest.Core.DataModel.DirectObjects.GeoCoordinates;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.Services.Actuators;
using Valnelix.Rest.Core.DataModel.Protocols;
using Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations
{
    /// <summary>
    /// Representation of the location landscape node containing locations, appliances or messages
    /// </summary>
    [global::System.Serializable()]
    [XmlType("location")]
    [XmlRoot("location")]
    public class Location : Composite
    {
        #region Properties

        /// <summary>
        /// Gets or sets the geographic coordinate of this location
        /// </summary>
        [XmlElement("geo_coordinate")]
        public GeoCoordinate GeoCoordinate { get; set; }
        

        /// <summary>
        /// Gets or sets a set of appliances within this location
        /// </summary>
        [XmlArray("appliances")]
        [XmlArrayItem("appliance")]
        public ApplianceCollection Appliances { get; set; }

        /// <summary>
        /// Gets or sets the locations containing messages or other locations 
        /// </summary>
        [XmlArray("locations")]
        [XmlArrayItem("location")]
        public LocationCollection Locations { get; set; }

        /// <summary>
        /// Gets or sets a collection of log data related to this location
        /// </summary>
        [XmlArray("logs")]
        [XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
        [XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
        [XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
        public LogCollection Logs { get; set; }

        /// <summary>
        /// Gets or sets a collection of cumulative log data related to this location
        /// </summary>
        [XmlArray("cumulative_logs")]
        [XmlArrayItem(ElementName = "cumulative_log", Type = typeof(CumulativeLog))]
        public CumulativeLogCollection CumulativeLogs { get; set; }

        /// <summary>
        /// Gets or sets a collection of interval log data related to this location
        /// </summary>
        [XmlArray("interval_logs")]
        [XmlArrayItem(ElementName = "interval_log", Type = typeof(IntervalLog))]
        public IntervalLogCollection IntervalLogs { get; set; }

        /// <summary>
        /// Gets or sets a collection of point log data related to this location
        /// </summary>
        [XmlArray("point_logs")]
        [XmlArrayItem(ElementName = "point_log", Type = typeof(PointLog))]
        public PointLogCollection PointLogs { get; set; }

        /// <summary>
        /// Gets or sets the protocol registrations
        /// </summary>
        [XmlArray("protocols")]
        [XmlArrayItem(ElementName = "protocol", Type = typeof(Protocol))]
        [XmlArrayItem(ElementName = "dsmr_main", Type = typeof(Dsmr_Main))]
        [XmlArrayItem(ElementName = "dsmrmain", Type = typeof(DsmrMain))]
        [XmlArrayItem(ElementName = "s0", Type = typeof(S0))]
        [XmlArrayItem(ElementName = "s0electricity", Type = typeof(S0Electricity))]
        [XmlArrayItem(ElementName = "dsmr", Type = typeof(Dsmr))]
        [XmlArrayItem(ElementName = "dsmrgas", Type = typeof(DsmrGas))]
        [XmlArrayItem(ElementName = "dsmr_gas", Type = typeof(Dsmr_Gas))]
        [XmlArrayItem(ElementName = "p0", Type = typeof(P0))]
        [XmlArrayItem(ElementName = "p1", Type = typeof(P1))]
        [XmlArrayItem(ElementName = "ethernet", Type = typeof(Ethernet))]
        [XmlArrayItem(ElementName = "core", Type = typeof(Protocols.Core))]
        [XmlArrayItem(ElementName = "portal", Type = typeof(Protocols.Portal))]
        [XmlArrayItem(ElementName = "network", Type = typeof(Network))]
        [XmlArrayItem(ElementName = "node", Type = typeof(Node))]
        [XmlArrayItem(ElementName = "network_coordinator", Type = typeof(NetworkCoordinator))]
        [XmlArrayItem(ElementName = "network_router", Type = typeof(NetworkRouter))]
        [XmlArrayItem(ElementName = "master_controller", Type = typeof(MasterController))]
        [XmlArrayItem(ElementName = "sleeping_end_device", Type = typeof(SleepingEndDevice))]
        public ProtocolCollection Protocols { get; set; }

        #endregion

        #region Actuators

        /// <summary>
        /// Gets or sets lock state
        /// </summary>
        [XmlIgnore]
        public bool Locked
        {
            // Returns the Lock value of the first actuator whose type is exactly Relay.
            get
            {
                // With no actuator collection there is nothing to read, so the location reports
                // unlocked.
                if (Actuators == null)
                    return false;

                foreach (var a in Actuators)
                {
                    // The exact type comparison passes over subclasses of Relay as well as
                    // thermostats, schedulers and plain actuators; null entries are skipped rather
                    // than dereferenced.
                    if (a != null && a.GetType() == typeof(Relay))
                    {
                        var r = (Relay)a;
                        // Only the first relay counts, and a null Lock reads as false, so callers
                        // cannot tell "not set" from "unlocked".
                        return r.Lock ?? false;
                    }
                }
                // Reached when the collection holds no Relay at all, for example only a
                // Thermostat.
                return false;
            }
            // Writes to every exact Relay rather than only the first, so the getter's first-relay
            // read returns the value just set.
            set
            {
                // Creating the collection on demand lets a freshly deserialized or new Location be
                // locked without prior setup.
                if (Actuators == null)
                    Actuators = new ActuatorCollection();

                // A default Relay is added only when the collection is empty. If it already holds
                // other actuators but no Relay, the loop below matches nothing and the value is
                // stored nowhere, so a following get still returns false.
                if (Actuators.Count <= 0)
                    Actuators.Add(new Relay());

                foreach (var a in Actuators)
                {
                    if (a != null && a.GetType() == typeof(Relay))
                    {
                        var r = (Relay)a;
                        // Assigning the bool replaces a null Lock, so after any set the getter's
                        // ?? fallback no longer applies to this relay.
                        r.Lock = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets relay state
        /// </summary>
        [XmlIgnore]
        public RelayState RelayState
        {
            // Same first-Relay lookup as Locked, but the fallback here is RelayState.On: a
            // location without a Relay actuator reports On, not off.
            get
            {
                if (Actuators == null)
                    return RelayState.On;

                foreach (var a in Actuators)
                {
                    if (a != null && a.GetType() == typeof(Relay))
                    {
                        var r = (Relay)a;
                        // The first exact Relay decides the result even if later relays hold
                        // different states.
                        return r.State;
                    }
                }
                return RelayState.On;
            }
            // Mirrors the Locked setter. Example: Actuators holds just a Thermostat; setting
            // RelayState.Off adds nothing and changes nothing, and the getter still returns On.
            // With an empty collection, a new Relay is added and set to Off.
            set
            {
                if (Actuators == null)
                    Actuators = new ActuatorCollection();

                if (Actuators.Count <= 0)
                    Actuators.Add(new Relay());

                foreach (var a in Actuators)
                {
                    if (a != null && a.GetType() == typeof(Relay))
                    {
                        var r = (Relay)a;
                        r.State = value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets whether this location is selected
        /// </summary>
        [XmlIgnore]
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets image
        /// </summary>
        [XmlIgnore]
        public Image Image { get; set; }
        #region Overridden methods

        /// <summary>
        /// Shows name and creation date instead of the base's name and description; CreatedDate is
        /// inherited, and string.Format renders a null Name as an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name: {0}, Created: {1}", Name, CreatedDate);
        }

        #endregion

        #region Retrieving values by type helper methods

        /// <summary>
        /// Derived from the logs through LogHelper, so the result can differ from the RelayState
        /// property, which reads the Relay actuator.
        /// </summary>
        public RelayState GetRelayState()
        {
            return LogHelper.GetRelayState(Logs);
        }

        /// <summary>
        /// This and each helper below pass the mixed Logs collection, not CumulativeLogs,
        /// IntervalLogs or PointLogs, so entries deserialized only into those typed collections are
        /// not considered. The result for a null or empty Logs is whatever LogHelper returns.
        /// </summary>
        public double GetCurrentElectricityConsuming()
        {
            return LogHelper.GetCurrentElectricityConsuming(Logs);
        }

        public double GetCurrentElectricityProducing()
        {
            return LogHelper.GetCurrentElectricityProducing(Logs);
        }

        /// <summary>
        /// Same pattern as the two "current" helpers; the consumed/produced and
        /// electricity/gas/water split is decided inside LogHelper, not here.
        /// </summary>
        public double GetTotalElectricityConsumed()
        {
            return LogHelper.GetTotalElectricityConsumed(Logs);
        }

        public double GetTotalElectricityProduced()
        {
            return LogHelper.GetTotalElectricityProduced(Logs);
        }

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
        /// Taken from the same Logs collection, so it reflects only log entries under the "logs"
        /// element.
        /// </summary>
        public DateTime GetLastLogDate()
        {
            return LogHelper.GetLastLogDate(Logs);
        }

        #endregion
    }
}
