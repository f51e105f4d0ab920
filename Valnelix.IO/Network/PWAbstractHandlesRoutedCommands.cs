/*
 * Base for module interfaces that handle routed commands: subclasses implement
 * RaiseNotifyRoutedCommand to dispatch them, and SendRoutedCommandReply answers one by creating a
 * reply command from the factory and enqueueing it on the module's network interface.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    public abstract class PWAbstractHandlesRoutedCommands : PWAbstractSpecialized
    {

        internal PWAbstractHandlesRoutedCommands(PWModuleInterface pvModule)
            : base(pvModule)
        { }

        public event EventHandler<PWRoutedCommandEventArgs> NotifyRoutedCommand;
        protected virtual void OnNotifyRoutedCommand(PWRoutedCommandEventArgs e)
        {
            // Copying the event into a local means an unsubscribe between the null check and the
            // call cannot leave it null.
            EventHandler<PWRoutedCommandEventArgs> handler = NotifyRoutedCommand;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal abstract void RaiseNotifyRoutedCommand(PWRoutedCommandEventArgs e);

        internal void SendRoutedCommandReply(PWRoutedCommandResult pvRoutedCommand)
        {
            var command = PWCommandFactory.Instance.CreateSendableCommand<Commands.Interfaces.Sendable.IRouteCommandReply>(this.Module);
            // The reply carries no tag or result handler and is queued ahead of Normal requests.
            command.RequestProtocol.SetDefaultParameters(null, null, Valnelix.IO.DataTypes.PWRequestPriority.High);

            command.SetExtraParameters(pvRoutedCommand);

            command.RequestProtocol.Enqueue(this.Module.NetworkInterface);
        }
    }

}
