/*
 * Downloads each module's flash log, one block request per pass, and turns the replies into stored
 * log entries. One thread runs per network through the NetworkThreadClass helpers, and a static
 * wake-up handler pushes woken SEDs to the front of its module queue. Each _subthread pass picks
 * the next eligible module, lists its missing log addresses, requests the first one and waits. The
 * reply reaches ProcessPowerLogCommandResult, which converts the entries by module type, drops the
 * address from MissingLogAddresses and advances LastCompleteAddress. Every 15 minutes a pass also
 * recalculates hourly totals from the minute log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


using System.Threading;

using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results.Flash;
using Valnelix.Util;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Core.Commands;
using Valnelix.ExternalDevices;

namespace Valnelix.Core.Threads
{
    #region RetreiveModuleLogThread
    class RetreiveModuleLogThread : NetworkThreadClass
    {
        static bool _awakeHandlerSet;

        public static RetreiveModuleLogThread CreateThread(PWNetwork netw)
        {
            // The wake-up handler is static and is subscribed once per process, not once per
            // thread.
            if (!_awakeHandlerSet)
            {
                PWIO.onSEDAwake += new PWIO.SEDAwakeHandler(PWIO_onSEDAwake);
                _awakeHandlerSet = true;
            }

            // Reuses the network's existing thread; a new one is constructed only when none
            // exists.
            RetreiveModuleLogThread thread = GetThread(typeof(RetreiveModuleLogThread), netw) as RetreiveModuleLogThread;
            if (thread == null)
            {
                thread = new RetreiveModuleLogThread(netw);
            }
            return thread;
        }

        public static bool IsRunning(PWNetwork netw)
        {
            return (GetThread(typeof(RetreiveModuleLogThread), netw) != null);
        }

        public static void StopThread(PWNetwork netw)
        {
            StopThread(typeof(RetreiveModuleLogThread), netw);
        }
        public static void PauseThread(PWNetwork netw)
        {
            PauseThread(typeof(RetreiveModuleLogThread), netw);
        }
        public static void ResumeThread(PWNetwork netw)
        {
            ResumeThread(typeof(RetreiveModuleLogThread), netw);
        }
        public static void StopThreads()
        {
            NetworkThreadClass.StopThreads(typeof(RetreiveModuleLogThread));
        }

        static void PWIO_onSEDAwake(PWModule mod, PWWakeupReason reason)
        {
            InsertModule(mod);
        }

        List<PWModule> _modulesQueue = new List<PWModule>();
        /// <summary>
        /// Puts the module first in its network's queue so the next pass serves it. If that network
        /// has no thread, nothing happens. The module is not removed from its old position, so it
        /// may appear twice in the queue.
        /// </summary>
        public static void InsertModule(PWModule mod)
        {
            RetreiveModuleLogThread thread = GetThread(typeof(RetreiveModuleLogThread), mod.Network) as RetreiveModuleLogThread;
            if (thread != null)
            {
                lock (thread._modulesQueue)
                {
                    thread._modulesQueue.Insert(0, mod);
                }
            }
        }

        public RetreiveModuleLogThread(PWNetwork netw)
        : base(netw)
        {
        }

        protected override bool _initThread()
        {
            _thread.Priority = ThreadPriority.BelowNormal;

            // Resumes the 15-minute accumulation schedule from the persisted LastMinuteAccul date.
            PWSetting setting = PWSetting.GetByName("LastMinuteAccul");
            _nextMinuteLogAccumulation = setting.Date.Value;
            return true;
        }

        protected override bool _subthread()
        {
            // No log requests are made while the network is updating firmware; the pass ends at
            // once.
            if (_network.IsUpdatingFirmware)
                return true;

            lock (_modulesQueue)
            {
                if (_modulesQueue.Count == 0)
                {
                    // The queue is refilled from the network when it is empty. If PWModule.List
                    // holds more modules than F_MaxAllowedModules, the module at index 2 is
                    // removed once per excess module while more than two remain, so the first two
                    // always stay. For example, 10 modules against a limit of 7 removes three.
                    List<PWModule> mods = new List<PWModule>(_network.Modules);
                    int nd = PWModule.List.Count;
                    int cnt = PWApplication.F_MaxAllowedModules;
                    while (nd-- > cnt && mods.Count > 2)
                    {
                        mods.RemoveAt(2);
                    }
                    _modulesQueue.AddRange(mods);
                }

                // Dequeues until a module qualifies. It must be logging and alive, must not be a
                // power meter without both an appliance and a parent, and must share the network
                // MC's protocol major version. CleanupOldLogEntries runs for every dequeued
                // module, whether it qualifies or not. An emptied queue ends the pass.
                for (; ; )
                {
                    if (_modulesQueue.Count == 0)
                    {
                        return true;
                    }
                    _module = _modulesQueue[0];
                    _modulesQueue.RemoveAt(0);

                    _module.CleanupOldLogEntries(42);

                    if (!_module.IsLogging)
                        continue;

                    if (!_module.Alive)
                        continue;

                    if (_module.HasPowerMeter && _module.Appliance == null && _module.ParentModule == null)
                        continue;

                    if (_module.ProtocolMajorVersionNumber != _network.MC.ProtocolMajorVersionNumber)
                        continue;

                    break;
                } // forever.
            }

            // A module without an IO interface cannot be asked for data, so the pass ends.
            PWModuleInterface iomod = PWIO.GetInterface(_module);
            if (iomod == null)
                return true;

            // A stored address ahead of the module's current LogAddress is reset to 0, so the
            // range below it is fetched again.
            if (_module.FirstSeenLogAddress > _module.LogAddress)
                _module.FirstSeenLogAddress = 0;

            if (_module.LastCompleteAddress > _module.LogAddress)
                _module.LastCompleteAddress = 0;

            // A negative LastCompleteAddress triggers a full restart: the local log is cleared and
            // completion restarts at FirstSeenLogAddress. Power meters with a log interval under
            // 60 also skip their first entry (index 0).
            if (_module.LastCompleteAddress < 0)
            {
                _module.IgonoreFirstLogEntry = _module.HasPowerMeter && _module.GetLogInterval() < 60;

                if (_module.FirstSeenLogAddress > _module.LogAddress)
                    _module.FirstSeenLogAddress = 0;

                PWCore.dbgWrite("{0}:{1} LastCompleteAddress({2})>LogAddress({3}),  erasing log.", _module.Network.Name, _module.Name, _module.LastCompleteAddress, _module.LogAddress);
                _module.LastCompleteAddress = _module.FirstSeenLogAddress;
                _module.ClearLog();
            }

            lock (_module.MissingLogAddresses)
            {
                // A new batch of missing addresses is built only once NextLogRequestDate has
                // passed. It covers LastCompleteAddress + 1 through LogAddress, plus address 0
                // when nothing is complete yet. For example, LastCompleteAddress 10 and LogAddress
                // 13 give 11, 12 and 13.
                if (_module.MissingLogAddresses.Count == 0)
                {
                    if (DateTime.Now < _module.NextLogRequestDate)
                        return true;

                    if (_module.LastCompleteAddress == 0)
                        _module.MissingLogAddresses.Add(0);

                    for (int ix = _module.LastCompleteAddress + 1; ix <= _module.LogAddress; ix++)
                    {
                        _module.MissingLogAddresses.Add((ushort)ix);
                    }

                    // The next batch is aligned to the next multiple of min minutes, plus 2 when
                    // min exceeds 5. With min 15 at minute 07, mins is 8 and the next request
                    // comes 10 minutes later; at minute 15 exactly it comes 17 minutes later.
                    int min = _module.IsScan ? 20 : Math.Min(20, _module.GetLogInterval());
                    int mins = min - (DateTime.Now.Minute % min);
                    _module.NextLogRequestDate = DateTime.Now.AddMinutes(mins + (min > 5 ? 2 : 0));
                    // LogRenewStartDate is midnight of the day the module was first seen.
                    // ProcessPowerLogResult compares entry dates against it.
                    _module.LogRenewStartDate = _module.FirstSeenDate.Date;
                }
                else if (_module.LogAddress < _module.MissingLogAddresses[0])
                {
                    // A list whose first address lies beyond the module's LogAddress is discarded
                    // and rebuilt on a later pass.
                    _module.MissingLogAddresses.Clear();
                }
            }

            // Requests left over from the previous pass are cancelled if they are still running,
            // then forgotten before a new one is issued.
            while (_pendingCmds.Count > 0)
            {
                if (!_pendingCmds[0].IsFinished)
                {
                    _pendingCmds[0].Cancel();
                }
                _pendingCmds.RemoveAt(0);
            }

            LogDataCommand lastCmd = null, nextCmd = null;

            // only do one request per call
            for (int ix = 0; ix < 1; ix++)
            {
                try
                {
                    CheckPause(String.Format("{0}:RetreiveModuleLogThread", _module.Network.Name));

                    ushort adr;
                    lock (_module.MissingLogAddresses)
                    {
                        if (ix >= _module.MissingLogAddresses.Count)
                            break;
                        adr = _module.MissingLogAddresses[ix];
                    }

                    // The same MAC-and-address pair is not requested again within 5 minutes.
                    // Because the loop runs only once, a skip here means no request this pass. The
                    // record is wiped entirely once it holds more than 200 keys.
                    string rRec = String.Format("{0}-{1}", _module.MACAddress, adr);
                    DateTime recentReqTm;
                    if (_recentRequests.TryGetValue(rRec, out recentReqTm))
                    {
                        if ((DateTime.Now.Subtract(recentReqTm)).TotalMinutes < 5)
                            continue;
                    }
                    if (_recentRequests.Count > 200)
                    {
                        _recentRequests.Clear();
                    }
                    _recentRequests[rRec] = DateTime.Now;

                    nextCmd = RequestLogData(_module, iomod, adr);
                    if (lastCmd != null)
                        lastCmd.FollowUp = nextCmd;

                    lastCmd = nextCmd;
                    _pendingCmds.Add(nextCmd);
                }
                catch (Exception exc)
                {
                    // A failed request leaves nextCmd null, so the pass does not wait on it below.
                    nextCmd = null;
                }
            }

            // Once LogAddress exceeds 5000 and only the single last address is missing, the
            // module's log is erased and the next request is set for 30 seconds later.
            if (_module.LogAddress > 5000 && (_module.LogAddress - _module.LastCompleteAddress) == 1 && _module.MissingLogAddresses.Count == 1)
            {
                PWCore.dbgWrite("{0}:{1} Boudary passed ({2}), erasing module's log.", _module.Network.Name, _module.Name, _module.LastCompleteAddress);
                PWCore.EraseModuleLog(_module);
                _module.NextLogRequestDate = DateTime.Now.AddSeconds(30);
            }

            // Waits on the issued request, with 16000 as the limit, before the queue is
            // rearranged.
            if (nextCmd != null)
                nextCmd.Wait(16000);

            // Move SED's about have requested some log data back to front of the queue
            lock (_modulesQueue)
            {
                // The SED is removed before it is reinserted, so it is not queued twice.
                if (_module.IsSED && _module.MissingLogAddresses.Count > 0)
                {
                    _modulesQueue.Remove(_module);
                    _modulesQueue.Insert(0, _module);
                }
            }

            // Hours are recalculated starting 15 minutes before the scheduled time. The run time
            // is persisted in LastMinuteAccul, so _initThread resumes the schedule after a
            // restart.
            if (DateTime.Now > _nextMinuteLogAccumulation)
            {
                PWMinuteLog.RecalculateHours(_nextMinuteLogAccumulation.AddMinutes(-15), true);
                _nextMinuteLogAccumulation = DateTime.Now.AddMinutes(15); 
                PWSetting setting = PWSetting.GetByName("LastMinuteAccul");
                setting.Date = DateTime.Now;
                setting.Store();
            }
            return true;
        }

        PWModule _module;
        List<LogDataCommand> _pendingCmds = new List<LogDataCommand>();

        /// <summary>
        /// Maps a MAC-and-address key to its last request time, limiting repeats to one per 5
        /// minutes.
        /// </summary>
        Dictionary<string, DateTime> _recentRequests = new Dictionary<string, DateTime>();

        /// <summary>
        /// Due time of the next minute-log accumulation, loaded from settings in _initThread.
        /// </summary>
        DateTime _nextMinuteLogAccumulation = DateTime.MinValue;

        #region LogResult
        /// <summary>
        /// Builds a LogDataCommand for block ix with no retries and ProcessPowerLogCommandResult as
        /// the post handler, then sends the type-specific request: high priority for NR and NC,
        /// normal for SEDSense and SEDScan. Other module types get a command with no ApiHandle set.
        /// </summary>
        internal static LogDataCommand RequestLogData(PWModule mod, PWModuleInterface iomod, ushort ix)
        {
            LogDataCommand llac = new LogDataCommand(mod, ix);
            llac.Retries = 0;
            llac.PostTimeHandler = new ApiCommand.ApiCommandHandler(ProcessPowerLogCommandResult);

            switch ((PWModuleType)mod.Type)
            {
                case PWModuleType.NR:
                case PWModuleType.NC:
                    llac.ApiHandle = ((iomod.Specialized as PWNRInterface)).SendPowerMeterLogRequest(llac, ApiCommand.ApiResultHandler, PWRequestPriority.High, llac.BlockNr);
                    break;
                case PWModuleType.SEDSense:
                    llac.ApiHandle = ((iomod.Specialized as PWSenseInterface)).SendSenseLogRequest(llac, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, llac.BlockNr);
                    break;
                case PWModuleType.SEDScan:
                    llac.ApiHandle = ((iomod.Specialized as PWScanInterface)).SendScanLogRequest(llac, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, llac.BlockNr);
                    break;
            }

            return llac;
        }

        /// <summary>
        /// Post handler of a log request: hands the log records of a circle, sense or scan reply to
        /// ProcessModuleLogResult; a failed request leaves its address missing for a later try.
        /// </summary>
        static void ProcessPowerLogCommandResult(ApiCommand cmd)
        {
            IEnumerable<PWLogDataFlashEntry> data = null;
            if (cmd.ApiResult is PWCircleLogDataResult)
                data = ((PWCircleLogDataResult)cmd.ApiResult).LogData;
            else if (cmd.ApiResult is PWSenseLogDataResult)
                data = ((PWSenseLogDataResult)cmd.ApiResult).LogData;
            else if (cmd.ApiResult is PWScanLogDataResult)
                data = ((PWScanLogDataResult)cmd.ApiResult).LogData;
            // Result types other than the three log results leave data null, so nothing is
            // processed.
            if (!cmd.IsSuccess || data == null)
                return;
            ProcessModuleLogResult(cmd.Module, new List<PWLogDataFlashEntry>(data));
        }

        static void ProcessModuleLogResult(PWModule mod, List<PWLogDataFlashEntry> ldata)
        {
            // Converts the entries of one reply and hands them to mod.ProcessEntries. It then
            // updates the missing-address list and LastCompleteAddress before storing the module.
            List<PWModuleLog.LogEntry> logentries = new List<PWModuleLog.LogEntry>(ldata.Count);
            int laddress = 0;
            bool success = true;
            for (int ix = 0; ix < ldata.Count && !PWProcess.IsTerminating; ix++)
            {
                PWLogDataFlashEntry logE = ldata[ix];
                // Flash address to log address: the offset from MIN_LOG_FLASH divided by 32 with
                // an unsigned shift, so an offset of 64 gives 2. Entries below FirstSeenLogAddress
                // are dropped.
                laddress = (int)((uint)((int)logE.FlashAddress - Constant.MIN_LOG_FLASH) >> 5);
                if (laddress >= mod.FirstSeenLogAddress)
                {
                    PWModuleLog.LogEntry le = mod.CreateLogEntry();
                    // index is laddress times 4 plus the entry's position in the reply, so address
                    // 2 at position 1 gives 9. Index 0 occurs only for the first entry of address
                    // 0.
                    le.index = (laddress << 2) + ix;
                    le.logDate = logE.YearMonthMinute.Value;

                    switch ((PWModuleType)mod.Type)
                    {
                        case PWModuleType.NR:
                        case PWModuleType.NC:
                            {
                                // With IgonoreFirstLogEntry set, the very first entry (index 0) is
                                // left out.
                                if (mod.IgonoreFirstLogEntry && le.index == 0)
                                    continue;

                                // success stays false once any entry fails. Unknown module types
                                // skip the entry through the default branch.
                                success = ProcessPowerLogResult(mod, logE as PWCircleLogDataFlashEntry, laddress, le as PWPowerModuleLog.PowerLogEntry) && success;
                            }
                            break;
                        case PWModuleType.SEDSense:
                            success = ProcessSenseLogResult(mod, logE as PWSenseLogDataFlashEntry, laddress, le as PWSensorModuleLog.SensorLogEntry) && success;
                            break;
                        case PWModuleType.SEDScan:
                            success = ProcessScanLogResult(mod, logE as PWScanLogDataFlashEntry, laddress, le as PWSensorModuleLog.SensorLogEntry) && success;
                            break;
                        default:
                            continue;
                    }

                    logentries.Add(le);
                }
            }

            if (mod.IsSED && PWSettings.TraceToWindow)
            {
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LogResultHandler: {2} {3}", mod.Type, mod.RoomName, laddress, success);
            }
            // laddress keeps the value from the last entry examined, or 0 for an empty reply. The
            // flag is true when every entry succeeded, or when the address lies more than one
            // below LogAddress.
            mod.ProcessEntries(logentries, (ushort)laddress, success || laddress < mod.LogAddress - 1);

            lock (mod.MissingLogAddresses)
            {
                mod.MissingLogAddresses.Remove((ushort)laddress);
            }

            // LastCompleteAddress advances over addresses that are no longer missing, up to
            // laddress - 1. For example, LastCompleteAddress 10 and laddress 14, with 13 still
            // missing, stops at 12.
            while (mod.LastCompleteAddress < (laddress - 1) && !mod.MissingLogAddresses.Contains((ushort)(mod.LastCompleteAddress + 1)))
            {
                mod.LastCompleteAddress++;
            }

            // fix a weird set of often occuring bugs.
            if (success)
            {
                // On success, a block two past LastCompleteAddress sets it to laddress - 1 even if
                // that address is still missing; continuing the example, 12 becomes 13.
                if (laddress == (mod.LastCompleteAddress + 2))
                    mod.LastCompleteAddress = laddress - 1;
            }
            else if (laddress < mod.LogAddress)
            {
                // A failed block below LogAddress also counts: two past sets laddress - 1, and one
                // past sets laddress itself.
                if (laddress == mod.LastCompleteAddress + 2)
                    mod.LastCompleteAddress = laddress - 1;
                else if (laddress == mod.LastCompleteAddress + 1)
                    mod.LastCompleteAddress = laddress;
            }

            // Persists the module's updated addresses and state.
            mod.Store();
        }

        static bool ProcessPowerLogResult(PWModule mod, PWCircleLogDataFlashEntry iole, int logaddress, PWPowerModuleLog.PowerLogEntry le)
        {
            bool success = true;
            try
            {
                // Old-format entries, and dates before VALNELIX_FW2EPOCH, keep their stamp. Newer
                // ones are moved back one log interval and normalised by MakeDate; with interval
                // 60, a 13:00 stamp becomes 12:00 before MakeDate.
                if (iole.PreEswR07 || iole.YearMonthMinute.Value < Constant.VALNELIX_FW2EPOCH)
                {
                    le.logDate = iole.YearMonthMinute.Value;
                }
                else
                {
                    le.logDate = iole.YearMonthMinute.Value.AddMinutes(-mod.GetLogInterval());
                    le.logDate = PWMinuteLog.MakeDate(le.logDate, mod.GetLogInterval());
                }

                // A suspect entry, or one dated more than a day ahead, fails. At or beyond
                // LogAddress it is marked nonexisting; below LogAddress it is marked ignored.
                if (iole.SuspectedError || le.logDate.Subtract(DateTime.Now).TotalDays > 1)
                {
                    success = false;
                    if (logaddress >= mod.LogAddress)
                        le.SetNonexisting();
                    else
                        le.SetIgnore();
                }
                else
                {
                    // logging started sine start date
                    if (le.logDate > Constant.VALNELIX_FW2EPOCH)
                    {
                        // An entry dated before LogRenewStartDate removes every lower address from
                        // MissingLogAddresses, so those addresses are not requested again.
                        if (le.logDate < mod.LogRenewStartDate)
                        {
                            foreach (ushort ix in new List<ushort>(mod.MissingLogAddresses))
                            {
                                if (ix < logaddress)
                                {
                                    mod.MissingLogAddresses.Remove(ix);
                                }
                            }
                        }
                    }
                    // The value is computed over interval*60 seconds and rounded to 5 decimals. It
                    // is zeroed when its magnitude exceeds interval*2/15, which is 2 for interval
                    // 15 and 8 for interval 60.
                    double wh = Math.Round(iole.CalculateKWh((uint)(mod.GetLogInterval() * 60)), 5);
                    if (Math.Abs(wh) > mod.GetLogInterval() * 2.0 / 15.0)
                    {
                        wh = 0;
                    }
                    // Unless the module logs both directions and honours the measured sign, the
                    // sign is forced: negative for producers, positive otherwise. isProduction
                    // then follows the sign.
                    if (!(mod.LogsBidirectional && !mod.IgnoreMeasuringSign))
                        if (mod.IsProducer)
                            wh = -Math.Abs(wh);
                        else
                            wh = Math.Abs(wh);
                    le.usagekWh = wh;
                    le.isProduction = wh < 0;

                    le.valid = true;
                }
            }

            catch (Exception e)
            {
                // Any exception marks the entry failed and leaves valid unset.
                success = false;
            }

            return success;
        }
        static bool ProcessScanLogResult(PWModule mod, PWScanLogDataFlashEntry iole, int logaddress, PWSensorModuleLog.SensorLogEntry le)
        {
            bool success = true;
            try
            {
                // Scan entries also fail when their date was not synced. The date check uses the
                // logDate that ProcessModuleLogResult set from the flash stamp.
                if (iole.SuspectedError || iole.DateNotSynced || le.logDate.Subtract(DateTime.Now).TotalDays > 1)
                {
                    success = false;
                    if (logaddress >= mod.LogAddress)
                    {
                        le.SetNonexisting();
                    }
                    else
                    {
                        le.SetIgnore();
                    }
                }
                else
                {
                    // valueA holds the logged action as an int, and valueB holds the light level.
                    le.valueA = (int)iole.LoggedAction;
                    le.valueB = iole.LightLevel;
                    le.valid = true;
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            return success;
        }
        static bool ProcessSenseLogResult(PWModule mod, PWSenseLogDataFlashEntry iole, int logaddress, PWSensorModuleLog.SensorLogEntry le)
        {
            bool success = true;
            try
            {
                // Same acceptance rules as scan entries; valid entries store temperature in valueA
                // and humidity in valueB.
                if (iole.SuspectedError || iole.DateNotSynced || le.logDate.Subtract(DateTime.Now).TotalDays > 1)
                {
                    success = false;
                    if (logaddress >= mod.LogAddress)
                    {
                        le.SetNonexisting();
                    }
                    else
                    {
                        le.SetIgnore();
                    }
                }
                else
                {
                    le.valueA = iole.Temperature;
                    le.valueB = iole.Humidity;
                    le.valid = true;
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            return success;
        }

        #endregion


    }
    #endregion

}
