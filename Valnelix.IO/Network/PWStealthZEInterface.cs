/*
 * Exposes a module's EnOcean operations as queued requests and raises EnOcean events to
 * subscribers. Each Send method follows the same sequence. It creates the command for Module
 * through PWCommandFactory and applies the tag, result handler and priority. It passes any method
 * arguments through SetExtraParameters, enqueues the command on the module's network interface,
 * and returns the command's handle. The two events can only be raised from code inside the
 * assembly.
 */
#region

using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;

#endregion

namespace Valnelix.IO.Network
{
    public class PWStealthZEInterface : PWNRInterface
    {
        #region Events

        #region EnOceanReportId Event
        public event EventHandler<PWEnOceanReportIdEventArgs> EnOceanReportId;

        internal void RaiseEnOceanReportId(PWEnOceanReportIdEventArgs e)
        {
            // Copying the delegate to a local first means that a subscriber removing itself
            // between the null check and the call cannot cause a null invocation.
            var handler = EnOceanReportId;
            if (handler != null) handler(this, e);
        } 
        #endregion

        #region EnOceanReceiveRawData Event
        public event EventHandler<PWEnOceanReceiveRawDataEventArgs> EnOceanReceiveRawData;

        internal void RaiseEnOceanReceiveRawData(PWEnOceanReceiveRawDataEventArgs e)
        {
            var handler = EnOceanReceiveRawData;
            if (handler != null) handler(this, e);
        } 
        #endregion
        #endregion
        /// <summary>
        /// Internal, so only assembly code can create this class; it passes the module straight to
        /// the PWNRInterface constructor and sets nothing else.
        /// </summary>
        internal PWStealthZEInterface(PWModuleInterface pvModule)
            : base(pvModule) { }

        public ulong SendEnOceanSendRawDataRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, string data, string optionalData)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanSendRawDataRequest>(Module);
            // Defaults and extra parameters are both set before Enqueue, so the command is
            // complete when it enters the queue.
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // Both strings are passed on unchanged; any checking of them happens in the command's
            // SetExtraParameters.
            cmd.SetExtraParameters(data, optionalData);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            // The handle is read after Enqueue, so it is whatever value the command holds once
            // queued.
            return cmd.CommandHandle;
        }

        public ulong SendEnOceanSetTeachModeRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, bool isEnabled)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanSetTeachModeRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The value is boxed as bool; a type test in SetExtraParameters, like the uint checks
            // in PWPowerMeterLogDataRequestV1_0, matches only the exact boxed type.
            cmd.SetExtraParameters(isEnabled);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanAddToIdTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, uint id)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanAddToIdTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The id is boxed as uint, which passes an is-uint type test.
            cmd.SetExtraParameters(id);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanDeleteFromIdTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, uint id)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanDeleteFromIdTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(id);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanClearIdTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanClearIdTableRequest>(Module);
            // There is no SetExtraParameters call, because clearing the ID table takes no
            // arguments.
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanGetIdTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            // Same shape as the clear request: reading the ID table needs no arguments.
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanGetIdTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanAddToParseTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority,
            uint id, byte data, byte dataMask, byte status, byte statusMask, byte delay, byte portId,
            byte broadcastStatus)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanAddToParseTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // Eight values are passed by position, id first and broadcastStatus last; swapping two
            // byte arguments still compiles but changes where each value lands in the params
            // array.
            cmd.SetExtraParameters(id, data, dataMask, status, statusMask, delay, portId, broadcastStatus);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanDeleteFromParseTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, byte index)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanDeleteFromParseTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The index is boxed as byte, not int, so a byte type test in the command accepts it.
            cmd.SetExtraParameters(index);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanClearParseTableRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanClearParseTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // Like the ID-table clear, the parse-table clear sends no extra parameters.
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }

        public ulong SendEnOceanGetParseTableEntriesRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, byte index)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IEnOceanGetParseTableEntriesRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // Same single byte index as the delete request.
            cmd.SetExtraParameters(index);

            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);

            return cmd.CommandHandle;
        }
    }
}
