/*
 * Connects a host to one MC over a serial port and serves as the registry and dispatcher for the
 * modules reached through it. Bytes from the serial interface go to a receive-buffer thread, which
 * hands back parsed protocols. _ReceiveBuffer_OnCommandReceived turns the unsolicited ones into
 * module-list changes and events, and forwards the rest through OnCommandReceived. Outgoing
 * requests come from the command factory and go into a request queue whose class depends on
 * BaseVersion, so setting BaseVersion rebuilds the queue and must happen after the receive buffer
 * exists. The module dictionary, the cached NC entry and the stack flag are shared by the port,
 * receive and result-handler paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Communication;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Workers;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// Represents a network for modules having an MC within the network and having the MC connected to the computer
    /// </summary>
    public class PWNetworkInterface : PWModuleInterface
    {
        #region Declaration

        /// <summary>
        /// Guards swapping and closing of _SerialInterface and the NC reconciliation in
        /// SetNewPort(PWPort). The string overload takes it again from inside that method, which
        /// works because a C# lock is reentrant on the same thread.
        /// </summary>
        private object _lock = new Object();
        /// <summary>
        /// Settings per module type. Settings creates each one on first request and then reuses it.
        /// </summary>
        private Dictionary<PWModuleType, PWModuleSettings> _settings = new Dictionary<PWModuleType, PWModuleSettings>();
        /// <summary>
        /// Child modules keyed by MAC id; this instance itself is never stored here. The field
        /// stays null until the Modules property first loads it, so read it through that property.
        /// </summary>
        private Dictionary<ulong, PWModuleInterface> _modules;
        private PWAbstractSerialInterface _SerialInterface;
        /// <summary>
        /// Built by SetProtocolVersion for protocol major 1 or 2. It is null before BaseVersion is
        /// first set and after Dispose, and EnqueueRequest then returns false.
        /// </summary>
        private PWRequestQueue _RequestQueue;
        /// <summary>
        /// Receive thread created once in Initialise. SetProtocolVersion swaps its parsing
        /// implementation but keeps the thread.
        /// </summary>
        private PWReceiveBufferThread _ReceiveBuffer;
        /// <summary>
        /// Last known stack state. It is written from a port's stack status, stack status results,
        /// ownership results, public network info results in WaitingResponse state and successful
        /// image activation.
        /// </summary>
        private bool _stackIsUp;
        /// <summary>
        /// When true, a join request from a MAC that GetModuleByMacId already finds is granted
        /// without raising RequestJoinPermission.
        /// </summary>
        private bool _autoAllowKnownModulesToJoin = true;



        /// <summary>
        /// Cache for NCModule. Every removal of the NC entry sets it back to null so that the next
        /// NCModule read rescans Modules.
        /// </summary>
        private PWModuleInterface _NC = null;
        private PWSendingMode _SendingMode;
        /// <summary>
        /// Null until the first BaseVersion assignment; the BaseVersion getter reports 1.0
        /// meanwhile.
        /// </summary>
        private PWSimpleVersion _baseVersion;
        /// <summary>
        /// Serialises the lazy load in the Modules getter so that two threads can't both build and
        /// fill the dictionary.
        /// </summary>
        private object _LoadlockObject = new Object();
        /// <summary>
        /// Handed out through EventLock; no method in this class takes it.
        /// </summary>
        private object _eventLock = new object();

        #endregion

        #region construction

        /// <summary>
        /// Builds the network from a located port. The sending mode is fixed first so that the
        /// request queue created by Initialise uses it. Then the port is opened and its stack
        /// status applied. A base major below 2 forces Serial: MCVersion.BaseMajor 1 with Parallel
        /// is logged and becomes Serial.
        /// </summary>
        internal PWNetworkInterface(PWPort pvPort, PWSendingMode pvSendingMode)
        {
            if (pvPort.StackStatus.MCVersion.BaseMajor < 2 && pvSendingMode == PWSendingMode.Parallel )
            {
                PWNetworks.Instance.AddLogMessage(this, "Cannot set sending mode to parallel for base version 1.x. Switching to serial", PWMessageType.IOWarning);
                pvSendingMode = PWSendingMode.Serial;
            }

            this.SendingMode = pvSendingMode;

            // Initialise runs before SetNewPort so the receive thread exists before the port
            // starts delivering data. PortName is still null at this point, so the thread name
            // carries no port.
            Initialise(pvPort.StackStatus.MCVersion.BaseVersion);
            //Set new port
            SetNewPort(pvPort);
            
        }

        /// <summary>
        /// Rebuilds a network from stored data without opening a port. A stored non-Serial mode
        /// with base major below 2 is rewritten to Serial on the passed data object itself before
        /// use.
        /// </summary>
        internal PWNetworkInterface(PWNetworkData pvData)
        {
            if (pvData.BaseVersion.Major < 2 && pvData.SendingMode != PWSendingMode.Serial)
            {
                PWNetworks.Instance.AddLogMessage(this, "Cannot set sending mode to parallel for base version 1.x. Switching to serial", PWMessageType.IOWarning);
                pvData.SendingMode = PWSendingMode.Serial;
            }
            SendingMode = pvData.SendingMode;
            Initialise(pvData.BaseVersion);
            // MacId is set before LoadModuleData and before any read of Modules, because the first
            // Modules read loads child modules from storage by this MAC and does so only once.
            MacId = pvData.MacId;
            LoadModuleData(pvData);
        }

        /// <summary>
        /// Opens the named port with Serial sending mode. Here the port opens before Initialise, so
        /// command data arriving before the receive thread exists is discarded by
        /// _Serialnterface_OnCommandDataReceived. The receive thread name includes the port in this
        /// case.
        /// </summary>
        internal PWNetworkInterface(string pvPortIdentifier, PWSimpleVersion pvProtocol)
        {
            SendingMode =  PWSendingMode.Serial;
            //Set new port
            SetNewPort(pvPortIdentifier);
            Initialise(pvProtocol);
        }

        /// <summary>
        /// Sets up event forwarding and the receive thread, then assigns the base version. That
        /// assignment builds the request queue, and it needs _ReceiveBuffer to exist already.
        /// </summary>
        private void Initialise(PWSimpleVersion pvProtocol)
        {
            ModuleType = PWModuleType.MC;

            // Each handler is removed before it is added, so running Initialise again still leaves
            // one subscription per handler. Removing a handler that isn't attached does nothing in
            // C#.
            AnnounceAwake -= OnAnnounceAwake;
            SenseReport -= PWNetworkInterface_SenseReport;
            CelsiusReport -= PWNetworkInterface_CelsiusReport;
            MSPBootloadStatusReport -= PWNetworkInterface_MSPBootloadReport;
            StarStackStatusReport -= PWNetworkInterface_StarStackStatusReport;


            // These subscriptions on the class's own events pass each report on to the module
            // object named in the event arguments, alongside any outside listeners.
            AnnounceAwake += OnAnnounceAwake;
            SenseReport += PWNetworkInterface_SenseReport;
            CelsiusReport += PWNetworkInterface_CelsiusReport;
            MSPBootloadStatusReport += PWNetworkInterface_MSPBootloadReport;
            StarStackStatusReport += PWNetworkInterface_StarStackStatusReport;
            

            // The buffer parses incoming bytes into protocols on its own thread and raises
            // OnCommandReceived for each one. One buffer serves the network for its whole life.
            _ReceiveBuffer = new PWReceiveBufferThread(this);
            _ReceiveBuffer.OnCommandReceived += _ReceiveBuffer_OnCommandReceived;
            _ReceiveBuffer.Start("Receive buffer " + PortName);
            BaseVersion = pvProtocol;
        }

        /// <summary>
        /// This and the three forwarders below hand the event args to the specialized module they
        /// name, which raises its own matching event.
        /// </summary>
        private void PWNetworkInterface_SenseReport(object sender, PWSenseReportEventArgs e)
        {
            e.Sense.RaiseSenseReport(e);
        }

        private void PWNetworkInterface_CelsiusReport(object sender, PWCelsiusReportEventArgs e)
        {
            e.Celsius.RaiseCelsiusReport(e);
        }

        private void PWNetworkInterface_MSPBootloadReport(object sender, PWMSPBootloadEventArgs e)
        {
            e.MSPBootload.RaiseMSPBootloadStatusReport(e);
        }

        private void PWNetworkInterface_StarStackStatusReport(object sender, PWStarStackStatusReportEventArgs e)
        {
            e.Star.RaiseStarStackStatusReport(e);
        }

        /// <summary>
        /// Re-targets the network to a located port and reconciles the NC entry with that port's
        /// stack status. Example: the NC entry has MAC A, and the status reports NCMacId B with the
        /// stack up. A is removed and _NC cleared, then B is added and typed NC. If the stack is
        /// down, any NC entry is removed and none is added.
        /// </summary>
        internal void SetNewPort(PWPort pvPort)
        {
            lock (_lock)
            {
                this.SetNewPort(pvPort.Identifier);
                // With no stack status only the port changes. The MAC, stack flag, version and NC
                // entry keep their previous values.
                if (pvPort.StackStatus != null)
                {
                    // MacId is set before NCModule is read below, since on a new network that read
                    // triggers the one-time load of Modules for this MAC.
                    MacId = pvPort.StackStatus.MCMacId;
                    _stackIsUp = pvPort.StackStatus.StackIsUp;
                    // A base version that differs from the stored one goes through
                    // SetProtocolVersion, which cancels pending requests and replaces the request
                    // queue.
                    BaseVersion = pvPort.StackStatus.MCVersion.BaseVersion; 
                    if (NCModule != null && NCModule.MacId != pvPort.StackStatus.NCMacId)
                    {
                        RemoveModuleFromList(NCModule.MacId);
                        _NC = null;
                    }
                    if (NCModule == null && _stackIsUp)
                    {
                        // AddModuleByMacId returns an existing entry for that MAC if there is one,
                        // so a module already listed under another type is simply retyped as NC.
                        PWModuleInterface l_NC = AddModuleByMacId(pvPort.StackStatus.NCMacId);
                        l_NC.ModuleType = PWModuleType.NC;
                    }
                    else if (NCModule != null && !_stackIsUp)
                    {
                        RemoveModuleFromList(NCModule.MacId);
                        _NC = null;
                    }
                }
            }
        }

        #endregion

        #region port communication (private or friend)



        #region openclose port

        /// <summary>
        /// Opens the serial port with the current port indentifier
        /// </summary>
        public bool OpenSerialPort()
        {
            // Returns false when there is no interface. A port that is already open returns true
            // without touching the handlers.
            if (_SerialInterface == null) return false;
            if (_SerialInterface.IsOpen())
            {
                return true;
            }
            else
            {
                // The handlers CloseSerialPort took off are put back, once, so a port opened
                // again forwards what it receives.
                _SerialInterface.OnCommandDataReceived -= _Serialnterface_OnCommandDataReceived;
                _SerialInterface.OnRawDataReceived -= _Serialnterface_OnRawDataReceived;
                _SerialInterface.OnCommandDataReceived += _Serialnterface_OnCommandDataReceived;
                _SerialInterface.OnRawDataReceived += _Serialnterface_OnRawDataReceived;
                // The result of Open is passed back; SetNewPort turns false into an IOException.
                return _SerialInterface.Open();
            }
        }

        /// <summary>
        /// Close the serialport and clean up port
        /// </summary>
        public void CloseSerialPort()
        {
            // Does nothing without an interface. The handlers are detached even if the port is
            // already closed, and the interface object is kept so that OpenSerialPort can reopen
            // it.
            if (_SerialInterface == null) return;
            lock (_lock)
            {
                _SerialInterface.OnCommandDataReceived -= _Serialnterface_OnCommandDataReceived;
                _SerialInterface.OnRawDataReceived -= _Serialnterface_OnRawDataReceived;
                if (_SerialInterface.IsOpen())
                {
                    _SerialInterface.Close();
                }

            }
        }


        /// <summary>
        /// Replaces the serial interface: the old one is released if open, and a new one comes from
        /// the factory and is opened at once. A null factory result throws IOException. A failed
        /// open also throws IOException, carrying the interface's LastError when it has one.
        /// </summary>
        private void SetNewPort(string PortIdentifier)
        {
            lock (_lock)
            {
                // ReleaseCurrentPort acts only on an open port, so a closed interface is simply
                // overwritten by the assignment below.
                ReleaseCurrentPort();
                _SerialInterface = PWSerialPortFactory.GetSerialInterface(PortIdentifier, this);
                if (_SerialInterface == null) throw new IOException("Could initialize port!");
                // Subscribing here and again in OpenSerialPort does not double the handlers,
                // because OpenSerialPort removes them before adding them.
                _SerialInterface.OnCommandDataReceived += _Serialnterface_OnCommandDataReceived;
                _SerialInterface.OnRawDataReceived += _Serialnterface_OnRawDataReceived;
                if (!OpenSerialPort())
                {
                    throw new IOException((string.IsNullOrEmpty(_SerialInterface.LastError)) ? "Can't open port!" : _SerialInterface.LastError);
                }
            }
        }

      
        /// <summary>
        /// Close and open port to system and clear port
        /// </summary>
        public void SystemResetSerialPort()
        {
            // Reopens through SetNewPort with the same identifier, which releases the open
            // interface and creates a fresh one. Nothing happens when there is no current
            // interface.
            if (_SerialInterface != null)
            {
                SystemResetSerialPort(_SerialInterface.PortIdentifier);
            }
        }

        /// <summary>
        /// Close and open port to system and clear port, port could change
        /// </summary>
        public void SystemResetSerialPort(string pvNewPortIdentifier)
        {
            // Same as the parameterless reset, but it may move to another port. Failures surface
            // as the IOException from SetNewPort.
            SetNewPort(pvNewPortIdentifier);
        }


        #endregion openclose port

        #endregion port communication Events(private)

        #region Events

        /// <summary>
        /// Command bytes go to the receive buffer for parsing. While the buffer is null, before
        /// Initialise or after Dispose, they are discarded.
        /// </summary>
        private void _Serialnterface_OnCommandDataReceived(object sender, RawDataReceivedEventArgs e)
        {
            if (_ReceiveBuffer == null) return;
            _ReceiveBuffer.AddDataToBuffer(e.Data);
        }

        private void _Serialnterface_OnRawDataReceived(object sender, RawDataReceivedEventArgs e)
        {
            // Raw bytes skip parsing and are re-raised to OnRawDataReceived listeners with the
            // network as sender.
            if (OnRawDataReceived != null) OnRawDataReceived(this, e);
        }

        /// <summary>
        /// Dispatches each parsed protocol from the receive thread according to its command
        /// interface type. Each recognised branch fills the protocol, parses the payload and drops
        /// the packet with a warning if parsing throws. A listener exception in most branches is
        /// logged as HostException and ends handling. Types without a branch go to
        /// OnCommandReceived, or to a debug log when nobody listens and command details are
        /// enabled.
        /// </summary>
        private void _ReceiveBuffer_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            IReceivedProtocol l_protocol = e.ReceivedProtocol;
            Trace.WriteLine("-> (Start) " + e.ReceivedProtocol.ToString() );
            String l_macHex;
            // Each recognised branch sets this even when the cast fails or parsing throws, so
            // those commands are never forwarded as unhandled.
            Boolean l_commandHandled = false;
            if (l_protocol.CommandInterface == typeof(IJoinPermissionRequest))
            {
                l_commandHandled = true;
                // FillSentAndReceived prepares ReceivedCommand for the given interface. The
                // as-cast below can still yield null, and then the branch does nothing further.
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IJoinPermissionRequest l_message = l_protocol.ReceivedCommand as IJoinPermissionRequest;
                if (l_message != null)
                {
                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid join permission packet received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    ulong l_MacId = l_message.MacId;
                    PWRequestJoinPermissionEventArgs l_request = new PWRequestJoinPermissionEventArgs(this, l_MacId);
                    l_macHex = PWHexEncoding.UInt64ToHexString(l_MacId);
                    // A known module is granted automatically. For example, a MAC already listed,
                    // with AutoAllowKnownModulesToJoin on, never reaches RequestJoinPermission.
                    if (AutoAllowKnownModulesToJoin && GetModuleByMacId(l_MacId) != null)
                    {
                        l_request.AllowNodeToJoin = true;
                    }
                    try
                    {
                        // Listeners decide by setting AllowNodeToJoin on the args. If one throws,
                        // the exception is logged and whatever value the args hold at that point
                        // is used.
                        if (!l_request.AllowNodeToJoin && RequestJoinPermission != null) RequestJoinPermission(this, l_request);
                    }
                    catch (Exception ex)
                    {
                        LogMessage("RequestJoinPermission: " + ex.Message, PWMessageType.HostException);
                    }
                        // A fresh module instance only addresses the reply; it is not added to
                        // Modules here. The reply carries the decision and the MAC and goes out
                        // through the real-time path, so it is sent both when the join is granted
                        // and when it is refused.
                        PWModuleInterface l_NewNode = PWModuleInterface.CreateModuleInstance(this, l_MacId);
                        ISendableCommand l_cmd = PWCommandFactory.Instance.CreateSendableCommand<IJoinPermisionReply>(l_NewNode);
                        l_cmd.RequestProtocol.SetDefaultParameters(null, null, PWRequestPriority.Default);
                        l_cmd.SetExtraParameters(l_request.AllowNodeToJoin, l_MacId);
                        l_cmd.RequestProtocol.EnqueueRealTime(this);

                        LogMessage("AllowedJoinPermission (" + l_request.AllowNodeToJoin.ToString() + "): " + l_macHex, PWMessageType.IOMessage);
                        // After a grant, an unknown MAC is registered. A known module whose type
                        // is not ThirdParty gets EswActivated cleared.
                        if (l_request.AllowNodeToJoin)
                        {
                            PWModuleInterface l_node = GetModuleByMacId(l_MacId);
                            if (l_node == null)
                            {
                                AddModuleByMacId(l_MacId);
                            }
                            else
                            {
                                if (l_node.ModuleType != PWModuleType.ThirdParty)
                                {
                                    // Automtically disable 
                                    l_node.EswActivated = false;
                                }
                            }
                        }
                }
            }

            else if (l_protocol.CommandInterface == typeof(IAnnounceAwakeRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IAnnounceAwakeRequest l_message = l_protocol.ReceivedCommand as IAnnounceAwakeRequest;
                if (l_message != null)
                {

                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid announce awake received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    PWSleepyEndDeviceInterface l_node;
                    // An unknown sender is registered as SEDUnknown. A known module with no
                    // specialization, or with type Unknown, is retyped SEDUnknown first. If its
                    // specialization is then not a PWSleepyEndDeviceInterface, the command is
                    // dropped.
                    PWModuleInterface l_module = GetModuleByMacId(l_message.MacId);
                    if (l_module == null)
                    {
                        l_module = AddModuleByMacId(l_message.MacId);

                        l_module.ModuleType = PWModuleType.SEDUnknown;
                        l_node = l_module.Specialized as PWSleepyEndDeviceInterface;
                    }
                    else
                    {
                        if (l_module.Specialized == null || l_module.ModuleType == PWModuleType.Unknown)
                        {
                            l_module.ModuleType = PWModuleType.SEDUnknown;

                        }
                        if (!(l_module.Specialized is PWSleepyEndDeviceInterface))
                        {
                            LogMessage("AnnounceAwake received for non SED module. Command dropped", PWMessageType.IOWarning);
                            return;
                        }
                        else
                        {
                            l_node = l_module.Specialized as PWSleepyEndDeviceInterface;
                        }

                    }
                    try
                    {
                        // The PWSleepyEndDeviceInterface object is the sender. OnAnnounceAwake,
                        // subscribed in Initialise, passes the args on to that module's
                        // RaiseAnnounceAwake.
                        if (AnnounceAwake != null) AnnounceAwake(l_node, new PWAnnounceAwakeEventArgs(l_node, l_message.Reason));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("AnnounceAwake: " + ex.Message, PWMessageType.HostException);
                        return;
                    }

                }
            }
            else if (l_protocol.CommandInterface == typeof(IEnOceanReceiveRawDataRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IEnOceanReceiveRawDataRequest l_message = l_protocol.ReceivedCommand as IEnOceanReceiveRawDataRequest;
                if (l_message != null)
                {

                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid enocean raw data received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // The module is looked up by MAC but never created, so packets from unknown
                    // MACs are dropped. The event's sender and module is the PWStealthZEInterface
                    // specialization, which is null when the module is of another kind.
                    PWModuleInterface l_module = GetModuleByMacId(l_message.MacId);
                    if (l_module != null)
                    {
                        // ReSharper disable PossibleNullReferenceException
                        PWStealthZEInterface l_ze = l_module.Specialized as PWStealthZEInterface;
                        // ReSharper restore PossibleNullReferenceException
                        try
                        {
                            if (EnOceanReceiveRawData != null) EnOceanReceiveRawData(l_ze, new PWEnOceanReceiveRawDataEventArgs(l_ze, l_message.Data, l_message.OptionalData));
                        }
                        catch (Exception ex)
                        {
                            LogMessage("Enocean Report id: " + ex.Message, PWMessageType.HostException);
                            return;
                        }
                    }
                    else
                    {
                        LogMessage("Invalid module for enocean receive raw data. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                }
            }
            else if (l_protocol.CommandInterface == typeof(IEnOceanTeachReportIdRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IEnOceanTeachReportIdRequest l_message = l_protocol.ReceivedCommand as IEnOceanTeachReportIdRequest;
                if (l_message != null)
                {

                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid enocean report id received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // Same lookup rule as for raw data: only modules already listed get
                    // EnOceanReportId, with their PWStealthZEInterface specialization as sender
                    // and args module.
                    PWModuleInterface l_module = GetModuleByMacId(l_message.MacId);
                    if (l_module != null)
                    {
                        // ReSharper disable PossibleNullReferenceException
                        PWStealthZEInterface l_ze = l_module.Specialized as PWStealthZEInterface;
                        // ReSharper restore PossibleNullReferenceException
                        try
                        {
                            if (EnOceanReportId != null) EnOceanReportId(l_ze, new PWEnOceanReportIdEventArgs(l_ze, l_message.Id));
                        }
                        catch (Exception ex)
                        {
                            LogMessage("Enocean Report id: " + ex.Message, PWMessageType.HostException);
                            return;
                        }
                    }
                    else
                    {
                        LogMessage("Invalid module for enocean report id. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                }
            }
            else if (l_protocol.CommandInterface == typeof(IBroadcastGroupSwitchReply))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IBroadcastGroupSwitchReply l_message = l_protocol.ReceivedCommand as IBroadcastGroupSwitchReply;
                if (l_message != null)
                {
                    try
                    {

                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        // Parse failures here are also written to the console with the exception
                        // text, besides the usual warning log.
                        Console.WriteLine("Invalid broadcast packet received. Dropping packet: " + ex.Message);
                        LogMessage("Invalid broadcast packet received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    try
                    {
                        // Listeners see the group report first. If one throws, the method returns
                        // before the group MAC can be registered.
                        if (BroadcastGroupRelayPosition != null) BroadcastGroupRelayPosition(this, new PWBroadcastGroupSwitchEventArgs(l_message.GroupMacId, l_message.Values));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("BroadcastGroupRelayPosition: " + ex.Message, PWMessageType.HostException);
                        return;
                    }

                    // Only an unknown MAC that IsThirdParty accepts is added; other unknown group
                    // MACs stay unregistered.
                    PWModuleInterface l_module = GetModuleByMacId(l_message.GroupMacId);
                    if (l_module == null && PWModuleInterface.IsThirdParty(l_message.GroupMacId))
                    {
                        AddModuleByMacId(l_message.GroupMacId);
                    }

                }
            }
            else if (l_protocol.CommandInterface == typeof(IModuleJoinedRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IModuleJoinedRequest l_message = l_protocol.ReceivedCommand as IModuleJoinedRequest;
                if (l_message != null)
                {
                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid module joined received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // AddModuleByMacId reuses an existing entry, so a module that joins again is
                    // reported with its current object rather than a new one.
                    PWModuleInterface l_module = AddModuleByMacId(l_message.MacId);
                    try
                    {
                        if (ModuleJoinedNetwork != null) ModuleJoinedNetwork(this, new PWModuleJoinedNetworkEventArgs(l_module));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("ModuleJoinedNetwork: " + ex.Message, PWMessageType.HostException);
                        return;
                    }

                    
                }
            }
            else if (l_protocol.CommandInterface == typeof(ISenseReportRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                ISenseReportRequest l_message = l_protocol.ReceivedCommand as ISenseReportRequest;
                if (l_message != null)
                {

                    try
                    {

                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid sense report received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                    // The module is created if needed and always retyped SEDSense, even if it was
                    // listed under another type. Its PWSenseInterface specialization is then
                    // raised.
                    PWModuleInterface l_module = AddModuleByMacId(l_message.MacId);
                    l_module.ModuleType = PWModuleType.SEDSense;
                    PWSenseInterface l_Node = l_module.Specialized as PWSenseInterface;
                    try
                    {
                        if (SenseReport != null) SenseReport(l_Node, new PWSenseReportEventArgs(l_Node, l_message.Result));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("SenseReport: " + ex.Message, PWMessageType.HostException);
                        return;
                    }

                    

                }
            }
            else if (l_protocol.CommandInterface == typeof(ICelsiusReportRequest))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                ICelsiusReportRequest l_message = l_protocol.ReceivedCommand as ICelsiusReportRequest;
                if (l_message != null)
                {

                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid Celsius report received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                    // Unlike sense reports, a known module whose specialization isn't
                    // PWCelsiusInterface is not retyped; the report is dropped.
                    PWModuleInterface l_TmpModule = GetModuleByMacId(l_message.MacId);
                    if (l_TmpModule == null)
                    {
                        l_TmpModule = AddModuleByMacId(l_message.MacId);
                        l_TmpModule.ModuleType = PWModuleType.CelsiusSED;
                    }
                    else
                    {
                        if (!(l_TmpModule.Specialized is PWCelsiusInterface))
                        {
                            LogMessage("AnnounceAwake received for non Celsius module. Command dropped", PWMessageType.IOWarning);
                            return;
                        }
                    }
                    PWCelsiusInterface l_Node = l_TmpModule.Specialized as PWCelsiusInterface;
                    try
                    {
                        if (CelsiusReport != null) CelsiusReport(l_Node, new PWCelsiusReportEventArgs(l_Node, l_message.Result));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("CelsiusReport: " + ex.Message, PWMessageType.HostException);
                        return;
                    }

                }
            }
            else if (l_protocol.CommandInterface == typeof(IMSPStatusInformationReport))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IMSPStatusInformationReport l_message = l_protocol.ReceivedCommand as IMSPStatusInformationReport;
                if (l_message != null)
                {
                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid MSPBootload report received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                    // This branch keys on l_message.ReceivedProtocol.ReceivedMac rather than on a
                    // MacId field of the parsed message. An unknown MAC becomes an MSPBootload
                    // module, and a known module of another kind drops the report.
                    PWModuleInterface l_TmpModule = GetModuleByMacId(l_message.ReceivedProtocol.ReceivedMac);
                    if (l_TmpModule == null)
                    {
                        l_TmpModule = AddModuleByMacId(l_message.ReceivedProtocol.ReceivedMac);
                        l_TmpModule.ModuleType = PWModuleType.MSPBootload;
                    }
                    else
                    {
                        if (!(l_TmpModule.Specialized is PWMSPBootloadInterface))
                        {
                            LogMessage("MSPS StatusInformation report received for non MSPBootload module. Command dropped", PWMessageType.IOWarning);
                            return;
                        }
                    }
                    PWMSPBootloadInterface l_Node = l_TmpModule.Specialized as PWMSPBootloadInterface;
                    try
                    {
                        if (MSPBootloadStatusReport != null) MSPBootloadStatusReport(l_Node, new PWMSPBootloadEventArgs(l_Node, l_message.Result));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("MSPBootloadReport: " + ex.Message, PWMessageType.HostException);
                        return;
                    }
                }
            }
            else if (l_protocol.CommandInterface == typeof(IStarStackStatusReport))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IStarStackStatusReport l_message = l_protocol.ReceivedCommand as IStarStackStatusReport;
                if (l_message != null)
                {
                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid Star StackStatus report received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                    // Keyed by l_message.NetworkInterface.MacId. An unknown MAC becomes a Star
                    // module, and a known module whose specialization isn't PWStarInterface drops
                    // the report.
                    PWModuleInterface l_TmpModule = GetModuleByMacId(l_message.NetworkInterface.MacId);
                    if (l_TmpModule == null)
                    {
                        l_TmpModule = AddModuleByMacId(l_message.NetworkInterface.MacId);
                        l_TmpModule.ModuleType = PWModuleType.Star;
                    }
                    else
                    {
                        if (!(l_TmpModule.Specialized is PWStarInterface))
                        {
                            LogMessage("Star StackStatus report received for non Star module. Command dropped", PWMessageType.IOWarning);
                            return;
                        }
                    }
                    PWStarInterface l_Node = l_TmpModule.Specialized as PWStarInterface;

                    //Add MC as module
                    if (l_message.Result.MCMacId != 0x00000000)
                    {
                        // A zero MCMacId is skipped. Otherwise the MC named in the result is
                        // registered with type MC if it is not already listed, and an existing
                        // entry keeps its type.
                        PWModuleInterface l_module = GetModuleByMacId(l_message.Result.MCMacId);
                        if (l_module == null)
                        {
                            l_module = AddModuleByMacId(l_message.Result.MCMacId);
                            l_module.ModuleType = PWModuleType.MC;
                        }
                    }
                    try
                    {
                        // Listeners are raised after both registrations, so they can already find
                        // the Star and MC entries by MAC.
                        if (StarStackStatusReport != null) StarStackStatusReport(l_Node, new PWStarStackStatusReportEventArgs(l_Node, l_message.Result));
                    }
                    catch (Exception ex)
                    {
                        LogMessage("StarStackStatusReport: " + ex.Message, PWMessageType.HostException);
                        return;
                    }
                }
            }
            else if (l_protocol.CommandInterface == typeof (IRoutedCommandReport))
            {
                l_commandHandled = true;
                l_protocol.FillSentAndReceived(l_protocol.CommandInterface, null);
                IRoutedCommandReport l_message = l_protocol.ReceivedCommand as IRoutedCommandReport;
                if (l_message != null)
                {
                    try
                    {
                        l_message.ParseData();
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Invalid Routed Command  received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }
                    // A new sender is registered as SerialUnknown and nothing is raised here. A
                    // known module is notified only when its specialization derives from
                    // PWAbstractHandlesRoutedCommands; otherwise the report is ignored without a
                    // log.
                    PWModuleInterface l_TmpModule = GetModuleByMacId(l_message.NetworkInterface.MacId);
                    if (l_TmpModule == null)
                    {
                        l_TmpModule = AddModuleByMacId(l_message.NetworkInterface.MacId);
                        l_TmpModule.ModuleType = PWModuleType.SerialUnknown;
                         
                        // Event handling will be done by emulated module instance
                    }
                    else
                    {
                        PWAbstractHandlesRoutedCommands l_spec = l_TmpModule.Specialized as PWAbstractHandlesRoutedCommands;
                        if (l_spec != null)
                        {
                            l_spec = l_TmpModule.Specialized as PWAbstractHandlesRoutedCommands;
                            l_spec.RaiseNotifyRoutedCommand(new PWRoutedCommandEventArgs(l_spec, l_message.Result));
                        }
                    }
                }
            }
            // Only commands without a branch reach here. They keep the receive buffer as sender
            // and are wrapped in new args built from the incoming protocol, command, data and Crc.
            if (!l_commandHandled && OnCommandReceived != null)
            {
                OnCommandReceived(sender, new CommandReceivedEventArgs(l_protocol, e.Command, e.Data, e.Crc));
            }
            else if (!l_commandHandled && GlobalSettings.WriteCommandDetailsToDebug)
            {
                LogMessage("No Commands listening for command: " + l_protocol.CommandInterface.ToString(), PWMessageType.DebugCommandDetailIn);
            }
            // Early returns inside the branches leave this closing trace unwritten, so an
            // unmatched Start trace marks a dropped packet or a listener failure.
            Trace.WriteLine("-> (End) " + e.ReceivedProtocol.ToString());
        }

        /// <summary>
        /// On success, e.Tag has to be the PWModuleInterface the request was made for, with a
        /// PWSleepyEndDeviceInterface specialization, or the casts throw. That module is then sent
        /// a self-removal request at Immediately priority.
        /// </summary>
        private void AfterSEDModuleInfoReceived(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                var l_module = (PWModuleInterface)e.Tag;
                ((PWSleepyEndDeviceInterface)l_module.Specialized).SendSelfRemovalRequest(null, null, PWRequestPriority.Immediately);
            }
        }



        #endregion events

        #region private methods ( port )

        /// <summary>
        /// Closes, unhooks, disposes and drops the interface only while it is open. A closed
        /// interface stays assigned, which is how CloseSerialPort leaves it reusable.
        /// </summary>
        internal void ReleaseCurrentPort()
        {
            lock (_lock)
            {
                if (IsPortOpen)
                {
                    _SerialInterface.Close();
                    _SerialInterface.OnCommandDataReceived -= _Serialnterface_OnCommandDataReceived;
                    _SerialInterface.OnRawDataReceived -= _Serialnterface_OnRawDataReceived;
                    _SerialInterface.Dispose();
                    _SerialInterface = null;
                }
            }
        }

        #endregion privates

        #region request and command members

        /// <summary>
        /// Gets the port identifier. Must be a Com port 
        /// </summary>
        /// <value>Port Identifier. Null if not set</value>
        public String PortName
        {
            get
            {
                // Null until a serial interface exists, so names built from it before SetNewPort,
                // such as the thread and queue names, carry no port.
                if (_SerialInterface == null) return null;
                return _SerialInterface.PortIdentifier;
            }
        }
        #region RMC request


        /// <summary>
        /// Send a status request saved as StackStatusResult. Use the StackStatus property
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="resultHandler"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public UInt64 SendStackStatusRequest(object tag, PWCommandResultHandler resultHandler , PWRequestPriority priority)
        {
            // Throws IOException when the port is closed.
            ThrowCommandCheck(true, false);
            ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<IStackStatusRequest>(this);
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            // AfterSendStackStatusRequest is placed ahead of the caller's handler in the delegate
            // chain. The network's MAC, version and NC entry are therefore updated before the
            // caller's handler runs.
            l_command.RequestProtocol.HandlerDelegate = new PWCommandResultHandler(AfterSendStackStatusRequest) + l_command.RequestProtocol.HandlerDelegate;
            l_command.RequestProtocol.Enqueue(this);
            return l_command.CommandHandle;

        }

        /// <summary>
        /// Applies a successful stack status the way SetNewPort(PWPort) does, and also stores the
        /// command group version. Example: the stack is reported down while an NC entry exists. A
        /// MAC mismatch removes the entry in the first check, or else the last branch removes it,
        /// so no NC entry remains either way.
        /// </summary>
        private void AfterSendStackStatusRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWStackStatusResult)
            {
                PWStackStatusResult l_result = e.CommandResult as PWStackStatusResult;
                _stackIsUp = l_result.StackIsUp;
                // A base version that differs from the stored one makes SetProtocolVersion stop
                // and replace the request queue from inside this result handler.
                BaseVersion = l_result.MCVersion.BaseVersion;
                CommandGroupVersion = l_result.MCVersion.CommandVersion;
                MacId = l_result.MCMacId;
                
                if (NCModule != null && NCModule.MacId != l_result.NCMacId)
                {
                    RemoveModuleFromList(NCModule.MacId);
                    _NC = null;
                }
                if (NCModule == null && _stackIsUp)
                {
                    PWModuleInterface l_NC = AddModuleByMacId(((PWStackStatusResult)e.CommandResult).NCMacId);
                    l_NC.ModuleType = PWModuleType.NC;
                } 
                    else if (NCModule != null && !_stackIsUp)
                {
                    RemoveModuleFromList(NCModule.MacId);
                    _NC = null;
                }
            }
        }

        /// <summary>
        /// Requests to claim the PAN or go offline
        /// </summary>
        public UInt64 SendNCOwnershipRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWPublicNetworkInfo publicNetworkInfo, PWOwnershipKey key)
        {
            // Requires an open port and a non-null publicNetworkInfo; a null value is logged and
            // throws ArgumentNullException.
            ThrowCommandCheck(true, false);
            if (publicNetworkInfo == null)
            {
                LogMessage("PublicNetworkInfo is null", PWMessageType.IOException);
                throw new ArgumentNullException("publicNetworkInfo", "PublicNetworkInfo is null");
            }

            // AfterNcOwnershipRequest is combined ahead of the caller's handler, so the network
            // state is updated before the caller sees the result.
            resultHandler = new PWCommandResultHandler(AfterNcOwnershipRequest) + resultHandler;

            ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<INCOwnershipRequest>(this);
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            l_command.SetExtraParameters(publicNetworkInfo, key);
            l_command.RequestProtocol.Enqueue(this);
            return l_command.CommandHandle;
        }
        /// <summary>
        /// On success the stack counts as up only when the result used the Existing key and was
        /// Allowed. For example, an allowed request with another key leaves _stackIsUp false. When
        /// the stack came up and no NC entry exists, one is added from the result's NCMacId. An
        /// allowed result clears EswActivated on this module and on any NC entry.
        /// </summary>
        private void AfterNcOwnershipRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success && e.CommandResult != null)
            {
                PWOwnershipResult l_result = (PWOwnershipResult)e.CommandResult;
                _stackIsUp = l_result.UsedKey == PWOwnershipKey.Existing && l_result.Allowed;
                if (NCModule == null && _stackIsUp)
                {
                    PWModuleInterface l_NC = AddModuleByMacId(l_result.PublicNetworkInfo.NCMacId);
                    l_NC.ModuleType = PWModuleType.NC;
                }
                if (l_result.Allowed)
                {
                    this.EswActivated = false;
                    if (NCModule != null)
                    {
                        NCModule.EswActivated = false;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Requests current network settings.
        /// These are NOT the same as the NC:PanIdnand the End Device PAN ID 
        /// </summary>
        public UInt64 SendPublicNetworkInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            ThrowCommandCheck(true, false);
            // The info handler runs ahead of the caller's handler.
            resultHandler = new PWCommandResultHandler(AfterPublicNetworkInfoRequest) + resultHandler;
            ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<IPublicNetworkInfoRequest>(this);
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            l_command.RequestProtocol.Enqueue(this);
                return l_command.CommandHandle;
        }
        /// <summary>
        /// A result in WaitingResponse state marks the stack down and removes any NC entry. Other
        /// states leave both unchanged.
        /// </summary>
        protected void AfterPublicNetworkInfoRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.WaitingResponse)
            {
                _stackIsUp = false;
                if (NCModule != null)
                {
                    RemoveModuleFromList(NCModule.MacId);
                    _NC = null;
                }
            }
        }

        /// <summary>
        /// Removes the NC entry and clears the cache; does nothing when there is no entry.
        /// </summary>
        internal void RemoveNCModule()
        {
            if (NCModule != null)
            {
                RemoveModuleFromList(NCModule.MacId);
                _NC = null;
            }
        }

        /// <summary>
        /// Locate the PC / MC that is connected to the Network coordinator
        /// </summary>
        public UInt64 SystemLocateMCRequest(Object tag, PWCommandResultHandler resultHandler)
        {
            return SystemLocateMCRequest(tag, resultHandler, null);
        }

        /// <summary>
        /// Locate the PC / MC that is connected to the Network coordinator
        /// </summary>
        public UInt64 SystemLocateMCRequest(Object tag, PWCommandResultHandler resultHandler, String port)
        {
            // ThrowCommandCheck(false, false) checks nothing, so locating works with no port open.
            // An open port is released before the search starts.
            ThrowCommandCheck(false, false);
            if (IsPortOpen)
            {
                ReleaseCurrentPort();
            }
            // The caller's handler and tag travel inside a dictionary passed as the search tag,
            // because the search result comes back to AfterSystemLocateMCRequest rather than to
            // the caller.
            Dictionary<String, Object> l_tags = new Dictionary<string, object>();
            l_tags["resultHandler"] = resultHandler;
            l_tags["originalTag"] = tag;


            return PWNetworks.Instance.SystemLocateFreeMCsRequest(l_tags, AfterSystemLocateMCRequest, port);
        }

        public UInt64 SendSetBroadcastGroupRelayPositionRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt64 groupMac, Boolean relayOpen, PWPortMask ports)
        {
            // Unlike the other senders this calls no ThrowCommandCheck, so a closed port raises no
            // IOException here.
            ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<IBroadcastGroupSwitchRequest>(this);
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            l_command.SetExtraParameters(groupMac, relayOpen, ports);
            l_command.RequestProtocol.Enqueue(this);
            return l_command.CommandHandle;
        }

        /// <summary>
        /// Unpacks the caller's handler and tag. For a successful search it asks PWNetworks to add
        /// an interface for each found port whose stack status carries this network's MacId. The
        /// caller's handler is then called with handle 0 and the original tag. After a success, the
        /// error text is set when this instance still has no open port.
        /// </summary>
        private void AfterSystemLocateMCRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            String l_errorMessage = "";
            Dictionary<String, Object> l_tags = (Dictionary<String, Object>)e.Tag;
            PWCommandResultHandler l_resultHandler = l_tags["resultHandler"] as PWCommandResultHandler;
            Object l_originalTag = l_tags["originalTag"];
            if (e.CommandState == PWCommandState.Success)
            {
                if (e.CommandResult is PWLocateMCResult)
                {
                    IList<PWPort> l_resultPorts = ((PWLocateMCResult)e.CommandResult).Ports;

                    
                    foreach (PWPort l_port in l_resultPorts)
                    {
                        if (l_port.StackStatus != null && l_port.StackStatus.MCMacId == this.MacId)
                        {
                            PWNetworks.Instance.AddPWNetworkInterface(l_port, SendingMode);
                        }
                    }
                }
                if (!IsPortOpen) l_errorMessage = "Error locating port";
            }

            if (l_resultHandler != null)
            {
                try
                {
                    // An exception thrown by the caller's handler is logged through
                    // NetworkInterface and not passed on.
                    l_resultHandler(this, 0, new PWCommandResultEventArgs(l_originalTag, e.PartIndex, e.PartCount, e.Retries, e.CommandState, e.CommandResult, l_errorMessage));
                }
                catch (Exception ex)
                {
                    if (NetworkInterface != null) NetworkInterface.LogMessage("Delagate error: " + ex.Message, PWMessageType.HostException);
                }

            }
        }


     

        private delegate void SimpleMethodInvoker();

        /// <summary>
        /// Returns this instance for its own MAC, since Modules never holds it, then the listed
        /// module, or null. Reading Modules may trigger the one-time storage load.
        /// </summary>
        public PWModuleInterface GetModuleByMacId(UInt64 macToFind)
        {
            if (macToFind == MacId)
            {
                return this;
            }
            if (Modules.ContainsKey(macToFind))
            {
                return Modules[macToFind];
            }
            return null;

        }

        #endregion

        internal long LastPreparedImageSize { get; set; }

        public UInt64 SendEswImagePrepareRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, Stream imageStream)
        {
            // Checks the port, then that the stream exists and is readable. Failures are logged
            // and throw ArgumentNullException or UnauthorizedAccessException.
            ThrowCommandCheck(true, false);


            if (imageStream == null)
            {
                LogMessage("ImageStream is null", PWMessageType.IOException);
                throw new ArgumentNullException("imageStream", "ImageStream == null");
            }
            if (!imageStream.CanRead)
            {
                LogMessage("Can't read ImageStream", PWMessageType.IOException);
                throw new UnauthorizedAccessException("Can't Read ImageStream");
            }
            // ResidingImageTimestamp is cleared before the prepare request is queued.
            ResidingImageTimestamp = null;

            ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<IESWPrepareRequest>(this);
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            l_command.SetExtraParameters(imageStream);
            l_command.RequestProtocol.Enqueue(this);
            return l_command.CommandHandle;
        }

        /// <summary>
        /// Runs the base handling first. After a successful activation the stack is treated as down
        /// and the NC entry removed.
        /// </summary>
        protected override void AfterEswImageActivateRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            base.AfterEswImageActivateRequest(sender, commandHandle, e);
            if (e.CommandState == PWCommandState.Success)
            {
                _stackIsUp = false;
                RemoveNCModule();
            }
        }

        /// <summary>
        /// Sends a SetHandle request with correct values for communication version
        /// </summary>
        /// <param name="resultHandler"></param>
        public UInt64 SendSetCommunicationVersionRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWSimpleVersion targetCommunicationVersion)
        {
            ThrowCommandCheck(true, false);

            ISendableCommand l_command;
            // Major 1 selects the handles-off request and major 2 the handles-on request. Any
            // other major throws ArgumentException before anything is queued.
            if (targetCommunicationVersion.Major == 1)
            {
                l_command = PWCommandFactory.Instance.CreateSendableCommand<ISetHandlesOffRequest>(this);
                // Appended with +=, so AfterSendSetHandlesRequest runs after the caller's handler.
                // A null resultHandler simply becomes this single handler.
                resultHandler += AfterSendSetHandlesRequest;
               
            }
            else if (targetCommunicationVersion.Major == 2)
            {
                l_command = PWCommandFactory.Instance.CreateSendableCommand<ISetHandlesOnRequest>(this);
                resultHandler += AfterSendSetHandlesRequest;
            }
            else
            {
                throw new ArgumentException("unknown communicationversion");
            }
            l_command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            l_command.RequestProtocol.Enqueue(this);
            return l_command.CommandHandle;
        }

        private void AfterSendSetHandlesRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            // After success, error or timeout, a stack status request is sent at Immediately
            // priority through the real-time path, with the original sender as tag, to read the
            // versions back. Other states do nothing.
            if (e.CommandState == PWCommandState.Success ||
                    e.CommandState == PWCommandState.Error ||
                    e.CommandState == PWCommandState.Timeout)
            {
                // Can send but NC might be offline
                ISendableCommand l_command = PWCommandFactory.Instance.CreateSendableCommand<IStackStatusRequest>(this);
                l_command.RequestProtocol.SetDefaultParameters(Sender, this.AfterSwitchHandlesStackStatus, PWRequestPriority.Immediately);
                l_command.RequestProtocol.EnqueueRealTime(this);
            }
        }


        private void SetProtocolVersion(PWSimpleVersion pvNewVersion)
        {
            // Permanent switch: the new version is also stored as _baseVersion.
            this.SetProtocolVersion(pvNewVersion, true);
        }

        /// <summary>
        /// Changes the protocol version for all modules in the network with the ability not to change the basevalue (cq override in temporary)
        /// </summary>
        /// <param name="pvNewVersion"></param>
        /// <param name="pvSetBaseVersion">Set to false for temporary protocol</param>
        private void SetProtocolVersion(PWSimpleVersion pvNewVersion,bool pvSetBaseVersion)
        {
            // Pending requests for this network are cancelled before the queue is replaced.
            // Nothing more happens while _ReceiveBuffer is null, which is why Initialise creates
            // the buffer before it assigns BaseVersion.
            PWRequestQueueManager.CancelAll(this);
            if (_ReceiveBuffer == null) return;

            if (_RequestQueue != null)
            {
                _RequestQueue.Stop();
                _RequestQueue = null;
            }

            // Major 2 gets a V2 queue built with the current SendingMode; major 1 gets a V1 queue
            // without one. SendingMode must therefore be final before this runs.
            if (pvNewVersion.Major == 2)
            {
                _RequestQueue = new PWRequestQueueV2_0(this,SendingMode);
            }
            if (pvNewVersion.Major == 1)
            {
                _RequestQueue = new PWRequestQueueV1_0(this);
            }
            // The receive buffer keeps its thread but gets an implementation for the new version,
            // so the send queue and the receive parser follow the same version.
            _ReceiveBuffer.ReceiveBufferImlementation = PWReceiveBufferFactory.CreateReceiveBuffer(this, pvNewVersion);
            _RequestQueue.Start("Request Queue" + PortName);
            // When pvSetBaseVersion is false, the queue and parser change but BaseVersion keeps
            // reporting the old value.
            if (pvSetBaseVersion)
            {
                _baseVersion = pvNewVersion;
            }
           
        }

        public void SetSendingMode(PWSendingMode pvSendingMode)
        {
            // Parallel below base major 2 is refused with only a log message; no exception is
            // thrown.
            if (BaseVersion.Major < 2 && pvSendingMode == PWSendingMode.Parallel)
            {
                LogMessage("Parallel sending for base version < 2 not allowed", PWMessageType.IOMessage);
                return;
            }
            SendingMode = pvSendingMode;
            // Rebuilds the queue as version 2.0 with the new mode, without storing 2.0 as the base
            // version.
            SetProtocolVersion(new PWSimpleVersion(2, 0),false);
        }

        private delegate void SwitchBaseVersionDelegate(PWSimpleVersion pvVersion);
        /// <summary>
        /// A successful read-back applies the base and command group versions, and the BaseVersion
        /// setter rebuilds the queue only when the base version changes. On timeout or error it
        /// asks for a retry while e.Retries is below 5: Retries 0 to 4 retry, and at 5 it stops and
        /// logs a fatal message.
        /// </summary>
        private void AfterSwitchHandlesStackStatus(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                BaseVersion = ((PWStackStatusResult)e.CommandResult).MCVersion.BaseVersion;
                CommandGroupVersion = ((PWStackStatusResult)e.CommandResult).MCVersion.CommandVersion;
            }
            else if (e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Error)
            {
                if (e.Retries < 5)
                {
                    e.Retry = true;
                }
                else
                {
                    e.Retry = false;
                    LogMessage("Could not request stack status after switching handles. Restart API", PWMessageType.IOFatalException);
                }
            }
        }

        internal void LogMessage(String Message, PWMessageType Type)
        {
            // All messages go through the PWNetworks singleton with this network as source.
            PWNetworks.Instance.AddLogMessage(this, Message, Type);
        }
        #region command queue

        /// <summary>
        /// Static, so it tracks the in-flight commands of every network instance, keyed by command
        /// handle. The weak references don't keep the commands alive.
        /// </summary>
        private static Dictionary<ulong, WeakReference> _commandsOnline = new Dictionary<ulong, WeakReference>();
        private static object _commandOnlineLock = new object();

        /// <summary>
        /// Removes the tracking entry once a command reaches a final state, unless Retry is set, in
        /// which case the entry stays for the next attempt. Queued, Sending and WaitingResponse
        /// keep the entry.
        /// </summary>
        private void OnCommandstateChanged(object sender, UInt64 commandHandle, PWCommandResultEventArgs e)
        {
            switch (e.CommandState)
            {
                case PWCommandState.Sending:
                case PWCommandState.Queued:
                case PWCommandState.WaitingResponse:
                    break;
                case PWCommandState.ErrorQueuing:
                case PWCommandState.Success:
                case PWCommandState.Timeout:
                case PWCommandState.Error:
                case PWCommandState.Canceled:
                    if (!e.Retry)
                    {
                        lock (_commandOnlineLock)
                        {
                            _commandsOnline.Remove(commandHandle);

                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns fresh result args for a tracked command. Returns null when the handle is unknown
        /// or finished, or when its command has been collected.
        /// </summary>
        internal static PWCommandResultEventArgs GetRequestStatus(ulong pvCommandHandle)
        {
            lock(_commandOnlineLock) {
                if(_commandsOnline.ContainsKey(pvCommandHandle))
                {
                    ISendableCommand l_command = _commandsOnline[pvCommandHandle].Target as ISendableCommand;
                    if (l_command != null)
                    {
                        return l_command.GetNewResultEventArgs();
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Enqueues a request in the correct queue for the module and module protocol
        /// </summary>
        /// <param name="pvCommand"></param>    
        internal bool EnqueueRequest(ISendableCommand pvCommand)
        {
            // Returns false without a queue. Only an accepted command is tracked and gets
            // OnCommandstateChanged appended to its handler chain, so that runs after the handlers
            // already attached.
            if (_RequestQueue != null)
            {
                bool l_result = _RequestQueue.Enqueue(pvCommand);
                if (l_result)
                {
                    lock (_commandOnlineLock)
                    {
                        _commandsOnline[pvCommand.CommandHandle] = new WeakReference(pvCommand,false);
                    }
                    
                    pvCommand.RequestProtocol.HandlerDelegate += OnCommandstateChanged;
                }
                return l_result;

            }

            return false;
        }

        internal bool EnqueueRequestRealTime(ISendableCommand pvCommand)
        {
            
            // Real-time requests skip the tracking table and state handler used by EnqueueRequest.
            return _RequestQueue.EnqueueRealTime(pvCommand);
                    
        }



        /// <summary>
        /// Sends a command directly to the port of this node
        /// </summary>
        /// <param name="pvCommand"></param>
        internal void SendCommandToPort(ISendableCommand pvCommand)
        {
            // Sends are silently dropped while the port is closed; the same holds for both raw
            // overloads below.
            if (IsPortOpen) _SerialInterface.SendCommandToPort(pvCommand);
        }

        internal void SendRawDataToPort(Byte[] pvData)
        {
            if (IsPortOpen) _SerialInterface.SendRawDataToPort(pvData);
        }
        internal void SendRawDataToPort(Char[] pvData)
        {
            if (IsPortOpen) _SerialInterface.SendRawDataToPort(pvData);
        }

        internal void AddModule(PWModuleInterface pvModule)
        {
            // Ignores null and keeps the first module for a MAC. A later module with the same MAC
            // is discarded without a message.
            if (pvModule == null) return;
            if (!Modules.ContainsKey(pvModule.MacId))
            {
                Modules.Add(pvModule.MacId, pvModule);
                LogMessage("Added module to modulelist: " + PWHexEncoding.UInt64ToHexString(pvModule.MacId), PWMessageType.IOMessage);
            }
        }

       

        public PWModuleInterface AddModuleByMacId(ulong pvMacId)
        {
            // Get-or-create: returns the existing module, or this instance for its own MAC, and
            // only creates and lists a new one when there is none.
            PWModuleInterface l_node = GetModuleByMacId(pvMacId);
            if (l_node == null)
            {
                l_node = PWModuleInterface.CreateModuleInstance(this, pvMacId);
                AddModule(l_node);
            }
            return l_node;
        }

        /// <summary>
        /// Ping requests are not supported by the MC
        /// </summary>
        public override UInt64 SendPingRequest(Object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            throw new NotSupportedException("This command is not supported by the MC");
            
        }
         #endregion request and command members	

        #region saving data

        internal override void SaveData()
        {
            // Throws ArgumentNullException after logging when no storage is set.
            if (PWNetworks.Instance.Storage == null)
            {
                String l_message = "Storage handler is null";
                LogMessage(l_message, PWMessageType.HostDataException);
                throw new ArgumentNullException(l_message);
            }
            PWNetworkData l_data = new PWNetworkData();
            l_data.MacId = this.MacId;
            l_data.BaseVersion = BaseVersion;
            l_data.SendingMode = SendingMode;
            SaveModuleData(l_data);
            // Saves the network record first, then every module in ModuleList except this one,
            // which ModuleList includes and which would otherwise call SaveData on itself again.
            PWNetworks.Instance.Storage.SaveNetwork(l_data);
            //save all nodes
            IList<PWModuleInterface> l_modules = ModuleList;
            foreach (PWModuleInterface l_node in l_modules)
            {
                if (l_node != this) l_node.SaveData();
            }


        }

        #endregion

        #region properties


        #region PWModule specialization

        /// <summary>
        /// returns a list of childnodes
        /// </summary>
        public ICollection<PWModuleInterface> Nodes
        {
            get
            {
                // Live view of the dictionary values, without this instance; it changes as modules
                // are added or removed.
                return Modules.Values;
            }
        }

        public void RemoveModuleFromList(UInt64 pvMac)
        {
            // Removes only the dictionary entry. Callers that remove the NC entry also reset _NC,
            // otherwise NCModule would keep returning the removed module.
            if (Modules.ContainsKey(pvMac))
            {
                Modules.Remove(pvMac);
                LogMessage("Removed module from modulelist: " + PWHexEncoding.UInt64ToHexString(pvMac), PWMessageType.IOMessage);
            }
        }


        #endregion

        #region Port properties

        /// <summary>
        /// Is the port opened
        /// </summary>
        public Boolean IsPortOpen
        {
            // False both with no interface and with a closed one.
            get { return _SerialInterface != null && _SerialInterface.IsOpen(); }
        }


        #endregion
        #endregion

        #region protocol checks (internal)

        /// <summary>
        /// Commands for a power module go out through the stick, so the port must be open.
        /// </summary>
        internal void ThrowCommandCheck(Boolean isPowerModule)
        {
            // Checks only the port.
            ThrowCommandCheck(isPowerModule, false);
        }

        internal void ThrowCommandCheck(Boolean pvCheckCommunication, Boolean pvCheckNCknown)
        {
            // The port check comes first. A closed port is logged and throws IOException when
            // pvCheckCommunication is set. A missing NC entry does the same when pvCheckNCknown is
            // set.
            if (pvCheckCommunication)
            {
                if (!IsPortOpen)
                {
                    LogMessage("Port is closed, use locate MC first", PWMessageType.IOException);

                    throw new System.IO.IOException("Port is closed, use locate MC first");
                }
            }
            if (pvCheckNCknown)
            {
                if (NCModule == null)
                {
                    LogMessage("NC needed, locate NC first", PWMessageType.IOException);

                    throw new System.IO.IOException("NC needed, locate NC first");
                }
            }

        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the request queue and the receive thread, then unhooks, closes and disposes the
        /// serial interface under _lock. It clears every event's handlers, including the forwarders
        /// added in Initialise, and disposes each listed module except this one. The module
        /// dictionary itself is kept.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {

                    // Dispose managed resources.
                    if (_RequestQueue != null)
                    {
                        _RequestQueue.Stop();
                        _RequestQueue = null;
                    }
                    if (_ReceiveBuffer != null) 
                    {
                        _ReceiveBuffer.ClearEventHandler();
                        _ReceiveBuffer.Stop();
                        _ReceiveBuffer = null;
                    }

                    lock (_lock)
                    {
                        if (_SerialInterface != null)
                        {
                            _SerialInterface.OnCommandDataReceived -= _Serialnterface_OnCommandDataReceived;
                            _SerialInterface.OnRawDataReceived -= _Serialnterface_OnRawDataReceived;
                            _SerialInterface.Close();
                            _SerialInterface.Dispose();
                            _SerialInterface = null;
                        }

                    }

                    // Removing all AnnounceAwake handlers also removes OnAnnounceAwake, so modules
                    // stop receiving forwarded announce events after disposal; the same holds for
                    // the report events below.
                    if (AnnounceAwake != null)
                    {
                        Delegate[] l_delegates = AnnounceAwake.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWAnnounceAwakeEventArgs> l_event =
                                (EventHandler<PWAnnounceAwakeEventArgs>)l_del;
                            if (l_event != null)
                            {
                                AnnounceAwake -= l_event;
                            }
                        }
                        AnnounceAwake = null;
                    }

                    if (EnOceanReportId != null)
                    {
                        Delegate[] l_delegates = EnOceanReportId.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWEnOceanReportIdEventArgs> l_event =
                                (EventHandler<PWEnOceanReportIdEventArgs>)l_del;
                            if (l_event != null)
                            {
                                EnOceanReportId -= l_event;
                            }
                        }
                        EnOceanReportId = null;
                    }
                    if (BroadcastGroupRelayPosition != null)
                    {
                        Delegate[] l_delegates = BroadcastGroupRelayPosition.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWBroadcastGroupSwitchEventArgs> l_event =
                                (EventHandler<PWBroadcastGroupSwitchEventArgs>)l_del;
                            if (l_event != null)
                            {
                                BroadcastGroupRelayPosition -= l_event;
                            }
                        }
                        BroadcastGroupRelayPosition = null;
                    }
                    if (SenseReport != null)
                    {
                        Delegate[] l_delegates = SenseReport.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWSenseReportEventArgs> l_event =
                                (EventHandler<PWSenseReportEventArgs>)l_del;
                            if (l_event != null)
                            {
                                SenseReport -= l_event;
                            }
                        }
                        SenseReport = null;
                    }
                    if (CelsiusReport != null)
                    {
                        Delegate[] l_delegates = CelsiusReport.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWCelsiusReportEventArgs> l_event =
                                (EventHandler<PWCelsiusReportEventArgs>)l_del;
                            if (l_event != null)
                            {
                                CelsiusReport -= l_event;
                            }
                        }
                        CelsiusReport = null;
                    }
                    if (MSPBootloadStatusReport != null)
                    {
                        Delegate[] l_delegates = MSPBootloadStatusReport.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWMSPBootloadEventArgs> l_event =
                                (EventHandler<PWMSPBootloadEventArgs>)l_del;
                            if (l_event != null)
                            {
                                MSPBootloadStatusReport -= l_event;
                            }
                        }
                        MSPBootloadStatusReport = null;
                    }
                    if (StarStackStatusReport != null)
                    {
                        Delegate[] l_delegates = StarStackStatusReport.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWStarStackStatusReportEventArgs> l_event =
                                (EventHandler<PWStarStackStatusReportEventArgs>)l_del;
                            if (l_event != null)
                            {
                                StarStackStatusReport -= l_event;
                            }
                        }
                        StarStackStatusReport = null;
                    }
                    if (OnCommandReceived != null)
                    {
                        Delegate[] l_delegates = OnCommandReceived.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<CommandReceivedEventArgs> l_event =
                                (EventHandler<CommandReceivedEventArgs>)l_del;
                            if (l_event != null)
                            {
                                OnCommandReceived -= l_event;
                            }
                        }
                        OnCommandReceived = null;
                    }
                    if (OnRawDataReceived != null)
                    {
                        Delegate[] l_delegates = OnRawDataReceived.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<RawDataReceivedEventArgs> l_event =
                                (EventHandler<RawDataReceivedEventArgs>)l_del;
                            if (l_event != null)
                            {
                                OnRawDataReceived -= l_event;
                            }
                        }
                        OnRawDataReceived = null;
                    }
                    if (RequestJoinPermission != null)
                    {
                        Delegate[] l_delegates = RequestJoinPermission.GetInvocationList();
                        foreach (Delegate l_del in l_delegates)
                        {
                            EventHandler<PWRequestJoinPermissionEventArgs> l_event =
                                (EventHandler<PWRequestJoinPermissionEventArgs>)l_del;
                            if (l_event != null)
                            {
                                RequestJoinPermission -= l_event;
                            }
                        }
                        RequestJoinPermission = null;
                    }
                    // Reads the field rather than the Modules property, so disposing never
                    // triggers the storage load.
                    if (_modules != null)
                    {
                        foreach (PWModuleInterface m in _modules.Values)
                        {
                            if (m != this)
                            {
                                m.Dispose();
                            }
                        }
                        
                    }
                    _NC = null;
                }
        }


        #endregion

        internal event EventHandler<CommandReceivedEventArgs> OnCommandReceived;
        internal event EventHandler<RawDataReceivedEventArgs> OnRawDataReceived;
        public event EventHandler<PWRequestJoinPermissionEventArgs> RequestJoinPermission;

        public object EventLock
        {
            get { return _eventLock; }
        }

        #region stack settings

      
        
        /// <summary>
        /// Returns the settings object for a module type, creating and storing a new one when it is
        /// absent or null. Repeated calls for the same type return the same object.
        /// </summary>
        public PWModuleSettings Settings(PWModuleType pvModuleType)
        {
            if (_settings == null)
            {
                return null; // Abstract node..
            }
            else
            {
                // Commands sent in parallel ask for settings from several threads at once.
                lock (_settings)
                {
                    if (!_settings.ContainsKey(pvModuleType) || _settings[pvModuleType] == null)
                    {
                        _settings[pvModuleType] = new PWModuleSettings(pvModuleType);
                    }
                    return _settings[pvModuleType];
                }
            }
            
            
        }
        
        #endregion

        #region ModuleList(internal)

        /// <summary>
        /// Indexer over GetModuleByMacId, so it also returns this instance for its own MAC and null
        /// for unknown ones.
        /// </summary>
        public PWModuleInterface this[ulong macId]
        {
            get
            {
                return GetModuleByMacId(macId);
            }
        }

        /// <summary>
        /// returns a ReadOnlyCollection of nodes
        /// </summary>
        internal Dictionary<UInt64, PWModuleInterface> Modules
        {
            // Loads the module list once. The dictionary is created first, then filled from
            // storage only when storage exists and MacId is neither 0 nor UInt64.MaxValue.
            // AddModule reads this property again while the lock is held. The lock is reentrant
            // and _modules is already set, so that read returns the same dictionary.
            get
            {
                lock (_LoadlockObject)
                {
                    if (_modules == null)
                    {
                        _modules = new Dictionary<ulong, PWModuleInterface>();
                        if (PWNetworks.Instance.Storage != null && MacId != 0 && MacId != UInt64.MaxValue)
                        {
                            try
                            {
                                IList<PWModuleData> l_nodes = PWNetworks.Instance.Storage.GetModulesByNetwork(MacId);
                                foreach (PWModuleData l_data in l_nodes)
                                {
                                    PWModuleInterface l_module = PWModuleInterface.CreateModuleInstance(this, l_data);
                                    AddModule(l_module);
                                }
                            }
                            catch (ArgumentNullException ai)
                            {
                                // A load error empties the dictionary and logs. Because _modules
                                // stays non-null, no reload is tried later; one bad record leaves
                                // none of the stored modules loaded.
                                _modules.Clear();
                                LogMessage("Unable to add item to the dictionary, key is null\r\n" + ai.Message, PWMessageType.HostDataException);
                            }
                            catch (ArgumentException ai)
                            {
                                _modules.Clear();
                                LogMessage("Unable to add item to the dictionary, element with same key already exists\r\n" + ai.Message, PWMessageType.HostDataException);
                            }
                            catch (Exception ai)
                            {
                                _modules.Clear();
                                LogMessage("Error loading modules for: " + PWHexEncoding.UInt64ToHexString(MacId) + " " + ai.Message, PWMessageType.HostDataException);
                            }
                        }
                    }
                }
                return _modules;
            }
        }
        #endregion

        #region network module
        /// <summary>
        /// Returns true if stack is activated
        /// </summary>
        public bool StackIsUp
        {
            get { return _stackIsUp; }
        }



        /// <summary>
        /// Gets the NC Module
        /// </summary>
        public PWModuleInterface NCModule
        {
            // Returns the cached NC entry, or scans Modules for the first module typed NC, caches
            // it and returns it; null if there is none. A module retyped later isn't noticed while
            // the cache is set.
            get
            {
                if (_NC == null)
                {
                    foreach (PWModuleInterface l_module in Modules.Values)
                    {
                        if (l_module.ModuleType == PWModuleType.NC)
                        {
                            _NC = l_module;
                            return l_module;
                        }
                    }
                    return null;
                }
                else
                {
                    return _NC;
                }

            }
        }
        #endregion


        #region ProtocolVersion
        /// <summary>
        /// Gets a list of all modules in this network
        /// </summary>
        public IList<PWModuleInterface> ModuleList
        {
            // Snapshot of the children with this instance added last. Nodes and ModuleCount
            // exclude it.
            get
            {
                List<PWModuleInterface> l_list = new List<PWModuleInterface>();
                l_list.AddRange(this.Modules.Values);
                l_list.Add(this);
                return l_list;
            }
        }

        /// <summary>
        /// Gets the count of modules this network module has
        /// </summary>
        public int ModuleCount
        {
            get
            {
                // Counts children only. For example, two listed modules give 2 while ModuleList
                // has 3 entries.
                return this.Modules.Values.Count;
            }
        }

        
        /// <summary>
        /// Gets the Basemajor version source mc, if stack is online
        /// else the last known baseverion is used. 
        /// If no stack status request has been done after creation 
        /// this will be the base firmware version.
        /// If not set returns new version with base 1.0
        /// </summary>
        public PWSimpleVersion BaseVersion
        {
            get 
            {
                // A new 1.0 version is returned while none is stored, so callers never see null.
                if (_baseVersion == null)
                {
                    return new PWSimpleVersion(1, 0);
                }
                else
                {
                    return _baseVersion;
                }


            }
            // Any value that compares unequal to the stored one forces SendingMode to Serial for
            // majors below 2, rebuilds the queue and logs before and after. Example: 2.0 to 1.0
            // while Parallel gives Serial and a V1 queue.
            internal set
            {
                if (_baseVersion != value)
                {
                    PWSimpleVersion l_oldVersion = _baseVersion;
                    _baseVersion = value;
                    if (BaseVersion.Major < 2) SendingMode = PWSendingMode.Serial;
                    LogMessage(String.Format("Switching from {0} to {1}", l_oldVersion, value), PWMessageType.IOMessage);

                    SetProtocolVersion(value);

                    LogMessage(String.Format("Switching from {0} to {1} done", l_oldVersion, value), PWMessageType.IOMessage);
                }
            }
        }


       

        #endregion

        public bool AutoAllowKnownModulesToJoin
        {
            get { return _autoAllowKnownModulesToJoin; }
            set { _autoAllowKnownModulesToJoin = value; }
        }

        #region port communication

        internal void SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode pvMode)
        {
            // Requires _SerialInterface to be set.
            _SerialInterface.CommunicationMode = pvMode;
        }

        #endregion

        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;
        public event EventHandler<PWModuleJoinedNetworkEventArgs> ModuleJoinedNetwork;
        /// <summary>
        /// Subscribed in Initialise; passes each announce on to the module carried in the args.
        /// </summary>
        private void OnAnnounceAwake(object sender,PWAnnounceAwakeEventArgs e)
        {
            
            e.Module.RaiseAnnounceAwake(e);
        }

        public event EventHandler<PWEnOceanReportIdEventArgs> EnOceanReportId;
        private void OnEnOceanReportId(object sender, PWEnOceanReportIdEventArgs e)
        {
            e.Module.RaiseEnOceanReportId(e);
        }
        public event EventHandler<PWEnOceanReceiveRawDataEventArgs> EnOceanReceiveRawData;
        private void OnEnOceanReceiveRawData(object sender, PWEnOceanReceiveRawDataEventArgs e)
        {
            e.Module.RaiseEnOceanReceiveRawData(e);
        }

        public event EventHandler<PWBroadcastGroupSwitchEventArgs> BroadcastGroupRelayPosition;

        public event EventHandler<PWSenseReportEventArgs> SenseReport;

        public event EventHandler<PWCelsiusReportEventArgs> CelsiusReport;
        public event EventHandler<PWMSPBootloadEventArgs> MSPBootloadStatusReport;
        public event EventHandler<PWStarStackStatusReportEventArgs> StarStackStatusReport;

        public PWSendingMode SendingMode
        {
            get { return _SendingMode; }
            // Set only inside this class: by the constructors, by SetSendingMode and by the
            // BaseVersion setter's switch to Serial.
            private set { _SendingMode = value; }
        }
        internal Results.PWStackStatusResult StackStatus { get;  set; }

        /// <summary>
        /// Blocks the caller for about two seconds. It switches the port to raw mode, writes a
        /// fixed byte sequence and waits one second. Then it returns to default mode, queues a
        /// stack status request at Immediately priority and waits another second. It requires a
        /// serial interface, since SetCommunicationMode uses it.
        /// </summary>
        public void ClearStickModus()
        {
            this.SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Raw);
            this.SendRawDataToPort(new byte[] { 0x04, 0x04, 0x00, 0x00, 0x17, 0x17, 0x00, 0x00, 0x18, 0x18, 0x00, 0x00, 0x04, 0x04, 0x00, 0x00, 0x17, 0x17, 0x00, 0x00, 0x18, 0x18, 0x00, 0x00 });
            Thread.Sleep(1000);
            this.SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Default);
            this.SendStackStatusRequest(null, null, PWRequestPriority.Immediately);
            Thread.Sleep(1000);
        }
    }
}
