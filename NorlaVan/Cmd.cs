/*
 * Wraps each module request sent through the Valnelix IO library in a Cmd object that rides along
 * as the request tag, so one shared callback, ApiResultHandler, can find the command, record its
 * state and wake anyone waiting on it. The static Request*, Switch, Reset and Erase helpers build
 * a Cmd, send the request and store the returned queue handle; the *AndWait variants then block in
 * Wait. On success the handler feeds the typed result into the Module, queues it on
 * Module.UpdateList and may chain follow-up requests, such as calibration or power info after
 * module info. Progress and outcome text is written to Core._partcnt and Core._status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.Util;

namespace NorlaVan
{
    internal class Cmd
    {
        /// <summary>
        /// Set by ApiResultHandler when the command ends in success, error, cancellation or final
        /// timeout; Wait blocks on it.
        /// </summary>
        public AutoResetEvent signal;
        public string name;
        public Module mod;
        /// <summary>
        /// Last state reported by the callback; IsFinished reads this while IsSuccess reads result
        /// instead.
        /// </summary>
        public PWCommandState state;
        public PWCommandResultEventArgs result;
        public ulong handle;
        /// <summary>
        /// Remaining retry budget; ApiResultHandler decrements it on each timeout, which changes
        /// what IsFinished reports.
        /// </summary>
        public int retries;

        /// <summary>
        /// Creates a command with no retries; the signal starts unset.
        /// </summary>
        public Cmd(string nm, Module md)
            : this(nm, md, 0)
        { }

        public Cmd(string nm, Module md, int retrs)
        {
            name = nm;
            mod = md;
            signal = new AutoResetEvent(false);
            retries = retrs;
        }

        /// <summary>
        /// Resolves the library module interface to its Module wrapper through Module.Get before
        /// storing it.
        /// </summary>
        public Cmd(string nm, PWModuleInterface iomod, int retrs)
        {
            name = nm;
            mod = Module.Get(iomod);
            signal = new AutoResetEvent(false);
            retries = retrs;
        }



        /// <summary>
        /// Blocks for up to two waits, each lasting the given timeout times (retries + 1), and
        /// returns IsSuccess rather than whether the signal fired. For example, Wait(3000) with
        /// retries 2 waits at most 9000 ms twice. If neither wait is signalled and the command is
        /// still not finished, the queued request is cancelled by handle and the signal gets 100 ms
        /// more so a cancellation callback can land.
        /// </summary>
        public bool Wait(int timeoutmsec)
        {
            bool retval = false;
            // The multiplication uses the retry count as it stands when Wait starts, before the
            // handler decrements it.
            timeoutmsec *= retries+1;
            // Because the loop condition short-circuits, i only drops below zero when both waits
            // ran out without a signal or a finished state.
            int i = 2;
            while (!IsFinished && !retval && i-- > 0)
            {
                retval = signal.WaitOne(timeoutmsec, false);
            }
            if (i < 0)
            {
                PWRequestQueueManager.CancelRequest(handle);
                signal.WaitOne(100, false);
            }

            return IsSuccess;
        }

        /// <summary>
        /// True only once a result arrived and that result reports Success; a null result, such as
        /// after a cancelled wait with no callback, gives false.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return ((result != null) && (result.CommandState == PWCommandState.Success));
            }
        }

        /// <summary>
        /// Success, Canceled and ErrorQueuing always end the command. Timeout and Error end it only
        /// when no retries remain; with retries left they count as still running.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                switch (state)
                {
                    case PWCommandState.Success:
                        return true;
                    case PWCommandState.Timeout:
                    case PWCommandState.Error:
                        if (retries <= 0)
                            return true;
                        break;
                    case PWCommandState.Canceled:
                    case PWCommandState.ErrorQueuing:
                        return true;
                    default:
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Shared completion callback for every request sent from this class; the library hands
        /// back the Cmd through e.Tag. Each call overwrites cmd.result and cmd.state with the
        /// latest report, so intermediate states such as WaitingResponse are visible to IsFinished
        /// and IsSuccess too.
        /// </summary>
        internal static void ApiResultHandler(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            Cmd cmd;
            Module module;

            try
            {
                cmd = e.Tag as Cmd;
                module = cmd.mod;
                if (cmd == null)
                    return;
                cmd.result = e;
                cmd.state = e.CommandState;
                // Final failure paths bump module.FailedCount and set the signal; success resets
                // the count to zero.
                switch (e.CommandState)
                {
                    // Shows multi-part progress, e.g. part 3 of 10 becomes "3/10".
                    case PWCommandState.WaitingResponse:
                        Core._partcnt = string.Format("{0}/{1}", e.PartIndex, e.PartCount);
                        break;
                    case PWCommandState.ErrorQueuing:
                    case PWCommandState.Canceled:
                    case PWCommandState.Error:
                        Core._partcnt = "ERR";
                        Core._status = string.Format("Error requesting {0} for {1}", cmd.name, module.Name);
                        module.FailedCount++;
                        cmd.signal.Set();
                        break;

                    // While retries remain, the retry is asked of the library through e.Retry and
                    // the signal stays unset so a waiter keeps waiting; e.g. retries 2 allows two
                    // retries before the third timeout is reported as a failure.
                    case PWCommandState.Timeout:
                        if (cmd.retries-- > 0)
                        {
                            e.Retry = true;
                            Core._status = string.Format("Retry requesting {0} for {1}", cmd.name, module.Name);
                            break;
                        }
                        Core._partcnt = "ERR";
                        Core._status = string.Format("Timeout requesting {0} for {1}", cmd.name, module.Name);
                        module.FailedCount++;
                        cmd.signal.Set();
                        break;

                    // On success the module is marked for refresh, the result is applied, the
                    // waiter is released, and then follow-up requests may be sent.
                    case PWCommandState.Success:
                        Core._partcnt = "OK";
                        Core._status = string.Format("Finished requesting {0} for {1}", cmd.name, module.Name);
                        module.FailedCount = 0;
                        switch (cmd.name)
                        {
                            case "ResetModule":
                                module.LastAction = "Reset";
                                break;
                        }

                        // The Contains check keeps each module at most once in the update queue.
                        if (!Module.UpdateList.Contains(module))
                            Module.UpdateList.Enqueue(module);

                        if (cmd.result != null)
                        {
                            try
                            {
                                // Dispatches on the runtime result type to the matching
                                // Module.Update overload; result types not listed are ignored.
                                PWCommandResult res = cmd.result.CommandResult;
                                if (res is PWModuleInfoResult)
                                    module.Update(res as PWModuleInfoResult);
                                else if (res is PWPowerMeterInfoResult)
                                    module.Update(res as PWPowerMeterInfoResult);
                                else if (res is PWModuleCalibrationInfoResult)
                                    module.Update(res as PWModuleCalibrationInfoResult);
                                else if (res is PWClockInfoResult)
                                    module.Update(res as PWClockInfoResult);
                                else if (res is PWSetRelayResult)
                                    module.Update(res as PWSetRelayResult);
                                // logvpowers
                                else if (res is PWCircleLogDataResult)
                                    module.Update(res as PWCircleLogDataResult);
                                //logSenses
                                else if (res is PWSenseLogDataResult)
                                    module.Update(res as PWSenseLogDataResult);
                                //logscans
                                else if (res is PWScanLogDataResult)
                                    module.Update(res as PWScanLogDataResult);
                                else if (res is PWGetFeatureSetResult)
                                    module.Update(res as PWGetFeatureSetResult);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        // The signal is set before any follow-up request is sent, so a waiter
                        // resumes without waiting on the chained command.
                        cmd.signal.Set();
                        switch (cmd.name)
                        {
                            case "ModuleInfo":
                                switch (module.Type)
                                {
                                    // For module type 1 or 2, calibration is fetched first when
                                    // the specialized interface has none, and power info is
                                    // otherwise requested directly.
                                    case 1:
                                    case 2:
                                        if ((module.IoMod.Specialized as PWNRInterface).Calibration == null)
                                            RequestModuleCalibrationInfo(module, 2);
                                        else
                                            RequestModulePowerInfo(module, 2);
                                        break;
                                    case 3:
                                        SetSleepBehaviour(module, 1, 30, 3);
                                        break;
                                }
                                break;

                            // Completes the calibration-then-power chain: once calibration
                            // arrives, power info is requested.
                            case "ModuleCalibrationInfo":
                                RequestModulePowerInfo(module, 2);
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens a serial network interface on the named port and returns it; only the status text
        /// records the scan.
        /// </summary>
        internal static PWNetworkInterface ScanPort(string port)
        {
            Core._status = string.Format("Scanning port {0}", port);
            Cmd cmd = new Cmd("ScanPort", null);
            PWNetworkInterface ionetw = PWNetworks.Instance.OpenPWNetworkInterface(port, PWSendingMode.Serial);
            return ionetw;
        }

        internal static Cmd RequestModuleInfoAndWait(PWModuleInterface iomod, int retries)
        {
            return RequestModuleInfoAndWait(Module.Get(iomod), retries);
        }

        /// <summary>
        /// Same request as RequestModuleInfo but queued at High priority, returning without
        /// waiting.
        /// </summary>
        internal static Cmd RequestModuleInfoFast(Module mod, int retries)
        {
            Core._status = string.Format("Requesting info for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleInfo", mod, retries);
            cmd.handle = mod.IoMod.SendModuleInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.High);
            return cmd;
       }

        /// <summary>
        /// Sends the module info request at Low priority and returns at once; the handler later
        /// chains calibration, power or sleep requests based on the module type.
        /// </summary>
        internal static Cmd RequestModuleInfo(Module mod, int retries)
        {
            Core._status = string.Format("Requesting info for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleInfo", mod, retries);
            cmd.handle = mod.IoMod.SendModuleInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Low);
            return cmd;
        }




        /// <summary>
        /// Waits up to 3000 ms times (retries + 1), twice at most, and returns the command whatever
        /// the outcome, so callers check IsSuccess themselves.
        /// </summary>
        internal static Cmd RequestModuleInfoAndWait(Module mod, int retries)
        {
            Cmd cmd = Cmd.RequestModuleInfo(mod, retries);
            cmd.Wait(3000);

            return cmd;
        }

        /// <summary>
        /// Returns null when the module's specialized interface is not a PWNRInterface. The command
        /// always gets a retry count of 2, whatever retries is passed.
        /// </summary>
        internal static Cmd RequestModuleCalibrationInfo(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd = new Cmd("ModuleCalibrationInfo", mod, 2);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendModuleCalibrationInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Normal);
            return cmd;
        }
        /// <summary>
        /// Blocking variant queued at Low priority instead of Normal, with the same fixed retry
        /// count of 2.
        /// </summary>
        internal static Cmd RequestModuleCalibrationInfoAndWait(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd = new Cmd("ModuleCalibrationInfo", mod, 2);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendModuleCalibrationInfoRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Low);
            cmd.Wait(3000);
            return cmd;
        }

        /// <summary>
        /// Needs a PWNRInterface but sends the feature set request through the general module
        /// interface, then blocks up to 3000 ms times 3, twice at most.
        /// </summary>
        internal static Cmd RequestModuleFeatures(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd = new Cmd("ModuleFeatureSet", mod, 2);
            cmd.handle = mod.IoMod.SendGetFeatureSetRequest(cmd, new PWCommandResultHandler(ApiResultHandler), PWRequestPriority.Low);
            cmd.Wait(3000);
            return cmd;
        }

        /// <summary>
        /// Returns null for modules without a PWNRInterface; otherwise queues a Normal priority
        /// power meter request without waiting.
        /// </summary>
        internal static Cmd RequestModulePowerInfo(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd = new Cmd("ModulePowerInfo", mod, retries);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Normal);
            return cmd;
        }
        internal static Cmd RequestModulePowerInfoAndWait(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd = new Cmd("ModulePowerInfo", mod, retries);
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);
            cmd.Wait(3000);

            return cmd;
        }

        /// <summary>
        /// The module must expose a PWNRInterface; if it is also a PWNCInterface the RTC clock
        /// request is sent instead of the ordinary clock request, under a different command name.
        /// </summary>
        internal static Cmd RequestModuleClockInfoAndWait(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd;
            if ((mod.IoMod.Specialized as PWNCInterface) != null)
            {
                cmd = new Cmd("RTCClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNCInterface).SendGetRTCClockInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);
            }
            else
            {
                cmd = new Cmd("ModuleClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendGetClockInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);
            }
            cmd.Wait(3000);

            return cmd;
        }

        /// <summary>
        /// Non-blocking twin of RequestModuleClockInfoAndWait with the same interface checks and
        /// choice of request.
        /// </summary>
        internal static Cmd RequestModuleClockInfo(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Cmd cmd;
            if ((mod.IoMod.Specialized as PWNCInterface) != null)
            {
                cmd = new Cmd("RTCClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNCInterface).SendGetRTCClockInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);
            }
            else
            {
                cmd = new Cmd("ModuleClockInfo", mod, retries);
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendGetClockInfoRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);
            }
            return cmd;
        }

        // extra routines for PWCircle
        internal static Cmd SwitchModule(Module mod, bool on, int retries)
        {
            if (!(mod.IoMod.Specialized is PWNRInterface))
                return null;
            Cmd cmd = new Cmd("SwitchModule", mod, retries);
            // The relay position sent is the inverse of on, so on = true sends false.
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendSetRelayPositionRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.High, !on);
            return cmd;
        }

        internal static Cmd ResetModule(Module mod, int delay, int retries)
        {
            Core._status = string.Format("Requesting Reset for {0}", mod.Name);
            Cmd cmd = new Cmd("ResetModule", mod, retries);
            // The delay is cast to byte, so values above 255 keep only their low 8 bits, e.g. 300
            // becomes 44.
            cmd.handle = mod.IoMod.SendResetRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low, (byte)delay);
            return cmd;
        }

        internal static Cmd SetSleepBehaviour(Module mod, int retries, int awake, int interval)
        {
            Cmd cmd = new Cmd("SetSleepBehaviour", mod, retries);
            PWSleepyEndDeviceInterface module = mod.IoMod.Specialized as PWSleepyEndDeviceInterface;
            if (module == null)
                return null;
            // The awake value is cast to byte; the other two request values are the fixed 1 and 2.
            cmd.handle = module.SendSetSleepBehaviourRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Normal, (byte)awake, (ushort)1, (ushort)2);
            return cmd;
        }

        /// <summary>
        /// Returns true when no log request could be built, and otherwise whether the read
        /// succeeded after waiting timeoutsec seconds times (retries + 1), twice at most.
        /// </summary>
        internal static bool ReadModuleLogAndWait(Module mod, int retries, int index, int timeoutsec)
        {
            Cmd cmd = Cmd.ReadModuleLog(mod, retries, index);
            if (cmd == null)
                return true;
            cmd.Wait(timeoutsec*1000);

            return cmd.IsSuccess;
        }

        internal static Cmd ReadModuleLog(Module mod, int retries, int index)
        {
            // Only module types 1, 2, 5 and 6 pass this check; others get no command.
            if ((mod.Type == 0) || (mod.Type == 3) || (mod.Type == 4) || (mod.Type > 6) )
                return null;
            if (index < 0)
            {
                Core._status = string.Format("Requesting ReadModuleLog for {0}: Negative index: start={1}", mod.Name, index);
                return null;
            }
            Core._status = string.Format("Requesting ReadModuleLog for {0}: start={1}", mod.Name, index);
            Cmd cmd = new Cmd("ReadModuleLog", mod, retries);
            // The log index is shifted left by 2 before the ushort cast, e.g. index 5 sends 20.
            // From index 16384 upward the shifted value exceeds 16 bits and wraps.
            if (mod.IoMod.Specialized is PWNRInterface)
                cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendPowerMeterLogRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Normal, (ushort)(index << 2));
            else if (mod.IoMod.Specialized is PWSenseInterface)
                cmd.handle = (mod.IoMod.Specialized as PWSenseInterface).SendSenseLogRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Normal, (ushort)(index << 2));
            else if (mod.IoMod.Specialized is PWScanInterface)
                cmd.handle = (mod.IoMod.Specialized as PWScanInterface).SendScanLogRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Normal, (ushort)(index << 2));
            else
                return null;

            return cmd;
        }

        internal static Cmd EraseModuleLog(Module mod, int retries)
        {
            if ((mod.IoMod.Specialized as PWNRInterface) == null)
                return null;
            Core._status = string.Format("Requesting ModuleErase for {0}", mod.Name);
            Cmd cmd = new Cmd("ModuleLogErase", mod, retries);
            // Sends the current local time as a clock value together with the true flag, at High
            // priority.
            cmd.handle = (mod.IoMod.Specialized as PWNRInterface).SendSetYearMonthAndFlashAddressRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.High, new PWClockInfo(DateTime.Now), true);
            return cmd;
        }


        /// <summary>
        /// Holds modules waiting for an info request; RequestModuleInfo(Module) adds each module at
        /// most once.
        /// </summary>
        internal static Queue<Module> _requestInfoQueue = new Queue<Module>();

        internal static void RequestModuleInfo(PWModuleInterface iomod)
        {
             RequestModuleInfo(Module.Get(iomod));
        }

        internal static void RequestModuleInfo(Module mod)
        {
            if (!_requestInfoQueue.Contains(mod))
                _requestInfoQueue.Enqueue(mod);
        }
        
        /// <summary>
        /// Asks the network's NC module to populate its module table, waiting up to 60000 ms times
        /// 6 twice at most, since the command carries 5 retries. An empty list is returned when the
        /// wait does not succeed.
        /// </summary>
        internal static List<Module> RequestNodeList(PWNetworkInterface ionetw)
        {
            PWNCInterface ncmod = ionetw.NCModule.Specialized as PWNCInterface;
            Cmd cmd = new Cmd("NodeList", ionetw.NCModule, 5);
            cmd.handle = ncmod.SendPopulateModulesRequest(cmd, new PWCommandResultHandler(Cmd.ApiResultHandler), PWRequestPriority.Low);


            List<Module> list = new List<Module>();

            if (!cmd.Wait(60000))
            {
                return list;
            }
            // Each table value is used as a MAC id to look up the module interface, which is then
            // wrapped through Module.Get.
            foreach (KeyValuePair<int, ulong> pair in (cmd.result.CommandResult as PWPopulateCommandResult).ModuleTable)
            {
                PWModuleInterface iomod = ionetw.GetModuleByMacId(pair.Value);
                list.Add(Module.Get(iomod));
            }

            return list;
        }
    }
}
