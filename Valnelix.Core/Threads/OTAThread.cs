using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.Core.Commands;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Over-the-air firmware update of one network, one stage per run: the update wizard starts a
    /// stage (read the stored images, send images, read the last log data, activate the sleeping
    /// nodes, the plugs, the coordinator, the stick), polls the modules left to do and the modules
    /// that changed, and stops the thread when a stage has timed out. SendFirmwareThread uses the
    /// validate, prepare and send steps for a single module in the background.
    /// An image goes to the stick first (prepare), then from the stick to the module (send); a
    /// validation of the module reports the time stamp of the image it holds, which the module
    /// starts when activated.
    /// </summary>
    public class OTAThread : NetworkThreadClass
    {
        public enum OTASTAGE
        {
            GetVersions,
            SendFirmware,
            GetLogData,
            UpdateSeds,
            UpdateNrs,
            UpdateNc,
            UpdateMc,
        }

        /// <summary>
        /// What a stage may take before the wizard is told it has timed out, in minutes.
        /// </summary>
        private static readonly Dictionary<OTASTAGE, int> _stageMinutes = new Dictionary<OTASTAGE, int>
        {
            { OTASTAGE.GetVersions, 10 },
            { OTASTAGE.SendFirmware, 240 },
            { OTASTAGE.GetLogData, 15 },
            { OTASTAGE.UpdateSeds, 60 },
            { OTASTAGE.UpdateNrs, 15 },
            { OTASTAGE.UpdateNc, 5 },
            { OTASTAGE.UpdateMc, 5 },
        };

        private const int VALIDATE_TIMEOUT = 20000;
        private const int PREPARE_TIMEOUT = 180000;
        private const int SEND_TIMEOUT = 1200000;
        private const int ACTIVATE_TIMEOUT = 20000;
        private const int SED_TIMEOUT = 1800000;
        private const byte ACTIVATE_DELAY = 4;

        /// <summary>
        /// Per network state that outlives the thread: the wizard reads the time-out, the modules
        /// that changed and the reopen request after a stage has ended.
        /// </summary>
        private class NetworkState
        {
            public DateTime Deadline = DateTime.MaxValue;
            public bool TimedOut;
            public bool NeedsReopen;
            public PWModule Current;
            public int LeftToDo;
            public Queue<PWModule> Changed = new Queue<PWModule>();
            public string PreparedHardware;
            public List<PWModule> Modules;
            public IDictionary<PWModule, FirmwareUpdate> Updates;
            public OTASTAGE Stage;
        }

        private static Dictionary<PWNetwork, NetworkState> _states = new Dictionary<PWNetwork, NetworkState>();

        private static NetworkState GetState(PWNetwork netw)
        {
            lock (_states)
            {
                NetworkState st;
                if (!_states.TryGetValue(netw, out st))
                    _states[netw] = st = new NetworkState();
                return st;
            }
        }

        private static void Report(PWModule mod)
        {
            if (mod == null || mod.Network == null)
                return;
            NetworkState st = GetState(mod.Network);
            lock (st.Changed)
                st.Changed.Enqueue(mod);
        }

        #region Static control, as the update wizard calls it

        public static void StartThread(PWNetwork netw, IList<PWModule> mods, IDictionary<PWModule, FirmwareUpdate> updates, OTASTAGE stage)
        {
            NetworkState st = GetState(netw);
            st.TimedOut = false;
            st.Deadline = DateTime.Now.AddMinutes(_stageMinutes[stage]);
            // The stage's work is kept with the network: the base constructor starts the thread.
            st.Modules = mods == null ? null : new List<PWModule>(mods);
            st.Updates = updates;
            st.Stage = stage;
            new OTAThread(netw);
        }

        public static bool IsThreadRunning(PWNetwork netw)
        {
            return IsThreadRunning(typeof(OTAThread), netw);
        }

        public static void StopThread(PWNetwork netw)
        {
            StopThread(typeof(OTAThread), netw);
        }

        public static void KickThread(PWNetwork netw)
        {
            KickThread(typeof(OTAThread), netw);
        }

        public static int GetModulesToLeftToDo(PWNetwork netw)
        {
            return GetState(netw).LeftToDo;
        }

        /// <summary>
        /// The next module whose update state changed since the last call, or null.
        /// </summary>
        public static PWModule GetCurrentModule(PWNetwork netw)
        {
            NetworkState st = GetState(netw);
            lock (st.Changed)
                return st.Changed.Count > 0 ? st.Changed.Dequeue() : null;
        }

        /// <summary>
        /// The module the running stage works on now, or null.
        /// </summary>
        public static PWModule CurrentModule(PWNetwork netw)
        {
            return IsThreadRunning(netw) ? GetState(netw).Current : null;
        }

        /// <summary>
        /// True once after the coordinator or the stick started its new firmware: the network has
        /// to be opened again.
        /// </summary>
        public static bool NetworkNeedsReopend(PWNetwork netw)
        {
            NetworkState st = GetState(netw);
            bool reopen = st.NeedsReopen;
            st.NeedsReopen = false;
            return reopen;
        }

        public static bool HasTimedOut(PWNetwork netw)
        {
            NetworkState st = GetState(netw);
            return st.TimedOut || DateTime.Now > st.Deadline;
        }

        public static void ClearTimeout(PWNetwork netw)
        {
            NetworkState st = GetState(netw);
            st.TimedOut = false;
            st.Deadline = DateTime.MaxValue;
        }

        #endregion

        #region Single steps

        private static FirmwareUpdate GetUpdate(PWModule mod)
        {
            return PWPortal.GetFirmwareUpdate(mod) ?? mod.FirmwareUpdate as FirmwareUpdate;
        }

        private static bool Finish(ApiCommand cmd, int timeout, PWThread caller, FirmwareUpdate fu)
        {
            DateTime until = DateTime.Now.AddMilliseconds(timeout);
            while (!cmd.IsFinished && DateTime.Now < until)
            {
                if (caller != null && caller.ShouldStop)
                {
                    cmd.Cancel();
                    return false;
                }
                cmd.JustWait(1000);
                if (fu != null && cmd.Progress > 0 && cmd.Progress < 100)
                    fu.Progress = (int)cmd.Progress;
            }
            if (!cmd.IsFinished)
                cmd.Cancel();
            return cmd.IsSuccess;
        }

        private static DateTime? Validate(PWModuleInterface iomod, PWModule mod, PWThread caller)
        {
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_VALIDATE, mod, iomod);
            cmd.ApiHandle = iomod.SendEswImageValidationRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
            if (!Finish(cmd, mod.IsSED ? SED_TIMEOUT : VALIDATE_TIMEOUT, caller, null))
                return null;
            return iomod.ResidingImageTimestamp;
        }

        /// <summary>
        /// Reads the image the module holds; true when it is the new image (nothing to send).
        /// The update is then ready for activation, or up to date.
        /// </summary>
        internal static bool ValidateImageAndWait(PWThread caller, PWModule mod)
        {
            FirmwareUpdate fu = GetUpdate(mod);
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            if (fu == null || iomod == null)
                return false;
            if (fu.IsUpToDate)
            {
                fu.NeedsImage = false;
                return true;
            }
            if (!fu.NeedsImage && fu.ReadyForActivate)
                return true;
            fu.Phase = "validating";
            DateTime? stamp = Validate(iomod, mod, caller);
            Report(mod);
            if (stamp.HasValue && fu.ImageTimeStamp.HasValue && stamp.Value == fu.ImageTimeStamp.Value)
            {
                fu.NeedsImage = false;
                fu.ReadyForActivate = true;
                fu.Phase = "prepared";
                return true;
            }
            fu.NeedsImage = true;
            fu.Phase = stamp.HasValue ? "" : "failed";
            return false;
        }

        /// <summary>
        /// Loads the module's new image into the stick, unless the stick holds it already.
        /// </summary>
        internal static bool PrepareImageAndWait(PWThread caller, PWModule mod)
        {
            FirmwareUpdate fu = GetUpdate(mod);
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            if (fu == null || iomod == null)
                return false;
            PWNetworkInterface ionetw = iomod.NetworkInterface;
            NetworkState st = GetState(mod.Network);
            if (st.PreparedHardware == fu.HardwareType && ionetw.ResidingImageTimestamp.HasValue)
                return true;
            string file = fu.ImageFile;
            if (file == null || !File.Exists(file))
            {
                fu.ValidationFailed = true;
                fu.Phase = "failed";
                return false;
            }
            fu.Phase = "preparing";
            st.PreparedHardware = null;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_PREPARE, mod.Network.MC, ionetw);
            using (FileStream image = File.OpenRead(file))
            {
                cmd.ApiHandle = ionetw.SendEswImagePrepareRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, image);
                if (!Finish(cmd, PREPARE_TIMEOUT, caller, null))
                {
                    fu.FailedCount++;
                    fu.Phase = "failed";
                    return false;
                }
            }
            // The stick reports the time stamp of the image it now holds.
            DateTime? stamp = Validate(ionetw, mod.Network.MC, caller);
            fu.ValidationFailed = !stamp.HasValue || (fu.ImageTimeStamp.HasValue && stamp.Value != fu.ImageTimeStamp.Value);
            if (fu.ValidationFailed)
            {
                fu.Phase = "failed";
                return false;
            }
            st.PreparedHardware = fu.HardwareType;
            return true;
        }

        /// <summary>
        /// Sends the image from the stick to the module and validates it there.
        /// </summary>
        internal static bool SendImageAndWait(PWThread caller, PWModule mod)
        {
            FirmwareUpdate fu = GetUpdate(mod);
            PWModuleInterface iomod = PWIO.GetInterface(mod);
            if (fu == null || iomod == null)
                return false;
            NetworkState st = GetState(mod.Network);
            st.Current = mod;
            DateTime start = DateTime.Now;
            fu.Phase = "sending";
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_SEND, mod, iomod);
            cmd.ApiHandle = iomod.SendEswImageSendRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
            bool sent = Finish(cmd, SEND_TIMEOUT, caller, fu);
            fu.Duration = DateTime.Now.Subtract(start);
            if (sent)
            {
                fu.NeedsImage = true;
                fu.ReadyForActivate = false;
                sent = ValidateImageAndWait(caller, mod);
            }
            if (!sent)
            {
                fu.FailedCount++;
                fu.Phase = "failed";
            }
            fu.Progress = sent ? 100 : 0;
            Report(mod);
            return sent;
        }

        /// <summary>
        /// Starts the new image of a module that holds it, or restarts a module that only needs a
        /// reset.
        /// </summary>
        private static bool Activate(PWThread caller, PWModule mod, PWModuleInterface iomod)
        {
            FirmwareUpdate fu = GetUpdate(mod);
            if (fu == null || iomod == null || (!fu.ReadyForActivate && !fu.ReadyForReset))
                return true;
            int timeout = mod.IsSED ? SED_TIMEOUT : ACTIVATE_TIMEOUT;
            bool done;
            if (fu.ReadyForActivate)
            {
                fu.Phase = "activating";
                // Activation needs the residing time stamp of a fresh validation.
                if (Validate(iomod, mod, caller) == null)
                    done = false;
                else
                {
                    ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.OTA_ACTIVATE, mod, iomod);
                    cmd.ApiHandle = iomod.SendEswImageActivateRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, ACTIVATE_DELAY);
                    done = fu.IsActivated = Finish(cmd, timeout, caller, null);
                }
            }
            else
            {
                fu.Phase = "resetting";
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.RESET, mod, iomod);
                cmd.ApiHandle = iomod.SendResetRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, ACTIVATE_DELAY);
                done = fu.IsReset = Finish(cmd, timeout, caller, null);
            }
            fu.Phase = done ? (fu.IsActivated ? "activated" : "reset") : "failed";
            if (!done)
                fu.FailedCount++;
            Report(mod);
            return done;
        }

        #endregion

        private List<PWModule> _modules;
        private IDictionary<PWModule, FirmwareUpdate> _updates;
        private OTASTAGE _stage;

        private OTAThread(PWNetwork netw)
            : base(netw)
        {
        }

        protected override bool _initThread()
        {
            return true;
        }

        private List<PWModule> StageModules()
        {
            var list = new List<PWModule>();
            switch (_stage)
            {
                case OTASTAGE.UpdateNc:
                    list.Add(_network.NC);
                    return list;
                case OTASTAGE.UpdateMc:
                    list.Add(_network.MC);
                    return list;
            }
            foreach (PWModule mod in _modules ?? new List<PWModule>(_network.Modules))
            {
                if (mod == null || mod.Network != _network)
                    continue;
                if (_updates != null && !_updates.ContainsKey(mod))
                    continue;
                if (mod == _network.MC || mod == _network.NC)
                {
                    // The coordinator and the stick are activated in their own stages, last.
                    if (_stage == OTASTAGE.UpdateSeds || _stage == OTASTAGE.UpdateNrs)
                        continue;
                }
                else if (_stage == OTASTAGE.UpdateSeds && !mod.IsSED)
                    continue;
                else if (_stage == OTASTAGE.UpdateNrs && mod.IsSED)
                    continue;
                list.Add(mod);
            }
            return list;
        }

        protected override bool _subthread()
        {
            NetworkState st = GetState(_network);
            _modules = st.Modules;
            _updates = st.Updates;
            _stage = st.Stage;
            List<PWModule> todo = StageModules();
            st.LeftToDo = todo.Count;
            _network.IsUpdatingFirmware = true;
            try
            {
                foreach (PWModule mod in todo)
                {
                    if (_stopThread)
                        break;
                    if (DateTime.Now > st.Deadline)
                    {
                        st.TimedOut = true;
                        break;
                    }
                    st.Current = mod;
                    PWModuleInterface iomod = PWIO.GetInterface(mod);
                    FirmwareUpdate fu = GetUpdate(mod);
                    bool done = true;
                    switch (_stage)
                    {
                        case OTASTAGE.GetVersions:
                            ValidateImageAndWait(this, mod);
                            break;
                        case OTASTAGE.SendFirmware:
                            if (fu != null && fu.NeedsImage && !ValidateImageAndWait(this, mod))
                                done = PrepareImageAndWait(this, mod) && SendImageAndWait(this, mod);
                            break;
                        case OTASTAGE.GetLogData:
                            if (mod.HasPowerMeter)
                                PWCore.QueryInfoWait(mod, 10, 2);
                            RetreiveModuleLogThread.InsertModule(mod);
                            break;
                        case OTASTAGE.UpdateNc:
                        case OTASTAGE.UpdateMc:
                            if (mod == _network.MC)
                                iomod = PWIO.GetInterface(_network);
                            done = Activate(this, mod, iomod);
                            if (done)
                                st.NeedsReopen = true;
                            break;
                        default:
                            done = Activate(this, mod, iomod);
                            break;
                    }
                    Report(mod);
                    if (done)
                        st.LeftToDo--;
                }
                // Modules left over when the stage ends count as a time-out for the wizard.
                if (st.LeftToDo > 0 && !_stopThread)
                    st.TimedOut = true;
            }
            finally
            {
                st.Current = null;
                _network.IsUpdatingFirmware = false;
            }
            return false;
        }
    }
}
