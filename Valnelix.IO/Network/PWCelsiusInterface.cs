/*
 * Builds and queues commands for a Celsius valve device on a module, mostly as hex-text payloads
 * sent through one raw I2C data request. ProcessRawI2CDataRequest queues each such command with
 * SendI2CDataDispatcher as its callback and stores the command's result object under its handle in
 * a dictionary guarded by a lock. When a reply arrives, SendI2CDataDispatcher looks that object
 * up, drops the entry once the command reaches a final state, and passes the result on. Some
 * operations chain two requests: the first reply's dispatcher queues a follow-up, and the final
 * answer reaches the caller under the first request's handle. Other methods build dedicated
 * command types and hand them the caller's handler directly.
 */
using System.Collections.Generic;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Interfaces;
using System;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// Adds valve, schedule, setpoint, log-reading and broadcast-group requests on top of
    /// PWSleepyEndDeviceInterface, using the Module and its NetworkInterface from that base. Each
    /// public request method returns the handle of the command it queued.
    /// </summary>
    public class PWCelsiusInterface : PWSleepyEndDeviceInterface, IReadLogdataSupport, IHandlesBroadcastGroups
    {
        /// <summary>
        /// Holds the pvIsSED flag given to the constructor.
        /// </summary>
        private bool m_IsSED = false;

        /// <summary>
        /// Guards m_SendI2CDataHandlers. The request methods write to it on the caller's thread,
        /// and SendI2CDataDispatcher reads and prunes it when results arrive.
        /// </summary>
        private object m_SendI2CDataHandlersLock = new object();
        /// <summary>
        /// Maps a raw I2C command handle to the result object that interprets that command's reply.
        /// An entry stays until the command reaches Success, Error, ErrorQueuing, Timeout or
        /// Canceled. Dictionary.Add throws if the same handle is added a second time.
        /// </summary>
        private Dictionary<ulong, PWBaseI2CDataResult> m_SendI2CDataHandlers = new Dictionary<ulong, PWBaseI2CDataResult>();

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        public event EventHandler<PWCelsiusReportEventArgs> CelsiusReport;
        /// <summary>
        /// Raises CelsiusReport with this interface as sender. Nothing happens when no handler is
        /// subscribed.
        /// </summary>
        internal void RaiseCelsiusReport(PWCelsiusReportEventArgs e)
        {
            if (CelsiusReport != null)
            {
                CelsiusReport(this, e);
            }
        }

        public PWCelsiusInterface(PWModuleInterface pvModule, bool pvIsSED)
            : base(pvModule)
        {
            m_IsSED = pvIsSED;
        }

        /// <summary>
        /// Shared path for every hex-payload command. It creates an ICelsiusSendI2CDataRequest for
        /// Module, sets SendI2CDataDispatcher rather than the caller's handler as the callback,
        /// sets the hex text and queues the command. It then stores resultHandler under the new
        /// handle, which is the key SendI2CDataDispatcher later uses to find it.
        /// </summary>
        private ulong ProcessRawI2CDataRequest(PWBaseI2CDataResult resultHandler, object tag, PWRequestPriority priority, string data)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusSendI2CDataRequest>(Module);
            // Routing the callback through SendI2CDataDispatcher lets a per-command result object
            // parse the raw reply before any caller code sees it.
            cmd.RequestProtocol.SetDefaultParameters(tag, SendI2CDataDispatcher, priority);
            cmd.SetExtraParameters(data);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            var handle = cmd.CommandHandle;
            //Save the handle and result handler
            lock (m_SendI2CDataHandlersLock)
            {
                m_SendI2CDataHandlers.Add(handle, resultHandler);
            }
            return handle;
        }

        /// <summary>
        /// Callback for every raw I2C command queued by ProcessRawI2CDataRequest. It finds the
        /// stored result object by command handle, removes the entry on a final state, and then
        /// lets that object process the reply.
        /// </summary>
        private void SendI2CDataDispatcher(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            PWBaseI2CDataResult resultHandler = null;
            lock (m_SendI2CDataHandlersLock)
            {
                m_SendI2CDataHandlers.TryGetValue(commandHandle, out resultHandler);
                // Only these five states end a command. Any other state leaves the entry in place,
                // so later callbacks for the same handle still reach the same result object.
                if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.ErrorQueuing || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Canceled)
                {
                    m_SendI2CDataHandlers.Remove(commandHandle);
                }
            }
            // If no entry was found, the callback is dropped without any report. The handler runs
            // after the lock is released, so the lock is not held while it works, including while
            // it queues follow-up requests.
            if (resultHandler != null)
            {
                // The reply is cast with "as", so a result of another type reaches
                // ProcessResultHandler as null.
                resultHandler.ProcessResultHandler(e.CommandResult as PWCelsiusBasicI2CResult, sender, commandHandle, e);
            }
        }

        /// <summary>
        /// Middle step of the time-then-start chain used by StartValveControl. With a successful,
        /// valid time it queues the start request carrying the time pointer. For example, a Raw of
        /// 300 formats with "X4" as "012C", giving the payload "01012C". Otherwise, on a final
        /// state, it reports a false ack/nack to the caller.
        /// </summary>
        private void TimeReceivedDispatcher(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            PWCelsiusTimeResult time = e.CommandResult as PWCelsiusTimeResult;

            // All four conditions must hold. A Success whose Raw equals POINTER_INVALID falls
            // through to the failure branch below and is reported as a false ack/nack.
            if (e.CommandState == PWCommandState.Success && time != null && time.Raw != PWCelsiusTimeResult.POINTER_INVALID && time.DispatchedHandler != null)
            {
                // The new ack/nack result gets StartDispatcher as its callback and carries the
                // caller's handler and priority forward, so StartDispatcher can finish the chain.
                PWCelsiusAckNackResult resultHandler = new PWCelsiusAckNackResult(StartDispatcher, time.DispatchedHandler, time.Priority);
                // The follow-up start request sends the device's time pointer as four hex digits
                // after "01". The caller's handle is kept so the final callback can be routed back
                // to the caller.
                resultHandler.OriginalHandle = time.OriginalHandle;
                ProcessRawI2CDataRequest(resultHandler, e.Tag, time.Priority, "01" + time.Raw.ToString("X4"));
                return;
            }

            // Replacing e.CommandResult with a false ack/nack gives the caller the same result
            // type on failure that the start step delivers on success, instead of the intermediate
            // time result.
            if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.ErrorQueuing || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Canceled)
            {
                if (time != null && time.DispatchedHandler != null)
                {
                    e.CommandResult = new PWCelsiusAckNackResult(false);
                    time.DispatchedHandler(sender, time.OriginalHandle, e);
                }
            }
        }

        /// <summary>
        /// Last step of the time-then-start chain. It forwards the ack/nack result to the caller's
        /// handler under OriginalHandle, so the caller sees the handle StartValveControl returned
        /// rather than the follow-up request's handle.
        /// </summary>
        private void StartDispatcher(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            PWCelsiusAckNackResult valveResult = e.CommandResult as PWCelsiusAckNackResult;

            if (e.CommandState == PWCommandState.Success && valveResult != null && valveResult.DispatchedHandler != null)
            {
                e.CommandResult = valveResult;
                valveResult.DispatchedHandler(sender, valveResult.OriginalHandle, e);
                return;
            }

            // Reached for non-success final states, or on Success without a usable result. If
            // valveResult is null nothing is reported, because the caller's handler is known only
            // through it.
            if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.ErrorQueuing || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Canceled)
            {
                if (valveResult != null && valveResult.DispatchedHandler != null)
                {
                    e.CommandResult = new PWCelsiusAckNackResult(false);
                    valveResult.DispatchedHandler(sender, valveResult.OriginalHandle, e);
                }
            }
        }

        /// <summary>
        /// First step of reading schedule data. Once the "26" request succeeds, it queues "8D",
        /// whose reply is parsed by a PWCelsiusScheduleEntryResult built from
        /// NumberOfSchedulesRequest. That new result gets ReadScheduleDispatcher as its callback.
        /// </summary>
        private void SetScheduleIndexDispatcher(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            PWCelsiusScheduleIndexResult scheduleResult = e.CommandResult as PWCelsiusScheduleIndexResult;

            // A Success command state is not enough here: the device's MSPResult must also be
            // Success, otherwise the failure branch below reports a false ack/nack.
            if (e.CommandState == PWCommandState.Success && scheduleResult != null && scheduleResult.MSPResult == PWBaseI2CDataResult.MSP_Result.Success && scheduleResult.DispatchedHandler != null)
            {
                PWCelsiusScheduleEntryResult entryResult = new PWCelsiusScheduleEntryResult(scheduleResult.NumberOfSchedulesRequest, ReadScheduleDispatcher, scheduleResult.DispatchedHandler, scheduleResult.Priority);
                // The OriginalHandle is carried over from the first request, and
                // ReadScheduleDispatcher reports the result under that handle.
                entryResult.OriginalHandle = scheduleResult.OriginalHandle;
                ProcessRawI2CDataRequest(entryResult, e.Tag, scheduleResult.Priority, "8D");
                return;
            }

            if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.ErrorQueuing || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Canceled)
            {
                if (scheduleResult != null && scheduleResult.DispatchedHandler != null)
                {
                    e.CommandResult = new PWCelsiusAckNackResult(false);
                    scheduleResult.DispatchedHandler(sender, scheduleResult.OriginalHandle, e);
                }
            }
        }

        /// <summary>
        /// Final step of the schedule read chain. On success it hands the entry result to the
        /// caller's handler under the handle returned by ReadScheduleEntry or
        /// GetNumberOfScheduleEntries. On other final states it reports a false ack/nack instead.
        /// </summary>
        private void ReadScheduleDispatcher(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            PWCelsiusScheduleEntryResult entryResult = e.CommandResult as PWCelsiusScheduleEntryResult;

            if (e.CommandState == PWCommandState.Success && entryResult != null && entryResult.DispatchedHandler != null)
            {
                e.CommandResult = entryResult;
                entryResult.DispatchedHandler(sender, entryResult.OriginalHandle, e);
                return;
            }

            if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Error || e.CommandState == PWCommandState.ErrorQueuing || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Canceled)
            {
                if (entryResult != null && entryResult.DispatchedHandler != null)
                {
                    e.CommandResult = new PWCelsiusAckNackResult(false);
                    entryResult.DispatchedHandler(sender, entryResult.OriginalHandle, e);
                }
            }
        }

        #region ICelsiusDevice implementation

        /// <summary>
        /// Single-step time read. The PWCelsiusTimeResult here is built with the caller's handler
        /// only, so no start request follows.
        /// </summary>
        public ulong GetScheduleTime(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusTimeResult(resultHandler), tag, priority, "96");
        }

        /// <summary>
        /// Returns the handle of the first request in both branches. For an ESW major version of 2
        /// or lower, the caller's handler is finally called from StartDispatcher or
        /// TimeReceivedDispatcher. For later versions it is called through the ack/nack result of
        /// the single "01" request.
        /// </summary>
        public ulong StartValveControl(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            if (Module.ModuleInfo.EswVersion.Major <= 2)
            {
                //We wait for the time to become available before starting
                PWCelsiusTimeResult time = new PWCelsiusTimeResult(TimeReceivedDispatcher, resultHandler, priority);
                // OriginalHandle can only be assigned after queuing, because the handle comes from
                // ProcessRawI2CDataRequest. TimeReceivedDispatcher reads it when the reply
                // arrives.
                time.OriginalHandle = ProcessRawI2CDataRequest(time, tag, priority, "96");
                return time.OriginalHandle;
            }

            //We don't need to wait for the time, so start immediately
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "01");
        }

        /// <summary>
        /// Like the other fixed-code commands below, this sends a one-byte code with no argument
        /// and reports through a PWCelsiusAckNackResult.
        /// </summary>
        public ulong StopValveControl(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "02");
        }

        public ulong ReturnToDefaultSettings(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "25");
        }

        public ulong RecalibrationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "03");
        }

        /// <summary>
        /// Encodes the temperature as tenths of a degree above 4, in one byte. For example, 21.5
        /// becomes 17.5, then 175, then "AF", giving the payload "05AF". Input below 4, or one
        /// whose raw value rounds above 255, throws before anything is queued.
        /// </summary>
        public ulong SetTemperatureOverride(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double temperature)
        {
            temperature -= 4;
            if (temperature < 0 || Math.Round(temperature * 10, 0) > 255)
            {
                throw new ArgumentOutOfRangeException("Temperature must be between 4 and 29,6 degrees", "temperature");
            }
            // Math.Round with no mode argument rounds exact halves to the even neighbour.
            byte raw = (byte)Math.Round(temperature * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "05" + raw.ToString("X2"));
        }

        /// <summary>
        /// "1700" and "1701" differ only in their last byte.
        /// </summary>
        public ulong EnableSchedules(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "1700");
        }

        public ulong DisableSchedules(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "1701");
        }

        /// <param name="Day">0 - 6, with 0 being Sunday and 6 being Saturday</param>
        /// <param name="Minutes">0 - 1439, total minute of day to switch</param>
        /// <param name="Temperature">4 - 29.6 degrees (steps of 0.1 degree)</param>
        public ulong AddScheduleEntry(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte Day, ushort Minutes, double Temperature, byte ValvePosition)
        {
            // Uses the same 4-degree base and tenths encoding as SetTemperatureOverride. All three
            // checks run before anything is queued.
            Temperature -= 4;
            if (Temperature < 0 || Math.Round(Temperature * 10, 0) > 255)
            {
                throw new ArgumentOutOfRangeException("Temperature must be between 4 and 29,6 degrees", "temperature");
            }
            if (Day > 6)
            {
                throw new ArgumentOutOfRangeException("Day must be between 0 (sunday) - 6 (saturday)!", "Day");
            }
            if (Minutes > 1439)
            {
                throw new ArgumentOutOfRangeException("Minutes must be between 0 and 1439!", "Minutes");
            }
            byte rawTemp = (byte)Math.Round(Temperature * 10, 0);
            // Day fills the top 4 bits and Minutes the low 12 bits; 1439 is 0x59F, so it fits. For
            // example, day 2 and minute 450 give 8192 + 450 = 8642, which is "21C2". With 20
            // degrees (raw 160, "A0") and valve 50 ("32"), the payload is "0D21C2A032".
            ushort merge = (ushort)((Day << 12) + Minutes);
            // ValvePosition is sent as given, as two hex digits.
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "0D" + merge.ToString("X4") + rawTemp.ToString("X2") + ValvePosition.ToString("X2"));
        }

        /// <summary>
        /// Accepts index 0 to 69 and starts the two-step schedule read. For example, index 5 sends
        /// "2605", then SetScheduleIndexDispatcher queues "8D" and the caller gets the entry under
        /// this method's returned handle.
        /// </summary>
        public ulong ReadScheduleEntry(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte ScheduleEntryIndex)
        {
            if (ScheduleEntryIndex >= 70)
            {
                throw new ArgumentOutOfRangeException("Index must be less than 70!", "ScheduleEntryIndex");
            }
            // Built with false here, while GetNumberOfScheduleEntries passes true. Apart from the
            // payload, that flag is the only difference between the two requests.
            PWCelsiusScheduleIndexResult scheduleResult = new PWCelsiusScheduleIndexResult(false, SetScheduleIndexDispatcher, resultHandler, priority);
            scheduleResult.OriginalHandle = ProcessRawI2CDataRequest(scheduleResult, tag, priority, "26" + ScheduleEntryIndex.ToString("X2"));
            return scheduleResult.OriginalHandle;
        }

        public ulong GetNumberOfScheduleEntries(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            PWCelsiusScheduleIndexResult scheduleResult = new PWCelsiusScheduleIndexResult(true, SetScheduleIndexDispatcher, resultHandler, priority);
            // byte.MaxValue formats as "FF", so the payload is "26FF", a value outside the 0 to 69
            // range that ReadScheduleEntry accepts.
            scheduleResult.OriginalHandle = ProcessRawI2CDataRequest(scheduleResult, tag, priority, "26" + byte.MaxValue.ToString("X2"));
            return scheduleResult.OriginalHandle;
        }

        /// <summary>
        /// Index 0 to 69 only. For example, index 3 sends "1A03", while ClearSchedule sends the
        /// same code with "FF".
        /// </summary>
        public ulong RemoveScheduleEntry(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte ScheduleEntryIndex)
        {
            if (ScheduleEntryIndex >= 70)
            {
                throw new ArgumentOutOfRangeException("Index must be less than 70!", "ScheduleEntryIndex");
            }
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "1A" + ScheduleEntryIndex.ToString("X2"));
        }

        public ulong ClearSchedule(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "1AFF");
        }

        /// <summary>
        /// The CRC reply is parsed by PWCelsiusScheduleCRCResult rather than an ack/nack.
        /// </summary>
        public ulong GetScheduleCRC(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusScheduleCRCResult(resultHandler), tag, priority, "AE");
        }

        public ulong ReturnToSchedules(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "04");
        }

        public ulong SetValveOverride(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte ValvePosition)
        {
            if (ValvePosition > 100)
            {
                throw new ArgumentOutOfRangeException("Valve position must be between 0 - 100", "ValvePosition");
            }
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "06" + ValvePosition.ToString("X2"));
        }

        /// <summary>
        /// Converts millimetres to tenths in one byte. For example, 2.5 becomes 25, which is "19",
        /// giving the payload "0C19".
        /// </summary>
        public ulong SetValveOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double ValvePosition)
        {
            if (ValvePosition > 25.6)
            {
                throw new ArgumentOutOfRangeException("Valve position must be between 0 - 25.6mm", "ValvePosition");
            }
            // The cast drops the fraction instead of rounding, unlike the temperature setters,
            // which call Math.Round.
            byte position = (byte)(ValvePosition * 10);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "0C" + position.ToString("X2"));
        }

        public ulong GetValveOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusValveOffsetResult(resultHandler), tag, priority, "8C");
        }

        /// <summary>
        /// Encodes the delta in tenths of a degree with no base offset. For example, 0.5 becomes 5,
        /// giving "0B05". A value whose raw form rounds above 255 throws.
        /// </summary>
        public ulong SetTemperatureDeltaThreshold(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double Delta)
        {
            if (Math.Round(Delta * 10, 0) > 255)
            {
                throw new ArgumentOutOfRangeException("Delta must be below 25,6 degrees", "Delta");
            }
            byte raw = (byte)Math.Round(Delta * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "0B" + raw.ToString("X2"));
        }

        public ulong GetTemperatureDeltaThreshold(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusTemperatureResult(PWCelsiusTemperatureResult.TemperatureType.DeltaThreshold, resultHandler), tag, priority, "8B");
        }

        /// <summary>
        /// Encodes a signed offset in tenths. For example, -1.5 becomes -15, sent as the byte 241,
        /// "F1", giving "0EF1"; 1.2 gives "0E0C".
        /// </summary>
        public ulong SetAmbientTemperatureOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double Offset)
        {
            if ((Offset * 10) > sbyte.MaxValue || (Offset * 10) < sbyte.MinValue)
            {
                throw new ArgumentOutOfRangeException("Delta must be between -12,8 and 12,7 degrees", "Offset");
            }
            // Casting through sbyte first keeps a negative value's two's-complement bit pattern
            // when it becomes a byte.
            byte raw = (byte)(sbyte)Math.Round(Offset * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "0E" + raw.ToString("X2"));
        }

        public ulong GetAmbientTemperatureOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusTemperatureResult(PWCelsiusTemperatureResult.TemperatureType.Offset, resultHandler), tag, priority, "8E");
        }

        /// <summary>
        /// Same signed-tenths encoding as SetAmbientTemperatureOffset, with code "0F".
        /// </summary>
        public ulong SetValveTemperatureOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double Offset)
        {
            if ((Offset * 10) > sbyte.MaxValue || (Offset * 10) < sbyte.MinValue)
            {
                throw new ArgumentOutOfRangeException("Delta must be between -12,8 and 12,7 degrees", "Offset");
            }
            byte raw = (byte)(sbyte)Math.Round(Offset * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "0F" + raw.ToString("X2"));
        }

        /// <summary>
        /// Uses TemperatureType.Offset, like GetAmbientTemperatureOffset; only the payload "8F"
        /// differs.
        /// </summary>
        public ulong GetValveTemperatureOffset(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusTemperatureResult(PWCelsiusTemperatureResult.TemperatureType.Offset, resultHandler), tag, priority, "8F");
        }

        /// <summary>
        /// Uses the same 4-degree base as the other temperature setters, followed by the valve
        /// byte. For example, 22 degrees with valve 100 gives raw 180 ("B4") and "64", so the
        /// payload is "29B464".
        /// </summary>
        public ulong SetSwitchHighSetpoint(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double HighTempSetpoint, byte ValvePosition)
        {
            HighTempSetpoint -= 4;
            if (HighTempSetpoint < 0 || Math.Round(HighTempSetpoint * 10, 0) > 255)
            {
                throw new ArgumentOutOfRangeException("Temperature setpoint must be between 4 and 29,6 degrees", "temperature");
            }
            byte raw = (byte)Math.Round(HighTempSetpoint * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "29" + raw.ToString("X2") + ValvePosition.ToString("X2"));
        }

        public ulong GetSwitchHighSetpoint(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusSwitchSetpointResult(resultHandler), tag, priority, "A9");
        }

        /// <summary>
        /// Same encoding as SetSwitchHighSetpoint, with code "2A".
        /// </summary>
        public ulong SetSwitchLowSetpoint(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, double LowTempSetpoint, byte ValvePosition)
        {
            LowTempSetpoint -= 4;
            if (LowTempSetpoint < 0 || Math.Round(LowTempSetpoint * 10, 0) > 255)
            {
                throw new ArgumentOutOfRangeException("Temperature setpoint must be between 4 and 29,6 degrees", "temperature");
            }
            byte raw = (byte)Math.Round(LowTempSetpoint * 10, 0);
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "2A" + raw.ToString("X2") + ValvePosition.ToString("X2"));
        }

        public ulong GetSwitchLowSetpoint(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusSwitchSetpointResult(resultHandler), tag, priority, "AA");
        }

        /// <summary>
        /// Sends "2B" when SwitchToHighSetpoint is true and "2C" otherwise. Neither carries an
        /// argument.
        /// </summary>
        public ulong EnableSwitchSetpoint(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, bool SwitchToHighSetpoint)
        {
            if (SwitchToHighSetpoint)
            {
                return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "2B");
            }
            else
            {
                return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "2C");
            }
        }


        /// <summary>
        /// Skips the raw I2C path: a dedicated command receives the caller's handler directly, so
        /// no entry goes into m_SendI2CDataHandlers.
        /// </summary>
        public ulong StatusInformationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusStatusInformationRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// The get and set forms share one command type. True selects the read, and
        /// SetReportingIntervalRequest passes false plus the interval.
        /// </summary>
        public ulong GetReportingIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusGetSetReportingIntervalRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(true);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        public ulong SetReportingIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte IntervalMinutes)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusGetSetReportingIntervalRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(false, IntervalMinutes);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// Read through the raw path and parsed by PWPIDTimeResult. The matching setter sends the
        /// interval as two hex digits; for example, 15 gives "2F0F".
        /// </summary>
        public ulong GetPIDIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWPIDTimeResult(resultHandler), tag, priority, "AF");
        }

        public ulong SetPIDIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte IntervalMinutes)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusAckNackResult(resultHandler), tag, priority, "2F" + IntervalMinutes.ToString("X2"));
        }


        /// <summary>
        /// Like GetReportingIntervalRequest, true on the shared get/set command selects the read
        /// form.
        /// </summary>
        public ulong GetDeviceTypeRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusGetSetDeviceTypeRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(true);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }
        /// <summary>
        /// When IsForced is false, DeviceType is ignored and PWDeviceType.Unknown is sent in its
        /// place.
        /// </summary>
        public ulong SetDeviceTypeRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWDeviceType DeviceType, bool IsForced)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ICelsiusGetSetDeviceTypeRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            if (IsForced)
            {
                cmd.SetExtraParameters(false, DeviceType);
            }
            else
            {
                cmd.SetExtraParameters(false, PWDeviceType.Unknown);
            }
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }
        #endregion ICelsiusDevice implementation

        #region IReadLogdataSupport Members

        /// <summary>
        /// Sends yearMonth and the resetFlashAddress flag in one ISetClockAndFlashRequest, with the
        /// caller's handler attached directly.
        /// </summary>
        public ulong SendSetYearMonthAndFlashAddressRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWClockInfo yearMonth, bool resetFlashAddress)
        {
            var cmd = PWCommandFactory.Instance.CreateSendableCommand<ISetClockAndFlashRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(yearMonth, resetFlashAddress);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// Delegates to PWReadLogdataImplementation, passing this Module and PWCelsiusLogDataResult
        /// as the type for the log reply.
        /// </summary>
        public ulong SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort blockNumber)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, blockNumber, Module, typeof(PWCelsiusLogDataResult));
        }

        #endregion IReadLogdataSupport Members

        #region IHandlesBroadcastGroups Members

        /// <summary>
        /// ThrowCommandCheck runs before the command is created, so if it throws, nothing is queued
        /// and no handle is returned. The other two group methods follow the same order.
        /// </summary>
        public ulong SendAddToBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ulong groupMac, byte taskId, PWPortMask portMask)
        {
            Module.NetworkInterface.ThrowCommandCheck(true, false);

            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IAddToGroupRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(groupMac, taskId, portMask);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// Clears the group table for one taskId after the same network-interface check.
        /// </summary>
        public ulong SendClearGroupMacTableRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte taskId)
        {
            Module.NetworkInterface.ThrowCommandCheck(true, false);

            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IClearGroupMacTableRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(taskId);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// Takes the same groupMac and taskId arguments as SendAddToBroadcastGroupRequest, but
        /// without a port mask.
        /// </summary>
        public ulong SendRemoveFromBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ulong groupMac, byte taskId)
        {
            Module.NetworkInterface.ThrowCommandCheck(true, false);

            var cmd = PWCommandFactory.Instance.CreateSendableCommand<IRemoveFromGroupRequest>(Module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            cmd.SetExtraParameters(groupMac, taskId);
            cmd.RequestProtocol.Enqueue(Module.NetworkInterface);
            return cmd.CommandHandle;
        }

        /// <summary>
        /// Uses the raw I2C path with payload "A8"; the reply is parsed by
        /// PWCelsiusMSPVersionResult.
        /// </summary>
        public ulong MSPVersionRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return ProcessRawI2CDataRequest(new PWCelsiusMSPVersionResult(resultHandler), tag, priority, "A8");
        }
        
        #endregion IHandlesBroadcastGroups Members
    }
}
