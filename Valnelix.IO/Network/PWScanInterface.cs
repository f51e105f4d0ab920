/*
 * Lets a Scan sed module send its commands. Each method creates a command for the module through
 * PWCommandFactory, sets the tag, result handler and priority, adds any command-specific values,
 * enqueues it on the module's network interface and returns its handle. Log reading goes to the
 * shared PWReadLogdataImplementation with PWScanLogDataResult as the result type, and the
 * IReadLogdataSupport member forwards to SendScanLogRequest.
 */
using System;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes.Scan;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// Scan sed interface
    /// </summary>
    public class PWScanInterface : PWAbstractSedActuator, IReadLogdataSupport
    {
        public PWScanInterface(PWModuleInterface pvModule) : base(pvModule) { }

        public ulong SendScanLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(
                tag, resultHandler, priority, blockNumber, Module, typeof(PWScanLogDataResult));
        }

        public ulong SendSetScanParametersRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
            PWScanSensitivityMode sensitivityMode, PWScanDaylightOverride daylightOverride, byte switchDelay)
        {
            // A switchDelay of 0 is rejected before any command is created; 1 to 255 are passed
            // on.
            if (switchDelay < 1)
                throw new ArgumentException("switchDelay value too small");
            ISendableCommand newCommand = PWCommandFactory.Instance.CreateSendableCommand<ISetScanParametersRequest>(Module);
            newCommand.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // Values are set before Enqueue, so an argument rejected by the command's own checks
            // throws and nothing is queued.
            newCommand.SetExtraParameters(sensitivityMode, daylightOverride, switchDelay);
            newCommand.RequestProtocol.Enqueue(Module.NetworkInterface);
            return newCommand.CommandHandle;
        }

        public ulong SendStartLightCalibrationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            ISendableCommand newCommand = PWCommandFactory.Instance.CreateSendableCommand<IStartLightCalibrationRequest>(Module);
            newCommand.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // No extra parameters are set, so this command carries only the default tag, handler
            // and priority.
            newCommand.RequestProtocol.Enqueue(Module.NetworkInterface);
            return newCommand.CommandHandle;
        }

        public ulong SendSetYearMonthAndFlashAddressRequest(object tag, PWCommandResultHandler resultHandler,
            PWRequestPriority priority, PWClockInfo yearMonth, bool resetFlashAddress)
        {
            ISendableCommand newCommand = PWCommandFactory.Instance.CreateSendableCommand<ISetClockAndFlashRequest>(Module);
            newCommand.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            newCommand.SetExtraParameters(yearMonth, resetFlashAddress);
            newCommand.RequestProtocol.Enqueue(Module.NetworkInterface);
            return newCommand.CommandHandle;
        }

        #region IReadLogdataSupport Members

        ulong IReadLogdataSupport.SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            // Routes the interface call to the public method, so both paths build the same log
            // request.
            return SendScanLogRequest(tag, resultHandler, priority, blockNumber);
        }

        #endregion
    }
}
