/*
 * Queues commands for a power-measuring module and reads back their replies. Almost every public
 * method follows the same path: an optional precondition check, a command built by
 * PWCommandFactory for a request interface, the caller's tag, handler and priority, any extra
 * parameters, then Enqueue on the module's NetworkInterface and the command handle as the return
 * value. Calibration is the shared state. It is filled by a successful calibration reply or by
 * LoadData, written out by SaveData, and required wherever watts are turned into raw pulses for
 * schedules, logs and overload limits. Some senders put a private handler ahead of the caller's,
 * so that module state is updated before the caller sees the reply. The schedule check keeps the
 * expected flash contents and the caller's handler in fields until VerifySchedule runs.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// Exposes the power-module command set. IReadLogdataSupport is met by the explicit method near
    /// the end, and the add, remove and clear group-table senders cover the broadcast group
    /// operations.
    /// </summary>
    public class PWNRInterface : PWAbstractSpecialized, IReadLogdataSupport, IHandlesBroadcastGroups 
    {
        /// <summary>
        /// Only code inside this assembly can create an instance, and it is bound to the given
        /// module through the base constructor.
        /// </summary>
        internal PWNRInterface(PWModuleInterface pvModule) : base(pvModule) { }
        /// <summary>
        /// Stays null until a successful calibration reply or a LoadData call that finds all four
        /// stored values. The schedule, log and overload senders check it first because they need
        /// its gains and offsets.
        /// </summary>
        public PWModuleCalibrationInfoResult Calibration { get; internal set; }

        /// <summary>
        /// Requests power meter information, and refuses to queue it while Calibration is unknown.
        /// </summary>
        public ulong SendPowerMeterInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            // The network interface's power-module check runs before any command is built, so a
            // rejected call queues nothing.
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            if (Calibration == null)
            {
                // The failure is logged before the exception is thrown, so it appears in the
                // interface log even if the caller swallows the exception.
                Module.NetworkInterface.LogMessage("Calibration info must be known", PWMessageType.IOException);
                throw new PWCalibrationNullException();
            }
            // Standard sequence: build the command for this module, attach the tag, handler and
            // priority, queue it on the module's network interface, and hand back the command's
            // handle.
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IPowerMeterInfoRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        public ulong SendSetRelayPositionRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        bool relayOpen)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            // Because the relayinfo received is the same package as enquired for, we need to make sure we understand what the reply means
            resultHandler = new PWCommandResultHandler(AfterSetRelayPositionRequest) + resultHandler;

            // The handler given to the command is the combined delegate, so
            // AfterSetRelayPositionRequest runs first and the caller's handler second. A null
            // caller handler leaves only the private one.
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ISetRelayRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // relayOpen is the only extra parameter and selects the relay position being
            // requested.
            cmnd.SetExtraParameters(relayOpen);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Copies the position reported in the reply into ModuleInfo.RelayOpen, but only on success
        /// with a PWSetRelayResult. Any other state or result type leaves the stored position
        /// untouched. The `is` test already excludes null.
        /// </summary>
        private void AfterSetRelayPositionRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success && e.CommandResult != null && e.CommandResult is PWSetRelayResult)
            {
                PWSetRelayResult result = (PWSetRelayResult)e.CommandResult;
                this.Module.ModuleInfo.RelayOpen = result.RelayOpenReplied;
            }
        }

        /// <summary>
        /// Enables or disables the module's schedule according to scheduleEnabled.
        /// </summary>
        public ulong SendScheduleEnableDisableRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        bool scheduleEnabled)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IActivateScheduleRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // The second extra parameter is always false from this method.
            cmnd.SetExtraParameters(scheduleEnabled, false);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Asks the module for its calibration values. The reply is stored into Calibration by
        /// AfterCalibInfoRequest before the caller's handler runs.
        /// </summary>
        public ulong SendModuleCalibrationInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            // The private handler comes first in the combined delegate, so Calibration is already
            // set when the caller's handler is invoked.
            resultHandler = new PWCommandResultHandler(AfterCalibInfoRequest) + resultHandler;

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ICalibrationInfoRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Only a successful PWModuleCalibrationInfoResult replaces Calibration. A failed request
        /// keeps the previous value, including one restored by LoadData.
        /// </summary>
        private void AfterCalibInfoRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success && e.CommandResult != null && e.CommandResult is PWModuleCalibrationInfoResult)
            {
                PWModuleCalibrationInfoResult result = (PWModuleCalibrationInfoResult)e.CommandResult;
                this.Calibration = result;
            }
        }

        /// <summary>
        /// Virtual, so a derived specialization can replace how clock information is requested.
        /// </summary>
        public virtual ulong SendGetClockInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IGetClockRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;

        }

        /// <summary>
        /// Reads one log block by number. No power-module check runs here. Calibration and
        /// ModuleInfo must both be present, and the request is then delegated to
        /// PWReadLogdataImplementation, which is told to produce PWCircleLogDataResult.
        /// </summary>
        public ulong SendPowerMeterLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        ushort blockNumber)
        {
            if (Calibration == null)
            {
                Module.NetworkInterface.LogMessage("Calibration info must be known", PWMessageType.IOException);
                throw new PWCalibrationNullException();
            }
            if (Module == null || Module.ModuleInfo == null)
            {
                Module.NetworkInterface.LogMessage("Moduleinfo info must be known", PWMessageType.IOException);
                throw new PWInfoMissingException("Moduleinfo info must be known");
            }

            // The result type decides how the shared log implementation decodes the block for this
            // module kind.
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, blockNumber, this.Module, typeof(PWCircleLogDataResult));
        }

        /// <summary>
        /// Reads log data by an absolute range from fromAbs to toAbs, with the same calibration and
        /// module-info preconditions as the block overload.
        /// </summary>
        [Obsolete("This command is only supported for commandgroup version 1.0 which is not used anymore")]
        public ulong SendPowerMeterLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        uint fromAbs, uint toAbs)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            if (Calibration == null)
            {
                Module.NetworkInterface.LogMessage("Calibration info must be known", PWMessageType.IOException);
                throw new PWCalibrationNullException();
            }
            if (Module == null || Module.ModuleInfo == null)
            {
                Module.NetworkInterface.LogMessage("Moduleinfo info must be known", PWMessageType.IOException);
                throw new PWInfoMissingException();
            }
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IPowerMeterLogDataByAbsRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // Both range bounds are passed unchanged as extra parameters.
            cmnd.SetExtraParameters(fromAbs, toAbs);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Expected flash contents of the schedule, as concatenated hex strings, one per slot. It
        /// is null while no check is prepared and is compared by VerifySchedule.
        /// </summary>
        string _CheckScheduleExpectedSchedule = null;
        /// <summary>
        /// The caller's handler for the pending schedule check. VerifySchedule forwards the
        /// rewritten result to it.
        /// </summary>
        PWCommandResultHandler _CheckScheduleOriginalResultHandler;

        /// <summary>
        /// Checks the schedule stored on the module. It encodes the expected schedule the same way
        /// SendScheduleBlockPrepareRequest does, reads raw flash from the schedule address, and
        /// lets VerifySchedule compare the two.
        /// </summary>
        public ulong SendCheckFullScheduleRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        int[] expectedSchedule)
        {
            // Cleared first, so a call that fails validation below leaves no expected string from
            // an earlier check.
            _CheckScheduleExpectedSchedule = null;
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            // 7 × 24 × 4 = 672 slots are required, the same count SendNewScheduleRequest enforces.
            if (expectedSchedule.Length != (7 * 24 * 4))
            {
                throw new ArgumentException("Unexcepted size of schedule, schedule array should contain exactly 672 elements");
            }
            uint scheduleStart = 0x73000;

            string expectedScheduleInHex = string.Empty;

            // Maps each slot: -1 becomes FFFF, 0 becomes 0000, 1 to 65534 becomes calibrated raw
            // pulses, and anything else throws. 65535 is rejected because the upper test is
            // strict.
            for (int i = 0; i < expectedSchedule.Length; i++)
            {
                if (expectedSchedule[i] == -1)
                {
                    expectedScheduleInHex += "FFFF";
                }
                else if (expectedSchedule[i] == 0)
                {
                    expectedScheduleInHex += "0000";
                }
                else if (expectedSchedule[i] > 0 && expectedSchedule[i] < ushort.MaxValue)
                {
                    // Watts are turned into corrected pulses per second, then the four calibration
                    // values undo the correction to give the raw pulse count, which is truncated
                    // to ushort.
                    double CorrectedPulses = CalcPulses.WattToCorrectedPulses(expectedSchedule[i], PowerConsumptionTimeSpan.OneSecond);

                    ushort uncorrentedPulses = (ushort)CalcPulses.UncorrectPulses(
                                                                                    CorrectedPulses,
                                                                                    PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneSecond,
                                                                                    Calibration.OffsetNoise,
                                                                                    Calibration.OffsetTotal,
                                                                                    Calibration.GainA,
                                                                                    Calibration.GainB);
                    // Odd slots get one extra pulse. For example, 100 raw pulses encode as 100 at
                    // index 2 and as 101 at index 3. SendScheduleBlockPrepareRequest applies the
                    // same parity, so the expected text matches what it writes.
                    expectedScheduleInHex += PWHexEncoding.UInt16ToHexString((ushort)(uncorrentedPulses + (i & 1)));
                }
                else
                {
                    throw new ArgumentOutOfRangeException(expectedSchedule[i] + " is not a valid value for a schedule. Expected range is between -1 and " + ushort.MaxValue);
                }
            }
            // Both fields are set only after every slot has encoded without error.
            _CheckScheduleExpectedSchedule = expectedScheduleInHex;
            _CheckScheduleOriginalResultHandler = resultHandler;


            // The caller's handler is not combined here. VerifySchedule alone receives the reply
            // and calls the caller's handler itself.
            PWCommandResultHandler resultHandlerNew = new PWCommandResultHandler(VerifySchedule);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IReadFlashRequest>(Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandlerNew, priority);
            // Reads from the schedule start address with a count of 42. It asks for a
            // PWRawReadFlashResult so the data arrive as a string to compare.
            cmnd.SetExtraParameters(scheduleStart, 42, typeof(PWRawReadFlashResult));
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// On success it replaces e.CommandResult with a PWCheckScheduleResult whose ScheduleOK is
        /// true only when the flash string equals the expected string exactly. Any other command
        /// state is forwarded with the event unchanged. Each path calls the stored handler once.
        /// </summary>
        void VerifySchedule(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                // A reply of another result type becomes null through `as` and is reported as a
                // failed check with no data.
                PWRawReadFlashResult result = e.CommandResult as PWRawReadFlashResult;
                if (result == null)
                {
                    e.CommandResult = new PWCheckScheduleResult(null) { ScheduleOK = false };
                    _CheckScheduleOriginalResultHandler(sender, commandHandle, e);
                    return;
                }
                // A null or empty data string is reported as a failed check that carries the data
                // as received.
                if (string.IsNullOrEmpty(result.DataString))
                {
                    e.CommandResult = new PWCheckScheduleResult(result.DataString) { ScheduleOK = false };
                    _CheckScheduleOriginalResultHandler(sender, commandHandle, e);
                    return;
                }
                // String equality is ordinal and case-sensitive, so hex text that differs only in
                // letter case counts as a mismatch.
                if (result.DataString == _CheckScheduleExpectedSchedule)
                {
                    e.CommandResult = new PWCheckScheduleResult(result.DataString) { ScheduleOK = true };
                    _CheckScheduleOriginalResultHandler(sender, commandHandle, e);
                    return;
                }
                //Schedule isn't correct, logging the differences.
                string schedulee = result.DataString;
                // Logs the index of each four-character slot that differs. Both strings must hold
                // at least 672 × 4 = 2688 characters, or Substring throws.
                for (int i = 0; i < (7 * 24 * 4); i++)
                {
                    if (schedulee.Substring(i * 4, 4) != _CheckScheduleExpectedSchedule.Substring(i * 4, 4))
                    {
                        this.Module.NetworkInterface.LogMessage("Block " + i + " does not match", PWMessageType.IOMessage);
                    }
                }
                // The mismatch result carries the data actually read, so the caller can inspect
                // it.
                e.CommandResult = new PWCheckScheduleResult(result.DataString) { ScheduleOK = false };
                _CheckScheduleOriginalResultHandler(sender, commandHandle, e);
            }
            else
            {
                // Timeouts and errors reach the caller with the original result untouched.
                _CheckScheduleOriginalResultHandler(sender, commandHandle, e);
            }
        }


        /// <summary>
        /// Sends the year and month from yearMonth, and resetFlashAddress chooses whether the
        /// module's flash address is reset as well.
        /// </summary>
        public ulong SendSetYearMonthAndFlashAddressRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        PWClockInfo yearMonth, bool resetFlashAddress)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ISetClockAndFlashRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(yearMonth, resetFlashAddress);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Adds the module to the broadcast group groupMac for taskId, limited to the ports in
        /// portMask.
        /// </summary>
        public ulong SendAddToBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        ulong groupMac, byte taskId, PWPortMask portMask)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IAddToGroupRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(groupMac,taskId,portMask);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Removes the module from broadcast group groupMac for taskId.
        /// </summary>
        public ulong SendRemoveFromBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        ulong groupMac, byte taskId)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IRemoveFromGroupRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(groupMac, taskId);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Writes a full 672-slot schedule. It checks Calibration, null and length, converts the
        /// slots to hex blocks, and only then builds the command, so an invalid slot throws before
        /// anything is queued.
        /// </summary>
        public ulong SendNewScheduleRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        int[] schedule)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            if (Calibration == null)
            {
                Module.NetworkInterface.LogMessage("Calibration info must be known", PWMessageType.IOException);
                throw new PWCalibrationNullException();
            }
            if (schedule == null)
            {
                Module.NetworkInterface.LogMessage("Schedule is null", PWMessageType.IOException);
                throw new ArgumentNullException("schedule", "Schedule is null");
            }
            if (schedule.Length != 672)
            {
                Module.NetworkInterface.LogMessage("Schedule size invalid", PWMessageType.IOException);
                throw new ArgumentException("Schedule size invalid", "schedule");
            }
            // 672 / 8 = 84 blocks of eight hex strings each.
            string[][] scheduleArray = SendScheduleBlockPrepareRequest(schedule);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ISendScheduleRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(scheduleArray);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Splits the schedule into blocks of eight encoded slots. The counter runs across all
        /// blocks, so slot k lands in block k / 8 at position k % 8. For example, slot 9 goes to
        /// block 1, position 1. Integer division drops any trailing slots beyond a multiple of
        /// eight.
        /// </summary>
        string[][] SendScheduleBlockPrepareRequest(int[] pvSchedule)
        {
            string[][] scheduleArray = new string[pvSchedule.Length / 8][];
            int scheduleArrayCopyCounter = 0;

            for (int i = 0; i < scheduleArray.GetLength(0); i++)
            {
                scheduleArray[i] = new string[8];
                for (int x = 0; x < 8; x++)
                {
                    // Same mapping as the schedule check: -1 becomes FFFF, 0 becomes 0000, and 1
                    // to 65534 becomes calibrated pulses.
                    if (pvSchedule[scheduleArrayCopyCounter] == -1)
                    {
                        scheduleArray[i][x] = "FFFF";
                    }
                    else if (pvSchedule[scheduleArrayCopyCounter] == 0)
                    {
                        scheduleArray[i][x] = "0000";
                    }
                    else if (pvSchedule[scheduleArrayCopyCounter] > 0 && pvSchedule[scheduleArrayCopyCounter] < ushort.MaxValue)
                    {
                        double correctedPulses = CalcPulses.WattToCorrectedPulses(pvSchedule[scheduleArrayCopyCounter], PowerConsumptionTimeSpan.OneSecond);
                        ushort UncorrectedPulses = (ushort)CalcPulses.UncorrectPulses(
                                                                                        correctedPulses,
                                                                                        PowerConsumptionTimeSpan.OneSecond,
                                                                                        PowerConsumptionTimeSpan.OneSecond,
                                                                                        Calibration.OffsetNoise,
                                                                                        Calibration.OffsetTotal,
                                                                                        Calibration.GainA,
                                                                                        Calibration.GainB);
                        // Parity uses the overall slot index, not the position inside the block,
                        // so the result matches the encoding in SendCheckFullScheduleRequest.
                        scheduleArray[i][x] = PWHexEncoding.UInt16ToHexString((ushort)(UncorrectedPulses + (scheduleArrayCopyCounter & 1)));
                    }
                    else
                    {
                        // The exception ends preparation, so no partially filled block list is
                        // sent.
                        Module.NetworkInterface.LogMessage("Schedule formatting invalid.", PWMessageType.IOException);
                        throw new ArgumentException("Invalid value");
                    }
                    scheduleArrayCopyCounter += 1;
                }
            }
            return scheduleArray;
        }


        /// <summary>
        /// Fills the schedule with one value. It accepts -1 to 65535 inclusive, needs Calibration,
        /// and passes the value on unconverted. Unlike the other senders, a missing calibration
        /// raises InvalidOperationException here.
        /// </summary>
        public ulong SendFillScheduleRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        int scheduleValue)
        {
            if ((scheduleValue < -1) || (scheduleValue > ushort.MaxValue))
            {
                Module.NetworkInterface.LogMessage("ScheduleValue parameter invalid", PWMessageType.IOException);
                throw new ArgumentException("ScheduleValue parameter invalid");
            }
            if (Calibration == null)
            {
                Module.NetworkInterface.LogMessage("Calibration is not set", PWMessageType.IOException);
                throw new InvalidOperationException("Calibration is not set");
            }
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IFillScheduleRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(scheduleValue);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;

        }


        /// <summary>
        /// Requires a storage handler. It then writes the four calibration values under the same
        /// keys LoadData reads, and writes nothing when Calibration is null.
        /// </summary>
        internal override void SaveData(PWModuleData pvModuleData)
        {
            if (PWNetworks.Instance.Storage == null)
            {
                Module.NetworkInterface.LogMessage("Storage handler is null", PWMessageType.HostDataException);
                throw new ArgumentException("Storage handler is null");
            }
            if (this.Calibration != null)
            {
                pvModuleData.Properties["GainA"] = Calibration.GainA;
                pvModuleData.Properties["GainB"] = Calibration.GainB;
                pvModuleData.Properties["OffsetNoise"] = Calibration.OffsetNoise;
                pvModuleData.Properties["OffsetTotal"] = Calibration.OffsetTotal;
            }
        }

        /// <summary>
        /// Restores Calibration only when all four keys exist. If any key is missing, the current
        /// value is kept. Each value must be a boxed float, so a stored double fails the `is float`
        /// test and throws.
        /// </summary>
        internal override void LoadData(PWModuleData pvModuleData)
        {
            if (pvModuleData == null)
            {
                Module.NetworkInterface.LogMessage("Provided moduledata is null", PWMessageType.HostDataException);
                throw new ArgumentNullException("pvModuleData", "ModuleData is null");
            }
            if (pvModuleData.Properties.ContainsKey("GainA") &&
                pvModuleData.Properties.ContainsKey("GainB") &&
                pvModuleData.Properties.ContainsKey("OffsetNoise") &&
                pvModuleData.Properties.ContainsKey("OffsetTotal"))
            {
                float GainA;
                if (pvModuleData.Properties["GainA"] is float)
                {
                    GainA = (float)pvModuleData.Properties["GainA"];
                }
                else
                {
                    Module.NetworkInterface.LogMessage("Provided GainA is not a single", PWMessageType.HostDataException);
                    throw new ArgumentException("Provided GainA is not a single");
                }

                float GainB;
                if (pvModuleData.Properties["GainB"] is float)
                {
                    GainB = (float)pvModuleData.Properties["GainB"];
                }
                else
                {
                    Module.NetworkInterface.LogMessage("Provided GainB is not a single", PWMessageType.HostDataException);
                    throw new ArgumentException("Provided GainB is not a single");
                }

                float OffsetNoise;
                if (pvModuleData.Properties["OffsetNoise"] is float)
                {
                    OffsetNoise = (float)pvModuleData.Properties["OffsetNoise"];
                }
                else
                {
                    Module.NetworkInterface.LogMessage("Provided OffsetNoise is not a single", PWMessageType.HostDataException);
                    throw new ArgumentException("Provided OffsetNoise is not a single");
                }

                float OffsetTotal;
                if (pvModuleData.Properties["OffsetTotal"] is float)
                {
                    OffsetTotal = (float)pvModuleData.Properties["OffsetTotal"];
                }
                else
                {
                    Module.NetworkInterface.LogMessage("Provided OffsetTotal is not a single", PWMessageType.HostDataException);
                    throw new ArgumentException("Provided OffsetTotal is not a single");
                }
                // The constructor takes OffsetNoise first, then GainA, GainB and OffsetTotal,
                // which is not the order of the key checks.
                Calibration = new PWModuleCalibrationInfoResult(this.Module,
                                                OffsetNoise,
                                                GainA,
                                                GainB,
                                                OffsetTotal);
            }
        }


        /// <summary>
        /// Sets the measurement intervals for consumption and production, in that order as extra
        /// parameters.
        /// </summary>
        public ulong SendSetPowerMeasurementIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority,
                                        ushort consumptionInterval, ushort productionInterval)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ISetMeasurementIntervalRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(consumptionInterval, productionInterval);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Clears the module's group MAC table for the given taskId.
        /// </summary>
        public ulong SendClearGroupMacTableRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte taskId)
        {
            this.Module.NetworkInterface.ThrowCommandCheck(isPowerModule: true);

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IClearGroupMacTableRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(taskId);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// The interface path forwards to the block-number overload, so the same Calibration and
        /// ModuleInfo checks apply.
        /// </summary>
        ulong IReadLogdataSupport.SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            return SendPowerMeterLogRequest(tag, resultHandler, priority, blockNumber);
        }

        /// <summary>
        /// One request type both sets and gets the initial relay state. Setting passes false
        /// followed by the state, while GetInitialRelaisStateRequest passes only true. Neither runs
        /// the power-module check.
        /// </summary>
        public ulong SetInitialRelaisStateRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWInitialRelaisStateType InitialState)
        {
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ICircleGetSetInitialRelaisStateRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(false, InitialState);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }
        public ulong GetInitialRelaisStateRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ICircleGetSetInitialRelaisStateRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(true);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }

        /// <summary>
        /// Returns 0 instead of throwing when the module's specialization is not a PWNRInterface or
        /// has no calibration, and 0 then means nothing was queued. Wattage is converted to raw
        /// pulses per second with that specialization's calibration.
        /// </summary>
        public ulong SetUserOverloadProtection(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double Wattage, uint Duration)
        { 
            if (!(Module.Specialized is PWNRInterface))
            { return 0; }
            if ((Module.Specialized as PWNRInterface).Calibration == null)
            { return 0; }

            PWNRInterface PWNRInterfaceInfo = Module.Specialized as PWNRInterface;

            double CorrectedPulses = CalcPulses.WattToCorrectedPulses(Wattage, PowerConsumptionTimeSpan.OneSecond);

            ushort UncorrectedPulses = (ushort)CalcPulses.UncorrectPulses(
                                                                            CorrectedPulses,
                                                                            PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneSecond,
                                                                            PWNRInterfaceInfo.Calibration.OffsetNoise,
                                                                            PWNRInterfaceInfo.Calibration.OffsetTotal,
                                                                            PWNRInterfaceInfo.Calibration.GainA,
                                                                            PWNRInterfaceInfo.Calibration.GainB);


            // The limit in pulses is multiplied by Duration as uint. For example, 200 raw pulses
            // and a duration of 30 give 6000.
            uint DurationPulses = UncorrectedPulses * Duration;

            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ICircleGetSetUserOverloadProtectionRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // false selects setting, followed by the pulse limit and the duration total.
            cmnd.SetExtraParameters(false, UncorrectedPulses, DurationPulses);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;


        }
        /// <summary>
        /// Reads the overload protection setting back by passing only true to the shared get/set
        /// request.
        /// </summary>
        public ulong GetUserOverloadProtection(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<ICircleGetSetUserOverloadProtectionRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.SetExtraParameters(true);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }	

        /// <summary>
        /// Resets the overload state. It takes no extra parameters and runs no precondition checks.
        /// </summary>
        public ulong SendOverloadResetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            ISendableCommand cmnd = PWCommandFactory.Instance.CreateSendableCommand<IPWCircleOverloadResetRequest>(this.Module);
            cmnd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmnd.RequestProtocol.Enqueue(this.Module.NetworkInterface);
            return cmnd.CommandHandle;
        }	
    }
}
