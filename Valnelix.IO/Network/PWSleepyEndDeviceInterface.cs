/*
 * Provides a base for module-specific interfaces that hold their owning module and must implement
 * loading and saving of module data. Also provides a sleepy end device interface that builds
 * requests through the command factory, fills in tag, result handler and priority, enqueues them
 * on the module's network interface and returns the command handle. Incoming awake announcements
 * reach subscribers through an internally raised event.
 */
namespace Valnelix.IO.Network
#region header regions

{
    using System;
    using Valnelix.IO.Data;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Commands;
    using Valnelix.IO.Utilities;
    using Valnelix.IO.Results;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.DataTypes.EventArguments;

    #region imports

    #endregion
    #endregion

    public abstract class PWAbstractSpecialized
    {
        public PWModuleInterface Module
        {
            get;
            private set;
        }


        /// <summary>
        /// The module is set only here, and the private setter keeps it fixed for the object's
        /// lifetime.
        /// </summary>
        internal PWAbstractSpecialized(PWModuleInterface pvModule)
        {
            Module = pvModule;
        }

        internal abstract void SaveData(PWModuleData pvModuleData);
        internal abstract void LoadData(PWModuleData pvModuleData);
    }

    public class PWSleepyEndDeviceInterface : PWAbstractSpecialized
    {
        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;

        internal PWSleepyEndDeviceInterface(PWModuleInterface pvModule) : base(pvModule)
        {

        }

        /// <summary>
        /// Nothing is persisted at this level, and derived interfaces call this through
        /// base.SaveData.
        /// </summary>
        internal override void SaveData(PWModuleData pvModuleData)
        {
        }

        internal override void LoadData(PWModuleData pvModuleData)
        {
        }

        public virtual UInt64 SendSetSleepBehaviourRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte stayActive, UInt16 sleepFor, UInt16 maintenanceInterval)
        {
            // The command check runs before anything is built, so if it throws, no command is
            // created or enqueued.
            Module.NetworkInterface.ThrowCommandCheck(true, false);

            ISendableCommand lvCommand = PWCommandFactory.Instance.CreateSendableCommand<ISetSleepBehaviourRequest>(Module);
            lvCommand.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The extra parameters are passed in this order: stayActive, sleepFor,
            // maintenanceInterval.
            lvCommand.SetExtraParameters(stayActive, sleepFor, maintenanceInterval);
            lvCommand.RequestProtocol.Enqueue(Module.NetworkInterface);
            // The handle is read after enqueuing and is the caller's reference to the queued
            // request.
            return lvCommand.CommandHandle;
        }

        public UInt64 SendSelfRemovalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            // Unlike the sleep behaviour request, this request has no extra parameters and runs no
            // command check first.
            ISendableCommand lvCommand = PWCommandFactory.Instance.CreateSendableCommand<ISelfRemovalRequest>(Module);
            lvCommand.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            lvCommand.RequestProtocol.Enqueue(Module.NetworkInterface);
            return lvCommand.CommandHandle;
        }




        /// <summary>
        /// Raises the AnnounceAwake event.
        /// </summary>
        /// <param name="e">PWAnnounceAwakeEventArgs</param>
        internal void RaiseAnnounceAwake(PWAnnounceAwakeEventArgs e)
        {
            // With no subscribers the event is null, so raising it does nothing.
            if (AnnounceAwake != null)
            {
                AnnounceAwake(this, e);
            }
        }
    }
}
