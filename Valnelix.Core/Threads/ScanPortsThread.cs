/*
 * Scans a list of serial or remote port names on a background thread, opening a network interface
 * for each one, finding the network behind it and recording found networks in the shared static
 * FoundMCs list. Only one scan is tracked at a time, in _instance: StartThread begins a scan only
 * when none is alive, and the thread clears _instance when it ends. For each port, ScanPort
 * resolves the name, then reuses or opens the interface. For networks that are already open it
 * refreshes their statistics; for new ones it wires event handlers and queries the coordinator
 * module. FindNC then queries the node controller once the stack is up, and PWCore.DoBusy stays
 * raised for the whole scan.
 */
namespace Valnelix.Core.Threads {
    using System;
    using System.IO.Ports;
    using System.Collections.Generic;
    using System.Threading;

    using Valnelix.Util;
    using Valnelix.Dal;
    using Valnelix.IO;
    using Valnelix.IO.Utilities;
    using Valnelix.IO.Network;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Remote;
    using Valnelix.IO.Results;
    using Valnelix.Settings;
    using Valnelix.Core.Gateways;
    using Valnelix.Core.Commands;

    public class ScanPortsThread : PWThread {

        /// <summary>
        /// Holds the scan started by StartThread; StopThread and the thread's finally block both
        /// clear it, so IsRunning reflects only the most recently started scan.
        /// </summary>
        private static ScanPortsThread _instance = null;

        /// <summary>
        /// Returns the first network in FoundMCs, in insertion order, whose Active flag is set, or
        /// null when the list is empty or none is active.
        /// </summary>
        public static PWNetwork FirstActiveMC {
            get {
                lock (FoundMCs) { // should be read locked, but since this is called rarely it's not a problem
                    foreach (PWNetwork netw in FoundMCs) {
                        if (netw.Active) return netw;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the count without taking the FoundMCs lock.
        /// </summary>
        public static int MCCount { get { return FoundMCs.Count; } }

        /// <summary>
        /// When set, the scan loop never calls FindNC, whether the network is newly found or
        /// already in FoundMCs.
        /// </summary>
        public static bool SkipNC { get; set;}

        public static bool IsRunning {
            // Any exception raised while reading IsAlive is swallowed and reported as not running.
            get { try { return _instance != null && _instance.IsAlive; } catch (Exception) {}; return false; }
        }

        /// <summary>
        /// A call made while a scan is alive is ignored, so the ports passed in that call are not
        /// scanned; the constructor itself registers and starts the thread.
        /// </summary>
        public static void StartThread(List<string> ports) {
            if(!IsRunning) new ScanPortsThread(ports);
        }

        public static void StopThread() {
            if (IsRunning) _instance.Stop();
            // _instance is cleared even when no thread was alive.
            _instance = null;
        }

        public ScanPortsThread(List<string> ports) {
            // Setting _instance before Start lets IsRunning report true as soon as the thread is
            // alive; the port list is wrapped in a one-element array because _ParameterizedThread
            // accepts only that shape.
            _instance = this;
            this.Start(new object[] { ports });
        }

        /// <summary>
        /// Try to find the Node Controller
        /// </summary>
        /// <param name="netw">Network</param>
        /// <returns>PWModule or null</returns>

        internal static PWModule FindNC(PWNetwork netw) {
            // main network logic
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            // No controller is returned when the interface is missing, its stack is not up, or it
            // has not reported an NCModule.
            if (ionetw == null || !ionetw.StackIsUp || ionetw.NCModule == null) return null;

            PWModule nc = PWIO.GetModule(ionetw.NCModule);
            nc.Store();
            netw.NC = nc;
            PWCore.SwitchProtocol(nc);
            // If the direct query fails with the protocol SwitchProtocol picked, the network is
            // switched with -2 so the next line's second attempt, made only if the module is still
            // offline, uses that protocol.
            if(!QueryNodeThread.QueryNodeDirect(nc, 5, 3)) PWCore.SwitchProtocol(nc.Network, -2);
            // Join permission is closed and the clock and schedule are checked only for an online
            // controller; the module is updated and returned either way.
            if (nc.Online || QueryNodeThread.QueryNodeDirect(nc, 5, 3)) {
                PWIO.SendAllowModulesToJoinRequest(netw, false);
                QueryNodeThread.CheckClockAndSchedule(nc, ionetw.NCModule, 5, 0);
            }
            PWIO.UpdateModule(nc, DateTime.Now);
            return nc;
        }

        /// <summary>
        /// Open a serial port
        /// </summary>
        public static PWNetworkInterface AddPWNetworkInterface(string portname) {
            // Holding the NetworkList lock for the whole lookup stops two callers for the same
            // port from both opening an interface.
            lock (PWNetworks.Instance.NetworkList) {
                // Existing interfaces are compared against the normalised name from GetPortName,
                // not the raw argument.
                string pn = PWSerialSSHInterface.GetPortName(portname);
                foreach (PWNetworkInterface ion in new List<PWNetworkInterface>(PWNetworks.Instance.NetworkList)) {
                    // Interfaces whose port name is null are closed and dropped while searching;
                    // a copy of the list is enumerated so removing them is safe.
                    if (ion.PortName == null) {
                        try { ion.CloseSerialPort(); } catch (Exception) { }
                        PWIO.OpenNetworkInterfaces.Remove(ion);
                        PWNetworks.Instance.RemovePWNetworkInterface(ion);
                    } else if (ion.PortName == pn) return ion;
                }

                // When no interface matches, a new one is opened in parallel sending mode using
                // the original, unnormalised portname.
                return PWNetworks.Instance.OpenPWNetworkInterface(portname, PWSendingMode.Parallel);
            }
        }

        /// <summary>
        /// On a successful PWLocateMCResult, an interface is added for each reported port and
        /// failures are ignored, so cmd.IONetwork ends up holding the interface from the last port
        /// that was added without error.
        /// </summary>
        internal static void onEvent(Object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e) {
            ApiCommand cmd = (ApiCommand)e.Tag;
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWLocateMCResult) {
                IList<PWPort> ports = ((PWLocateMCResult)e.CommandResult).Ports;
                foreach (PWPort pw in ports) {
                    try { cmd.IONetwork = PWNetworks.Instance.AddPWNetworkInterface(pw, PWSendingMode.Parallel); } catch (Exception) { }
                }
            }
            // cmd is cast from e.Tag and is null only when the tag is null; it is signalled
            // whether or not the command succeeded.
            if (cmd != null) cmd.Set();
        }

        /// <summary>
        /// Search for a Circle+ at the specified serial port.
        /// </summary>
        /// <param name="portname">The name of the serial port</param>
        /// <returns>A network or null</returns>
        public static PWNetwork ScanPort(string portname, bool allownew) {
            // Any exception escaping the steps below makes ScanPort return null.
            try {
                // Names of the form device@host are split on '@', and the first SLP gateway with a
                // matching Host whose StretchLite Device matches the part before '@' supplies its
                // ConnectionString as the port name.
                if (portname.StartsWith("ttyUSB")) {
                    string[] sa = portname.Split('@');
                    foreach (PWGateway gw in PWGateway.ListByType("SLP")) {
                        if (gw.Host == sa[1]) {
                            StretchLite sl = StretchLite.Get(gw);
                            if (sl.Device != sa[0]) continue;
                            portname = sl.ConnectionString;
                            break;
                        }
                    }
                }
                // A name such as box:4001 is replaced by the first configured port name that
                // contains both "box:" and "|4001"; names without ':' are left unchanged.
                if(PWSettings.ComPortNames.Count > 0) {
                    string[] p = portname.Split(':');
                    if (p.Length > 1) {
                        string hostport = p[0] + ":";
                        string pn = "|" + p[1];
                        foreach (string s in PWSettings.ComPortNames) {
                            if (s.Contains(hostport) && s.Contains(pn)) {
                                portname = s;
                                break;
                            }
                        }
                    }
                }

                PWNetworkInterface ionetw = null;
                try {
                    ionetw = ScanPortsThread.AddPWNetworkInterface(portname);
                } catch (Exception ex) {
                    PWCore.dbgWrite("Could not add port '{0}': {1}, {2}", portname, ex.Message, ex.StackTrace);
                }
                // When the interface could not be added, the error has already been logged and
                // null is returned.
                if (ionetw == null) return null;
                PWNetwork netw = PWIO.GetNetwork(ionetw);
                netw.FullPortName = portname;
                netw.Type = "pwzigbee";
                // An interface already in OpenNetworkInterfaces was set up by an earlier scan, so
                // only its health figures are refreshed.
                bool known = PWIO.OpenNetworkInterfaces.Contains(ionetw);
                if (known) {
                    int count = 0;
                    int countOn = 0;
                    if (netw.IsUpdatingFirmware) {
                        PWCore.dbgWrite("Found used MC on: {0}, is updating. Skipped...", portname);
                        return netw;
                    }
                    PWCore.dbgWrite("Found used MC on: {0}", portname);
                    // Modules marked as not in the network, modules with a negative type, modules
                    // whose appliance is marked not in the network, and SED modules are left out
                    // of both counts.
                    foreach (PWModule node in netw.Modules) {
                        if (node.NotInNetWork) continue;
                        if (node.Type < 0) continue;
                        if (node.Appliance != null && node.Appliance.NotInNetwork) continue;
                        if (node.IsSED) continue;
                        ++count;
                        if (node.Online) ++countOn;
                    }
                    netw.OnlineCount = countOn;
                    netw.OnlineExpected = count;
                    // For example, 7 online out of 9 counted gives 77.78, which rounds to a
                    // quality of 78; when no modules are counted, quality is 0.
                    netw.Quality = count > 0 ? (int)Math.Round(((double)countOn / (double)count) * 100) : 0;

                    // A coordinator seen within 60 s, or an OTA thread running on the network,
                    // keeps it as is; otherwise a direct query runs, and if info is still older
                    // than 120 s the network is closed, followed by a 5 s pause and a null return.
                    if (netw.MC.LastSeenSeconds < 60 || OTAThread.IsThreadRunning(netw)) return netw;
                    QueryNodeThread.QueryNodeDirect(netw.MC, 3, 2);
                    if (netw.MC.LastInfoSeconds < 120) return netw;
                    PWCore.dbgWrite("Connection lost? Forcing close on: {0}", portname);
                    PWIO.CloseNetwork(netw); Thread.Sleep(5000);
                    return null;

                } else if (!PWApplication.F_MultipleNetworks && PWIO.OpenNetworkInterfaces.Count > 0) return null;

                PWCore.dbgWrite("Found MC on: {0}", portname);

                lock (PWIO.OpenNetworkInterfaces) {
                    PWIO.OpenNetworkInterfaces.Add(ionetw);
                }
                ionetw.AutoAllowKnownModulesToJoin = false;
                // Removing the handler before adding it keeps it from being attached twice on
                // repeated setups.
                ionetw.RequestJoinPermission -= PWIO.ionetw_OnRequestJoinPermission;
                ionetw.RequestJoinPermission += PWIO.ionetw_OnRequestJoinPermission;
                ionetw.ModuleJoinedNetwork += PWIO.ionetw_ModuleJoinedNetwork;

                netw.ErrorCount = 0;

                // Id 0 marks a network that has not been stored yet; with allownew false it
                // returns null, although the interface stays in OpenNetworkInterfaces with its
                // handlers attached.
                bool newnw = netw.Id == 0;
                if (newnw) {
                    PWCore.dbgWrite("Unknown network '{0}' on {1}", PWHexEncoding.UInt64ToHexString(ionetw.MacId), portname);
                    if (!allownew) return null;
                }
                netw.OnlineCount = 0;
                netw.OnlineExpected = 0;
                netw.Quality = 0;
                PWModule mc = netw.MC;
                // When the stored coordinator's MAC differs from the interface's, the old record
                // is reset, stored and removed, and then the module for the interface's MacId
                // takes its place.
                if (mc.Id > 0 && mc.MACId != ionetw.MacId) { // moved to different slot
                    mc.Status = 0;
                    mc.FirstSeenLogAddress = -1;
                    mc.Store();
                    netw.RemoveModule(mc);
                }
                mc = PWIO.GetModule(ionetw.MacId);
                netw.MC = mc;
                // Active mirrors whether the port is open; a closed port is logged and yields
                // null.
                netw.Active = ionetw.IsPortOpen;
                if (!ionetw.IsPortOpen) {
                    PWCore.dbgWrite("Port '{0}' of '{1}'", ionetw.PortName, netw.Name);
                    return null;
                }
                netw.PortName = ionetw.PortName;

                // to be sure is 1 or 2, not always known, default to 2
                PWCore.SwitchProtocol(netw, -mc.ProtocolMajorVersionNumber); // actual tryouts by QueryNodeDirect

                QueryNodeThread.QueryNodeDirect(mc, 3, 3);
                mc.Store();
                PWIO.UpdateModule(mc, DateTime.Now);
                if (newnw) { 
                    PWCore.dbgWrite("Unknown network '{0}'", netw.Name);
                } else {
                    PWCore.dbgWrite("Known network '{0}' (MC[hash={1}] status={2})", netw.Name, mc.GetHashCode(), mc.Online ? "Online" : "Offline");
                }
                // Parallel sending is switched on only when the coordinator reports a protocol
                // major version above 1.
                if (netw.MC.ProtocolMajorVersionNumber > 1) ionetw.SetSendingMode(PWSendingMode.Parallel);
                return netw;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Background thread to find Circle+
        /// Sends out responsible events
        /// </summary>
        /// <param name="data">Array holding the list of port names</param>
        protected override void _ParameterizedThread(Object data) {
            // Any other shape ends the thread before the try block, so DoBusy and _instance are
            // not touched.
            if (!(data is object[]) || ((object[])data).Length != 1) return;

            List<string> ports = (List<string>)((object[])data)[0];
            // A null or empty list means every working port reported by VcpInfo is scanned.
            if (ports == null || ports.Count == 0) ports = VcpInfo.GetWorkingPortNames();

            try {
                // Ports of interfaces that are already open are appended so their networks are
                // rechecked; this adds to the caller's list when one was passed in.
                lock (PWIO.OpenNetworkInterfaces) {
                    foreach (PWNetworkInterface ion in PWIO.OpenNetworkInterfaces) {
                        if (!ports.Contains(ion.PortName)) ports.Add(ion.PortName);
                    }
                }

                PWCore.dbgWrite("Starting Scan Ports Thread");
                // Incremented here and decremented in the finally block, so it is balanced even
                // when the scan throws.
                ++PWCore.DoBusy;
                foreach (string p in ports) {
                    try {
                        // Ports listed in P1PortNames are never scanned.
                        if (PWSettings.P1PortNames.Contains(p)) continue;
                        PWNetwork netw = ScanPort(p, true);
                        if (netw == null) continue;
                        // A network found by an earlier scan is not added again; only FindNC is
                        // repeated, unless SkipNC is set.
                        if (FoundMCs.Contains(netw)) {
                            if(!SkipNC) ScanPortsThread.FindNC(netw); // ZigBee2Api when in Setup mode
                            continue;
                        }
                        PWNetworkInterface ion = PWIO.GetInterface(netw);
                        if (ion == null) continue;

                        // FindNC runs only when the stack is up, but the network is recorded
                        // either way.
                        if (ion.StackIsUp && !SkipNC) ScanPortsThread.FindNC(netw);
                        FoundMCs.Add(netw);

                        // Without multiple-network support, the scan stops after the first newly
                        // found network.
                        if (!PWApplication.F_MultipleNetworks) break;
                    } catch (Exception e) {
                        // Per-port errors are logged and the loop moves on, unless a stop was
                        // requested, in which case it exits.
                        if (!_stopThread) {
                            PWCore.dbgWrite(String.Format("ScanPortsThread: {0}", e.Message));
                        } else break;
                    }
                }
                if (FoundMCs.Count > 0) PWCore.dbgWrite("Active: {0} Networks", PWIO.OpenNetworkInterfaces.Count);
            } catch (Exception e) {
                if (!_stopThread) {
                    PWCore.dbgWrite(String.Format("ScanPortsThread: {0}", e.Message));
                }
            } finally {
                _instance = null;
                --PWCore.DoBusy;
                PWCore.dbgWrite("Ending Scan Ports Thread");
            }
        }
        /// <summary>
        /// Shared by every scan and read by FirstActiveMC and MCCount; this class only adds to it,
        /// and the Contains check in the scan loop keeps each network to a single entry.
        /// </summary>
        public static List<PWNetwork> FoundMCs = new List<PWNetwork>();
    }
}
