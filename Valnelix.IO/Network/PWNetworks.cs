/*
 * Keeps one shared registry of network interfaces keyed by Mac ID, builds it from Storage on first
 * use, and re-raises each interface's events as its own. It can also scan serial ports for free
 * MCs on a low-priority background thread. The scan sends a stack status probe to every port it
 * can open, collects the ports that answer, and reports the result through a callback once the
 * last probe has replied. The scan thread and the reply handler share _TestingPWNetworkInterfaces
 * as their lock, and _numThreadsWaiting allows only one scan at a time. OpenPWNetworkInterface
 * probes a single port synchronously and waits up to one second for the answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Network
{

    public class PWNetworks : IDisposable
    {
        /// <summary>
        /// Created lazily by Instance. ResetApi and Dispose set it back to null, so the next access
        /// to Instance builds a new object.
        /// </summary>
        private static PWNetworks _instance;

        /// <summary>
        /// Guards the lazy build in NetworkDictionary so that concurrent first readers do not each
        /// create and fill a dictionary.
        /// </summary>
        private object _LoadlockObject = new object();
        /// <summary>
        /// Stays null until NetworkDictionary is first read, then keeps every registered interface
        /// keyed by Mac ID.
        /// </summary>
        private Dictionary<ulong, PWNetworkInterface> _NetworkDictionary;
        /// <summary>
        /// Maps a port name to the interface whose probe has not answered yet during a scan. It is
        /// also the lock for the scan methods, and when it is empty after the probes are sent, the
        /// scan is finished.
        /// </summary>
        private Dictionary<string, PWNetworkInterface> _TestingPWNetworkInterfaces = new Dictionary<string, PWNetworkInterface>();
        /// <summary>
        /// Signalled by OpenStackStatusRequestHandler when a probe reaches a final state.
        /// OpenPWNetworkInterface waits on it.
        /// </summary>
        private AutoResetEvent _requestStackEvent = new AutoResetEvent(false);
        /// <summary>
        /// Serializes OpenPWNetworkInterface, because every call reuses _requestStackResult and
        /// _requestStackEvent.
        /// </summary>
        private object _singleThreadLock = new object();

        private PWNetworks()
        {
        }

        /// <summary>
        /// Resets the API object. This will remove all data contained in the object. Calling any other method after this one will result in a fresh 
        /// PWNetworks object, but without any data
        /// </summary>
        public static void ResetApi()
        {
            // ResetApi does not create an instance just to dispose it.
            if (_instance == null)
                return;

            // NetworkList is a new list, so disposing interfaces does not change the collection
            // being enumerated.
            foreach (PWNetworkInterface networkInterface in _instance.NetworkList)
            {
                networkInterface.Dispose();
            }
            _instance.Dispose();
            // The next Instance gets a new object whose Storage is unset, so its NetworkDictionary
            // starts empty and no data comes back.
            _instance = null;
        }

        /// <summary>
        /// Unknown Mac IDs give null. The first call loads the stored networks through
        /// NetworkDictionary.
        /// </summary>
        public PWNetworkInterface GetNetworkByMacId(ulong pvNetworkId)
        {
            if (NetworkDictionary.ContainsKey(pvNetworkId))
                return NetworkDictionary[pvNetworkId];

            return null;
        }

        /// <summary>
        /// Holds the ports that answered during the current scan. The scan thread replaces it at
        /// the start of each scan.
        /// </summary>
        private PWLocateMCResult _LocateFreeMCsMethodResult = null;
        /// <summary>
        /// Handler passed to the latest request. The scan thread copies it into
        /// _LocateFreeMCsMethodresultHandler before probing.
        /// </summary>
        private PWCommandResultHandler _resultHandler = null;
        private PWCommandResultHandler _LocateFreeMCsMethodresultHandler = null;
        private object _LocateFreeMCsMethodTag = null;
        /// <summary>
        /// Handle returned to the caller and passed to every scan result callback as the command
        /// handle.
        /// </summary>
        private ulong _systemLocateMcCommandHandle = 0;
        /// <summary>
        /// Is 0 when idle and 1 while a scan runs. It is checked and raised under the lock on
        /// _TestingPWNetworkInterfaces. The scan thread lowers it when no probe is pending,
        /// otherwise the last probe reply does.
        /// </summary>
        private int _numThreadsWaiting = 0;

        /// <summary>
        /// Overload that leaves the port null, so every serial port the system reports is probed.
        /// </summary>
        public ulong SystemLocateFreeMCsRequest(object tag, PWCommandResultHandler resultHandler)
        {
            return SystemLocateFreeMCsRequest(tag, resultHandler, null);
        }

        /// <summary>
        /// Returns at once with a handle, and the result arrives later through resultHandler. If a
        /// scan is already running, the call gets a new handle and an ErrorQueuing callback on its
        /// own thread before it returns.
        /// </summary>
        public ulong SystemLocateFreeMCsRequest(object tag, PWCommandResultHandler resultHandler, string port)
        {
            lock (_TestingPWNetworkInterfaces)
            {
                if (_numThreadsWaiting > 0)
                {
                    // Can only execute one thread at the same time
                    ulong cmdHandle = PWSerialGen.getNextSerial();
                    resultHandler(this, cmdHandle, new PWCommandResultEventArgs(tag, 0, 1, 0, PWCommandState.ErrorQueuing, null,
                                               "Only one LocateFreeMC is allowed to run"));
                    return cmdHandle;
                }
                else
                {
                    // The raise happens inside the lock, so the check and the raise act as one
                    // step against other callers.
                    Interlocked.Increment(ref _numThreadsWaiting);
                }
            }

            // The thread is started after the lock is released. Its first step takes that same
            // lock.
            Thread TestThread = new Thread(LocateFreeMCsMethod);
            // The tag and handler go through fields that the scan thread reads. Only the port goes
            // through Start.
            _LocateFreeMCsMethodTag = tag;
            _resultHandler = resultHandler;
            TestThread.Name = "LocateFreeMCThread";
            // Lowest priority. As a background thread it does not keep the process alive.
            TestThread.Priority = ThreadPriority.Lowest;
            TestThread.IsBackground = true;
            TestThread.Start(port);
            _systemLocateMcCommandHandle = PWSerialGen.getNextSerial();
            return _systemLocateMcCommandHandle;
        }

        /// <summary>
        /// Holds the lock for the whole probe loop. Replies that come in through
        /// SendStackStatusRequestHandler wait until every port has been opened and queried, so the
        /// pending count cannot reach zero before all probes are registered.
        /// </summary>
        private void LocateFreeMCsMethod(object pvPort)
        {
            lock (_TestingPWNetworkInterfaces)
            {
                try
                {
                    // Drops any entries left over from an earlier scan.
                    _TestingPWNetworkInterfaces.Clear();

                    _LocateFreeMCsMethodResult = new PWLocateMCResult();
                    // The reply handler reports through this copy rather than through
                    // _resultHandler.
                    _LocateFreeMCsMethodresultHandler = _resultHandler;

                    bool StackRequestSent = false;

                    // A null or non-string argument gives null here, which selects every system
                    // port.
                    string port = pvPort as string;
                    string[] AvailablePorts;
                    // With an explicit port only that port is probed. If that port fails to open,
                    // the empty result is reported below.
                    if (!String.IsNullOrEmpty(port))
                    {
                        AvailablePorts = new string[1];
                        AvailablePorts[0] = port;
                    }
                    else
                        AvailablePorts = System.IO.Ports.SerialPort.GetPortNames();

                    // With no ports, Success is reported with a null result. The finally block
                    // then releases the guard because the dictionary is empty.
                    if (AvailablePorts.Length < 1)
                    {
                        _LocateFreeMCsMethodresultHandler(this, _systemLocateMcCommandHandle, new PWCommandResultEventArgs(_LocateFreeMCsMethodTag, 0, 1, 0, PWCommandState.Success, null, null));
                        return;
                    }

                    PWNetworkInterface testingNetworkInterface = null;

                    // Open all ports and send a request
                    for (int i = 0; i < AvailablePorts.Length; i++)
                    {
                        string PortName = AvailablePorts[i];
                        try
                        {
                            Trace.WriteLine(PortName);
                            testingNetworkInterface = null;
                            // A new interface with version 1.0 is made for each port, separate
                            // from the registered networks.
                            testingNetworkInterface = new PWNetworkInterface(PortName, new PWSimpleVersion(1, 0));
                            // Only ports that open are registered and queried. The reply is
                            // matched back by the port name.
                            if (testingNetworkInterface.OpenSerialPort())
                            {
                                StackRequestSent = true;
                                _TestingPWNetworkInterfaces.Add(PortName, testingNetworkInterface);
                                // The port name is passed as the tag, so
                                // SendStackStatusRequestHandler finds the entry through
                                // e.Tag.ToString().
                                testingNetworkInterface.SendStackStatusRequest(PortName,
                                    SendStackStatusRequestHandler, PWRequestPriority.High);
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception on one port is logged and the loop goes on with the
                            // next port.
                            AddLogMessage(null, e.Message, PWMessageType.IOException);
                            Trace.WriteLine(e.Message);
                        }
                        finally
                        {
                            // Disposes an interface that was created but not registered. For
                            // example, if a port fails to open, it is not in the dictionary, so
                            // its interface is disposed here.
                            if (!_TestingPWNetworkInterfaces.ContainsKey(PortName) && testingNetworkInterface != null)
                            {
                                testingNetworkInterface.Dispose();
                                testingNetworkInterface = null;
                            }
                        }
                    }

                    // No port could be opened, so Success is reported with an empty result and the
                    // shared scan state is cleared.
                    if (!StackRequestSent)
                    {
                        _LocateFreeMCsMethodresultHandler(this, _systemLocateMcCommandHandle, new PWCommandResultEventArgs(_LocateFreeMCsMethodTag, 0, 1, 0, PWCommandState.Success, new PWLocateMCResult(), null));
                        _LocateFreeMCsMethodTag = null;
                        _LocateFreeMCsMethodResult = null;
                        _LocateFreeMCsMethodresultHandler = null;
                        return;
                    }
                }
                catch { }
                finally
                {
                    // While probes are pending, the last reply releases the scan instead.
                    if (_TestingPWNetworkInterfaces.Count == 0)
                        Interlocked.Decrement(ref _numThreadsWaiting);
                }
            }
        }

        /// <summary>
        /// Runs once for each probe reply and takes the same lock as the scan loop, so replies are
        /// handled one at a time after the loop ends. Each handled final state removes and disposes
        /// that port's interface. Once none remain, the collected result is reported.
        /// </summary>
        private void SendStackStatusRequestHandler(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            lock (_TestingPWNetworkInterfaces)
            {
                bool scanCompleted = false;
                try
                {
                    PWNetworkInterface testingNetworkInterface = null;

                    switch (e.CommandState)
                    {
                        case PWCommandState.Success:
                            Trace.WriteLine("Poort " + e.Tag.ToString() + " success");
                            // A Success without a stack status result leaves the port pending.
                            // Only a matching reply adds a PWPort, built from the port name and
                            // its stack status.
                            if (e.CommandResult != null && e.CommandResult is PWStackStatusResult)
                            {
                                if (_TestingPWNetworkInterfaces.ContainsKey(e.Tag.ToString()))
                                {
                                    PWPort port = new PWPort(e.Tag.ToString(), (PWStackStatusResult)e.CommandResult);
                                    testingNetworkInterface = _TestingPWNetworkInterfaces[e.Tag.ToString()];
                                    _TestingPWNetworkInterfaces.Remove(e.Tag.ToString());
                                    testingNetworkInterface.Dispose();
                                    testingNetworkInterface = null;
                                    _LocateFreeMCsMethodResult.AddPort(port);
                                }
                            }
                            break;
                        case PWCommandState.Timeout:
                            // On timeout the port is closed and the entry is removed.
                            if (_TestingPWNetworkInterfaces.TryGetValue(e.Tag.ToString(), out testingNetworkInterface))
                            {
                                // The serial port is closed explicitly before the interface is
                                // disposed.
                                testingNetworkInterface.CloseSerialPort();
                                _TestingPWNetworkInterfaces.Remove(e.Tag.ToString());
                                testingNetworkInterface.Dispose();
                                testingNetworkInterface = null;
                            }
                            break;
                        case PWCommandState.ErrorQueuing:
                            Trace.WriteLine("Port " + e.Tag.ToString() + " timeout");
                            if (_TestingPWNetworkInterfaces.TryGetValue(e.Tag.ToString(), out testingNetworkInterface))
                            {
                                _TestingPWNetworkInterfaces.Remove(e.Tag.ToString());
                                testingNetworkInterface.Dispose();
                                testingNetworkInterface = null;
                            }
                            break;
                        case PWCommandState.Error:
                            Trace.WriteLine("Port " + e.Tag.ToString() + " error");
                            testingNetworkInterface = _TestingPWNetworkInterfaces[e.Tag.ToString()];
                            _TestingPWNetworkInterfaces.Remove(e.Tag.ToString());
                            testingNetworkInterface.Dispose();
                            testingNetworkInterface = null;
                            break;
                    }

                    // An empty dictionary means every probe has been handled. For example, if
                    // three ports were probed and replied with Success, Success and Timeout, the
                    // third reply reports a result holding two ports.
                    if (_TestingPWNetworkInterfaces.Count == 0)
                    {
                        // Passes 1 as the second argument, where the early-exit reports in
                        // LocateFreeMCsMethod pass 0, and carries the collected result.
                        e = new PWCommandResultEventArgs(_LocateFreeMCsMethodTag, 1, 1, 0, PWCommandState.Success, _LocateFreeMCsMethodResult, "");
                        scanCompleted = true;
                        if (_LocateFreeMCsMethodresultHandler != null)
                            _LocateFreeMCsMethodresultHandler(this, _systemLocateMcCommandHandle, e);
                    }
                }
                catch { }
                finally
                {
                    // Only the reply that completed the scan releases the single-scan guard, which
                    // allows the next request.
                    if (scanCompleted)
                        Interlocked.Decrement(ref _numThreadsWaiting);
                }
            }
        }

        /// <summary>
        /// Answer to the last OpenPWNetworkInterface probe. Null means no stack status arrived.
        /// </summary>
        private PWStackStatusResult _requestStackResult = null;

        /// <summary>
        /// Stores the result before signalling, so the waiting thread reads it after it wakes. On
        /// Timeout, ErrorQueuing or Error the event is still set, so the waiter does not sit out
        /// the full second. The as-cast gives null unless the reply carries a stack status result.
        /// </summary>
        private void OpenStackStatusRequestHandler(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            try
            {
                _requestStackResult = e.CommandResult as PWStackStatusResult;
                switch (e.CommandState)
                {
                    case PWCommandState.Success:
                        Trace.WriteLine("Port " + e.Tag.ToString() + " success");
                        _requestStackEvent.Set();
                        break;
                    case PWCommandState.Timeout:
                    case PWCommandState.ErrorQueuing:
                    case PWCommandState.Error:
                        Trace.WriteLine("Port " + e.Tag.ToString() + " failed");
                        _requestStackEvent.Set();
                        break;
                    // Any other state resets the event, so the waiter keeps waiting for a final
                    // state or for the timeout.
                    default:
                        _requestStackEvent.Reset();
                        break;
                }
            }
            catch { }
        }


        /// <summary>
        /// Dictionary for all networks in use. The Dictionary key is the networkId (as number type Ulong)
        /// </summary>
        public Dictionary<ulong, PWNetworkInterface> NetworkDictionary
        {
            // Builds the dictionary once under _LoadlockObject. Later reads return the same live
            // dictionary, and callers change it without that lock.
            get
            {
                lock (_LoadlockObject)
                {
                    if (_NetworkDictionary == null)
                    {
                        _NetworkDictionary = new Dictionary<ulong, PWNetworkInterface>();
                        // Without Storage the dictionary stays empty. Setting Storage later does
                        // not reload it, because the field is no longer null.
                        if (Storage != null)
                        {
                            try
                            {
                                // Each stored network is wrapped in an interface, its events are
                                // attached, and it is keyed by MacId. A repeated MacId makes Add
                                // throw, which the catch below handles.
                                IList<PWNetworkData> networksdatalist = Storage.GetNetworks;
                                foreach (PWNetworkData networkdata in networksdatalist)
                                {
                                    PWNetworkInterface networkinterface = new PWNetworkInterface(networkdata);
                                    AttachNwiEvents(networkinterface);
                                    _NetworkDictionary.Add(networkdata.MacId, networkinterface);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure leaves an empty dictionary rather than a partly
                                // filled one.
                                _NetworkDictionary.Clear();
                                AddLogMessage(null, "Error loading networks: " + e.Message, PWMessageType.HostDataException);
                            }
                        }
                    }
                }
                return _NetworkDictionary;
            }
        }

        /// <summary>
        /// Unknown ids give null rather than the exception the Dictionary indexer throws.
        /// </summary>
        public PWNetworkInterface this[ulong networkId]
        {
            get
            {
                return GetNetworkByMacId(networkId);
            }
        }

        /// <summary>
        /// Each of these events is raised from the matching interface event through the handlers
        /// attached in AttachNwiEvents.
        /// </summary>
        public event EventHandler<PWRequestJoinPermissionEventArgs> RequestJoinPermission;

        public event EventHandler<PWLogMessageEventArgs> LogMessage;

        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;

        public event EventHandler<PWEnOceanReportIdEventArgs> EnOceanReportId;

        public event EventHandler<PWEnOceanReceiveRawDataEventArgs> EnOceanReceiveRawData;

        public event EventHandler<PWModuleJoinedNetworkEventArgs> ModuleJoinedNetwork;

        public event EventHandler<PWBroadcastGroupSwitchEventArgs> BroadcastGroupRelayPosition;

        public event EventHandler<PWSenseReportEventArgs> SenseReport;

        public event EventHandler<PWCelsiusReportEventArgs> CelsiusReport;

        public event EventHandler<PWMSPBootloadEventArgs> MSPBootloadStatusReport;

        public event EventHandler<PWStarStackStatusReportEventArgs> StarStackStatusReport;

        /// <summary>
        /// With no subscriber the join is refused. With a subscriber, AllowNodeToJoin is left to
        /// the subscriber.
        /// </summary>
        private void lvNew_OnRequestJoinPermission(object NetworkInterface, PWRequestJoinPermissionEventArgs e)
        {
            if (RequestJoinPermission != null)
            {
                RequestJoinPermission(NetworkInterface, e);
                return;
            }

            e.AllowNodeToJoin = false;
        }

        /// <summary>
        /// This handler and the two EnOcean handlers pass e.Module as the sender. The other
        /// forwarders pass the interface.
        /// </summary>
        private void nwif_OnAnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            if (AnnounceAwake != null)
                AnnounceAwake(e.Module, e);
        }

        private void nwif_EnOceanReportId(object sender, PWEnOceanReportIdEventArgs e)
        {
            if (EnOceanReportId != null)
                EnOceanReportId(e.Module, e);
        }

        private void nwif_EnOceanReceiveRawData(object sender, PWEnOceanReceiveRawDataEventArgs e)
        {
            if (EnOceanReceiveRawData != null)
                EnOceanReceiveRawData(e.Module, e);
        }

        private void nwif_ModuleJoinedNetwork(object sender, PWModuleJoinedNetworkEventArgs e)
        {
            if (ModuleJoinedNetwork != null)
                ModuleJoinedNetwork(sender, e);
        }

        private void nwif_OnBroadcastGroupRelayPosition(object sender, PWBroadcastGroupSwitchEventArgs e)
        {
            if (BroadcastGroupRelayPosition != null)
                BroadcastGroupRelayPosition(sender, e);
        }

        private void nwif_SenseReport(object sender, PWSenseReportEventArgs e)
        {
            if (SenseReport != null)
                SenseReport(sender, e);
        }

        private void nwif_CelsiusReport(object sender, PWCelsiusReportEventArgs e)
        {
            if (CelsiusReport != null)
                CelsiusReport(sender, e);
        }

        private void nwif_MSPBootloadStatusReport(object sender, PWMSPBootloadEventArgs e)
        {
            if (MSPBootloadStatusReport != null)
                MSPBootloadStatusReport(sender, e);
        }

        private void nwif_StarStackStatusReport(object sender, PWStarStackStatusReportEventArgs e)
        {
            if (StarStackStatusReport != null)
                StarStackStatusReport(sender, e);
        }

        /// <summary>
        /// Opens a network interface on the given port and registers it under the Mac ID reported by the stick.
        /// Returns null when the port cannot be opened or the stick does not answer.
        /// </summary>
        public PWNetworkInterface OpenPWNetworkInterface(string portname, PWSendingMode sendingMode)
        {
            // The lock is held through the wait below, so a second caller blocks for up to a
            // second.
            lock (_singleThreadLock)
            {

                PWNetworkInterface testingNetworkInterface = new PWNetworkInterface(portname, new PWSimpleVersion(1, 0));
                // Events are attached before the probe. On failure, RemovePWNetworkInterface
                // detaches them again and disposes the interface.
                AttachNwiEvents(testingNetworkInterface);
                if (!testingNetworkInterface.OpenSerialPort())
                {
                    RemovePWNetworkInterface(testingNetworkInterface);
                    return null;
                }

                // Clearing the result and the event first keeps an answer from an earlier call
                // from counting as this one.
                _requestStackResult = null;
                _requestStackEvent.Reset();
                testingNetworkInterface.SendStackStatusRequest(portname,
                    OpenStackStatusRequestHandler, PWRequestPriority.High);

                // Waits at most 1000 ms and ignores the return value. Success is judged by
                // _requestStackResult, so if no answer comes within a second the interface is
                // removed and null is returned.
                _requestStackEvent.WaitOne(1000, false);
                if (_requestStackResult == null)
                {
                    RemovePWNetworkInterface(testingNetworkInterface);
                    return null;
                }

                // Retrieved Mac ID
                NetworkDictionary[_requestStackResult.MCMacId] = testingNetworkInterface;
                // Assigning through the indexer overwrites any interface already stored under that
                // Mac ID.
                return testingNetworkInterface;
            }
        }

        /// <summary>
        /// Uses the stack status already stored in the port, for example from a scan, so no probe
        /// is sent.
        /// </summary>
        public PWNetworkInterface AddPWNetworkInterface(PWPort port, PWSendingMode sendingMode)
        {
            if (port == null || port.StackStatus == null)
            {
                AddLogMessage(null, "Port does not contain a value or port does not contain the stackstatus", PWMessageType.IOException);
                throw new ArgumentNullException("port", "Port does not contain a value");
            }

            // A network already known under this Mac ID is moved to the new port instead of being
            // created again.
            PWNetworkInterface testingNetworkInterface = GetNetworkByMacId(port.StackStatus.MCMacId);
            if (testingNetworkInterface != null)
            {
                try
                {
                    testingNetworkInterface.SetNewPort(port);
                }
                catch (System.IO.IOException)
                {
                    AddLogMessage(null, "Provided port already in use", PWMessageType.IOWarning);
                    // A port already in use is logged as a warning and the IOException is rethrown
                    // to the caller.
                    throw;
                }
                return testingNetworkInterface;
            }
            testingNetworkInterface = new PWNetworkInterface(port, sendingMode);
            AttachNwiEvents(testingNetworkInterface);

            // Retrieved Mac ID
            NetworkDictionary[port.StackStatus.MCMacId] = testingNetworkInterface;
            return testingNetworkInterface;
        }

        /// <summary>
        /// Does nothing once the singleton is gone. Otherwise it detaches events, removes the entry
        /// under the interface's MacId, clears its modules and disposes it.
        /// </summary>
        public void RemovePWNetworkInterface(PWNetworkInterface pvNetw)
        {
            if (_instance == null)
                return;

            DettachNwiEvents(pvNetw);
            NetworkDictionary.Remove(pvNetw.MacId);
            _instance.NetworkList.Remove(pvNetw);
            pvNetw.RemoveNCModule();
            pvNetw.ModuleList.Clear();
            pvNetw.Dispose();
        }

        private void AttachNwiEvents(PWNetworkInterface pvNetw)
        {
            // Detaching first keeps repeated calls from subscribing twice. Removing a handler that
            // was never added has no effect.
            DettachNwiEvents(pvNetw);

            pvNetw.RequestJoinPermission += lvNew_OnRequestJoinPermission;
            pvNetw.AnnounceAwake += nwif_OnAnnounceAwake;
            pvNetw.EnOceanReportId += nwif_EnOceanReportId;
            pvNetw.EnOceanReceiveRawData += nwif_EnOceanReceiveRawData;
            pvNetw.BroadcastGroupRelayPosition += nwif_OnBroadcastGroupRelayPosition;
            pvNetw.ModuleJoinedNetwork += nwif_ModuleJoinedNetwork;
            pvNetw.SenseReport += nwif_SenseReport;
            pvNetw.CelsiusReport += nwif_CelsiusReport;
            pvNetw.MSPBootloadStatusReport += nwif_MSPBootloadStatusReport;
            pvNetw.StarStackStatusReport += nwif_StarStackStatusReport;
        }

        private void DettachNwiEvents(PWNetworkInterface pvNetw)
        {
            pvNetw.RequestJoinPermission -= lvNew_OnRequestJoinPermission;
            pvNetw.AnnounceAwake -= nwif_OnAnnounceAwake;
            pvNetw.EnOceanReportId -= nwif_EnOceanReportId;
            pvNetw.EnOceanReceiveRawData -= nwif_EnOceanReceiveRawData;
            pvNetw.BroadcastGroupRelayPosition -= nwif_OnBroadcastGroupRelayPosition;
            pvNetw.ModuleJoinedNetwork -= nwif_ModuleJoinedNetwork;
            pvNetw.SenseReport -= nwif_SenseReport;
            pvNetw.CelsiusReport -= nwif_CelsiusReport;
            pvNetw.MSPBootloadStatusReport -= nwif_MSPBootloadStatusReport;
            pvNetw.StarStackStatusReport -= nwif_StarStackStatusReport;
        }

        /// <summary>
        /// Uses Serial as the sending mode.
        /// </summary>
        public PWNetworkInterface AddPWNetworkInterface(PWPort port)
        {
            return AddPWNetworkInterface(port, PWSendingMode.Serial);
        }

        /// <summary>
        /// Created on first access and not locked.
        /// </summary>
        public static PWNetworks Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PWNetworks();

                return _instance;
            }
        }

        public IList<PWNetworkInterface> NetworkList
        {
            get
            {
                // Returns a new snapshot list on every call, so changes to it do not reach the
                // dictionary.
                return new List<PWNetworkInterface>(NetworkDictionary.Values);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes every LogMessage subscriber, disposes every network interface and clears the
        /// singleton. Reading NetworkList here loads the networks from Storage if that has not
        /// happened yet.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this != null)
                {
                    if (LogMessage != null)
                    {
                        // GetInvocationList returns an array, so removing handlers does not
                        // disturb this loop.
                        foreach (var invocation in LogMessage.GetInvocationList())
                        {
                            EventHandler<PWLogMessageEventArgs> handler = (EventHandler<PWLogMessageEventArgs>)invocation;
                            if (handler != null)
                            {
                                LogMessage -= handler;
                            }
                        }
                        LogMessage = null;
                    }
                }

                if (_instance != null && NetworkList != null)
                {
                    foreach (PWNetworkInterface networkInterface in NetworkList)
                    {
                        networkInterface.Dispose();
                    }
                    _instance = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Read by the lazy load in NetworkDictionary. It must be set before that first read for
        /// stored networks to appear.
        /// </summary>
        public IPWStorageEngine Storage { get; set; }

        /// <summary>
        /// Saves all data to the storage. If Storage is null, nothing will be saved and an error message is logged.
        /// </summary>
        public void SaveData()
        {
            if (Storage == null)
            {
                AddLogMessage(null, "Storage handler is null", PWMessageType.HostDataException);
                return;
            }

            // Each interface saves its own data. Storage is checked here but not passed to them.
            IList<PWNetworkInterface> networks = NetworkList;
            foreach (PWNetworkInterface networkInterface in networks)
            {
                networkInterface.SaveData();
            }
        }

        internal void AddLogMessage(PWNetworkInterface Sender, String Message, PWMessageType Type)
        {
            try
            {
                if (LogMessage != null)
                {
                    LogMessage(Sender, new PWLogMessageEventArgs(Message, Type));
                }
                else
                {
                    // With no subscriber the text goes to Trace with the type first. For example,
                    // an IOException with the text "Port busy" is written as "IOException: Port
                    // busy".
                    Trace.WriteLine(String.Format(GlobalSettings.Culture, "{1}: {0}", Message, Type));
                }
            }
            catch (Exception e)
            {
                String excp = "Exception while logging message, exception: " + e.Message;
                Trace.Write(excp);
                // An exception thrown by a LogMessage subscriber is traced and then rethrown to
                // whoever called AddLogMessage.
                throw;
            }
        }
    }
}
