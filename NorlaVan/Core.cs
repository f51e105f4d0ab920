/*
 * Selects and opens one serial network interface and keeps state in static fields that the UI, the
 * library events and three background threads all share. Init must run first to hook the library's
 * log and awake events; SelectNetwork then sets _ionetw, which every worker checks once when it
 * starts. One worker reads the node list, one serves reset and info queues fed by ResetModule and
 * awake announcements, and one fetches module logs in turn from a list filled by AddLogModule.
 * Errors are not thrown to callers; they are written as text into _status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.Util;
using Valnelix.Settings;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Debug;


namespace NorlaVan
{
    internal static class Core
    {
        /// <summary>
        /// Last status or error text, overwritten by event handlers, threads and network calls; an
        /// empty string means there is nothing to report.
        /// </summary>
        internal static string _status = "";
        internal static string _partcnt = "";

        /// <summary>
        /// The interface currently in use. SelectNetwork sets it, while CloseNetwork and Clear set
        /// it back to null.
        /// </summary>
        internal static PWNetworkInterface _ionetw = null;
        /// <summary>
        /// Interfaces found by scanPort, keyed by the device string that was scanned; SelectNetwork
        /// and CloseNetwork look entries up by their mac argument.
        /// </summary>
        internal static Dictionary<string, PWNetworkInterface> _networks = new Dictionary<string, PWNetworkInterface>();

        /// <summary>
        /// While true, getNodeInfoThread leaves Cmd._requestInfoQueue alone so the node list read
        /// is not competing with it.
        /// </summary>
        internal static bool _readNodeListThreadIsRunning = false;
        private static Thread _readNodeListThread = null;

        /// <summary>
        /// Set true by the thread itself. Setting it false from outside ends the loop after the
        /// next 100 ms pause.
        /// </summary>
        internal static bool _getNodeInfoThreadIsRunning = false;
        private static Thread _getNodeInfoThread = null;
        internal static Queue<Module> _requestInfoQueue = new Queue<Module>();
        /// <summary>
        /// Filled by Instance_AnnounceAwake and drained by getNodeInfoThread; enqueue and dequeue
        /// both lock on the queue.
        /// </summary>
        internal static Queue<Module> _awakeAnnounceQueue = new Queue<Module>();
        /// <summary>
        /// Modules of Type 3 or higher that are waiting for a reset; the reset is sent when the
        /// module next announces it is awake.
        /// </summary>
        internal static List<Module> _SedResetList = new List<Module>();
        /// <summary>
        /// Modules below Type 3 waiting for a reset, sent on the info thread's next pass.
        /// </summary>
        internal static List<Module> _resetList = new List<Module>();

        private static bool _initDone = false;

        internal static void Init()
        {
            // Guards against running twice, which would subscribe the event handlers and register
            // the port types a second time.
            if (_initDone) return;
            _status = "Please select port";

            GlobalSettings.WriteRawDataToDebug = true;
            GlobalSettings.WriteCommandStateChangesToDebug = false;
            PWNetworks.Instance.LogMessage += Instance_OnLogMessage;
            PWNetworks.Instance.AnnounceAwake += Instance_AnnounceAwake;
            // The remote sticks' port types (the ssh:// ports of /comport and the database's
            // gateways), as Valnelix.Core's PWIO.Init registers them; NorlaVan does not run PWIO.
            Valnelix.IO.Communication.PWSerialPortFactory.Register("ssh://", typeof(Valnelix.IO.Remote.PWSerialSSHInterface));
            Valnelix.IO.Communication.PWSerialPortFactory.Register("newssh://", typeof(Valnelix.IO.Remote.PWSerialRebexSSHInterface));
            _initDone = true;
        }

        /// <summary>
        /// Runs on each awake announcement from the library. A pending reset is sent now because
        /// the module can be reached. The module is queued for an info request only if it has not
        /// been heard from for over 60 seconds, so contact 90 s ago queues it and contact 30 s ago
        /// does not. LastAnnounce is stamped so the consumer can drop the entry if it waits too
        /// long.
        /// </summary>
        private static void Instance_AnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            Module item = Module.Get(((PWAbstractSpecialized)e.Module).Module);
            if (_SedResetList.Contains(item))
            {
                _SedResetList.Remove(item);
                Cmd.ResetModule(item, item.ResetDelay, 1);
            }
            lock (_awakeAnnounceQueue) if (!_awakeAnnounceQueue.Contains(item) && DateTime.Now.Subtract(item.LastContact).TotalSeconds > 60)
            {
                item.LastAnnounce = DateTime.Now;
                _awakeAnnounceQueue.Enqueue(item);
            }
            // A module that has pending log reads is also moved to the priority queue, so
            // fetchNextLog reads it while it is awake.
            lock (_logSedQueue) if (!_logSedQueue.Contains(item) && _logmodulesQueue.Contains(item)) _logSedQueue.Enqueue(item);
        }

        internal static void Clear()
        {
            // Closes the port before dropping the reference.
            if (_ionetw != null) _ionetw.CloseSerialPort();
            _ionetw = null;
            _networks.Clear();
            Module.List.Clear();
            _readNodeListThreadIsRunning = false;
            // Clears the info queue in Cmd, which is the one getNodeInfoThread dequeues from.
            Cmd._requestInfoQueue.Clear();
            _status = "Select port";
            _partcnt = "";
            // Waits half a second before returning to the caller.
            System.Threading.Thread.Sleep(500);
        }

        private static void Instance_OnLogMessage(object sender, PWLogMessageEventArgs e)
        {
            // Messages that do not come from a network interface are ignored.
            PWNetworkInterface ionetw = sender as PWNetworkInterface;
            if (ionetw == null) return;
            try
            {
                switch (e.MessageType)
                {
                    case PWMessageType.IOException:
                    case PWMessageType.HostException:
                    case PWMessageType.HostDataException:
                        // Puts the type first, giving for example "IOException: <message text>".
                        _status = string.Format("{1}: {0}", e.Message, e.MessageType);
                        break;
                    case PWMessageType.IOMessage:
                    case PWMessageType.DebugCommandDetailIn:
                        _status = string.Format("{1}: {0}", e.Message, e.MessageType);
                        break;
                    default:
                        // Raw traffic is traced only when several networks are enabled and a trace
                        // or diagnostic setting is on.
                        if (PWApplication.F_MultipleNetworks && (PWSettings.TracePorts || PWSettings.DiagMode || PWSettings.TraceToWindow))
                        {
                            string message = " ??? ";
                            switch (e.MessageType)
                            {
                                case PWMessageType.DebugRawDataIn:
                                    message = " ->  ";
                                    break;
                                case PWMessageType.DebugRawDataOut:
                                    message = "  <- ";
                                    break;
                                default:
                                    // Any other message type ends the handler here, so nothing is
                                    // traced for it.
                                    return;
                            }
                            // Inbound data is marked " ->  " and outbound data "  <- " in the
                            // trace window.
                            if (PWApplication.F_MultipleNetworks && PWSettings.TraceToWindow) Tracing.Trace(ionetw.PortName, message, e.Message);
                            if (!PWSettings.TracePorts && !PWSettings.DiagMode) return;
                            string[] dat = e.Message.Replace('\x03', '.').Replace('\x05', '.').Replace("\r", "").Split(new char[] { '\n' });
                            if (dat.Length == 0) return;
                            StringBuilder txt = new StringBuilder(dat.Length);
                            txt.AppendFormat("{0}{1}{2}\n", DateTime.Now.ToLongTimeString(), message, dat[0]);
                            for (int i = 1; i < dat.Length; i++)
                                if (dat[i].Trim().Length > 0) txt.AppendFormat("        {0}{1}\n", message, dat[i]);
                            string msg = txt.ToString();
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cmd.ScanPort probes the device. A found interface is stored under the device name and
        /// its port is closed again, so SelectNetwork must reopen it. On an exception the error
        /// goes to _status and null is returned.
        /// </summary>
        internal static PWNetworkInterface scanPort(string device)
        {
            PWNetworkInterface io = null;
            try
            {
                io = Cmd.ScanPort(device);
                if (io != null)
                {
                    _networks[device] = io;
                    io.CloseSerialPort();
                }
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", device, ex.Message);
            }
            return io;
        }

        /// <summary>
        /// Uses the configured port names and falls back to the working VCP ports when none are
        /// configured. It returns the shared dictionary, so entries from earlier scans stay in it.
        /// </summary>
        internal static Dictionary<string, PWNetworkInterface> scanPorts()
        {
            List<string> lst = PWSettings.ComPortNames;
            if (lst.Count == 0) lst = VcpInfo.GetWorkingPortNames();
            foreach (string device in lst)
            {
                scanPort(device);
            }
            return _networks;
        }

        /// <summary>
        /// Opens the database if needed and collects each distinct connection string of "slp"
        /// gateways that are not ignored and have a Network. Exceptions are swallowed, and whatever
        /// was collected up to that point is returned.
        /// </summary>
        internal static List<string> ReadGatewaysFromdatabase()
        {
            List<string> connectionStrings;
            connectionStrings = new List<string>();
            try
            {
                if (!PWCore.IsOpen) PWCore.InitDatabase();
                foreach (PWGateway pwDev in PWGateway.ListByType("slp"))
                {
                    Valnelix.Core.Gateways.StretchLite stick;
                    stick = Valnelix.Core.Gateways.StretchLite.Get(pwDev);
                    if (!pwDev.Ignore && !(connectionStrings.Contains(stick.ConnectionString)) && stick.Network != null) connectionStrings.Add(stick.ConnectionString);
                }
            }
            catch (Exception)
            {
            }
            return connectionStrings;
        }

        /// <summary>
        /// A known key first becomes the current interface; in either case the current interface is
        /// closed and _ionetw ends up null.
        /// </summary>
        internal static void CloseNetwork(string mac)
        {
            try
            {
                if (mac != null && _networks.ContainsKey(mac)) _ionetw = _networks[mac];
                if (_ionetw != null) _ionetw.CloseSerialPort();
                _ionetw = null;
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", mac, ex.Message);
            }
        }

        /// <summary>
        /// Reuses a scanned interface found by mac. Otherwise it closes the current one and scans
        /// the device given by name. It then opens the port, switches to parallel sending and
        /// requests full info for the interface's module. Once the stack is up, it also requests
        /// full info for the NCModule. It returns null if the scan or the port open fails.
        /// </summary>
        internal static PWNetworkInterface SelectNetwork(string mac, string name)
        {
            try
            {
                if (mac != null && _networks.ContainsKey(mac)) _ionetw = _networks[mac];
                else
                {
                    if (_ionetw != null) _ionetw.CloseSerialPort();
                    _ionetw = null;
                    _ionetw = scanPort(name);
                }
                // scanPort returns null when nothing answered on the device.
                if (_ionetw == null) return _ionetw;
                if (!_ionetw.OpenSerialPort())
                {
                    MessageBox.Show(string.Format("Cannot open port {0}", name), "NorlaVan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A port that could not be opened is not kept as the selection.
                    _ionetw = null;
                }
                else
                {
                    _status = "";
                    Module mod = Module.Get(_ionetw);
                    _ionetw.SetSendingMode(PWSendingMode.Parallel);
                    RequestFullInfo(mod);
                    Cmd cmd = Cmd.RequestModuleInfoAndWait(_ionetw, 2);
                    if (_ionetw.StackIsUp)
                    {
                        mod = Module.Get(_ionetw.NCModule);
                        RequestFullInfo(mod);
                    }
                    else _status = "Stack is down.";
                }
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", mac, ex.Message);
            }
            return _ionetw;
        }

        /// <summary>
        /// Needs _ionetw to be set. It retries full info for the NCModule for as long as the module
        /// is offline and the user chooses retry. If the user declines, it offers to load the node
        /// list from the database and returns without starting the thread.
        /// </summary>
        internal static void StartNodeListThread()
        {
            Module ncmod = Module.Get(_ionetw.NCModule);
            while (!ncmod.IsOnline)
            {
                RequestFullInfo(ncmod);
                if (!ncmod.IsOnline && MessageBox.Show("NC offline, retry?", "NorlaVan", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) continue;
                if (MessageBox.Show("Read node list from database?", "NorlaVan", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) ReadNodeListFromdatabase();
                return;
            }
            _readNodeListThread = new Thread(readNodeListThread);
            _readNodeListThread.IsBackground = true;
            _readNodeListThread.Start();
        }

        /// <summary>
        /// Finds the network whose address is the Name of the interface's module, where an Id of 0
        /// means no row matched. Each stored module is added to the interface by MAC id and its
        /// info is requested.
        /// </summary>
        internal static void ReadNodeListFromdatabase()
        {
            if (!PWCore.IsOpen) PWCore.InitDatabase();
            PWNetwork pwNet = PWNetwork.GetByAddress(Module.Get(_ionetw).Name);
            if (pwNet.Id == 0)
            {
                MessageBox.Show(string.Format("Unknown network '{0}' in database '{1}'.", pwNet.Name, PWSettings.DatabasePath), "NorlaVan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            foreach (PWModule pw in pwNet.Modules)
            {
                PWModuleInterface iomod = _ionetw.AddModuleByMacId(pw.MACId);
                Module mod = Module.Get(iomod);
                Cmd.RequestModuleInfo(mod);
            }
        }

        internal static void StartNodeInfoThread()
        {
            // Runs as a background thread, so it does not keep the process alive on exit.
            _getNodeInfoThread = new Thread(getNodeInfoThread);
            _getNodeInfoThread.IsBackground = true;
            _getNodeInfoThread.Start();
        }

        internal static void StartNodeLogThread()
        {
            // Only one log thread runs at a time; the flag is set by the thread itself.
            if (_getNodeLogThreadIsRunning) return;
            _getNodeLogThread = new Thread(getNodeLogThread);
            _getNodeLogThread.IsBackground = true;
            _getNodeLogThread.Start();
        }

        /// <summary>
        /// Stops with a status message if there is no interface, the port is closed or the stack is
        /// down. It then queries the interface and the NCModule, and only if the NCModule answers
        /// does it read the node list and request info and features for each node. The running flag
        /// is cleared in finally so the info thread resumes its queue.
        /// </summary>
        private static void readNodeListThread()
        {
            _readNodeListThreadIsRunning = true;
            try
            {
                if (_ionetw == null)
                {
                    _status = "No network selected";
                    return;
                }
                if (!_ionetw.IsPortOpen)
                {
                    _status = "Port is closed";
                    return;
                }
                if (!_ionetw.StackIsUp)
                {
                    _status = "Stack is down";
                    return;
                }
                Cmd test = Cmd.RequestModuleInfoAndWait(_ionetw, 2);
                Cmd cmd = Cmd.RequestModuleInfoAndWait(_ionetw.NCModule, 5);
                if (cmd.IsSuccess)
                {
                    _status = "Reading node list...";
                    List<Module> modules = Cmd.RequestNodeList(_ionetw);
                    foreach (Module mod in modules)
                    {
                        Cmd.RequestModuleInfo(mod);
                        Cmd.RequestModuleFeatures(mod, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", _ionetw.PortName, ex.Message);
            }
            finally
            {
                _readNodeListThreadIsRunning = false;
            }
        }

        /// <summary>
        /// Basic info is requested first; features, calibration and power are asked for only when
        /// that succeeds. Calibration is read only for PWNRInterface modules that have none yet.
        /// _status is cleared either way.
        /// </summary>
        private static void RequestFullInfo(Module mod)
        {
            PWModuleInterface iomod = mod.IoMod;
            Cmd test = Cmd.RequestModuleInfoAndWait(mod, 3);
            if (test.IsSuccess)
            {
                Cmd.RequestModuleFeatures(mod, 2);
                if (iomod.Specialized is PWNRInterface)
                {
                    if ((iomod.Specialized as PWNRInterface).Calibration == null) Cmd.RequestModuleCalibrationInfoAndWait(mod, 3);
                    Cmd.RequestModulePowerInfo(mod, 3);
                }
            }
            _status = "";
        }

        /// <summary>
        /// Checks the same preconditions as readNodeListThread and then loops. Each pass sends the
        /// pending resets in _resetList, then empties the queues before sleeping 100 ms.
        /// </summary>
        private static void getNodeInfoThread()
        {
            _getNodeInfoThreadIsRunning = true;
            try
            {
                if (_ionetw == null)
                {
                    _status = "No network selected";
                    return;
                }
                if (!_ionetw.IsPortOpen)
                {
                    _status = "Port is closed";
                    return;
                }
                if (!_ionetw.StackIsUp)
                {
                    _status = "Stack is down";
                    return;
                }
                while (true)
                {
                    Module mod = null;
                    // Walks backwards so RemoveAt does not shift entries that have not been
                    // visited yet.
                    for (int i = _resetList.Count - 1; i >= 0; i--)
                    {
                        mod = _resetList[i];
                        _resetList.RemoveAt(i);
                        Cmd.ResetModule(mod, mod.ResetDelay, 1);
                    }
                    // && binds tighter than ||, so awake announcements are served even while the
                    // node list is being read, and only the request queue waits.
                    while (!_readNodeListThreadIsRunning && Cmd._requestInfoQueue.Count > 0 || _awakeAnnounceQueue.Count > 0)
                    {
                        try
                        {
                            if (_awakeAnnounceQueue.Count > 0)
                            {
                                lock (_awakeAnnounceQueue) mod = _awakeAnnounceQueue.Dequeue();
                                // Stale announcements are dropped: one stamped at t and dequeued
                                // at t+5 s is skipped because the module may be asleep again.
                                if (DateTime.Now.Subtract(mod.LastAnnounce).TotalSeconds > 4) continue;
                                Cmd.RequestModuleInfoFast(mod, 1);
                            }
                            else
                            {
                                // The request queue is served only when no awake announcement is
                                // waiting.
                                mod = Cmd._requestInfoQueue.Dequeue();
                                Cmd.RequestModuleInfo(mod, 2);
                                Cmd.RequestModuleFeatures(mod, 2);
                            }
                            _status = "";
                        }
                        catch (Exception ex)
                        {
                            _status = string.Format("{0}: {1}", mod == null ? "" : mod.Name, ex.Message);
                        }
                    }
                    Thread.Sleep(100);
                    if (!_getNodeInfoThreadIsRunning) break;
                }
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", "GetNodeInfoThread", ex.Message);
            }
            finally
            {
                _getNodeInfoThreadIsRunning = false;
            }
        }
        /// <summary>
        /// Modules with pending log reads, served in turn. The module is removed before reading and
        /// appended again if reads remain.
        /// </summary>
        private static List<Module> _logmodulesQueue = new List<Module>();
        /// <summary>
        /// Modules that announced they are awake while in the log list; fetchNextLog serves these
        /// before the list.
        /// </summary>
        private static Queue<Module> _logSedQueue = new Queue<Module>();

        /// <summary>
        /// A negative logstart removes the module and returns -1. Otherwise the module is added
        /// once, its start and count are set or overwritten, and the list size is returned; with
        /// two other modules already listed, adding a new one returns 3.
        /// </summary>
        public static int AddLogModule(Module mod, int logstart, int logcount)
        {
            lock (_logmodulesQueue)
            {
                if (logstart < 0)
                {
                    _logmodulesQueue.Remove(mod);
                    return -1;
                }
                if (!_logmodulesQueue.Contains(mod)) _logmodulesQueue.Add(mod);
                mod.LogRetreiveStart = logstart;
                mod.LogRetreiveCount = logcount;
                return _logmodulesQueue.Count;
            }
        }

        /// <summary>
        /// Calls fetchNextLog repeatedly and appends the module back to the end of the list when it
        /// reports more work, which rotates through the modules. After an exception repeat stays
        /// true, so a module already taken out is put back. A ThreadAbortException ends the thread
        /// quietly.
        /// </summary>
        public static void getNodeLogThread()
        {
            _getNodeLogThreadIsRunning = true;
            try
            {
                if (_ionetw == null)
                {
                    _status = "No network selected";
                    return;
                }
                if (!_ionetw.IsPortOpen)
                {
                    _status = "Port is closed";
                    return;
                }
                if (!_ionetw.StackIsUp)
                {
                    _status = "Stack is down";
                    return;
                }
                while (true)
                {
                    Module mod = null;
                    bool repeat = true;
                    try
                    {
                        repeat = fetchNextLog(ref mod);
                    }
                    catch (Exception ex)
                    {
                        if (ex is ThreadAbortException) return;
                        _status = string.Format("{0}: {1}", "GetNodeLogThread", ex.Message);
                    }
                    // Nothing is re-added when the list was empty, because mod stays null in that
                    // case.
                    if (repeat && mod != null) lock (_logmodulesQueue) _logmodulesQueue.Add(mod);
                    if (!_getNodeLogThreadIsRunning) break;
                }
            }
            catch (Exception ex)
            {
                _status = string.Format("{0}: {1}", "GetNodeLogThread", ex.Message);
            }
            finally
            {
                _getNodeLogThreadIsRunning = false;
            }
        }

        /// <summary>
        /// Sleeps 200 ms when no module has pending logs. A module from the priority queue goes
        /// first; otherwise the head of the list is taken, and Type 5 or 6 modules are only rotated
        /// without a read. An offline module gets one info request and, if it is still offline, is
        /// retried later. On a successful read the position advances: start 10 and count 2 become
        /// 11 and 1 and the module returns true, then 12 and 0, which returns false and drops it.
        /// </summary>
        private static bool fetchNextLog(ref Module mod)
        {
            if (_logmodulesQueue.Count == 0)
            {
                System.Threading.Thread.Sleep(200);
                return true;
            }
            lock (_logSedQueue)
            {
                if (_logSedQueue.Count > 0) mod = _logSedQueue.Dequeue();
            }
            lock (_logmodulesQueue)
            {
                if (mod == null)
                {
                    // Removing the head and re-adding at the tail in getNodeLogThread gives the
                    // rotation.
                    mod = _logmodulesQueue[0];
                    _logmodulesQueue.RemoveAt(0);
                    if (mod.Type == 5 || mod.Type == 6) return true;
                }
                else _logmodulesQueue.Remove(mod);
            }
            if (!mod.IsOnline) Cmd.RequestModuleInfoAndWait(mod, 1);
            if (!mod.IsOnline) return true;
            if (Cmd.ReadModuleLogAndWait(mod, 0, mod.LogRetreiveStart, 3))
            {
                mod.LogRetreiveStart++;
                mod.LogRetreiveCount--;
            }
            // A failed read leaves start and count unchanged, so the same entry is tried again on
            // a later turn.
            return mod.LogRetreiveCount > 0;
        }

        internal static bool _getNodeLogThreadIsRunning = false;
        private static Thread _getNodeLogThread = null;

        /// <summary>
        /// Stops the web server, unhooks the settings handlers and closes the data source.
        /// </summary>
        public static void Close()
        {
            PWApplication.StopWebServer();
            PWSettings.Get -= PWSettings_Get;
            PWSettings.Set -= PWSettings_Set;
            PWClassObject.CloseDataSource();
        }

        public static bool IsOpen
        {
            get { return PWDBObject.isOpen; }
        }
        /// <summary>
        /// Returns false while the database is closed or no settings root exists; otherwise it
        /// writes the value to the setting found by name.
        /// </summary>
        static bool PWSettings_Set(string name, object value)
        {
            if (!IsOpen || PWSetting.Root == null) return false;
            PWSetting val = PWSetting.GetByName(name);
            val.Value = value;
            return true;
        }
        /// <summary>
        /// Returns null in the same cases where PWSettings_Set returns false.
        /// </summary>
        static object PWSettings_Get(string name)
        {
            if (!IsOpen || PWSetting.Root == null) return null;
            return PWSetting.GetByName(name).Value;
        }

        /// <summary>
        /// Stores the delay and queues the module once. Type 3 and higher go to the list served on
        /// the next awake announcement, and lower types go to the list the info thread drains on
        /// its next pass.
        /// </summary>
        internal static void ResetModule(Module mod, int delay)
        {
            mod.ResetDelay = delay;
            if (mod.Type >= 3)
            {
                if (!_SedResetList.Contains(mod)) _SedResetList.Add(mod);
            }
            else
            {
                if (!_resetList.Contains(mod)) _resetList.Add(mod);
            }
        }
    }
}
