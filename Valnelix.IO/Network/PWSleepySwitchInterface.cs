/*
 * Adds a broadcast group relay position event for sleepy actuators and a concrete sleepy switch
 * built on it. The actuator subscribes its own overridable handler in the constructor, and both
 * classes pass loading and saving straight through to the sleepy end device base.
 */
using System;
using Valnelix.IO.Data;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;

namespace Valnelix.IO.Network
{
    public abstract class PWAbstractSedActuator:PWSleepyEndDeviceInterface
    {
        public event EventHandler<PWBroadcastGroupSwitchEventArgs> BroadcastGroupRelayPosition;

        internal PWAbstractSedActuator(PWModuleInterface pvModule)
            : base(pvModule)
       {
           // Because it subscribes its own handler, a derived class reacts to the event by
           // overriding the handler rather than subscribing.
           BroadcastGroupRelayPosition += new EventHandler<PWBroadcastGroupSwitchEventArgs>(PWAbstractActuator_BroadcastGroupRelayPosition);
       }

       /// <summary>
       /// The default is empty, so the event has no effect unless a subclass overrides this.
       /// </summary>
       protected virtual void PWAbstractActuator_BroadcastGroupRelayPosition(object sender, PWBroadcastGroupSwitchEventArgs e)
       {
       }

        #region Turn on behaviour

        /// <summary>
        /// Forwards to the base, which stores nothing.
        /// </summary>
        internal override void LoadData(PWModuleData pvModuleData)
        {
            base.LoadData(pvModuleData);
        }

        internal override void SaveData(PWModuleData pvModuleData)
        {
            base.SaveData(pvModuleData);
        }
        #endregion

 
    }
    public class PWSleepySwitchInterface : PWAbstractSedActuator
    {
        #region Constructor

        internal PWSleepySwitchInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        #endregion Constructor

        #region Turn on behaviour

        /// <summary>
        /// Adds no data of its own and only forwards to the actuator base.
        /// </summary>
        internal override void LoadData(PWModuleData pvModuleData)
        {
            base.LoadData(pvModuleData);
        }

        internal override void SaveData(PWModuleData pvModuleData)
        {
            base.SaveData(pvModuleData);
        }
        #endregion

 
    }
}
