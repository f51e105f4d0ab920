/*
 * Runs one background worker per network that admits modules into that network and keeps them
 * reachable. Callers use static methods that find or create the worker in a shared
 * network-to-instance map, fill its allowed MAC list and wake it. Module join requests from the
 * I/O layer are approved when they match an allowed MAC and otherwise recorded as unknown MACs,
 * while SED awake events are queued for the worker. Each pass of the worker loop refreshes core
 * nodes, runs an inventory scan every 10 minutes, periodically resends the allow-join request and
 * then walks the expected modules. Stopping a worker or ending its loop removes it from the map,
 * and removing the last one unsubscribes the join-request handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO.Network;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.Core.Commands;

namespace Valnelix.Core.Threads {
    /// <summary>
    /// Instances are registered per network in _instances, and the static members route outside
    /// calls to the instance for the given network.
    /// </summary>
    public class AcceptModulesThread : PWThread {
        private PWNetwork _network;

        /// <summary>
        /// MAC strings allowed to join that are not yet resolved to expected modules; entries are 5
        /// to 16 hex characters and may be shorter than a full MAC, so lookups go through
        /// PWFormat.FindMac rather than exact matching.
        /// </summary>
        private List<string> _allowedMacs;
        /// <summary>
        /// MACs whose join request matched _allowedMacs; the join handler only appends here, and
        /// the next AddAllowed call drains the list by re-adding each entry with expandmac false.
        /// </summary>
        List<string> _joiningMacs;

        /// <summary>
        /// Modules the worker loop walks through on each pass; AddAllowed adds them and, in this
        /// class, only RemoveAllowed takes them out.
        /// </summary>
        private List<PWModule> _expectedModules;
        /// <summary>
        /// Expected modules not yet reached; its count plus the allowed MAC count is what
        /// GetNotYetOnlineModulesCount reports.
        /// </summary>
        private List<PWModule> _notYetOnlineModules;
        /// <summary>
        /// Modules whose awake event arrived for this network; the loop handles them ahead of the
        /// expected list, and the event handler skips modules already queued.
        /// </summary>
        private Queue<PWModule> _awakeSeds;
        /// <summary>
        /// Makes CreateThread subscribe the SED awake handler once per process; that subscription
        /// is not removed here.
        /// </summary>
        static bool _awakeHandlerSet;
        /// <summary>
        /// Set one day in the past by the constructor and to the real time once the thread body
        /// passes its initial wait and open-network check, so ThreadAge reads about 86400 seconds
        /// until then.
        /// </summary>
        private DateTime _threadStartTime;
        private IList<PWModule> _foundModules;
        private IList<PWModule> _otherNetworkModules;
        /// <summary>
        /// At most one worker per network; IsThreadRunning, the constructor and Cleanup lock the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<PWNetwork, AcceptModulesThread> _instances = new Dictionary<PWNetwork, AcceptModulesThread>();
        /// <summary>
        /// MACs from refused join requests of modules recorded under another network; shared by all
        /// workers and trimmed entry by entry when AddAllowed accepts a matching MAC.
        /// </summary>
        private static List<string> _unknownMacs = new List<string>(0);
        static char[] _macleadchars = new char[] { ' ', '0' };

        /// <summary>
        /// Unlike GetThread this checks under the _instances lock and leaves a dead entry in place;
        /// any exception counts as not running.
        /// </summary>
        public static bool IsThreadRunning(PWNetwork netw) {
            AcceptModulesThread t;
            lock(_instances) {
                try {
                    if(_instances.TryGetValue(netw, out t) && t.IsAlive)
                        return true;
                } catch { }
            }
            return false;
        }

        /// <summary>
        /// Returns the live worker for the network or constructs a new one, which starts itself;
        /// null only for a null network. The awake handler is hooked even when netw is null.
        /// </summary>
        public static AcceptModulesThread CreateThread(PWNetwork netw) {
            if(!_awakeHandlerSet) {
                PWIO.onSEDAwake += PWIO_onSEDAwake;
                _awakeHandlerSet = true;
            }
            if(netw == null)
                return null;
            AcceptModulesThread t = GetThread(netw);
            if(t != null)
                return t;
            return new AcceptModulesThread(netw);
        }

        public static void KickThread(PWNetwork netw) {
            if(IsThreadRunning(netw))
                _instances[netw].Kick();
        }

        /// <summary>
        /// A registered but dead worker is removed through Cleanup as a side effect, so null means
        /// no usable worker either way.
        /// </summary>
        internal static AcceptModulesThread GetThread(PWNetwork netw) {
            if(netw == null)
                return null;
            AcceptModulesThread t;
            if(!_instances.TryGetValue(netw, out t))
                return null;
            if(t == null || !t.IsAlive) {
                Cleanup(netw);
                return null;
            }
            return t;
        }

        /// <summary>
        /// Raised by the I/O layer; the queue is locked because the worker dequeues it on its own
        /// thread.
        /// </summary>
        static void PWIO_onSEDAwake(PWModule mod, PWWakeupReason reason) {
            AcceptModulesThread t = GetThread(mod.Network);
            if(t == null)
                return;
            lock(t._awakeSeds) {
                if(!t._awakeSeds.Contains(mod)) {
                    t._awakeSeds.Enqueue(mod);
                }
            }
        }

        public static void AddAllowed(PWNetwork netw, string mac) {
            AddAllowed(netw, mac, true);
        }
        /// <summary>
        /// Creates and starts a worker if none exists, so adding an allowed MAC is enough to begin
        /// admitting modules.
        /// </summary>
        public static void AddAllowed(PWNetwork netw, string mac, bool expandmac) {
            AcceptModulesThread t = CreateThread(netw);
            if(t == null)
                return;
            t.AddAllowed(mac, expandmac);
        }
        /// <summary>
        /// Uses GetThread, so it never starts a worker and returns null when none runs.
        /// </summary>
        public static PWModule RemoveAllowed(PWNetwork netw, string mac) {
            AcceptModulesThread t = GetThread(netw);
            if(t == null)
                return null;
            return t.RemoveAllowed(mac);
        }
        public static void ClearAllowed(PWNetwork netw) {
            AcceptModulesThread t = CreateThread(netw);
            if(t == null)
                return;
            t.ClearAllowed();
        }

        /// <summary>
        /// Kicks the worker once before reading the count, so polling this also nudges the loop; 0
        /// when no worker runs.
        /// </summary>
        public static int GetNotYetOnlineModulesCount(PWNetwork netw) {
            AcceptModulesThread t = GetThread(netw);
            if(t == null)
                return 0;
            t.KickOnce();
            return t.NotYetOnlineModulesCount;
        }
        public static int GetThreadAge(PWNetwork netw) {
            AcceptModulesThread t = GetThread(netw);
            if(t != null)
                return t.ThreadAge;
            return 0;
        }
        /// <summary>
        /// Sum of modules waiting to come online and raw MACs not yet resolved; e.g. 2 offline
        /// expected modules plus 1 short MAC pattern gives 3. Read without locks, so an exception
        /// from a concurrent change yields 0.
        /// </summary>
        private int NotYetOnlineModulesCount {
            get {
                if(!IsRunning)
                    return 0;
                try {
                    return _notYetOnlineModules.Count + _allowedMacs.Count;
                } catch { }
                return 0;
            }
        }
        /// <summary>
        /// When true, the loop skips modules whose IsSED is false, after the reset and leave steps;
        /// set by StartThread.
        /// </summary>
        public bool SedOnly { get; set; }

        public int ThreadAge {
            get { return (int)DateTime.Now.Subtract(_threadStartTime).TotalSeconds; }
        }

        public void AddAllowed(string mac) {
            AddAllowed(mac, true);
        }
        /// <summary>
        /// Two paths: with expandmac false and a MAC shorter than 16 characters, the string itself
        /// is kept as an allowed pattern; otherwise the MAC is resolved to a module and, if it is a
        /// stored ordinary module, moved into the expected lists.
        /// </summary>
        public void AddAllowed(string mac, bool expandmac) {
            try {
                // Drains MACs approved by the join handler. TryEnter avoids blocking while the
                // handler holds the list; if it fails, the entries wait for a later call. A full
                // 16-character MAC still takes the resolve path despite expandmac false.
                if(_joiningMacs.Count > 0 && Monitor.TryEnter(_joiningMacs)) {
                    var joining = new List<string>(_joiningMacs);
                    _joiningMacs.Clear();
                    Monitor.Exit(_joiningMacs);
                    foreach(var m in joining) {
                        AddAllowed(m, false);
                    }
                }
                // Lock order is _allowedMacs then _unknownMacs; the join handler never holds both
                // at once.
                lock(_allowedMacs) lock(_unknownMacs) {
                    // Rejects lengths outside 5 to 16, e.g. a 4-character MAC, and strings
                    // PWBin.IsHex refuses, without changing anything.
                    if(mac.Length < 5 || mac.Length > 16 || !PWBin.IsHex(mac))
                        return;
                    // A short pattern replaces any earlier entry FindMac matches, so the list
                    // keeps one entry per MAC, and the MAC is also dropped from the unknown list.
                    if(!expandmac && mac.Length != 16) {
                        int n = PWFormat.FindMac(_unknownMacs, mac);
                        if(n >= 0)
                            _unknownMacs.RemoveAt(n);
                        n = PWFormat.FindMac(_allowedMacs, mac);
                        if(n >= 0)
                            _allowedMacs.RemoveAt(n);
                        _allowedMacs.Add(mac);
                        return;
                    }
                    PWModule m = PWModule.GetByAddress(PWFormat.ToMac(mac));
                    // A third-party module that is neither allowed nor expected is stored, added
                    // to this network and sent to its NC before the normal checks.
                    if(PWModuleInterface.IsThirdParty(m.MACId) && !_allowedMacs.Contains(mac) && !_expectedModules.Contains(m)) {
                        m.Store();
                        _network.AddModule(m);
                        PWIO.AddMacToNC(_network, mac);
                    }
                    // A module with Id zero keeps its MAC in _allowedMacs and is stored, but is
                    // not placed in the expected lists on this call.
                    if(m.Id == 0) {
                        int n = PWFormat.FindMac(_unknownMacs, m.MACAddress);
                        if(n >= 0)
                            _unknownMacs.RemoveAt(n);
                        n = PWFormat.FindMac(_allowedMacs, mac);
                        if(n >= 0)
                            _allowedMacs.RemoveAt(n);
                        _allowedMacs.Add(mac);
                        PWIO.AddMacToNC(_network, mac);
                        m.Store();
                        return;
                    }
                    // NR and NC modules are never queued as expected.
                    if(m.Type == (int)PWModuleType.NR || m.Type == (int)PWModuleType.NC)
                        return;
                    // Once resolved to a module, its raw MAC entries are dropped, because the
                    // module itself is tracked from here on.
                    int nn = PWFormat.FindMac(_unknownMacs, m.MACAddress);
                    if(nn >= 0)
                        _unknownMacs.RemoveAt(nn);
                    nn = PWFormat.FindMac(_allowedMacs, m.MACAddress);
                    if(nn >= 0)
                        _allowedMacs.RemoveAt(nn);
                    if(m.Appliance != null && m.Appliance.NotInNetwork) {
                        m.Appliance.NotInNetwork = false;
                        m.Appliance.Store();
                    }
                    // A module recorded under another network is moved to this one and its MAC
                    // sent to this network's NC.
                    if(m.Network != _network) {
                        PWIO.AddModuleToNetwork(_network, m);
                        PWIO.AddMacToNC(_network, m.MACAddress);
                    }
                    lock(_expectedModules) {
                        if(!_expectedModules.Contains(m))
                            _expectedModules.Add(m);
                    }
                    // Offline modules are counted as not yet online right away, before the loop
                    // first reaches them.
                    if(!m.Online) {
                        lock(_notYetOnlineModules) {
                            if(!_notYetOnlineModules.Contains(m))
                                _notYetOnlineModules.Add(m);
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Removes the MAC by exact match first and by FindMac otherwise, then drops the resolved
        /// module from both module lists and returns it; null on bad input or an exception.
        /// </summary>
        public PWModule RemoveAllowed(string mac) {
            try {
                lock(_allowedMacs) {
                    if(mac.Length < 5 || mac.Length > 16 || !PWBin.IsHex(mac))
                        return null;
                    if(!_allowedMacs.Remove(mac)) {
                        int n = PWFormat.FindMac(_allowedMacs, mac);
                        if(n >= 0)
                            _allowedMacs.RemoveAt(n);
                    }
                    PWModule m = PWModule.GetByAddress(PWFormat.ToMac(mac));
                    lock(_notYetOnlineModules)
                        _notYetOnlineModules.Remove(m);
                    lock(_expectedModules)
                        _expectedModules.Remove(m);
                    return m;
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// Only the raw MAC list is cleared; expected and not-yet-online modules stay.
        /// </summary>
        public void ClearAllowed() {
            try {
                lock(_allowedMacs) {
                    _allowedMacs.Clear();
                }
            } catch { }
        }
        /// <summary>
        /// Returns the shared list itself; the writers in this class change it under
        /// lock(_unknownMacs).
        /// </summary>
        public static List<string> UnknownMacs {
            get { return _unknownMacs; }
        }

        public static void StartThread(PWNetwork netw) {
            StartThread(netw, false);
        }
        /// <summary>
        /// Stops the network's other worker threads, then either starts this worker or, if the
        /// network is no longer in PWCore.OpenNetworks, stops it, marks the network inactive and
        /// rescans its port.
        /// </summary>
        public static void StartThread(PWNetwork netw, bool sedonly) {
            try {
                try { // Failsafe, should not happen
                    GetOwnershipThread.StopThread(netw);
                    InventoryScanThread.StopThread(netw);
                    NodeInfoThread.StopThread(netw);
                    RetreiveModuleLogThread.StopThread(netw);
                    QueryNodeThread.StopThread(netw);
                    SendSwitchGroupThread.StopThread(netw);
                    SwitchAppliancesThread.StopThread(netw);
                    WaitForNCOnlineThread.StopThread(netw);
                    OTAThread.StopThread(netw);
                } catch { }
                PWClassObject.FlushStorageCache(string.Format("AcceptModuleThread.Start('{0}')", netw.Name));
                // Are we allowed to start a thread for this network?
                if(!PWCore.OpenNetworks.Contains(netw)) {
                    // No! Kill anyone trying to access, close network and reopen port!
                    // Obviously, the comport was already opened (and closed by PWCore.CloseNetwork)
                    // and no longer in the openports object. We need to reopen it.
                    StopThread(netw);
                    netw.Active = false;
                    if(netw.FullPortName == null) {
                        PWCore.dbgWrite("AcceptModuleThread: No known port for network {0}", netw);
                        return;
                    }
                    PWCore.dbgWrite("AcceptModuleThread: Reopening port {1} for network {0}", netw, netw.FullPortName);
                    // No rescan while PWCore is closing, so shutdown does not reopen ports.
                    if(!PWCore.IsClosing)
                        ScanPortsThread.ScanPort(netw.FullPortName, false);
                    return;
                }
                // Its port is open: the network is in use again (as a port scan would mark it).
                netw.Active = true;

                // SedOnly is set before the kicks; the body starts with Wait(-1), so it does no
                // work until woken.
                AcceptModulesThread t = CreateThread(netw);
                t.SedOnly = sedonly;
                t.Kick();
                t.Kick();
            } catch(Exception) {
            }
        }
        /// <summary>
        /// Same open-network check as StartThread, but it does not stop the other threads, mark the
        /// network active or change SedOnly.
        /// </summary>
        public static void StartLightThread(PWNetwork netw) {
            try {
                PWClassObject.FlushStorageCache(string.Format("AcceptModuleThread.Start('{0}')", netw.Name));
                // Are we allowed to start a thread for this network?
                if(!PWCore.OpenNetworks.Contains(netw)) {
                    // No! Kill anyone trying to access, close network and reopen port!
                    // Obviously, the comport was already opened (and closed by PWCore.CloseNetwork)
                    // and no longer in the openports object. We need to reopen it.
                    StopThread(netw);
                    netw.Active = false;
                    if(netw.FullPortName == null) {
                        PWCore.dbgWrite("AcceptModuleThread: No known port for network {0}", netw);
                        return;
                    }
                    PWCore.dbgWrite("AcceptModuleThread: Reopening port {1} for network {0}", netw, netw.FullPortName);
                    if(!PWCore.IsClosing)
                        ScanPortsThread.ScanPort(netw.FullPortName, false);
                    return;
                }

                AcceptModulesThread t = CreateThread(netw);
                t.Kick();
                t.Kick();
            } catch(Exception) {
            }
        }
        /// <summary>
        /// Cleanup runs even when no worker exists or Stop throws, so a stale map entry is removed.
        /// </summary>
        public static void StopThread(PWNetwork netw) {
            try {
                AcceptModulesThread t = GetThread(netw);
                if(t == null)
                    return;
                t.Stop();
            } catch { }
            Cleanup(netw);
        }
        /// <summary>
        /// Removing the last registered worker unsubscribes the join-request handler that the first
        /// constructor subscribed.
        /// </summary>
        public static void Cleanup(PWNetwork netw) {
            lock(_instances) {
                if(_instances.Remove(netw) && _instances.Count == 0) {
                    PWIO.onModuleJoinRequest -= new PWIO.ModuleJoinRequestHandler(PWIO_onModuleJoinRequest);
                }
            }
        }

        public static void StopThreads() {
            // Iterates a copy of the keys because StopThread removes entries from _instances.
            foreach(PWNetwork netw in new List<PWNetwork>(_instances.Keys)) {
                StopThread(netw);
            }
        }

        /// <summary>
        /// Approves a join only when the MAC matches an allowed pattern: the module is stored and
        /// its MAC queued in _joiningMacs for AddAllowed to resolve. If the allowed list stays
        /// locked for 100 ms, the request is refused and nothing is recorded.
        /// </summary>
        static bool PWIO_onModuleJoinRequest(PWNetwork netw, PWModule mod) {
            AcceptModulesThread t = GetThread(netw);
            if(t == null)
                return false;
            // If not allowed, we need to remember this mac!
            List<string> allowed;
            // The list is copied and released before matching, so no other lock is taken while
            // _allowedMacs is held.
            if(Monitor.TryEnter(t._allowedMacs, 100)) {
                allowed = new List<string>(t._allowedMacs);
                Monitor.Exit(t._allowedMacs);
                foreach(string m in allowed) {
                    if(PWFormat.MatchMac(m, mod.MACAddress)) {
                        mod.Store();
                        lock(t._joiningMacs)
                            t._joiningMacs.Add(mod.MACAddress);
                        return true;
                    }
                }
                if(mod.Network != netw) {
                    lock(_unknownMacs) {
                        string m = mod.MACAddress;
                        if(!_unknownMacs.Contains(m))
                            _unknownMacs.Add(m);
                    }
                }

            }
            return false;
        }
        /// <summary>
        /// Also drops a dead entry from _instances through GetThread.
        /// </summary>
        public bool IsRunning {
            get { return GetThread(_network) != null; }
        }

        public IList<PWModule> FoundModules { get { return _foundModules; } }
        public IList<PWModule> WrongNetworkModules { get { return _otherNetworkModules; } }

        /// <summary>
        /// Registration is serialised on _instances, so at most one worker per network enters the
        /// map; a second instance for the same network returns before starting.
        /// </summary>
        internal AcceptModulesThread(PWNetwork netw) {
            _allowedMacs = new List<string>(0);
            _joiningMacs = new List<string>(0);
            _expectedModules = new List<PWModule>(0);
            _notYetOnlineModules = new List<PWModule>(0);
            _awakeSeds = new Queue<PWModule>(0);
            var x = DateTime.Now;
            // ThreadAge reports about 86400 seconds until the body stores the real start time.
            _threadStartTime = x.AddDays(-1);
            _foundModules = new List<PWModule>();
            _otherNetworkModules = new List<PWModule>();

            lock(_instances) {
                if(_instances.ContainsKey(netw))
                    return;
                _network = netw;

                // The first worker subscribes the join handler and sets the module offline timeout
                // to 300 seconds; Cleanup undoes the subscription when the map empties.
                if(_instances.Count == 0) {
                    PWIO.onModuleJoinRequest += new PWIO.ModuleJoinRequestHandler(PWIO_onModuleJoinRequest);
                    PWModule.DefaultOffLineTimeoutSeconds = 300;
                }
                // Started and added within one lock, so the loop's _instances check finds this
                // worker.
                this.Start(new object[] { netw });
                _instances.Add(netw, this);
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Snapshots the module list, refreshes MC and NC, then per module resets it, makes it
        /// leave or re-queries it. A pending reset wins over a pending leave, and modules already
        /// leaving or gone get neither. Only types numbered below SEDSwitch are queried, and only
        /// when force is set, their data expired or they are offline.
        /// </summary>
        private void KeepNodesOnline(PWNetwork netw, bool force) {
            // Ensure stack is still up
            if(!PWCore.IsStackUp(netw))
                return;

            // Retreive a list of modules that may require network maintenance (resetting or removing from network)
            // This module list must be obtained before QueryNodeInfo calls, because this may destroy the module list
            List<PWModule> testmodules = new List<PWModule>(netw.Modules);
            QueryNodeThread.QueryNodeInfoDirect(netw.MC, 4, 0);
            QueryNodeThread.QueryNodeInfoDirect(netw.NC, 4, 0);
            foreach(PWModule mod in testmodules) {
                if(mod.IsPendingReset && !mod.IsLeaving && !mod.HasLeft)
                    PWIO.ResetModule(mod);
                else if(mod.IsPendingLeave && !mod.IsLeaving && !mod.HasLeft)
                    PWIO.LeaveNetwork(mod);
                else if(mod.Type < (int)PWModuleType.SEDSwitch) {
                    if(force || mod.Expired || !mod.Online)
                        QueryNodeThread.QueryNodeInfoDirect(mod, 4, 0);
                }
            }
        }

        /// <summary>
        /// Runs until stopped or removed from _instances: initial wait, open-network check, port
        /// open and state reset, then a loop of maintenance, inventory, allow-join resends and
        /// expected-module handling.
        /// </summary>
        protected override void _ParameterizedThread(object data) {
            _thread.Priority = System.Threading.ThreadPriority.Normal;
            // Returns before DoBusy and the try, so no cleanup runs for a bad argument.
            if(!(data is object[]) || ((object[])data).Length != 1)
                return;
            PWNetwork netw = (PWNetwork)((object[])data)[0];
            PWCore.dbgWrite("Starting AcceptModulesThread for {0}", netw.Name);
            // Blocks until the first kick.
            Wait(-1);
            PWCore.DoBusy++;
            try {
                // Are we still allowed to use this network?
                if(!PWCore.OpenNetworks.Contains(netw)) {
                    // After the 10 s pause this return still passes through the finally block,
                    // which withdraws the allow-join request and unregisters the worker.
                    PWCore.CloseNetwork(netw);
                    System.Threading.Thread.Sleep(10000);
                    return;
                }

                _threadStartTime = System.DateTime.Now;

                PWNetworkInterface ni = PWIO.GetInterface(netw);
                if(ni == null)
                    return;

                // First time opened?
                if(!ni.IsPortOpen)
                    ni.OpenSerialPort();

                // Reset hours expired
                _notYetOnlineModules.Clear();
                // Online state and failure counts are reset for every module before the first
                // pass.
                foreach(PWModule m in netw.Modules) {
                    m.ClearOnline();
                    m.FailedCount = 0;
                }
                DateTime last = DateTime.MinValue;
                // Start inverted so the first pass sends the allowed modules list
                bool third = !PWIO.Allow3rdPartyNodes;
                while(!_stopThread) {
                    // Cleanup from another thread removes this entry, which ends the loop.
                    if(!_instances.ContainsValue(this))
                        return;
                    CheckPause(string.Format("{0}:AcceptModulesThread", netw.Name));
                    try {
                        KeepNodesOnline(netw, false);

                        // Every 10 minutes, parse the NodeList for new modules (inventory scan)
                        if(DateTime.Now.Subtract(netw.LastNodeListRequest).TotalMinutes >= 10) {
                            var ts = InventoryScanThread.StartThread(netw);
                            // After a fixed 5 s the scan is polled every 200 ms until it ends;
                            // only then are its result lists taken.
                            System.Threading.Thread.Sleep(5000);
                            // Wait until the inventory thread finishes
                            while(InventoryScanThread.IsThreadRunning(netw))
                                System.Threading.Thread.Sleep(200);
                            _foundModules = ts.FoundModules;
                            _otherNetworkModules = ts.WrongNetworkModules;
                            foreach(PWModule m in _foundModules) {
                                if(m.Network == _network) {
                                    // A module of this network that has left, or whose
                                    // IsPendingLeaveAge exceeds 1440, gets all leave and reset
                                    // flags cleared and is stored, so the check below re-allows
                                    // it.
                                    if(m.HasLeft || m.IsPendingLeaveAge > 60*24) {
                                        m.IsLeaving = m.IsPendingDelete = m.IsPendingLeave = m.IsReset = m.HasLeft = false;
                                        m.Store();
                                    }
                                    if(!m.IsPendingLeave)
                                        AddAllowed(m.MACAddress);
                                }
                            }
                            // Reset third party allow
                            last = DateTime.MinValue;
                        }

                        // Send each 120 seconds the list of allowed modules to join
                        // Or 250 seconds for networks accepting 3rd party devices
                        if(DateTime.Now.Subtract(last).TotalSeconds > (PWIO.Allow3rdPartyNodes ? 250 : 120) || third != PWIO.Allow3rdPartyNodes) {
                            // Resent when more than 120 s (250 s if third-party nodes are allowed)
                            // have passed, when the inventory scan reset last, or when the
                            // third-party setting changed; e.g. with the setting off and the last
                            // send 121 s ago, this runs. last only advances when the NC is online,
                            // so a failed send is retried next pass.
                            ApiCommand.CancelAll(netw);
                            QueryNodeThread.StopThread(netw);
                            NodeInfoThread.StopThread(netw);
                            if(_stopThread) break;
                            if(netw.NC.Ignore)
                                netw.NC.Appliance.NotInNetwork = false;
                            if(!netw.NC.Online)
                                QueryNodeThread.QueryNodeDirect(netw.NC, 3, 3);
                            if(netw.NC.Online) {
                                PWIO.SendAllowModulesToJoinRequest(netw, true);
                                last = DateTime.Now;
                                third = PWIO.Allow3rdPartyNodes;
                            }
                        }

                        // Create a list of modules not yet connected to this network
                        List<PWModule> modules = new List<PWModule>(_expectedModules);
                        // Because && binds tighter than ||, queued awake SEDs are still processed
                        // after _stopThread is set; the expected list is a copy, so AddAllowed can
                        // change _expectedModules meanwhile.
                        while(!_stopThread && modules.Count > 0 || _awakeSeds.Count > 0) {
                            PWModule m;
                            // An awake SED is handled fully now and removed from this pass's copy
                            // so it is not handled twice.
                            if(_awakeSeds.Count > 0) {
                                lock(_awakeSeds) {
                                    m = _awakeSeds.Dequeue();
                                }
                                modules.Remove(m);
                            } else {
                                m = modules[0];
                                modules.Remove(m);
                                // SEDs from the expected list only get their not-yet-online status
                                // updated; they go through the steps below only after an awake
                                // event queues them.
                                if(m.IsSED) {
                                    lock(_notYetOnlineModules) {
                                        if(m.Online)
                                            _notYetOnlineModules.Remove(m);
                                        else if(!_notYetOnlineModules.Contains(m))
                                            _notYetOnlineModules.Add(m);
                                    }
                                    continue;
                                }
                            }
                            if(m.Id == 0 || m.NetworkId == 0)
                                continue;
                            try {
                                // Is this module to be deleted?
                                if(m.IsDeleted || m.HasLeft) {
                                    netw.RemoveModule(m);
                                    continue;
                                }
                                PWModuleInterface mi = PWIO.GetInterface(m);
                                if(mi == null)
                                    mi = ni.AddModuleByMacId(m.MACId);
                                CheckPause(string.Format("{0}:AcceptModulesThread", netw.Name));

                                // Don't connect to recently aborted modules
                                if(m.LastAttemptSeconds < 5)
                                    continue;

                                // Make sure MC and NC list are up-to-date while connecting new device
                                if(netw.MC.Expired) {
                                    // A module tried within the last 5 s is skipped before these
                                    // refreshes; expired MC data cancels pending API commands
                                    // before MC is queried, and a failed NC query raises its
                                    // FailedCount.
                                    ApiCommand.CancelAll(netw);
                                    QueryNodeThread.QueryNodeDirect(netw.MC,1,1);
                                }
                                if(netw.NC.Expired && !QueryNodeThread.QueryNodeDirect(netw.NC, 1, 1))
                                    netw.NC.FailedCount++;

                                // Don't connect to recently joined modules
                                if(m.JoinAllowedAge < 60)
                                    continue;

                                // Reset modules that are pending a leave
                                if(m.IsPendingLeave && !m.IsLeaving) {
                                    // Pending-leave modules are reset and queried, then skipped
                                    // for this pass.
                                    PWIO.ResetModule(m);
                                    QueryNodeThread.QueryNodeDirect(m, 4, 4);
                                    continue;
                                }

                                // Skip mains powered devices when only battery powered devices are handled
                                if(SedOnly && !m.IsSED)
                                    continue;

                                // Update module info if expired
                                if(m.Expired)
                                    QueryNodeThread.QueryNodeDirect(m, 3, m.LastSeenSeconds < 30 * 60 ? 2 : 0);
                                // Is module accessable?
                                if(!m.Online || m.WakeUpInterval > 0) {
                                    // Before this check an expired module is queried, with last
                                    // argument 2 if seen in the last 1800 s and 0 otherwise;
                                    // modules with a wake-up interval stay counted as not yet
                                    // online even when online.
                                    if(!_notYetOnlineModules.Contains(m))
                                        _notYetOnlineModules.Add(m);
                                    continue;
                                }
                                // Module is online so remove it from internal lists
                                lock(_notYetOnlineModules)
                                    _notYetOnlineModules.Remove(m);
                                // Only the exact MAC string is removed here; a shorter pattern
                                // that matched it stays in _allowedMacs.
                                lock(_allowedMacs)
                                    _allowedMacs.Remove(m.MACAddress);

                                // Some post-connect actions (request switch intialization)
                                switch((PWModuleType)m.Type) {
                                    // Modules remain in _expectedModules after coming online, so
                                    // these actions run again on every pass that reaches them.
                                    case PWModuleType.NR:
                                    case PWModuleType.StealthZE:
                                        PWCore.CheckAndCreateNewAppliance(m);
                                        break;
                                    case PWModuleType.SEDSwitch:
                                    case PWModuleType.SEDSense:
                                    case PWModuleType.SEDScan:
                                        PWCore.CheckTrigger(m, 1);
                                        break;
                                }
                            } catch(Exception e) {
                                if(!_stopThread)
                                    PWCore.dbgWrite("AcceptModulesThread: {0}", e.Message);
                            }
                        }
                        Wait(500);
                    } catch(Exception e) {
                        // Errors in a pass are logged unless stopping, and the loop continues with
                        // the next pass.
                        if(!_stopThread)
                            PWCore.dbgWrite("AcceptModulesThread: {0}", e.Message);
                    }
                    if(!_stopThread)
                        Wait(1000);
                }
            } finally {
                // Runs on every exit after the initial wait, including the early returns: failure
                // counts are reset, the allow-join request is withdrawn and the worker leaves
                // _instances.
                PWCore.dbgWrite("Ending AcceptModulesThread for {0}", netw.Name);
                foreach(PWModule m in netw.Modules)
                    m.FailedCount = 0;
                PWIO.SendAllowModulesToJoinRequest(netw, false);
                Cleanup(netw);
                PWCore.DoBusy--;
                PWClassObject.FlushStorageCache(string.Format("AcceptModuleThread.Finish('{0}')", netw.Name));
            }
        }
    }
}
