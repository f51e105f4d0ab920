/*
 * Per-network worker threads queue, send and follow up relay switch commands, either to single
 * modules or as broadcasts to whole groups. Static entry points find or start the worker for a
 * network and hand each request to instance methods, which drop or replace duplicate pending
 * commands and append a new one to _newcommands with a scheduled time. The worker loop resubmits
 * failed commands, drains _newcommands, sends each through the module's or network's interface,
 * moves it to _commands and then waits on those in-flight commands. ProcessCommandResult receives
 * each relay result and either updates the module's relay and power state or queues the command
 * for another attempt. Broadcasts this process sends are remembered for three seconds, so a
 * matching group request is treated as its own echo and ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core.Commands;
using Valnelix.Settings;

namespace Valnelix.Core.Threads {
    #region statics

    public class SwitchAppliancesThread : PWThread {

        #region subclasses

        /// <summary>
        /// Record of a group broadcast this process sent. The static list is shared by all
        /// networks, and an entry counts only until its expiration time.
        /// </summary>
        public class SentSwitchBroadcast {
            private DateTime _expiration;
            private ulong _broadcastmacid;
            private PWPortMask _portmask;
            private byte _cmd;
            /// <summary>
            /// Entries are added by the worker loop after each broadcast is sent, and they are
            /// pruned lazily by IsEcho.
            /// </summary>
            private static List<SentSwitchBroadcast> _selfSentBroadcasts = new List<SentSwitchBroadcast>();

            /// <summary>
            /// ttl is in seconds from the moment of construction, so a ttl of 3 gives an entry that
            /// stops matching three seconds later.
            /// </summary>
            public SentSwitchBroadcast(ulong macid, PWPortMask portmask, byte cmd, int ttl) {
                this._expiration = DateTime.Now.AddSeconds(ttl);
                this._broadcastmacid = macid;
                this._portmask = portmask;
                this._cmd = cmd;
            }

            public static SentSwitchBroadcast Add(ulong macid, PWPortMask portmask, byte cmd, int ttl) {
                SentSwitchBroadcast sb = new SentSwitchBroadcast(macid, portmask, cmd, ttl);
                _selfSentBroadcasts.Add(sb);
                return sb;
            }

            /// <summary>
            /// Port 1 maps to Port1 and every other value to Port2; switch-on maps to cmd 1 and
            /// switch-off to cmd 0. This is the same encoding the worker loop records after it
            /// sends a broadcast.
            /// </summary>
            public static bool IsEcho(string mac, uint port, bool switchon) {
                ulong macid = PWHexEncoding.HexStringToUInt64(mac);
                return IsEcho(macid, port == 1 ? PWPortMask.Port1 : PWPortMask.Port2, (byte)(switchon ? 1 : 0));
            }

            /// <summary>
            /// Returns true only when a live entry matches all three of macid, port mask and
            /// command byte.
            /// </summary>
            public static bool IsEcho(ulong macid, PWPortMask portmask, byte cmd) {
                lock (_selfSentBroadcasts) {
                    foreach (SentSwitchBroadcast sb in _selfSentBroadcasts) {
                        // An expired entry cannot be removed while the foreach runs, so the method
                        // removes it and starts the search again by recursion. The lock is
                        // re-entrant, and each restart removes one stale entry.
                        if (sb._expiration <= DateTime.Now) {
                            _selfSentBroadcasts.Remove(sb);
                            return IsEcho(macid, portmask, cmd);
                        }
                        else if (macid == sb._broadcastmacid && portmask == sb._portmask && cmd == sb._cmd) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sorts groups by member count, largest first, because of the negated comparison.
        /// </summary>
        private class GroupSizeComparer : IComparer<PWGroup> {
            public int Compare(PWGroup x, PWGroup y) {
                return -x.Appliances.Count.CompareTo(y.Appliances.Count);
            }
        }

        /// <summary>
        /// Sorts appliances in ascending RoomId order.
        /// </summary>
        private class RoomIdComparer : IComparer<PWAppliance> {
            public int Compare(PWAppliance x, PWAppliance y) {
                return x.RoomId - y.RoomId;
            }
        }
        #endregion

        /// <summary>
        /// Maps each network to its worker. A worker registers itself when its thread body starts
        /// and removes its entry when the loop ends.
        /// </summary>
        private static Dictionary<PWNetwork, SwitchAppliancesThread> _instances = new Dictionary<PWNetwork, SwitchAppliancesThread>();
        private static bool _queryPowerAfterSwitch = true;

        /// <summary>
        /// Any lookup that does not find a live thread removes the network's entry, and an
        /// exception during the check also removes it. A dead worker is therefore forgotten on the
        /// next check.
        /// </summary>
        public static bool IsThreadRunning(PWNetwork netw) {
            SwitchAppliancesThread swat;
            lock (_instances) {
                try {
                    if (_instances.TryGetValue(netw, out swat) && swat.IsAlive)
                        return true;
                }
                catch { }
                _instances.Remove(netw);
            }
            return false;
        }

        public static bool QueryPowerAfterSwitch {
            get { return _queryPowerAfterSwitch; }
            set { _queryPowerAfterSwitch = value; }
        }

        /// <summary>
        /// Returns null when the network is missing or inactive, or while an OTA or
        /// module-acceptance thread runs on it. An existing live worker is kicked and returned
        /// rather than duplicated.
        /// </summary>
        public static SwitchAppliancesThread StartThread(PWNetwork netw) {
            if (netw == null || !netw.Active || OTAThread.IsThreadRunning(netw) || AcceptModulesThread.IsThreadRunning(netw)) return null;
            if (!IsThreadRunning(netw)) {
                // The new instance registers itself in _instances only when its thread body runs,
                // so a GetThread call made at once may still return null.
                return new SwitchAppliancesThread(netw);
            }
            KickThread(netw);
            return GetThread(netw);
        }

        public static void KickThread(PWNetwork netw) {
            if (IsThreadRunning(netw))
                _instances[netw].Kick();
        }

        /// <summary>
        /// The pending and in-flight queues are cleared before Stop, and the failed queue after it.
        /// If any step throws, the network's entry is removed.
        /// </summary>
        public static void StopThread(PWNetwork netw) {
            try {
                if (!IsThreadRunning(netw)) return;
                SwitchAppliancesThread swat;
                if (!_instances.TryGetValue(netw, out swat)) return;
                ApiCommand.ClearQueue(swat._newcommands);
                ApiCommand.ClearQueue(swat._commands);
                swat.Stop();
                ApiCommand.ClearQueue(swat._failedcommands);
            }
            catch {
                _instances.Remove(netw);
            }
        }

        public static void PauseThread(PWNetwork netw) {
            SwitchAppliancesThread swat;
            if (!_instances.TryGetValue(netw, out swat)) return;
            swat.Pause(3600000);
        }
        public static void ResumeThread(PWNetwork netw) {
            SwitchAppliancesThread swat;
            if (!_instances.TryGetValue(netw, out swat)) return;
            swat.Resume();
        }
        public static void StartThreads() {
            foreach (PWNetwork netw in PWCore.OpenNetworks) StartThread(netw);
        }

        public static void StopThreads() {
            foreach (PWNetwork netw in PWCore.OpenNetworks) StopThread(netw);
        }

        /// <summary>
        /// Returns the worker only while its thread is alive; otherwise it returns null.
        /// </summary>
        internal static SwitchAppliancesThread GetThread(PWNetwork netw) {
            SwitchAppliancesThread swat;
            if (IsThreadRunning(netw) && _instances.TryGetValue(netw, out swat))
                return swat;
            return null;
        }

        internal static SwitchAppliancesThread GetThread(PWModule mod) {
            return GetThread(mod.Network);
        }

        /// <summary>
        /// Returns false when no worker can be started or no command is created. _switchNode
        /// returns null when a command with the same target state is already pending, so a
        /// duplicate request also yields false, even though the earlier command may still run.
        /// </summary>
        internal static bool SwitchNodeAndWait(PWModule mod, bool switchon, int timeoutmsec, int retries) {
            var swat = StartThread(mod.Network);
            if (swat == null) return false;
            ApiCommand comm;
            lock (swat._newcommands) {
                comm = SwitchNode(mod, switchon, 0);
                if (comm == null) return false;
            }
            return comm.WaitAndRetry(timeoutmsec, retries);
        }

        /// <summary>
        /// Returns null for modules without a relay or on an inactive network. delay is in seconds
        /// and becomes the command's EventTime.
        /// </summary>
        internal static Valnelix.Core.Commands.SwitchCommand SwitchNode(PWModule mod, bool switchon, int delay) {
            if (!mod.HasRelay || !mod.Network.Active) return null;
            SwitchAppliancesThread swat = StartThread(mod.Network);
            if (swat == null) return null;
            return swat._switchNode(mod, switchon, delay);
        }

        /// <summary>
        /// Switching off is refused for DoNotSwitchOff appliances. When JpFollowRegulations is set,
        /// appliances flagged JpIsHazardous are refused in both directions.
        /// </summary>
        internal static Valnelix.Core.Commands.SwitchCommand SwitchAppliance(PWAppliance appl, bool switchon, int delay) {
            if (appl.NotInAnyNetwork || (!switchon && appl.DoNotSwitchOff) || (PWSettings.JpFollowRegulations && appl.JpIsHazardous)) return null;
            return SwitchNode(appl.Module, switchon, delay);
        }

        internal static SwitchBroadcastCommand SwitchGroup(PWNetwork netw, string mac, uint port, bool switchon, int delay) {
            var swat = StartThread(netw);
            if (swat == null) return null;
            return swat._switchGroup(mac, port, switchon, delay);
        }

        /// <summary>
        /// Starts the worker when needed, because the self-sent record lives on the worker
        /// instance.
        /// </summary>
        internal static bool IsSelfSent(PWNetwork netw, string mac, uint port, bool switchon) {
            var swat = StartThread(netw);
            if (swat == null) return false;
            return swat.IsSelfSent(mac, port, switchon);
        }

        /// <summary>
        /// Sends the same group request to the worker of every open network that can run one.
        /// </summary>
        internal static void SwitchGroup(string mac, uint port, bool switchon, int delay) {
            foreach (PWNetwork netw in PWCore.OpenNetworks) {
                var swat = StartThread(netw);
                if (swat != null)
                    swat._switchGroup(mac, port, switchon, delay); 
            }
        }
        /// <summary>
        /// Appliances are bucketed per network after the same eligibility filters as
        /// SwitchAppliance, so each worker plans broadcasts only among its own network's
        /// appliances. Networks with no eligible appliances get no call.
        /// </summary>
        internal static void SwitchAppliances(IList<PWAppliance> apps, bool switchon) {
            var anetw = new Dictionary<PWNetwork, List<PWAppliance>>();
            foreach (PWAppliance appl in apps) {
                if (appl.NotInAnyNetwork || !appl.Module.HasRelay) continue;
                if (PWSettings.JpFollowRegulations && appl.JpIsHazardous) continue;
                var netw = appl.Module.Network;
                if (!netw.Active) continue;
                if (!anetw.ContainsKey(netw))
                    anetw.Add(netw, new List<PWAppliance>());
                anetw[netw].Add(appl);
            }
            foreach (var kv in anetw) {
                var swat = StartThread(kv.Key);
                if (swat != null)
                    swat._switchAppliances(kv.Value, switchon);
            }
        }
        #region Direct Switching

        /// <summary>
        /// Bypasses the worker queue: the request goes straight to the module's interface, and the
        /// calling thread blocks for up to timeoutsec seconds per attempt.
        /// </summary>
        public static bool SwitchNodeDirect(PWModule mod, bool switchon, int timeoutsec, int retries) {
            ApiCommand comm = new SwitchCommand(mod, switchon);
            if (comm.IOModule == null) {
                return false;
            }
            PWNRInterface module = comm.IOModule.Specialized as PWNRInterface;
            if (module == null) {
                return false;
            }
            // The request flag is the inverse of SwitchOn, which matches the relay-open sense of
            // RelayOpenReplied read below.
            comm.ApiHandle = module.SendSetRelayPositionRequest(comm, ApiCommand.ApiResultHandler, comm.Priority, !((SwitchCommand)comm).SwitchOn);
            comm.WaitAndRetry(timeoutsec * 1000, retries);
            if (comm.IsSuccess) {
                PWSetRelayResult result = comm.ApiResult as PWSetRelayResult;
                // The relay state comes from the reply rather than the request, so an open reply
                // leaves RelayClosed false.
                mod.RelayClosed = !result.RelayOpenReplied;
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        private PWNetwork _network;
        /// <summary>
        /// Commands created but not yet sent. Both the worker and the callers' threads use it under
        /// its own lock.
        /// </summary>
        private List<ApiCommand> _newcommands = new List<ApiCommand>();
        /// <summary>
        /// Commands that have been sent and await a result; WaitAny watches this list.
        /// </summary>
        private List<ApiCommand> _commands = new List<ApiCommand>();
        private List<ApiCommand> _finishedcommands = new List<ApiCommand>();
        /// <summary>
        /// Commands to resubmit at the top of the next loop pass. Entries come from
        /// ProcessCommandResult failures and from offline modules on their first attempt.
        /// </summary>
        private List<ApiCommand> _failedcommands = new List<ApiCommand>();
        /// <summary>
        /// Keys have the form mac:port:state with the port as 16 hex digits, and the values are
        /// expiry times.
        /// </summary>
        private Dictionary<string, DateTime> _selfsent = new Dictionary<string, DateTime>();

        internal SwitchAppliancesThread(PWNetwork netw) {
            if (netw == null) return;
            this._network = netw;
            Start(new object[] {netw});
        }

        /// <summary>
        /// For mac "A1", port 2 and switch-on the key is "A1:0000000000000002:1". Entries whose
        /// expiry has passed are removed before the lookup.
        /// </summary>
        internal bool IsSelfSent(string mac, uint port, bool switchon) {
            lock (_selfsent) {
                // A copy is enumerated so that expired keys can be removed from the original
                // during the loop.
                var selfsent = new Dictionary<string, DateTime>(_selfsent);
                foreach (var kv in selfsent)
                    if (DateTime.Now > kv.Value)
                        _selfsent.Remove(kv.Key);
            }
            string key = string.Format("{0}:{1:X16}:{2}", mac, port, switchon ? 1 : 0);
            return _selfsent.ContainsKey(key);
        }

        /// <summary>
        /// Returns null when the request echoes this process's own recent broadcast, or when an
        /// identical request is already pending.
        /// </summary>
        private SwitchBroadcastCommand _switchGroup(string mac, uint port, bool switchon, int delay) {
            if (SentSwitchBroadcast.IsEcho(mac, port, switchon))
                return null;
            SwitchBroadcastCommand comm;
            // Only immediate requests supersede pending ones. A delayed request is always queued
            // alongside any existing command for the group.
            if (delay == 0) {
                lock (_newcommands) {
                    comm = (SwitchBroadcastCommand)SwitchBroadcastCommand.Find(_newcommands, this._network.MC, mac, port);
                    if (comm != null) {
                        if (comm.SwitchOn == switchon) return null;
                        comm.Cancel();
                        _newcommands.Remove(comm);
                    }
                }
                lock (_commands) {
                    comm = (SwitchBroadcastCommand)SwitchBroadcastCommand.Find(_commands, this._network.MC, mac, port);
                    // A command still in _commands but not yet sent is left alone. Only one that
                    // is already out is compared and, on an opposite state, cancelled.
                    if (comm != null && !comm.IsNotYetSent) {
                        if (comm.SwitchOn == switchon) return null;
                        comm.Cancel();
                        _commands.Remove(comm);
                    }
                }
            }

            comm = new SwitchBroadcastCommand(this._network.MC, mac, port, switchon);
            comm.EventTime = DateTime.Now.AddSeconds(delay);
            // Broadcasts are not retried, unlike single-node commands, which get three retries.
            comm.Retries = 0;
            lock (_newcommands) _newcommands.Add(comm);
            return comm;
        }

        /// <summary>
        /// Plans a batch. Each qualifying group fully covered by the batch is switched by one
        /// broadcast, and every appliance then also gets an individual command, delayed so the
        /// broadcasts go first.
        /// </summary>
        protected void _switchAppliances(IList<PWAppliance> apps, bool switchon) {
            var apps2switch = new List<PWAppliance>(apps);
            var groups = new List<PWGroup>(0);
            foreach (PWAppliance appl in apps) {
                // Only groups of type switching or application are candidates for broadcasting.
                foreach (PWGroup grp in appl.Groups) {
                    if (grp.Type == "switching" || grp.Type == "application") {
                        if (!groups.Contains(grp))
                            groups.Add(grp);
                    }
                }
            }
            var grp2apps = new Dictionary<PWGroup, List<PWAppliance>>();
            var sortedgroups = new List<PWGroup>();
            var grpapps = new List<PWAppliance>();
            // A group qualifies only when each of its eligible members on this network is in the
            // batch; otherwise a broadcast would switch appliances nobody asked for. A group with
            // no eligible members is kept with an empty list.
            foreach (PWGroup grp in groups) {
                if (grp.NoSoftBroadcast) continue;
                var unswitchable = new List<PWAppliance>(grp.Appliances.Count);
                bool omit = false;
                foreach (PWAppliance appl in grp.Appliances) {
                    // Members that would not react to a broadcast or are not on this worker's
                    // network do not block the group.
                    if (appl.NotInAnyNetwork || !appl.DoRespondToBroadcasts || !appl.Module.HasRelay || appl.Module.Network != this._network) continue;
                    if (PWSettings.JpFollowRegulations && appl.JpIsHazardous) continue;
                    if (!apps2switch.Contains(appl)) {
                        omit = true;
                        break;
                    }
                    unswitchable.Add(appl);
                }
                if (omit) continue;
                grp2apps.Add(grp, unswitchable);
                sortedgroups.Add(grp);
                foreach (PWAppliance appl in unswitchable)
                    if (!grpapps.Contains(appl))
                        grpapps.Add(appl);
            }
            // Appliances covered by a qualifying group leave the main list; they are appended
            // again at the end.
            foreach (PWAppliance appl in grpapps)
                apps2switch.Remove(appl);
            sortedgroups.Sort(new GroupSizeComparer());
            var grpapps2 = new List<PWAppliance>(grpapps);
            int usedports = 0;
            foreach (PWGroup grp in sortedgroups) {
                // Largest groups are broadcast first. The loop stops once every covered appliance
                // belongs to at least one group already broadcast.
                if (grpapps2.Count == 0) break;
                usedports++;
                _switchGroup(grp.BroadcastMac, grp.BroadcastPort, switchon, 0);
                foreach (PWAppliance appl in grp2apps[grp])
                    grpapps2.Remove(appl);
            }
            // Example: the batch is A, B and C, and group G's eligible members are A and B. Then G
            // is broadcast once, and C followed by A and B get individual commands.
            apps2switch.Sort(new RoomIdComparer());
            apps2switch.AddRange(grpapps);
            // Individual commands wait 2 seconds plus one per broadcast, so three broadcasts give
            // a 5 second delay; with no broadcasts they go out at once.
            int delay = usedports > 0 ? 2 + usedports : 0;
            var switched = new List<PWAppliance>();
            foreach (PWAppliance appl in apps2switch) {
                // Appliances already reported in the target state are queued last, after those
                // that actually change.
                if (appl.PoweredOn == switchon) {
                    switched.Add(appl);
                    continue;
                }
                _switchAppliance(appl, switchon, delay);
            }
            foreach (PWAppliance appl in switched)
                _switchAppliance(appl, switchon, delay);
        }

        private SwitchCommand _switchAppliance(PWAppliance appl, bool switchon, int delay) {
            if (!switchon && appl.DoNotSwitchOff) return null;
            return _switchNode(appl.Module, switchon, delay);
        }

        /// <summary>
        /// Combined modules are switched by recursing into each member. Only the last member's
        /// command is returned, or null if it was rejected.
        /// </summary>
        private SwitchCommand _switchNode(PWModule mod, bool switchon, int delay) {
            if (!mod.HasRelay) return null;
            SwitchCommand comm;
            if (mod.IsCombi) {

                comm = null;
                foreach (PWModule mod2 in mod.CombinedModules) {
                    comm = _switchNode(mod2, switchon, delay);
                }
                return comm;
            }
            try {
                lock (_newcommands) {
                    comm = (SwitchCommand)ApiCommand.Find(_newcommands, mod);
                    if (comm != null) {
                        if (comm.SwitchOn == switchon) return null;
                        comm.Cancel();
                        _newcommands.Remove(comm);
                    }
                }
                lock (_commands) {
                    comm = (SwitchCommand)ApiCommand.Find(_commands, mod);
                    // The same supersede rule as for groups applies: a matching state means
                    // nothing is queued, and an opposite state cancels the old command.
                    if (comm != null && !comm.IsNotYetSent) {
                        if (comm.SwitchOn == switchon) return null;
                        comm.Cancel();
                        _commands.Remove(comm);
                    }
                }
                
                comm = new SwitchCommand(mod, switchon);
                if (comm.IOModule == null) {
                    return null;
                }
                // EventTime is when the command becomes due, which NextCommandDelay uses to time
                // the loop's wait.
                comm.EventTime = DateTime.Now.AddSeconds(delay);
                // PostPowerQuery makes a successful result trigger a power query in
                // ProcessCommandResult.
                comm.Retries = 3;
                comm.PostPowerQuery = true;
                lock (_newcommands) _newcommands.Add(comm);
                return comm;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// The thread body expects a one-element array holding the network. A network with Id 0
        /// ends the thread before it registers.
        /// </summary>
        protected override void _ParameterizedThread(object data) {

            if (!(data is object[]) || ((object[])data).Length != 1) return;
            PWNetwork netw = (PWNetwork)((object[])data)[0];
            if (netw.Id == 0) return;
            // Replaces any stale entry for this network with this instance.
            lock (_instances) {
                _instances.Remove(netw);
                _instances.Add(netw, this);
            }
            this._network = netw;
            try {
                _thread.Priority = ThreadPriority.AboveNormal;
                PWCore.dbgWrite("Starting SwitchAppliancesThread");
                while (!_stopThread) {
                    try {
                        CheckPause(String.Format("{0}:SwitchAppliancesThread", netw.Name));
                        List<ApiCommand> failedcommands;
                        // The failed list is copied and emptied under its lock, so a failure
                        // reported during resubmission waits for the next pass.
                        lock (_failedcommands) {
                            failedcommands = new List<ApiCommand>(_failedcommands);
                            _failedcommands.Clear();
                        }
                        foreach (var failedcommand in failedcommands) {
                            CheckPause(String.Format("{0}:SwitchAppliancesThread", netw.Name));
                            switch (failedcommand.Command) {
                                case ApiCommand.APICOMMAND.SET_RELAY:
                                    // Resubmission goes through SwitchNode with no delay, and the
                                    // old RetryCount is carried onto the new command.
                                    var comm = SwitchNode(failedcommand.Module, ((SwitchCommand)failedcommand).SwitchOn, 0);
                                    if (comm != null)
                                        comm.RetryCount = failedcommand.RetryCount;
                                    break;
                            }
                        }

                        ApiCommand command;
                        lock (_newcommands) {
                            while ((command = ApiCommand.Dequeue(_newcommands)) != null) {
                                // _newcommands should contain only command that should still be executed
                                lock (command) {
                                    try {
                                        CheckPause(String.Format("{0}:SwitchAppliancesThread", netw.Name));

                                        // Commands that cannot reach a usable open port, or that
                                        // arrive during a firmware update, are cancelled instead
                                        // of kept.
                                        if (command.IOModule == null || netw.IsUpdatingFirmware || command.IOModule.NetworkInterface == null ||
                                            !command.IOModule.NetworkInterface.IsPortOpen) {

                                            command.Cancel();
                                            continue;
                                        }
                                        // An offline module's command is moved to the failed list
                                        // once, with RetryCount raised to 1. On its next pass
                                        // through here it is sent even if the module is still
                                        // offline.
                                        if (!command.Module.Online && command.RetryCount == 0) {
                                            _failedcommands.Add(command);
                                            command.RetryCount++;
                                            continue;
                                        }
                                        PWCore.dbgWrite("Queing {0}", command.Name);
                                        switch (command.Command) {
                                            case ApiCommand.APICOMMAND.SET_RELAY:
                                                PWNRInterface iomod_nr = command.IOModule.Specialized as PWNRInterface;
                                                if (iomod_nr == null) {
                                                    command.ForceState(PWCommandState.Error);
                                                    continue;
                                                }
                                                // The command is added to _commands before sending,
                                                // so a result that arrives at once finds it there.
                                                lock (_commands) _commands.Add(command);
                                                // ProcessCommandResult is attached only to
                                                // single-node relay commands; broadcasts never go
                                                // through it.
                                                command.PostTimeHandler = ProcessCommandResult;
                                                command.ApiHandle = iomod_nr.SendSetRelayPositionRequest(command, ApiCommand.ApiResultHandler, command.Priority, !((SwitchCommand)command).SwitchOn);
                                                break;
                                            case ApiCommand.APICOMMAND.SET_RELAY_BROADCAST:
                                                SwitchBroadcastCommand comm2 = (SwitchBroadcastCommand)command;
                                                lock (_commands) _commands.Add(command);
                                                PWNetworkInterface ionetw = command.IOModule.NetworkInterface;
                                                ulong macid = PWHexEncoding.HexStringToUInt64(comm2.BroadcastMac);
                                                uint port = comm2.BroadcastPort;
                                                bool switchon = !comm2.SwitchOn;
                                                PWIO.dbgWrite("******************** Broadcast received: {0}:{1:X16}:{2}:{3}", ionetw.PortName, macid, port, switchon );
                                                command.ApiHandle = ionetw.SendSetBroadcastGroupRelayPositionRequest(command, ApiCommand.ApiResultHandler, command.Priority, macid, switchon, port == 1 ? PWPortMask.Port1 : PWPortMask.Port2);
                                                // Stores the command byte as 1 for switch-on,
                                                // because switchon here is already inverted. IsEcho
                                                // then recognises this broadcast for three seconds.
                                                SentSwitchBroadcast.Add(macid, port == 1 ? PWPortMask.Port1 : PWPortMask.Port2, (byte)(switchon ? 0 : 1), 3);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    catch (Exception e) {
                                        PWCore.dbgWrite("Exception on {0}: {1}", command.Name, e.Message);
                                        command.Cancel();
                                    }
                                }
                            }
                        }
                        // Waits until the next pending command is due, or 100 milliseconds when
                        // nothing is scheduled. WaitAny returns early on an in-flight command or
                        // on a kick through _threadTrigger.
                        int delay = ApiCommand.NextCommandDelay(_newcommands, 0);
                        // When WaitAny returns true the loop restarts at once; otherwise it pauses
                        // a further 50 milliseconds.
                        if (ApiCommand.WaitAny(_commands, delay > 0 ? delay : 100, _threadTrigger)) continue;
                    }
                    catch (Exception) { }
                    Wait(50);
                }
            }
            catch (Exception) {
            }
            finally {
                // The entry is removed however the loop ends, so IsThreadRunning reports false and
                // StartThread creates a new worker.
                _instances.Remove(netw);
                PWCore.dbgWrite("Ending SwitchAppliancesThread");
            }
        }

        /// <summary>
        /// Runs when a single-node relay command completes. A failed command stays in _commands;
        /// only a success removes it.
        /// </summary>
        private void ProcessCommandResult(ApiCommand c) {
            SwitchCommand sc = c as SwitchCommand;
            // A failure is queued for resubmission only when its state is not Error, its Retries
            // is 0 and it is not already queued.
            if (!sc.IsSuccess) {
                lock (_failedcommands)
                    if (c.State != PWCommandState.Error && c.Retries == 0 && !_failedcommands.Contains(c)) {
                        _failedcommands.Add(c);
                    }
            }
            else {
                PWModule module = sc.Module;
                PWSetRelayResult r = sc.ApiResult as PWSetRelayResult;
                module.LastSwitchCommand = r.Moment;
                module.RelayClosed = sc.SwitchOn;
                // With power queries enabled, a query at level 2 is always made, and a closed
                // relay adds a second query at level 9. An open relay sets PowerUsage to 0
                // instead.
                if (QueryPowerAfterSwitch && sc.PostPowerQuery) {
                    ApiCommand c2 = QueryNodeThread.QueryPowerInfo(module, 2);
                    c2.Priority = PWRequestPriority.High;
                    if (module.RelayClosed) {
                        c2 = QueryNodeThread.QueryPowerInfo(module, 9);
                        c2.Priority = PWRequestPriority.High;
                    }
                    else
                        module.PowerUsage = 0;
                }
                PWIO.UpdateModule(module, sc.ApiResult.Moment.Value);
                // The module is updated with the result's timestamp before the command leaves the
                // in-flight list.
                lock (_commands) _commands.Remove(sc);
            }
        }
    }
}
