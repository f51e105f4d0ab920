using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;
using System.Linq;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// This class provides basic functionality for a routing node
    /// </summary>
    public class PWStarInterface : PWAbstractHandlesApplicationMessage, IHandlesBroadcastGroups
    {
        /// <summary>
        /// Created only from inside the library; the module supplies the network interface that
        /// every send method below queues its commands on.
        /// </summary>
        internal PWStarInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
            
        }

        /// <summary>
        /// This interface keeps no state of its own, so there is nothing to persist into the module
        /// data.
        /// </summary>
        internal override void SaveData(PWModuleData pvModuleData)
        {
            
        }

        /// <summary>
        /// Nothing is restored because SaveData writes nothing.
        /// </summary>
        internal override void LoadData(PWModuleData pvModuleData)
        {
            
        }

        /// <summary>
        /// Event raised when a star stack status report is received.
        /// </summary>
        public event EventHandler<PWStarStackStatusReportEventArgs> StarStackStatusReport;
        /// <summary>
        /// The handler is only invoked when at least one subscriber is attached, so raising with no
        /// listeners does nothing.
        /// </summary>
        internal void RaiseStarStackStatusReport(PWStarStackStatusReportEventArgs e)
        {
            if (StarStackStatusReport != null)
            {
                StarStackStatusReport(this, e);
            }
        }

        protected override void OnNotifyRoutedCommand(PWRoutedCommandEventArgs e)
        {
            base.OnNotifyRoutedCommand(e);
        }
        protected override void OnNotifyRoutedApplicationMessage(PWRoutedApplicationMessageEventArgs e)
        {
            base.OnNotifyRoutedApplicationMessage(e);
        }

        /// <summary>
        /// Command id 0x0135 marks a routed application message; every other routed command is
        /// raised and always answered with a reply.
        /// </summary>
        internal override void RaiseNotifyRoutedCommand(PWRoutedCommandEventArgs e)
        {
            //Validate, Acknowledge and Reply to the routed command as appropriate
            if (e.Result.RequestCommandId != 0x0135)
            {
                OnNotifyRoutedCommand(e);
                // The reply goes out after subscribers have been notified, so handlers see the
                // command before the sender is acknowledged.
                SendRoutedCommandReply(e.Result);
                return;
            }

            // Both casts may yield null; the application message event is raised only when the
            // result and the source have the expected types.
            PWRoutedApplicationMessageResult routedAMR = e.Result as PWRoutedApplicationMessageResult;
            PWAbstractHandlesApplicationMessage senderModule = e.Source as PWAbstractHandlesApplicationMessage;
            if (routedAMR != null && senderModule != null)
            {
                OnNotifyRoutedApplicationMessage(new PWRoutedApplicationMessageEventArgs(senderModule, routedAMR));
            }

            // Replies are skipped for broadcasts and for messages that ask for no response, so one
            // broadcast does not trigger a reply from every receiver.
            if (routedAMR != null && !routedAMR.IsBroadcast && routedAMR.ResponseRequired)
            {
                SendRoutedCommandReply(routedAMR);
            }
        }



        /// <summary>
        /// Sends the broadcast group add command.
        /// </summary>
        /// <param name="tag">Send object.</param>
        /// <param name="resultHandler">The method that will be called when command reply is received.</param>
        /// <param name="priority">Request Priority.</param>
        /// <param name="groupMac">The group mac addr.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="portMask">The port mask.</param>
        /// <returns>command handle that can be used to find the original request and any result.</returns>
        public ulong SendAddToBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ulong groupMac, byte taskId, PWPortMask portMask)
        {
            // Checks the network state before anything is built, so a failing check leaves no
            // half-built command in the queue.
            this.Module.NetworkInterface.ThrowCommandCheck(true, false);
            var _command = PWCommandFactory.Instance.CreateSendableCommand<Commands.Interfaces.Sendable.IAddToGroupRequest>(this.Module);

            // Tag, handler and priority must be set before enqueueing, because the queue uses them
            // once the command is sent.
            _command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // Parameters go in the order group mac, task id, port mask, as the sendable command
            // expects them.
            _command.SetExtraParameters(groupMac, taskId, portMask);

            _command.RequestProtocol.Enqueue(this.Module.NetworkInterface);



            // The handle is assigned by the factory when the command is created, so it can be
            // returned after enqueueing.
            return _command.CommandHandle;
        }

        /// <summary>
        /// Sends the clear group mac table request.
        /// </summary>
        /// <param name="tag">Send object.</param>
        /// <param name="resultHandler">The method that will be called when command reply is received.</param>
        /// <param name="priority">Request Priority.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>command handle that can be used to find the original request and any result.</returns>
        public ulong SendClearGroupMacTableRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte taskId)
        {
            // Same precondition as the other group requests: the network must pass the command
            // check before a request is queued.
            this.Module.NetworkInterface.ThrowCommandCheck(true, false);
            var _command = PWCommandFactory.Instance.CreateSendableCommand<Commands.Interfaces.Sendable.IClearGroupMacTableRequest>(this.Module);

            _command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // Only the task id is needed; clearing covers the whole group mac table, so no group
            // mac is given.
            _command.SetExtraParameters(taskId);

            _command.RequestProtocol.Enqueue(this.Module.NetworkInterface);



            return _command.CommandHandle;
        }

        /// <summary>
        /// Sends the remove from broadcast group request.
        /// </summary>
        /// <param name="tag">Send object.</param>
        /// <param name="resultHandler">The method that will be called when command reply is received.</param>
        /// <param name="priority">Request Priority.</param>
        /// <param name="groupMac">The group mac addr.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>command handle that can be used to find the original request and any result.</returns>
        public ulong SendRemoveFromBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ulong groupMac, byte taskId)
        {
            // Removal goes through the same checks and queueing steps as the add request, but it
            // takes no port mask.
            this.Module.NetworkInterface.ThrowCommandCheck(true, false);
            var _command = PWCommandFactory.Instance.CreateSendableCommand<Commands.Interfaces.Sendable.IRemoveFromGroupRequest>(this.Module);

            _command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // Parameter order is group mac, then task id.
            _command.SetExtraParameters(groupMac, taskId);

            _command.RequestProtocol.Enqueue(this.Module.NetworkInterface);



            return _command.CommandHandle;
        }
    }
}
