using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// Adds application messages on top of routed commands: sending them, and notifying subscribers
    /// when one arrives.
    /// </summary>
    public abstract class PWAbstractHandlesApplicationMessage : PWAbstractHandlesRoutedCommands
    {

        internal PWAbstractHandlesApplicationMessage(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        public event EventHandler<PWRoutedApplicationMessageEventArgs> NotifyRoutedApplicationMessage;
        protected virtual void OnNotifyRoutedApplicationMessage(PWRoutedApplicationMessageEventArgs e)
        {
            // Copied to a local for the same reason as OnNotifyRoutedCommand: a concurrent
            // unsubscribe cannot null it mid-call.
            EventHandler<PWRoutedApplicationMessageEventArgs> handler = NotifyRoutedApplicationMessage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sends the application message.
        /// </summary>
        /// <param name="tag">The custom tag to identify the command later.</param>
        /// <param name="resultHandler">The result handler.</param>
        /// <param name="priority">The priority in the queue.</param>
        /// <param name="pvSendAsBroadcast">if set to <c>true</c> [send as broadcast].</param>
        /// <param name="pvMessage">The message to send.</param>
        /// <returns></returns>
        public UInt64 SendApplicationMessage(
            object tag,
            PWCommandResultHandler resultHandler,
            Valnelix.IO.DataTypes.PWRequestPriority priority, 
            Boolean pvSendAsBroadcast,
            Byte[] pvMessage)
        {
            // The message is only queued here; sending, retries and results reach resultHandler
            // asynchronously.
            var command = PWCommandFactory.Instance.CreateSendableCommand<Commands.Interfaces.Sendable.IApplicationMessageRequest>(this.Module);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            command.SetExtraParameters(pvSendAsBroadcast, pvMessage);

            command.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            // The handle is returned at once so the caller can match the later result to this
            // request.
            return command.CommandHandle;
        }
    }
}
