/*
 * Exposes send methods for a Sense module and an event for its reports. Each send method asks the
 * command factory for a command bound to this module and sets tag, handler and priority on its
 * request protocol. It then passes the command-specific values through SetExtraParameters,
 * enqueues the command on the module's network interface and returns its handle. Boundary values
 * are range-checked and converted to raw sensor units before the command is built. Log reads go
 * through a shared log-data helper, which the explicit IReadLogdataSupport method also reaches.
 */
using System;
using Valnelix.IO.Data;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.DataTypes.Sense;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Network
{
    public class PWSenseInterface : PWAbstractSedActuator, IReadLogdataSupport
    {
        /// <summary>
        /// Event handler that hooks up events that the Sense module has raised.
        /// </summary>
        public event EventHandler<PWSenseReportEventArgs> SenseReport;

        //May only be called by the PWModuleInterface factory
        internal PWSenseInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {

        }

        /// <summary>
        /// Raises the <see cref="SenseReport"/> event.
        /// </summary>
        /// <param name="e">Contains PWSenseReportEventArgs.</param>
        /// <seealso cref="PWSenseReportEventArgs"/>
        internal void RaiseSenseReport(PWSenseReportEventArgs e)
        {
            // Event will be null if there are no subscribers.
            if (SenseReport != null)
                SenseReport(this, e);
        }

        public ulong SendSetYearMonthAndFlashAddressRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWClockInfo yearMonth, bool resetFlashAddress)
        {
            // The order matters: both sets of parameters are placed on the command before Enqueue
            // is called with the module's network interface.
            var command = PWCommandFactory.Instance.CreateSendableCommand<ISetClockAndFlashRequest>(this.Module);

            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The clock and the flag are passed in the order the set-clock command casts them,
            // clock first and reset flag second.
            command.SetExtraParameters(yearMonth,resetFlashAddress);

            command.RequestProtocol.Enqueue(this.Module.NetworkInterface);

            return command.CommandHandle;
        }

        public ulong SendSenseSetSwitchBoundariesRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWSenseBoundaryType boundaryType, double upperBoundary, PWSenseBoundaryAction upperAction, double lowerBoundary, PWSenseBoundaryAction lowerAction)
        {
            ushort rawUpperBoundary;
            ushort rawLowerBoundary;

            // Both bounds are validated before any command is created, so a bad value throws
            // without enqueuing anything.
            switch (boundaryType)
            {
                case PWSenseBoundaryType.HumidityBoundary:
                    // Humidity limits are 5 to 95 inclusive: 4.9 throws and 95.0 passes. The upper
                    // checks throw ArgumentException, while the lower checks throw
                    // ArgumentOutOfRangeException with the message text passed as the parameter
                    // name.
                    if (upperBoundary < 5.0)
                        throw new ArgumentException("Upper Humidity Boundary value too small");
                    if (upperBoundary > 95.0)
                        throw new ArgumentException("Upper Humidity Boundary value too large");
                    if (lowerBoundary < 5)
                        throw new ArgumentOutOfRangeException("Lower Humidity Boundary value too small");
                    if (lowerBoundary > 95.0)
                        throw new ArgumentOutOfRangeException("Lower Humidity Boundary value too large");

                    rawUpperBoundary = SenseValuesCalculator.ConvertHumidityRH2Raw(upperBoundary);
                    rawLowerBoundary = SenseValuesCalculator.ConvertHumidityRH2Raw(lowerBoundary);
                    break;

                case PWSenseBoundaryType.TemperatureBoundary:
                    // Temperature limits are -40 to 60 inclusive. Both bounds are converted to raw
                    // 16-bit values by the calculator.
                    if (upperBoundary < -40.0)
                        throw new ArgumentOutOfRangeException("Upper Temperature Boundary value too small");
                    if (upperBoundary > 60.0)
                        throw new ArgumentOutOfRangeException("Upper Temperature Boundary value too large");
                    if (lowerBoundary < -40.0)
                        throw new ArgumentOutOfRangeException("Lower Temperature Boundary value too small");
                    if (lowerBoundary > 60.0)
                        throw new ArgumentOutOfRangeException("Lower Temperature Boundary value too large");

                    rawUpperBoundary = SenseValuesCalculator.ConvertTemperatureCelsius2Raw(upperBoundary);
                    rawLowerBoundary = SenseValuesCalculator.ConvertTemperatureCelsius2Raw(lowerBoundary);
                    break;

                default:
                    // Any other boundary type throws here, so both raw values are always assigned
                    // by the time the command is built.
                    throw new ArgumentOutOfRangeException("boundaryType");
            }

            var command = PWCommandFactory.Instance.CreateSendableCommand<ISetSenseSwitchBoundariesRequest>(this.Module);

            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The raw values are sent, not the caller's doubles, each followed by its action,
            // upper pair first and then lower pair.
            command.SetExtraParameters(boundaryType, rawUpperBoundary, upperAction, rawLowerBoundary, lowerAction);

            command.RequestProtocol.Enqueue(this.Module.NetworkInterface);

            return command.CommandHandle;
        }

        public ulong SendSenseSetReportIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte interval)
        {
            var command = PWCommandFactory.Instance.CreateSendableCommand<ISetSenseReportIntervalRequest>(this.Module);

            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The interval byte is passed through without any range check.
            command.SetExtraParameters(interval);

            command.RequestProtocol.Enqueue(this.Module.NetworkInterface);

            return command.CommandHandle;
        }

        /// <summary>
        /// Sends a log request to the module.
        /// </summary>
        /// <param name="tag">A tag used to identify the returning data</param>
        /// <param name="resultHandler">The returned event handler</param>
        /// <param name="priority">The package request priority</param>
        /// <param name="blockNumber">The number of the block containing the logdata</param>
        public ulong SendSenseLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            // The shared helper receives the module, the block number and PWSenseLogDataResult as
            // the result type.
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, blockNumber, this.Module,
                                                                         typeof(PWSenseLogDataResult));
        }

        /// <summary>
        /// Loading and saving add nothing to the base actuator's behaviour.
        /// </summary>
        internal override void LoadData(PWModuleData pvModuleData)
        {
            base.LoadData(pvModuleData);
        }

        internal override void SaveData(PWModuleData pvModuleData)
        {
            base.SaveData(pvModuleData);
        }

        #region IReadLogdataSupport Members

        /// <summary>
        /// Callers holding only an IReadLogdataSupport reference reach the same path as
        /// SendSenseLogRequest.
        /// </summary>
        ulong IReadLogdataSupport.SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            return this.SendSenseLogRequest(tag, resultHandler, priority, blockNumber);
        }

        #endregion
    }
}
