/*
 * Connects the network layer (the PWNetworks singleton and its per-port interfaces) to the stored
 * data model of networks, modules, triggers and appliances. Init wires the static handlers here to
 * network events. Awake announcements, group broadcasts, sense reports and EnOcean frames then
 * update module records, store log entries and queue ApiCommands, whose completions come back
 * through the command handlers in this class. Other methods stop and close networks, read the NC
 * node table, admit, move and remove modules, switch protocols and manage EnOcean tables. State
 * shared between these calls includes the interface-to-network cache, the module interface
 * dictionary, the aborted-network queue and the pending sleep-behaviour list, and only some of it
 * is locked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.DataTypes;
using Valnelix.Core.Commands;
using Valnelix.Core.Threads;
using Valnelix.IO.Utilities;
using Valnelix.IO.Remote;
using Valnelix.Util;
using Valnelix.ExternalDevices;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes.Sense;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Results;
using Valnelix.Utils;
using System.Xml;
using Valnelix.ExternalDevices.Helpers;

namespace Valnelix.Core
{
    internal static class PWIO
    {
        #region event forwarding

        /// <summary>
        /// Join handlers return whether a node may join. With several subscribers, the multicast
        /// call yields only the last handler's result. ionetw_OnRequestJoinPermission treats having
        /// no subscriber as a refusal.
        /// </summary>
        internal delegate bool ModuleJoinRequestHandler(PWNetwork netw, PWModule mod);
        private static ModuleJoinRequestHandler _OnModuleJoinRequest;
        internal static event ModuleJoinRequestHandler onModuleJoinRequest
        {
            add { _OnModuleJoinRequest += value; }
            remove { _OnModuleJoinRequest -= value; }
        }

        /// <summary>
        /// Raised after a module's state changes: for each module when a network is stopped, when a
        /// module is processed on join, and from UpdateModule.
        /// </summary>
        internal delegate void ModuleInfoUpdateHandler(PWModule mod);
        private static ModuleInfoUpdateHandler _OnModuleInfoUpdate;
        internal static event ModuleInfoUpdateHandler onModuleInfoUpdate
        {
            add { _OnModuleInfoUpdate += value; }
            remove { _OnModuleInfoUpdate -= value; }
        }

        internal delegate void ApplianceInfoUpdateHandler(PWAppliance appl);
        private static ApplianceInfoUpdateHandler _OnApplianceInfoUpdate;
        internal static event ApplianceInfoUpdateHandler onApplianceInfoUpdate
        {
            add { _OnApplianceInfoUpdate += value; }
            remove { _OnApplianceInfoUpdate -= value; }
        }

        /// <summary>
        /// Raised from IONetw_AnnounceAwake once a known SED passes the duplicate-wake and
        /// busy-network checks, before any maintenance command is queued for it.
        /// </summary>
        internal delegate void SEDAwakeHandler(PWModule mod, PWWakeupReason reason);
        private static SEDAwakeHandler _OnSEDAwake;
        internal static event SEDAwakeHandler onSEDAwake
        {
            add { _OnSEDAwake += value; }
            remove { _OnSEDAwake -= value; }
        }

        #endregion

        internal static int _updatedModuleLogEntries = 0;

        private static Dictionary<ulong, DateTime> _queuedTimes = new Dictionary<ulong, DateTime>();
        private static Dictionary<ulong, DateTime> _startTimes = new Dictionary<ulong, DateTime>();
        private static Dictionary<ulong, double> _responseTimes = new Dictionary<ulong, double>();

        private static List<StretchInfo> _stretchErrors = new List<StretchInfo>();
        /// <summary>
        /// Cutoff for scan firmware: modules whose FirmwareVersion is older map their sensitivity
        /// setting to the Old_* modes in GetScanSensitivityMode.
        /// </summary>
        private static DateTime _oldScanFirmwareDate = new DateTime(2011, 2, 28);
        /// <summary>
        /// SEDs with a SET_SLEEP_BEHAVIOR request outstanding, guarded by a lock on the list
        /// itself. Modules are added in SetSleepBehaviour and removed on wake-up or when
        /// SetSleepHandler sees success.
        /// </summary>
        private static List<PWModule> _setSleepBehaviourList = new List<PWModule>();

        #region dbwrite

        /// <summary>
        /// Writes to the trace listeners only in diagnostic mode, with the current time in the
        /// category, and swallows any failure so logging never interrupts the caller.
        /// </summary>
        public static void dbgWrite(string message)
        {
            try
            {
                if (message == null) return;
                if (PWSettings.DiagMode == true)
                    Trace.WriteLine(message, "#" + DateTime.Now.ToLongTimeString() + ": PWIO");
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Formats with String.Format before writing. A format string with more placeholders than
        /// arguments throws FormatException, which is caught, so that message is dropped.
        /// </summary>
        public static void dbgWrite(string message, params object[] list)
        {
            try
            {
                if (message == null) return;
                if (PWSettings.DiagMode == true)
                {
                    string timestr = DateTime.Now.ToLongTimeString();
                    string msg = String.Format(message, list);
                    Trace.WriteLine(msg, "#" + timestr + ": PWIO");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True when any of the given bits is set in the window trace flags, so a combination of
        /// flags matches as soon as one of them is enabled.
        /// </summary>
        private static bool IsTracing(PWSettings.TraceFlags flags)
        {
            return (PWSettings.TraceToWindowFlags & flags) != 0;
        }

        /// <summary>
        /// Returns the appliance name when the module has an appliance (ApplianceId above zero),
        /// otherwise its room name. Used to label trace lines.
        /// </summary>
        private static string ModuleLabel(PWModule mod)
        {
            return mod.ApplianceId > 0 ? mod.Appliance.Name : mod.RoomName;
        }

        /// <summary>
        /// Appends one line per SED event to a file named
        /// trace_SED_&lt;network&gt;_&lt;module&gt;.log in the tracing folder. The path is built on
        /// first use and cached on the module. Callers put the line ending in the format, and I/O
        /// errors are ignored.
        /// </summary>
        private static void TraceSED(PWModule mod, string format, params object[] args)
        {
            if (!PWSettings.TraceSEDs) return;
            try
            {
                if (mod.SEDTraceFile == null)
                    mod.SEDTraceFile = String.Format("{0}\\trace_SED_{1}_{2}.log", PWSettings.TracingFolder, mod.Network.Name, mod.Name);
                File.AppendAllText(mod.SEDTraceFile, String.Format(format, args));
            }
            catch (Exception) { }
        }

        #endregion

        private static List<PWPublicNetworkInfo> _publicNetworks = new List<PWPublicNetworkInfo>();

        private static List<PWNetworkInterface> _abortedNetworks = new List<PWNetworkInterface>();

        /// <summary>
        /// A fatal error only queues the interface as aborted. The actual close happens later, when
        /// CheckClosedNetworks runs.
        /// </summary>
        private static void PWNetworkInterface_OnError(object sender, PWErrorEventArgs e)
        {
            try
            {
                PWNetwork netw = GetNetwork(e.Network);
                PWIO.dbgWrite("Fatal network error on network'{0}': {1}", netw.Name, e.Exception.Message);
                AddAbortedNetwork(e.Network);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles every log message from the network layer. PWCore.DoActivity is called first for
        /// every message. Errors and warnings go to trace or the core log, while fatal and aborted
        /// messages queue the interface for closing. Raw frames in and out are formatted for the
        /// trace window, the diagnostics output and a per-port file, but only when multiple
        /// networks are enabled and some port tracing is on.
        /// </summary>
        private static void Instance_OnLogMessage(object sender, PWLogMessageEventArgs e)
        {
            PWCore.DoActivity();
            PWNetworkInterface iofm = sender as PWNetworkInterface;
            if (iofm == null) return;
            try
            {
                switch (e.MessageType)
                {
                    case PWMessageType.IOException:
                        // always write these messages to the voor PWLibrary
                        Trace.WriteLine(String.Format("{1}: {0}", e.Message, e.MessageType));
                        return;
                    case PWMessageType.IOWarning:
                    case PWMessageType.IOMessage:
                    case PWMessageType.HostException:
                        // always write these messages to the calling app
                        PWCore.dbgWrite(String.Format("{1}: {0}", e.Message, e.MessageType));
                        break;
                    // These types return before the raw-data section, so the message is only
                    // logged and the interface is queued for CheckClosedNetworks.
                    case PWMessageType.IOFatalException:
                    case PWMessageType.IOAborted:
                        // the connection is lost: close this network
                        PWCore.dbgWrite(String.Format("{1}: {0}", e.Message, e.MessageType));
                        PWIO.AddAbortedNetwork(iofm);
                        return;
                }

                // Inside this block only DebugRawDataOut and DebugRawDataIn continue. Any other
                // message type returns at the default case of the direction switch.
                if (PWApplication.F_MultipleNetworks)
                {
                    if (PWSettings.TracePorts || PWSettings.DiagMode || (PWSettings.TraceToWindowFlags & (PWSettings.TraceFlags.Valnelix)) != 0)
                    {
                        string dir = " ??? ";
                        switch (e.MessageType)
                        {
                            case PWMessageType.DebugRawDataOut:
                                dir = " --> ";
                                break;
                            case PWMessageType.DebugRawDataIn:
                                dir = " <-- ";
                                break;
                            default:
                                return;
                        }
                        if ((PWSettings.TraceToWindowFlags & (PWSettings.TraceFlags.Valnelix)) != 0)
                        {
                            Tracing.Trace(iofm.PortName, dir, e.Message);
                        }
                        if (!PWSettings.TracePorts && !PWSettings.DiagMode) return;
                        // End-of-text and enquiry control characters are shown as dots, and
                        // carriage returns are dropped, so a frame splits on newlines only. For
                        // example, "A\r\nB\n\n" yields A, B and two empty strings. A is stamped
                        // with the time and direction, B is indented under it, and the empty lines
                        // are skipped.
                        string[] lines = e.Message.Replace('\x0003', '.').Replace('\x0005', '.').Replace("\r", "").Split('\n');
                        if (lines.Length == 0) return;
                        StringBuilder sb = new StringBuilder(lines.Length);
                        sb.AppendFormat("{0}{1}{2}\n", DateTime.Now.ToLongTimeString(), dir, lines[0]);
                        for (int idx = 1; idx < lines.Length; idx++)
                        {
                            if (lines[idx].Trim().Length > 0)
                                sb.AppendFormat("        {0}{1}\n", dir, lines[idx]);
                        }
                        string msg = sb.ToString();
                        if (PWSettings.DiagMode) Trace.Write(msg);

                        PWNetwork netw = GetNetwork(iofm);
                        // Frames from an interface with no stored network still reach the trace
                        // window and diagnostics, but are not written to a port file.
                        if (netw.Id == 0) return;
                        // Write all port stuff to the tracelog
                        if (netw.PortTraceFile == null)
                            netw.PortTraceFile = String.Format("{0}\\port_{1}.log", PWSettings.TracingFolder, netw.Name);
                        // Locks on the path string cached on the network, so writers for the same
                        // network serialise as long as they use that same string instance.
                        lock (netw.PortTraceFile)
                            File.AppendAllText(netw.PortTraceFile, msg);
                    }
                }
            }
            catch (Exception) { }
        }

        #region properties

        /// <summary>
        /// Counts the interfaces in OpenNetworkInterfaces without taking the list lock.
        /// </summary>
        internal static int PortCount { get { return OpenNetworkInterfaces.Count; } }

        /// <summary>
        /// Searches linearly under the list lock and returns the first interface whose port name
        /// matches exactly, or null.
        /// </summary>
        internal static PWNetworkInterface GetByPortName(string portname)
        {
            lock (OpenNetworkInterfaces)
            {
                foreach (PWNetworkInterface ion in OpenNetworkInterfaces)
                    if (ion.PortName == portname) return ion;
            }
            return null;
        }

        public static bool AutoCreateNetwork
        {
            get { return _autoCreateNetwork; }
            set { _autoCreateNetwork = value; }
        }

        private static bool _autoCreateNetwork = false;

        /// <summary>
        /// Per-network lists of SEDs awaiting service. They are managed by AddWaitingSED,
        /// RemoveWaitingSED and the two getters below, without locking.
        /// </summary>
        internal static Dictionary<Valnelix.Dal.PWNetwork, List<PWModule>> _waitingSEDs = new Dictionary<PWNetwork, List<PWModule>>();

        #endregion

        #region init/close

        /// <summary>
        /// Turns on raw-data reporting in the network layer and subscribes Instance_OnLogMessage,
        /// which is where those raw frames are traced.
        /// </summary>
        internal static void SetDebug()
        {
            GlobalSettings.WriteRawDataToDebug = true;
            PWNetworks.Instance.LogMessage += new EventHandler<PWLogMessageEventArgs>(Instance_OnLogMessage);
        }

        /// <summary>
        /// Gives the network layer a HalStorage instance. Init calls this only when storage is
        /// requested.
        /// </summary>
        internal static void SetStorage()
        {
            PWNetworks.Instance.Storage = new HalStorage();
        }

        internal static void SetStats()
        {
        }

        /// <summary>
        /// Must run before network traffic is handled, because it subscribes the static handlers of
        /// this class to the PWNetworks singleton. Calling it twice subscribes every handler twice,
        /// so each event would then be processed twice.
        /// </summary>
        internal static void Init(bool storage)
        {
            SetDebug();
            if (storage) SetStorage();
            SetStats();

            PWNetworks.Instance.AnnounceAwake += new EventHandler<PWAnnounceAwakeEventArgs>(IONetw_AnnounceAwake);

            PWNetworks.Instance.BroadcastGroupRelayPosition += new EventHandler<PWBroadcastGroupSwitchEventArgs>(IONetw_BroadcastGroupRelayPosition);
            PWNetworks.Instance.SenseReport += new EventHandler<PWSenseReportEventArgs>(IONetw_SenseReport);
            PWNetworks.Instance.EnOceanReceiveRawData += new EventHandler<PWEnOceanReceiveRawDataEventArgs>(Instance_EnOceanReceiveRawData);
            PWNetworks.Instance.EnOceanReportId += new EventHandler<PWEnOceanReportIdEventArgs>(Instance_EnOceanReportId);
            Valnelix.IO.Communication.PWSerialPortFactory.Register("ssh://", typeof(Valnelix.IO.Remote.PWSerialSSHInterface));
            Valnelix.IO.Communication.PWSerialPortFactory.Register("newssh://", typeof(Valnelix.IO.Remote.PWSerialRebexSSHInterface));
        }

        #endregion

        #region EnOcean events

        /// <summary>
        /// Handles a ZE module reporting an EnOcean id. The id is turned into hex text and resolved
        /// to a child module record. An unknown id gets a new record named after its own address
        /// and typed as generic EnOcean. The record is stored with a fresh LastSeenDate and passed
        /// to PWCore together with the parent.
        /// </summary>
        private static void Instance_EnOceanReportId(object sender, PWEnOceanReportIdEventArgs e)
        {
            PWModule mod = GetModule(e.Module.Module);
            mod.LastSeenDate = DateTime.Now;
            string id = PWBin.UInt32ToHexString(e.Id);
            if (IsTracing(PWSettings.TraceFlags.Enocean))
                Tracing.Trace("ZE_" + mod.Name, "RPRT", id);
            PWModule enmod = PWModule.GetByAddress("EN" + id);
            // Lookup order: first "EN"+id, then the parent-scoped form, which is the parent MAC
            // from index 12, then "EN", then the id. The code treats Id 0 as not found.
            if (enmod.Id == 0) enmod = PWModule.GetByAddress(mod.MACAddress.Substring(12) + "EN" + id);
            // Id 0 or below means no stored record yet, so defaults are filled in before storing.
            if (enmod.Id <= 0)
            {
                enmod.Name = enmod.MACAddress;
                enmod.Type = PWModule.TYPE_ENOCEAN;
                enmod.FirstSeenDate = DateTime.Now;
            }
            enmod.LastSeenDate = DateTime.Now;
            enmod.Store();
            PWCore.CallEnOceanReportId(mod, enmod);
        }

        /// <summary>
        /// Decodes one raw EnOcean telegram given as hex text and updates the matching child
        /// module. It returns that module, or null when the frame is shorter than 16 characters, or
        /// a record with Id 0 when the sender is unknown. The first 8 characters are skipped to get
        /// the payload, and the payload's first byte selects the telegram type. Unknown senders are
        /// only traced.
        /// </summary>
        internal static PWModule processEnOceanFrame(PWModule mod, string rawdata)
        {
            PWModule enmod = null;
            if (rawdata.Length >= 16)
            {
                // The sender id is the 8 characters of rawdata starting at the payload length
                // minus 16. For a 40-character frame the payload is 32 long, so the id is rawdata
                // characters 16 to 23.
                string data = rawdata.Substring(8);
                int idpos = data.Length - 16;
                string id = rawdata.Substring(idpos, 8);
                enmod = PWModule.GetByAddress("EN" + id);
                if (enmod.Id == 0) enmod = PWModule.GetByAddress(mod.MACAddress.Substring(12) + "EN" + id);
                // Only known senders are decoded. Nothing is created here for an unknown id.
                if (enmod.Id > 0)
                {
                    if (IsTracing(PWSettings.TraceFlags.Enocean))
                        Tracing.Trace("ZE_" + mod.Name, "RAW", enmod.Name + ": " + rawdata);
                    enmod.LastSeenDate = DateTime.Now;
                    // Frames shorter than 36 characters only refresh LastSeenDate, store the
                    // module and raise the raw-data event.
                    if (rawdata.Length >= 36)
                    {
                        string value;
                        int cmdval;
                        PWZECmdEntry entry;
                        // The payload's first byte, as two hex characters, selects the handling:
                        // F6 for a rocker, D5 for a contact, A5 for four-byte sensor data. Other
                        // values are not decoded.
                        switch (data.Substring(0, 2))
                        {
                            case "F6":
                                // rocker switch
                                value = data.Substring(2, 2);
                                if (enmod.ZECommands == null) enmod.ZECommands = new Dictionary<int, PWZECmdEntry>();
                                cmdval = (int)PWBin.HexStringToUInt32(value);
                                // Rocker values come in pairs: 16 and 48 for port 1, 80 and 112
                                // for port 2, with the first value of each pair meaning on. The
                                // first time a value of a pair is seen, entries for both values
                                // are added to the local command table and sent to the parent, and
                                // the module is retyped as a switch. Every value raises the switch
                                // event.
                                switch (cmdval)
                                {
                                    case 16:
                                    case 48:
                                    case 80:
                                    case 112:
                                        if (!enmod.ZECommands.ContainsKey(cmdval))
                                        {
                                            enmod.Subtype = "switch";
                                            enmod.Type = PWModule.TYPE_ENOCEAN_SWITCH;
                                            byte ondata, offdata, port;
                                            if (cmdval == 16 || cmdval == 48)
                                            {
                                                ondata = 16;
                                                offdata = 48;
                                                port = 1;
                                            }
                                            else
                                            {
                                                ondata = 80;
                                                offdata = 112;
                                                port = 2;
                                            }
                                            // Argument order matches EnOceanGetCommandTable: index
                                            // -1, mac, expected data, data mask 255, status 48,
                                            // status mask 240, delay 0, port, and broadcast status
                                            // 1 for the on value or 0 for the off value.
                                            entry = new PWZECmdEntry(-1, enmod.MACAddress, ondata, 255, 48, 240, 0, port, 1);
                                            enmod.ZECommands.Add(ondata, entry);
                                            PWCore.EnOceanAddCommand(mod, entry);
                                            entry = new PWZECmdEntry(-1, enmod.MACAddress, offdata, 255, 48, 240, 0, port, 0);
                                            enmod.ZECommands.Add(offdata, entry);
                                            PWCore.EnOceanAddCommand(mod, entry);
                                        }
                                        break;
                                }
                                enmod.DoEvent("swch", new object[] { cmdval });
                                break;
                            case "D5":
                                // contact
                                value = data.Substring(2, 2);
                                if (enmod.ZECommands == null) enmod.ZECommands = new Dictionary<int, PWZECmdEntry>();
                                enmod.Subtype = "contact";
                                enmod.Type = PWModule.TYPE_ENOCEAN_CONTACT;
                                cmdval = (int)PWBin.HexStringToUInt32(value);
                                // Only values with bit 3 set, such as 8 to 15, are handled. Values
                                // 8 and 9 register an on/off pair on port 1 the first time either
                                // is seen, and every value with that bit raises the switch event.
                                if ((cmdval & 8) != 0)
                                {
                                    if ((cmdval == 8 || cmdval == 9) && !enmod.ZECommands.ContainsKey(cmdval))
                                    {
                                        // Data 8 maps to broadcast status 1 and data 9 to 0, both
                                        // on port 1 with data mask 255, status 0 and status mask
                                        // 255.
                                        entry = new PWZECmdEntry(-1, enmod.MACAddress, 8, 255, 0, 255, 0, 1, 1);
                                        enmod.ZECommands.Add(8, entry);
                                        PWCore.EnOceanAddCommand(mod, entry);
                                        entry = new PWZECmdEntry(-1, enmod.MACAddress, 9, 255, 0, 255, 0, 1, 0);
                                        enmod.ZECommands.Add(9, entry);
                                        PWCore.EnOceanAddCommand(mod, entry);
                                    }
                                    enmod.DoEvent("swch", new object[] { cmdval });
                                }
                                break;
                            case "A5":
                                // 4 byte sensor data
                                value = data.Substring(2, 8);
                                // The four data bytes come from consecutive hex pairs, db3 first.
                                // db0 bit 7 (value 128) clear means a data telegram; set means a
                                // teach-in telegram.
                                byte db3 = (byte)PWBin.HexStringToUInt32(value.Substring(0, 2));
                                byte db2 = (byte)PWBin.HexStringToUInt32(value.Substring(2, 2));
                                byte db1 = (byte)PWBin.HexStringToUInt32(value.Substring(4, 2));
                                byte db0 = (byte)PWBin.HexStringToUInt32(value.Substring(6, 2));
                                if ((db0 & 128) == 0)
                                {
                                    if (IsTracing(PWSettings.TraceFlags.Enocean))
                                        Tracing.Trace("ZE_" + mod.Name, "4BS", "{0} {1} {2} {3} {4}", db3, db2, db1, db0, data);
                                    DateTime now = DateTime.Now;
                                    // Data telegrams are decoded only for modules already typed as
                                    // CO2/temperature or temperature sensors. Other types are
                                    // traced and stored without new values.
                                    switch (enmod.Type)
                                    {
                                        case PWModule.TYPE_ENOCEAN_CO2T:
                                            // Humidity is kept only when db3 is above 50 and is
                                            // otherwise reported as 0. For example, db3 = 100
                                            // gives 50.0 and db3 = 40 gives 0.
                                            enmod.Humidity = db3 > 50 ? Math.Round(db3 * 0.5, 1) : 0d;
                                            // Example: db2 = 60 and db1 = 110 give 600 ppm and a
                                            // temperature of 22.0.
                                            enmod.CO2ppm = Math.Round(db2 * 10d, 1);
                                            enmod.Temperature = Math.Round(db1 * 0.2, 1);
                                            enmod.DoEvent("rprt", new object[] { enmod.CO2ppm, enmod.Temperature, enmod.Humidity });
                                            // The log time is cut to the whole minute, keeping
                                            // milliseconds. The entry holds CO2, temperature and
                                            // humidity.
                                            PWCO2Log co2log = new PWCO2Log(enmod, now.AddSeconds(-now.Second), enmod.CO2ppm, enmod.Temperature, enmod.Humidity, false);
                                            co2log.Store(enmod);
                                            if (IsTracing(PWSettings.TraceFlags.Enocean))
                                                Tracing.Trace(mod.Network.Name, enmod.Name, "{0}-{1}: Report: tem={2}, hum={3}, co2={4}", enmod.Type, enmod.RoomName, enmod.Temperature, enmod.Humidity, enmod.CO2ppm);
                                            break;
                                        case PWModule.TYPE_ENOCEAN_T:
                                            // The scale is inverted: db1 = 255 gives 0.0, db1 =
                                            // 127 gives 128/256*40 = 20.0, and db1 = 0 gives 39.8.
                                            enmod.Temperature = Math.Round((255 - db1) / 256d * 40d, 1);
                                            enmod.DoEvent("rprt", new object[] { enmod.Temperature });
                                            PWSenseLog senselog = new PWSenseLog(enmod, DateTime.Now, enmod.Temperature, 0d, false);
                                            senselog.Store(enmod);
                                            if (IsTracing(PWSettings.TraceFlags.Enocean))
                                                Tracing.Trace(mod.Network.Name, enmod.Name, "{0}-{1}: Report: tem={2}", enmod.Type, enmod.RoomName, enmod.Temperature);
                                            break;
                                    }
                                }
                                else
                                {
                                    // teach-in telegram
                                    int func = db3 >> 2;
                                    // The function number is the top six bits of db3. The type
                                    // number is db3's low two bits followed by the top five bits
                                    // of db2. Example: db3 = 36 and db2 = 32 give func 9 and type
                                    // 4, the only pair acted on, which retypes the module as
                                    // CO2/temperature and stores and flushes it.
                                    int type = (db3 & 3) << 5 | db2 >> 3;
                                    if (func == 9 && type == 4)
                                    {
                                        enmod.Type = PWModule.TYPE_ENOCEAN_CO2T;
                                        enmod.Subtype = "CO2";
                                        enmod.Store();
                                        enmod.Flush();
                                    }
                                }
                                break;
                        }
                    }
                    // Every known sender is stored and raises "rawd", whatever the frame type,
                    // after any typed event above.
                    enmod.Store();
                    enmod.DoEvent("rawd", new object[] { rawdata });
                }
            }
            // Short frames and unknown senders are traced under the parent's name only.
            if (enmod == null || enmod.Id == 0)
            {
                if (IsTracing(PWSettings.TraceFlags.Enocean))
                    Tracing.Trace(mod.Name, "RAW", rawdata);
            }
            return enmod;
        }

        /// <summary>
        /// Marks the receiving module as seen and decodes the frame for its child. It then forwards
        /// the raw data to PWCore and raises the parent's own "rawd" event, so both a known child
        /// and its parent see the frame.
        /// </summary>
        private static void Instance_EnOceanReceiveRawData(object sender, PWEnOceanReceiveRawDataEventArgs e)
        {
            PWModule mod = GetModule(e.Module.Module);
            mod.LastSeenDate = DateTime.Now;
            processEnOceanFrame(mod, e.Data);
            PWCore.CallEnOceanRawData(mod, e.Data);
            mod.DoEvent("rawd", new object[] { e.Data });
        }

        #endregion

        #region network events

        /// <summary>
        /// Copies temperature and humidity onto the module and raises "rprt" with no arguments. It
        /// then stores a temporary log entry stamped at the start of the current hour. Reports
        /// without a Sense module are ignored.
        /// </summary>
        private static void IONetw_SenseReport(object sender, PWSenseReportEventArgs e)
        {
            if (e.Sense == null) return;
            PWModule mod = GetModule(e.Sense.Module);
            mod.Temperature = e.Result.Temperature;
            mod.Humidity = e.Result.Humidity;
            mod.DoEvent("rprt", new object[0]);
            DateTime now = DateTime.Now;
            // Example: a report at 14:37:12 is stored under 14:00:00, with the milliseconds left
            // in.
            PWSenseLog log = new PWSenseLog(mod, now.AddMinutes(-now.Minute).AddSeconds(-now.Second), mod.Temperature, mod.Humidity, true);
            log.StoreTemp(mod);
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Report: tem={2}, hum={3}", mod.Type, mod.RoomName, (int)e.Result.Temperature, (int)e.Result.Humidity);
            TraceSED(mod, "{0}|{1}|Report|T={2}|H={3}\r\n", PWFormat.ISODateTimeString(DateTime.Now), mod.Name, Math.Round(e.Result.Temperature, 1), Math.Round(e.Result.Humidity, 1));
        }

        /// <summary>
        /// Handles a group broadcast seen on a network. It resolves the sender, ignores empty and
        /// echoed broadcasts, and refreshes liveness for ZED and EnOcean senders. For each active
        /// port it finds or creates the trigger, counts the press, and switches or re-queries the
        /// trigger's appliances. It relays the switch to other open networks that hold any of those
        /// appliances, then raises events on the module, trigger and group.
        /// </summary>
        private static void IONetw_BroadcastGroupRelayPosition(object sender, PWBroadcastGroupSwitchEventArgs e)
        {
            PWNetworkInterface ionetw = sender as PWNetworkInterface;
            PWNetwork netw = GetNetwork(ionetw);
            if (netw.Id == 0) return;
            // Formatted as 16 upper-case hex digits with leading zeros, so the prefix and
            // substring checks below work on fixed positions.
            string grpmac = e.GroupMac.ToString("X16");
            if (IsTracing(PWSettings.TraceFlags.NetBroadcast))
            {
                string values = "";
                foreach (KeyValuePair<PWPortMask, byte> item in e.Values)
                    values += String.Format(" {0}={1}", item.Key, item.Value);
                Tracing.Trace("Broadcast", netw.Name, "{0}: {1}", grpmac, values);
            }
            if (e.Values.Count == 0)
            {
                dbgWrite("******************** Broadcast: {0:X16}-empty", e.GroupMac);
                return;
            }
            // A MAC beginning with 6F000 is rewritten as 000D followed by its first 12 digits,
            // dropping the last four. The rewritten text is used for EnOcean lookups, trace text
            // and trigger MACs. The module lookup below still uses the raw e.GroupMac.
            if (grpmac.StartsWith("6F000"))
            {
                dbgWrite("******************** Broadcast: {0} corrected to {1}", grpmac, "000D" + grpmac.Substring(0, 12));
                grpmac = "000D" + grpmac.Substring(0, 12);
            }
            // If any port/value pair matches a switch broadcast sent by SwitchAppliancesThread,
            // the whole event is dropped, not only that pair.
            foreach (KeyValuePair<PWPortMask, byte> item in e.Values)
            {
                if (SwitchAppliancesThread.SentSwitchBroadcast.IsEcho(e.GroupMac, item.Key, item.Value))
                {
                    dbgWrite("******************** Broadcast echo: {0}:{1:X16}", ionetw.PortName, e.GroupMac);
                    return;
                }
            }

            PWModule mod = PWModule.GetByAddress(e.GroupMac);
            PWModuleInterface iomod = null;
            // A known module registered to another network is moved to this one. A non-ZED module
            // whose interface has no ModuleInfo yet gets an immediate node query, and the
            // broadcast is not processed further.
            if (mod.Id != 0)
            {
                if (netw != null && mod.Network != netw)
                {
                    dbgWrite("New in this network: {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
                    AddModuleToNetwork(netw, mod);
                }
                iomod = GetInterface(mod);
                if (iomod != null && !mod.IsZed && iomod.ModuleInfo == null)
                {
                    dbgWrite("Broadcast: {0:X16}: Warning: No ModuleInfo", iomod.MacId);
                    ApiCommand.CancelAll(mod.Network);
                    QueryNodeThread.QueryNodeDirectNoWait(mod, iomod);
                    return;
                }
            }
            else
            {
                // Otherwise the sender may be an EnOcean child. MAC characters 8 to 15 are the id
                // and characters 4 to 7 the parent prefix, tried in the same order as in
                // Instance_EnOceanReportId. If neither record exists, the broadcast is ignored.
                mod = PWModule.GetByAddress("EN" + grpmac.Substring(8));
                if (mod.Id == 0) mod = PWModule.GetByAddress(grpmac.Substring(4, 4) + "EN" + grpmac.Substring(8));
                if (mod.Id == 0) return;
            }

            // ZED and EnOcean senders are marked alive. A first-seen date before the epoch
            // constant is replaced by now, and the module timer is set to the alive timeout plus
            // two seconds, in milliseconds.
            if (mod.IsZed || mod.IsEnOcean)
            {
                if (mod.FirstSeenDate < Constant.VALNELIX_FW2EPOCH) mod.FirstSeenDate = DateTime.Now;
                mod.LastInfoDate = DateTime.Now;
                mod.Store();
                mod.SetTimer(1000 * (PWModule.AliveSEDTimeoutSeconds + 2));
            }

            foreach (KeyValuePair<PWPortMask, byte> item in e.Values)
            {
                // Any non-zero value counts as on.
                bool on = item.Value > 0;
                if (IsTracing(PWSettings.TraceFlags.Valnelix))
                    Tracing.Trace(netw.Name, mod.Name, "{0}-{1}: Broadcast={2}:{3}={4}", mod.Type, mod.RoomName, grpmac, item.Key, on ? "On" : "Off");
                foreach (byte portnr in PortMaskCalculator.ActivePortNumbers(item.Key))
                {
                    // Stops mid-loop once the data layer is shutting down, skipping the remaining
                    // ports and events.
                    if (PWDBObject.ShuttingDown) return;
                    // Port number 2 from the mask is handled as port 3, and other numbers pass
                    // through unchanged. The SED trace below still reports the mask's number.
                    byte port = portnr == 2 ? (byte)3 : portnr;
                    dbgWrite("Broadcast on {0} :{1:X16}-{2}:{3}", netw.Name, e.GroupMac, port, on);
                    // For scan modules, an on broadcast records its time. The next off stores a
                    // scan log from that time to now, then resets the start to DateTime.MinValue,
                    // so a repeated off without a new on stores nothing.
                    if (mod.IsScan)
                    {
                        if (on)
                            mod.LastReceivedOnBroadcast = DateTime.Now;
                        else if (mod.LastReceivedOnBroadcast > Constant.VALNELIX_FW2EPOCH)
                        {
                            PWScanLog scanlog = new PWScanLog(mod, mod.LastReceivedOnBroadcast, DateTime.Now, true);
                            scanlog.StoreTemp(mod);
                            mod.LastReceivedOnBroadcast = DateTime.MinValue;
                        }
                        mod.Store();
                    }
                    // A generic EnOcean sender that broadcasts is retyped as a switch, which also
                    // lets CheckTrigger name its trigger.
                    if (mod.Type == PWModule.TYPE_ENOCEAN)
                    {
                        mod.Type = PWModule.TYPE_ENOCEAN_SWITCH;
                        mod.Store();
                    }
                    // A null trigger ends processing for this port and all later ports. This
                    // happens for an unsupported type or a Sense module without a boundary action.
                    PWTrigger trigger = CheckTrigger(mod, port);
                    if (trigger == null) return;
                    trigger.PressedCount += 1;
                    if (mod.IsEnOcean && trigger.BroadcastMac != grpmac)
                        trigger.BroadcastMac = grpmac;
                    trigger.Store();
                    if (mod.IsZed || mod.IsEnOcean)
                        trigger.SetTimer(1000 * (PWModule.AliveSEDTimeoutSeconds + 2));
                    // Appliances are switched with a delay of 3 when the trigger's group uses
                    // broadcast, otherwise 0. The unit is whatever SwitchAppliance uses.
                    int delay = (trigger.BroadcastGroup != null && trigger.BroadcastGroup.UseBroadcast) ? 3 : 0;
                    TraceSED(mod, "{0}|{1}|Broadcast|{2}|{3}|{4}|{5}\r\n", PWFormat.ISODateTimeString(DateTime.Now), mod.Name, portnr, trigger.Name, trigger.PressedCount, on ? "on" : "off");
                    // A Valnelix ZigBee module whose last-seen age in minutes exceeds
                    // WakeUpInterval is pinged without waiting.
                    if (mod.IsValnelixZigBee && mod.LastSeenSeconds / 60 > mod.WakeUpInterval)
                        QueryNodeThread.PingNodeDirectNoWait(mod, iomod, 2);

                    List<PWNetwork> othernetworks = new List<PWNetwork>();
                    // Appliances on deleted modules are detached and skipped. Each other network
                    // holding an appliance, with its port open, is collected once. With
                    // unicast-after-broadcast each appliance is switched directly. Otherwise its
                    // state is re-queried at high priority, with power info also queried on on,
                    // and power usage zeroed on off.
                    foreach (PWAppliance appl in trigger.Appliances)
                    {
                        if (appl.Module == null) continue;
                        if (appl.Module.IsDeleted)
                        {
                            appl.Module.RemoveAppliance(appl);
                            continue;
                        }
                        PWNetwork applnetw = appl.Module.Network;
                        if (applnetw == null) continue;
                        if (applnetw != netw && !othernetworks.Contains(applnetw))
                        {
                            PWNetworkInterface applionetw = GetInterface(applnetw);
                            if (applionetw != null && applionetw.IsPortOpen) othernetworks.Add(applnetw);
                        }
                        if (trigger.BroadcastGroup != null && trigger.BroadcastGroup.UnicastAfterBroadcast)
                            SwitchAppliancesThread.SwitchAppliance(appl, on, delay);
                        else
                        {
                            ApiCommand cmd = QueryNodeThread.QueryInfo(appl.Module, 2);
                            if (cmd != null) cmd.Priority = PWRequestPriority.High;
                            if (on)
                            {
                                cmd = QueryNodeThread.QueryPowerInfo(appl.Module, 9);
                                if (cmd != null) cmd.Priority = PWRequestPriority.High;
                            }
                            else
                                appl.Module.PowerUsage = 0d;
                        }
                    }
                    // The same group MAC, port and state are switched on each collected network
                    // with no delay.
                    foreach (PWNetwork othernetw in othernetworks)
                        SwitchAppliancesThread.SwitchGroup(othernetw, grpmac, (uint)port, on, 0);

                    mod.DoEvent("bcst", new object[] { on, port });
                    trigger.DoEvent("bcst", new object[] { on });
                    // The group comes from the trigger, or is looked up by the broadcast MAC when
                    // the trigger has none.
                    PWGroup group = trigger.BroadcastGroup == null ? PWGroup.GetByBroadcast(trigger.BroadcastMac) : trigger.BroadcastGroup;
                    if (group != null) group.DoEvent("bcst", new object[] { on, port });
                }
            }
        }

        /// <summary>
        /// Marks the module to get its parameters at its next wake-up, storing only when the flag
        /// actually changes.
        /// </summary>
        internal static void AddModuleToConfigure(PWModule mod)
        {
            if (!mod.DoSendParameters)
            {
                mod.DoSendParameters = true;
                mod.Store();
            }
        }

        /// <summary>
        /// Maps the sensitivity text to a mode, checking "medium" before "high" and falling back to
        /// off. Modules with firmware older than the cutoff use the Old_* variants.
        /// </summary>
        private static PWScanSensitivityMode GetScanSensitivityMode(PWModule mod)
        {
            if (mod.FirmwareVersion < _oldScanFirmwareDate)
            {
                if (mod.GetScanSensitivity().Contains("medium")) return PWScanSensitivityMode.Old_Medium;
                if (mod.GetScanSensitivity().Contains("high")) return PWScanSensitivityMode.Old_High;
                return PWScanSensitivityMode.Old_Off;
            }
            if (mod.GetScanSensitivity().Contains("medium")) return PWScanSensitivityMode.Medium;
            if (mod.GetScanSensitivity().Contains("high")) return PWScanSensitivityMode.High;
            return PWScanSensitivityMode.Off;
        }

        /// <summary>
        /// Runs when a SED announces it is awake. After resolving the network and checking the MAC,
        /// it handles unknown modules, network moves and duplicate wakes. Unless firmware sending
        /// or an inventory scan is running, it then queues reset or leave, log clearing, sleep
        /// behaviour, clock, parameters and info queries, cancelling the network's queued commands
        /// before several of them. WakingUp guards against overlapping handling and is reset in
        /// finally.
        /// </summary>
        private static void IONetw_AnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            try
            {
                PWNetwork netw = null;
                PWNetworkInterface ionetw = null;
                try
                {
                    // The interface comes from the announced module, or else from the sending
                    // sleepy-device interface. Failures here are swallowed and leave netw null,
                    // and a network with Id 0 ends processing.
                    ionetw = (e != null && e.Module != null && e.Module.Module.NetworkInterface != null)
                        ? e.Module.Module.NetworkInterface
                        : (sender as PWSleepyEndDeviceInterface).Module.NetworkInterface;
                    netw = GetNetwork(ionetw);
                    if (netw.Id == 0) return;
                }
                catch { }
                dbgWrite("Awake: {0:X16}, Reason: {1}", e.Module.Module.MacId, e.Reason);
                string mac = e.Module.Module.MacId.ToString("X16");
                // A MAC starting with FFFE is rejected outright. One starting with 6F000 is
                // rewritten as in the broadcast handler, but only for the log, because the lookup
                // below uses the raw MacId.
                if (mac.StartsWith("FFFE"))
                {
                    dbgWrite("Awake: uncorrectable MAC address: {0}", mac);
                    return;
                }
                if (mac.StartsWith("6F000"))
                {
                    mac = "000D" + mac.Substring(0, 12);
                    dbgWrite("Awake: {0:X16} corrected to {1}", e.Module.Module.MacId, mac);
                }
                PWModule mod = PWModule.GetByAddress(e.Module.Module.MacId);
                // An unknown module is stored and its MAC added to the NC, and handling stops
                // there.
                if (mod.Id <= 0)
                {
                    mod.Store();
                    AddMacToNC(netw, mod.MACAddress);
                    dbgWrite("Awake: {0} Unknown module", mac);
                    return;
                }
                if (netw != null && mod.Network != netw)
                {
                    dbgWrite("New in this network: {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
                    AddModuleToNetwork(netw, mod);
                }
                if (IsTracing(PWSettings.TraceFlags.Valnelix))
                    Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Awake : reason={2}", mod.Type, mod.RoomName, e.Reason);
                TraceSED(mod, "{0}|{1}|Awake|{2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), mod.Name, e.Reason);

                // Skipped while a wake is already being handled, or when LastWakeUpAge is below 10
                // and no parameters are pending, since && binds tighter than ||. The seen and
                // wake-up dates are refreshed either way.
                if (mod.WakingUp || mod.LastWakeUpAge < 10 && !mod.DoSendParameters)
                {
                    mod.LastSeenDate = DateTime.Now;
                    mod.LastWakeUpDate = DateTime.Now;
                    return;
                }
                mod.LastSeenDate = DateTime.Now;
                mod.LastWakeUpDate = DateTime.Now;
                // While firmware sending or an inventory scan runs on the network, wakes are only
                // recorded.
                if (SendFirmwareThread.IsRunning(mod.Network) || InventoryScanThread.IsThreadRunning(mod.Network)) return;

                try
                {
                    // Set before raising onSEDAwake, so a second announce arriving during handling
                    // takes the early return above. finally resets it on every exit.
                    mod.WakingUp = true;
                    if (_OnSEDAwake != null) _OnSEDAwake(mod, e.Reason);
                    PWModuleInterface iomod = GetInterface(mod);
                    if (iomod == null) return;
                    try
                    {
                        if (iomod.ModuleInfo == null)
                        {
                            dbgWrite("Broadcast: {0:X16}: Warning: No ModuleInfo", iomod.MacId);
                            ApiCommand.CancelAll(mod.Network);
                            QueryNodeThread.QueryNodeDirectNoWait(mod, iomod);
                            return;
                        }
                        // A pending reset takes precedence. A pending leave is sent only once the
                        // module is reset and not already leaving. Each step here cancels the
                        // network's queued commands first.
                        if (mod.IsPendingReset && !mod.IsLeaving)
                        {
                            ApiCommand.CancelAll(mod.Network);
                            ResetModule(mod);
                        }
                        else if (mod.IsPendingLeave && mod.IsReset && !mod.IsLeaving)
                        {
                            ApiCommand.CancelAll(mod.Network);
                            LeaveNetwork(mod);
                        }
                        if (mod.LogNeedsCleared)
                        {
                            ApiCommand.CancelAll(mod.Network);
                            ClearModuleLog(mod, iomod);
                        }
                        // A module with a non-zero wake-up interval, or with parameters pending,
                        // is removed from the pending list so SetSleepBehaviour will not skip it.
                        // It is then sent its maintenance duration as awake time and next wake-up
                        // 5. An interval below 10 is replaced by awake time 30, next wake-up 1 and
                        // interval 3; for example, interval 0 with parameters pending sends 30, 1,
                        // 3.
                        if (mod.WakeUpInterval > 0 || mod.DoSendParameters)
                        {
                            ApiCommand.CancelAll(mod.Network);
                            lock (_setSleepBehaviourList)
                                _setSleepBehaviourList.Remove(mod);
                            int awaketime = mod.GetSedMaintenanceDuration();
                            int nextwakeup = 5;
                            int wakeupinterval = mod.WakeUpInterval;
                            if (mod.WakeUpInterval < 10)
                            {
                                awaketime = 30;
                                nextwakeup = 1;
                                wakeupinterval = 3;
                            }
                            SetSleepBehaviour(mod, awaketime, nextwakeup, wakeupinterval, true);
                        }
                        // The clock is re-sent when LastClockSetAge is above 3600. SetClockHandler
                        // then records the attempt.
                        if (mod.LastClockSetAge > 3600)
                            SetTime(mod, new ApiCommand.ApiCommandHandler(SetClockHandler));
                        if (mod.DoSendParameters)
                        {
                            // Switches only need the flag cleared, once their interval is 0. Sense
                            // modules get the report interval and then the boundaries, chained
                            // through FollowUp. Scan modules get their parameters, followed by a
                            // light calibration when one is due. DoSendParameters is cleared by
                            // SetParametersHandler on success.
                            switch (mod.Type)
                            {
                                case PWModule.TYPE_SWITCH:
                                    if (mod.WakeUpInterval == 0) mod.DoSendParameters = false;
                                    break;
                                case PWModule.TYPE_SENSE:
                                    {
                                        ApiCommand intervalcmd = new ApiCommand(ApiCommand.APICOMMAND.SENSE_SETINTERVAL, mod);
                                        intervalcmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(SetIntervalHandler);
                                        ApiCommand boundarycmd = new ApiCommand(ApiCommand.APICOMMAND.SENSE_SETBOUNDARIES, mod);
                                        boundarycmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(SetParametersHandler);
                                        // The boundary action text sets both ends. Text containing
                                        // "off" means switch off above the maximum and on below
                                        // the minimum. Text containing "on" but not "off" means
                                        // the reverse. Anything else disables both.
                                        PWSenseBoundaryAction maxaction = mod.GetSenseBoundaryAction().Contains("off") ? PWSenseBoundaryAction.SwitchOff : mod.GetSenseBoundaryAction().Contains("on") ? PWSenseBoundaryAction.SwitchOn : PWSenseBoundaryAction.Disabled;
                                        PWSenseBoundaryAction minaction = mod.GetSenseBoundaryAction().Contains("off") ? PWSenseBoundaryAction.SwitchOn : mod.GetSenseBoundaryAction().Contains("on") ? PWSenseBoundaryAction.SwitchOff : PWSenseBoundaryAction.Disabled;
                                        intervalcmd.FollowUp = boundarycmd;
                                        PWSenseInterface iosense = iomod.Specialized as PWSenseInterface;
                                        // The log interval is cast to byte, so values above 255
                                        // wrap; 300 becomes 44.
                                        intervalcmd.ApiHandle = iosense.SendSenseSetReportIntervalRequest(intervalcmd, new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, (byte)mod.GetLogInterval());
                                        boundarycmd.ApiHandle = iosense.SendSenseSetSwitchBoundariesRequest(boundarycmd, new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal,
                                            mod.SenseBoundaryIsHumidity ? PWSenseBoundaryType.HumidityBoundary : PWSenseBoundaryType.TemperatureBoundary,
                                            (double)mod.GetSenseBoundaryMax(), maxaction, (double)mod.GetSenseBoundaryMin(), minaction);
                                    }
                                    break;
                                case PWModule.TYPE_SCAN:
                                    {
                                        ApiCommand paramcmd = new ApiCommand(ApiCommand.APICOMMAND.SCAN_SETPARAMETERS, mod);
                                        paramcmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(SetParametersHandler);
                                        PWScanSensitivityMode sensitivity = GetScanSensitivityMode(mod);
                                        PWScanInterface ioscan = iomod.Specialized as PWScanInterface;
                                        if (mod.ScanDoCalibration)
                                        {
                                            ApiCommand calibratecmd = new ApiCommand(ApiCommand.APICOMMAND.SCAN_START_CALIBATION, mod);
                                            calibratecmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(DoCalibrateHandler);
                                            paramcmd.FollowUp = calibratecmd;
                                            paramcmd.ApiHandle = ioscan.SendSetScanParametersRequest(paramcmd, new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, sensitivity,
                                                mod.ScanDaylightOverride > 0 ? PWScanDaylightOverride.On : PWScanDaylightOverride.Off, (byte)mod.GetScanSwitchOffDelay());
                                            calibratecmd.ApiHandle = ioscan.SendStartLightCalibrationRequest(calibratecmd, new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal);
                                        }
                                        else
                                        {
                                            paramcmd.ApiHandle = ioscan.SendSetScanParametersRequest(paramcmd, new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, sensitivity,
                                                mod.ScanDaylightOverride > 0 ? PWScanDaylightOverride.On : PWScanDaylightOverride.Off, (byte)mod.GetScanSwitchOffDelay());
                                        }
                                    }
                                    break;
                            }
                        }
                        // When module info is more than a minute old and no OTA or firmware thread
                        // runs on the network, the node is queried and checked for a firmware
                        // update.
                        if (mod.LastInfoSeconds > 60 && !OTAThread.IsThreadRunning(mod.Network) && !SendFirmwareThread.IsRunning(mod.Network))
                        {
                            QueryNodeThread.QueryNodeDirectNoWait(mod, iomod);
                            SendFirmwareThread.CheckForUpdatingFirmware(mod, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (IsTracing(PWSettings.TraceFlags.Valnelix))
                            Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: PWIO.AnnounceAwake Exception {2}", mod.Type, mod.RoomName, ex.Message);
                    }
                }
                finally
                {
                    mod.WakingUp = false;
                }
            }
            catch (Exception ex)
            {
                dbgWrite("PWIO.AnnounceAwake Exception {0}", ex.Message);
            }
        }

        #endregion

        #region leave / reset

        /// <summary>
        /// For a module that sends group broadcasts, deletes each of its triggers and resets the
        /// broadcast MAC of the trigger's group. Group membership is then re-sent for every
        /// appliance that trigger controlled. The lists are copied first, so deleting a trigger
        /// cannot disturb the iteration.
        /// </summary>
        internal static void RemoveFromBroadcastLists(PWModule mod)
        {
            if (!mod.SendsGroupBroadcast) return;
            foreach (PWTrigger trigger in new List<PWTrigger>(mod.Triggers))
            {
                if (trigger.BroadcastGroup != null) trigger.BroadcastGroup.ResetBroadcastMac();
                List<PWAppliance> appliances = new List<PWAppliance>(trigger.Appliances);
                trigger.Delete();
                foreach (PWAppliance appl in appliances)
                    SendSwitchGroupThread.AddModuleAndSend(appl.Module);
            }
        }

        /// <summary>
        /// Marks the module as leaving and not reset, then asks the NC to remove it with two
        /// retries, waiting up to 1000 ms. Nothing is sent when the NC interface is missing, is not
        /// an NC interface or has a closed port, but IsLeaving stays set. Completion goes to
        /// LeaveNetworkHandler.
        /// </summary>
        internal static void LeaveNetwork(PWModule mod)
        {
            mod.IsLeaving = true;
            mod.IsReset = false;
            PWModuleInterface ionc = GetInterface(mod.Network.NC);
            if (ionc == null || !(ionc.Specialized is PWNCInterface) || ionc.NetworkInterface == null || !ionc.NetworkInterface.IsPortOpen) return;
            PWNCInterface nc = ionc.Specialized as PWNCInterface;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Removing module from NC {2}", mod.Type, ModuleLabel(mod), mod.Network.NC.Name);
            RemoveFromBroadcastLists(mod);
            AcceptModulesThread.RemoveAllowed(mod.Network, mod.MACAddress);
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.REMOVE_FROM_NC, mod);
            cmd.Network = mod.Network;
            cmd.Retries = 2;
            cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LeaveNetworkHandler);
            cmd.ApiHandle = nc.SendRemoveNodeFromNetworkRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, mod.MACId);
            cmd.JustWait(1000);
        }

        /// <summary>
        /// Works like LeaveNetwork, but for a given network and without touching the flags or
        /// checking the port. cmd.Network is set to netw, which LeaveNetworkHandler compares with
        /// the module's current network. It sends with four retries and waits up to 3000 ms.
        /// </summary>
        internal static void RemoveRegistration(PWNetwork netw, PWModule mod)
        {
            PWModuleInterface ionc = GetInterface(netw.NC);
            if (ionc == null || !(ionc.Specialized is PWNCInterface)) return;
            PWNCInterface nc = ionc.Specialized as PWNCInterface;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(netw.Name, mod.Name, "{0}-{1}: Removing registration of module from NC {2}", mod.Type, ModuleLabel(mod), mod.Network.NC.Name);
            RemoveFromBroadcastLists(mod);
            AcceptModulesThread.RemoveAllowed(mod.Network, mod.MACAddress);
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.REMOVE_FROM_NC, mod);
            cmd.Network = netw;
            cmd.Retries = 4;
            cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LeaveNetworkHandler);
            cmd.ApiHandle = nc.SendRemoveNodeFromNetworkRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, mod.MACId);
            cmd.JustWait(3000);
        }

        /// <summary>
        /// Default reset delay: 2 for SEDs, 4 otherwise, sent to the module as a byte.
        /// </summary>
        internal static void ResetModule(PWModule mod)
        {
            ResetModule(mod, mod.IsSED ? 2 : 4);
        }

        /// <summary>
        /// Modules with a negative type or no interface go straight to LeaveNetwork. An already
        /// reset module returns after IsLeaving is set. Otherwise a RESET is sent, and
        /// LeaveNetworkHandler chains the leave once it succeeds.
        /// </summary>
        internal static void ResetModule(PWModule mod, int delay)
        {
            mod.IsLeaving = true;
            PWModuleInterface iomod = GetInterface(mod);
            if (mod.Type < 0 || iomod == null)
            {
                LeaveNetwork(mod);
                return;
            }
            if (mod.IsReset) return;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Resetting module...", mod.Type, ModuleLabel(mod));
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.RESET, mod);
            cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LeaveNetworkHandler);
            cmd.ApiHandle = iomod.SendResetRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, (byte)delay);
            cmd.JustWait(500);
        }

        /// <summary>
        /// Chooses the removal path by type. Type -1 records are hard-deleted when they have no
        /// network or a delete is pending; otherwise they are marked and removed from the NC. Node
        /// types move through pending flags, explained below. EnOcean children are removed from
        /// their parent's id table. MC and NC are never removed. Types 1000 and above are deleted,
        /// and Modbus meters are also removed from the configuration XML.
        /// </summary>
        internal static void RemoveModuleFromNetwork(PWModule mod)
        {
            switch (mod.Type)
            {
                case -1:
                    if (mod.NetworkId == 0 || mod.IsPendingDelete)
                    {
                        mod.HardDelete(false);
                        mod.CallUpdateHandler(false);
                        return;
                    }
                    mod.IsPendingDelete = true;
                    PWCore.LeaveNetwork(mod);
                    return;
                case PWModule.TYPE_NR:
                case PWModule.TYPE_SWITCH:
                case PWModule.TYPE_SENSE:
                case PWModule.TYPE_SCAN:
                case PWModule.TYPE_LGZED:
                    AcceptModulesThread.RemoveAllowed(mod.Network, mod.MACAddress);
                    // Example: a Switch with IsPendingReset set becomes IsReset and
                    // IsPendingLeave, LeaveNetwork runs, and the method returns.
                    if (mod.IsPendingReset)
                    {
                        mod.IsPendingLeave = true;
                        mod.IsPendingReset = false;
                        mod.IsReset = true;
                    }
                    if (mod.IsPendingLeave) PWCore.LeaveNetwork(mod);
                    if (mod.IsPendingLeave) return;
                    if (mod.HasLeft) return;
                    if (mod.NetworkId == 0) return;
                    mod.IsReset = mod.HasLeft = false;
                    // On a fresh removal a SED other than a ZED only gets its flags set here. The
                    // reset itself is sent from IONetw_AnnounceAwake on its next wake.
                    mod.IsPendingReset = !mod.IsZed;
                    mod.IsPendingLeave = true;
                    mod.IsPendingDelete = false;
                    if (mod.IsZed)
                    {
                        PWCore.LeaveNetwork(mod);
                        return;
                    }
                    if (!mod.IsSED) PWCore.QueryModule(mod);
                    return;
                case PWModule.TYPE_ENOCEAN:
                case PWModule.TYPE_ENOCEAN_SWITCH:
                case PWModule.TYPE_ENOCEAN_CO2T:
                    PWModule parent = mod.ZEParentModule;
                    if (parent != null) PWCore.EnOceanRemoveId(parent, mod);
                    return;
                case PWModule.TYPE_MC:
                case PWModule.TYPE_NC:
                    return;
            }
            // Remaining types below 1000 that no case matched are left untouched.
            if (mod.Type < 1000) return;
            try
            {
                if (mod.Type == PWModule.TYPE_MODBUSMETER)
                {
                    XmlDocument doc = new XmlDocument();
                    // External entity resolution is turned off before the configuration file is
                    // loaded.
                    doc.XmlResolver = null;
                    doc.Load(PWSettings.ModBusConfigFolder + "ModbusMeters.xml");
                    if (WizardUtils.RemoveModBusDeviceByGUId(doc, mod.UUId))
                        doc.Save(PWSettings.ModBusConfigFolder + "ModbusMeters.xml");
                }
            }
            catch { }
            mod.Delete();
        }

        #endregion

        #region waiting SEDs

        /// <summary>
        /// Adds the module to its network's list once. Duplicates are ignored.
        /// </summary>
        internal static void AddWaitingSED(PWModule mod)
        {
            if (!_waitingSEDs.ContainsKey(mod.Network))
                _waitingSEDs.Add(mod.Network, new List<PWModule>());
            if (!_waitingSEDs[mod.Network].Contains(mod))
                _waitingSEDs[mod.Network].Add(mod);
        }

        internal static void RemoveWaitingSED(PWModule mod)
        {
            if (_waitingSEDs.ContainsKey(mod.Network))
                _waitingSEDs[mod.Network].Remove(mod);
        }

        /// <summary>
        /// Returns a copy holding only modules with a non-zero wake-up interval. The stored list is
        /// not pruned here.
        /// </summary>
        internal static List<PWModule> GetWaitingSEDs(PWNetwork netw)
        {
            List<PWModule> retval = new List<PWModule>();
            if (_waitingSEDs.ContainsKey(netw))
            {
                foreach (PWModule mod in new List<PWModule>(_waitingSEDs[netw]))
                {
                    if (mod.WakeUpInterval != 0) retval.Add(mod);
                }
            }
            return retval;
        }

        /// <summary>
        /// Unlike GetWaitingSEDs, this removes entries whose wake-up interval is 0 before counting.
        /// </summary>
        internal static int GetWaitingSEDCount(PWNetwork netw)
        {
            if (!_waitingSEDs.ContainsKey(netw)) return 0;
            foreach (PWModule mod in new List<PWModule>(_waitingSEDs[netw]))
            {
                if (mod.WakeUpInterval == 0) RemoveWaitingSED(mod);
            }
            return _waitingSEDs[netw].Count;
        }

        #endregion

        #region command handlers

        /// <summary>
        /// Completion of SET_SLEEP_BEHAVIOR; ignored until finished. On success the module leaves
        /// the pending and waiting lists and WakeUpInterval becomes 0. That stops the
        /// sleep-behaviour step in IONetw_AnnounceAwake unless parameters are pending.
        /// </summary>
        internal static void SetSleepHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: SetSleepHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            TraceSED(mod, "{0}|{1}|SleepSet|{2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), mod.Name, cmd.IsSuccess);
            if (!cmd.IsSuccess) return;
            lock (_setSleepBehaviourList)
                _setSleepBehaviourList.Remove(mod);
            RemoveWaitingSED(cmd.Module);
            mod.WakeUpInterval = 0;
        }

        /// <summary>
        /// Shared completion for RESET and REMOVE_FROM_NC. IsLeaving is cleared on any finish. A
        /// successful reset marks the module reset and sends a pending leave. A removal that
        /// succeeded or timed out may detach the module from its network, clears the pending leave
        /// and reset flags, and completes a pending delete, hard for negative types.
        /// </summary>
        internal static void LeaveNetworkHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LeaveNetworkHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            mod.IsLeaving = false;
            switch (cmd.Command)
            {
                case ApiCommand.APICOMMAND.RESET:
                    if (cmd.IsError) return;
                    mod.IsReset = true;
                    mod.IsPendingReset = false;
                    if (mod.IsPendingLeave) LeaveNetwork(mod);
                    return;
                case ApiCommand.APICOMMAND.REMOVE_FROM_NC:
                    // A timeout counts as done, so the removal is applied even without the NC's
                    // confirmation. Other errors leave the flags unchanged.
                    if (cmd.IsError && cmd.State != PWCommandState.Timeout) return;
                    PWNetwork netw = mod.Network;
                    // The module is detached only when a delete is pending or the command was sent
                    // for its current network. A removal sent for another network does not detach
                    // it from the one it is now in.
                    if (mod.IsPendingDelete || netw == cmd.Network)
                    {
                        netw.RemoveModule(mod);
                        mod.HasLeft = true;
                    }
                    mod.IsPendingLeave = mod.IsPendingReset = false;
                    if (mod.IsPendingDelete)
                    {
                        mod.IsPendingDelete = false;
                        if (IsTracing(PWSettings.TraceFlags.Valnelix))
                            Tracing.Trace(netw.Name, mod.Name, "{0}-{1}: LeaveNetworkHandler Module deleted from database", mod.Type, ModuleLabel(mod));
                        if (mod.Type < 0)
                            mod.HardDelete(false);
                        else
                            mod.Delete();
                    }
                    return;
            }
        }

        /// <summary>
        /// Starts the log clear by setting the clock in UTC with the final argument true, while
        /// SetTime passes false. It uses whichever NR, Sense or Scan interface the module has.
        /// Modules with none of these have LogNeedsCleared reset at once. LogErasedHandler
        /// continues the chain: CLEAR_LOG, then INFO, then SET_LOG_INTERVAL for power-metering
        /// ZigBee modules.
        /// </summary>
        internal static void ClearModuleLog(PWModule mod, PWModuleInterface iomod)
        {
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Log needs erasing. Current index is: {2}", mod.Type, mod.RoomName, mod.LogAddress);
            PWCore.dbgWrite("ClearModuleLog: {0}-{1}: Clearing log. Current index is: {2}", mod.Network.Name, mod.Name, mod.LogAddress);
            PWClockInfo clock = new PWClockInfo(DateTime.Now.ToUniversalTime());
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.CLEAR_LOG, mod);
            cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LogErasedHandler);
            if (iomod.Specialized is PWNRInterface)
            {
                cmd.ApiHandle = (iomod.Specialized as PWNRInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, clock, true);
                return;
            }
            if (iomod.Specialized is PWSenseInterface)
            {
                cmd.ApiHandle = (iomod.Specialized as PWSenseInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, clock, true);
                return;
            }
            if (iomod.Specialized is PWScanInterface)
            {
                cmd.ApiHandle = (iomod.Specialized as PWScanInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, clock, true);
                return;
            }
            mod.LogNeedsCleared = false;
        }

        /// <summary>
        /// Multi-step completion handler, reused for each command it queues. Any failure stops the
        /// chain and leaves LogNeedsCleared set.
        /// </summary>
        internal static void LogErasedHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            bool tracing = IsTracing(PWSettings.TraceFlags.Valnelix);
            if (tracing)
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LogErasedHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            if (!cmd.IsSuccess) return;
            switch (cmd.Command)
            {
                case ApiCommand.APICOMMAND.CLEAR_LOG:
                    if (tracing)
                        Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Log erased", mod.Type, ModuleLabel(mod));
                    ApiCommand infocmd = new ApiCommand(ApiCommand.APICOMMAND.INFO, mod);
                    infocmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LogErasedHandler);
                    infocmd.ApiHandle = cmd.IOModule.SendModuleInfoRequest(infocmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
                    break;
                case ApiCommand.APICOMMAND.INFO:
                    // A non-zero log index in the info reply means the erase did not take
                    // effect. The flag stays set so the clear is retried.
                    PWModuleInfoResult info = cmd.ApiResult as PWModuleInfoResult;
                    // The index is the flash address above the minimum log address, divided by 32.
                    // Example: Flash = MIN_LOG_FLASH + 64 gives 2, and Flash equal to the minimum
                    // gives 0. A Flash below the minimum wraps through uint to a large positive
                    // index.
                    if (info != null) mod.LogAddress = (int)((uint)((int)info.Flash - Constant.MIN_LOG_FLASH) >> 5);
                    if (mod.LogAddress > 0)
                    {
                        if (tracing)
                            Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LogErasedHandler: Log not cleared. Index is: {2}", mod.Type, ModuleLabel(mod), mod.LogAddress);
                        dbgWrite("LogErasedHandler: {0}-{1}: Log not cleared. Index is: {2}", mod.Network.Name, mod.Name, mod.LogAddress);
                        break;
                    }
                    if (tracing)
                        Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LogErasedHandler: Log cleared. New index is: {2}", mod.Type, ModuleLabel(mod), mod.LogAddress);
                    dbgWrite("LogErasedHandler: {0}-{1}: Log cleared. New index is: {2}", mod.Network.Name, mod.Name, mod.LogAddress);
                    if (mod.HasPowerMeter && mod.IsZigBee)
                    {
                        ApiCommand intervalcmd = new ApiCommand(ApiCommand.APICOMMAND.SET_LOG_INTERVAL, mod);
                        intervalcmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(LogErasedHandler);
                        ushort usageinterval = (ushort)mod.GetLogInterval();
                        // The production interval is non-zero only for bidirectional logging by a
                        // producer or by a module that ignores the measuring sign. Example: usage
                        // interval 60 on a bidirectional producer sends 60 and 60; on a consumer
                        // it sends 60 and 0.
                        ushort productioninterval = (!mod.IsProducer && !mod.IgnoreMeasuringSign || !mod.LogsBidirectional) ? (ushort)0 : usageinterval;
                        if (tracing)
                            Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Setting logging intervals: u={2}, p={3}", mod.Type, ModuleLabel(mod), usageinterval, productioninterval);
                        PWCore.dbgWrite("ClearModuleLog: {0}-{1}: Setting logging intervals: u={2}, p={3}", mod.Network.Name, mod.Name, usageinterval, productioninterval);
                        intervalcmd.ApiHandle = (cmd.IOModule.Specialized as PWNRInterface).SendSetPowerMeasurementIntervalRequest(intervalcmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, usageinterval, productioninterval);
                        break;
                    }
                    // Without a ZigBee power meter, the chain ends here with the flag cleared.
                    mod.LogNeedsCleared = false;
                    break;
                case ApiCommand.APICOMMAND.SET_LOG_INTERVAL:
                    mod.LogNeedsCleared = false;
                    if (tracing)
                        Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Logging intervals set", mod.Type, ModuleLabel(mod));
                    PWCore.dbgWrite("ClearModuleLog: {0}-{1}: Logging intervals set", mod.Network.Name, mod.Name);
                    break;
            }
        }

        /// <summary>
        /// Completion of the Sense report interval. It only logs, because DoSendParameters is
        /// cleared by the chained boundary command.
        /// </summary>
        internal static void SetIntervalHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: SetIntervalHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            if (!cmd.IsSuccess) return;
            dbgWrite("{0}:{1} Interval set. type={2}", mod.Network.Name, mod.MACAddress, mod.Type);
        }

        /// <summary>
        /// Clears DoSendParameters only on success, so a failed set is repeated at a later wake.
        /// </summary>
        internal static void SetParametersHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: SetParametersHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            if (!cmd.IsSuccess) return;
            mod.DoSendParameters = false;
            dbgWrite("{0}:{1} Parameters set. type={2}", mod.Network.Name, mod.MACAddress, mod.Type);
        }

        /// <summary>
        /// Clears ScanDoCalibration on success. The log text reuses the parameters message.
        /// </summary>
        internal static void DoCalibrateHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: DoCalibrateHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            if (!cmd.IsSuccess) return;
            mod.ScanDoCalibration = false;
            dbgWrite("{0}:{1} Parameters set. type={2}", mod.Network.Name, mod.MACAddress, mod.Type);
        }

        /// <summary>
        /// Records the attempt time in LastClockSetCommand on any finish, successful or not.
        /// </summary>
        internal static void SetClockHandler(ApiCommand cmd)
        {
            if (!cmd.IsFinished) return;
            PWModule mod = cmd.Module;
            mod.LastClockSetCommand = DateTime.Now;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: SetClockHandler {2} {3}", mod.Type, ModuleLabel(mod), cmd.Command, cmd.State);
            if (!cmd.IsSuccess) return;
            dbgWrite("{0}:{1} Clock set. type={2}", mod.Network.Name, mod.MACAddress, mod.Type);
        }

        /// <summary>
        /// Queues SET_SLEEP_BEHAVIOR at high priority with two retries. A module already pending is
        /// skipped when seen less than 60 seconds ago; otherwise it is added to the list. Values
        /// are narrowed when sent: awake time to byte, next wake-up and interval to ushort.
        /// </summary>
        internal static void SetSleepBehaviour(PWModule mod, int awaketime, int nextwakeup, int wakeupinterval, bool now)
        {
            lock (_setSleepBehaviourList)
            {
                if (_setSleepBehaviourList.Contains(mod))
                {
                    if (mod.LastSeenSeconds < 60) return;
                }
                else
                    _setSleepBehaviourList.Add(mod);
            }
            PWModuleInterface iomod = GetInterface(mod);
            // Returns after the module was added to the list if it has no sleepy-device interface.
            // The entry stays until a wake-up or a successful reply removes it.
            if (iomod == null || !(iomod.Specialized is PWSleepyEndDeviceInterface)) return;
            if (IsTracing(PWSettings.TraceFlags.Valnelix))
                Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: Setting sleep behaviour: wu={2}, nwu={3}, wui={4}", mod.Type, ModuleLabel(mod), awaketime, nextwakeup, wakeupinterval);
            TraceSED(mod, "{0}|{1}|SetSleep|{2}|{3}|{4}\r\n", PWFormat.ISODateTimeString(DateTime.Now), mod.Name, awaketime, nextwakeup, wakeupinterval);
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_SLEEP_BEHAVIOR, mod);
            cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(SetSleepHandler);
            cmd.Retries = 2;
            cmd.ApiHandle = (iomod.Specialized as PWSleepyEndDeviceInterface).SendSetSleepBehaviourRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High, (byte)awaketime, (ushort)nextwakeup, (ushort)wakeupinterval);
        }

        /// <summary>
        /// Finds the trigger for a module port, or creates one from a per-type name template
        /// translated by PWTranslate.T. For two-port types, any port other than 1 takes the second
        /// name. Sense modules without a boundary action and unlisted types get null. Every
        /// returned trigger gets a fresh LastSeenDate and is stored.
        /// </summary>
        internal static PWTrigger CheckTrigger(PWModule mod, uint port)
        {
            PWTrigger trigger = PWTrigger.GetByModule(mod, port);
            if (trigger.Id == 0)
            {
                string name;
                switch (mod.Type)
                {
                    case PWModule.TYPE_SWITCH:
                    case PWModule.TYPE_ENOCEAN_SWITCH:
                        name = port == 1u ? "{Switch_{0}_L}" : "{Switch_{0}_R}";
                        break;
                    case PWModule.TYPE_ENOCEAN_CONTACT:
                        name = port == 1u ? "{Contact_{0}_1}" : "{Contact_{0}_2}";
                        break;
                    case PWModule.TYPE_LGZED:
                        name = port == 1u ? "{Switch_{0}_T}" : "{Switch_{0}_B}";
                        break;
                    case PWModule.TYPE_SENSE:
                        if (mod.SenseBoundaryAction == "") return null;
                        name = "{Sense_{0}_{1}}";
                        break;
                    case PWModule.TYPE_SCAN:
                        name = "{Scan_{0}}";
                        break;
                    default:
                        return null;
                }
                trigger = PWTrigger.CreateFromModule(mod, port, PWTranslate.T(name));
            }
            if (trigger == null) return null;
            trigger.LastSeenDate = DateTime.Now;
            trigger.Store();
            return trigger;
        }

        #endregion

        #region network open/close

        /// <summary>
        /// Cancels the network's commands and stops each per-network worker thread. It then resets
        /// the session date of online modules, drops their entries from _imodules and raises module
        /// info updates. Finally it zeroes the counters, clears the port name and marks the network
        /// inactive. Each stage swallows its own exceptions so later stages still run, and commands
        /// are cancelled again between stages.
        /// </summary>
        internal static void StopNetwork(PWNetwork netw)
        {
            if (netw == null) return;
            dbgWrite("Stopping threads for '{0}'", netw.Name);
            PWNetworkInterface iofm = GetInterface(netw);
            try
            {
                ApiCommand.CancelAll(netw);
                // Stop network specific threads
                AcceptModulesThread.StopThread(netw);
                GetOwnershipThread.StopThread(netw);
                InventoryScanThread.StopThread(netw);
                NodeInfoThread.StopThread(netw);
                RetreiveModuleLogThread.StopThread(netw);
                QueryNodeThread.StopThread(netw);
                SendSwitchGroupThread.StopThread(netw);
                SwitchAppliancesThread.StopThread(netw);
                WaitForNCOnlineThread.StopThread(netw);
                OTAThread.StopThread(netw);
                ApiCommand.CancelAll(netw);
            }
            catch (Exception) { }

            try
            {
                ApiCommand.CancelAll(netw);
                foreach (PWModule m in netw.Modules)
                {
                    if (m.Online) m.LastSessionUpdateDate = Constant.VALNELIX_MINDATE;
                    PWIO._imodules.Remove(m.MACId);
                    if (_OnModuleInfoUpdate != null) _OnModuleInfoUpdate(m);
                }
            }
            catch (Exception) { }
            netw.OnlineCount = 0;
            netw.OnlineExpected = 0;
            netw.Quality = 0;
            netw.PortName = "";
            netw.Active = false;
            netw.CallUpdateHandler(false);
            dbgWrite("Done stopping threads for'{0}'", netw.Name);
        }

        /// <summary>
        /// When the port was already closed, the modules' online state is also cleared. With no
        /// interface, CloseNetwork(null) returns at once and nothing is forced.
        /// </summary>
        internal static void CloseNetwork(PWNetwork netw)
        {
            PWNetworkInterface iofm = GetInterface(netw);
            bool force = iofm != null ? !iofm.IsPortOpen : false;
            CloseNetwork(iofm);
            if (force)
                foreach (PWModule m in netw.Modules)
                    m.ClearOnline();
        }
        private static List<PWNetworkInterface> _openNetworkInterfaces = new List<PWNetworkInterface>(0);
        internal static List<PWNetworkInterface> OpenNetworkInterfaces { get { return _openNetworkInterfaces; } set { _openNetworkInterfaces = value; } }
        /// <summary>
        /// Built fresh on every read from the stored network list, keeping only networks that
        /// currently have an interface.
        /// </summary>
        internal static List<PWNetworkInterface> DefinedNetworkInterfaces
        {
            get
            {
                IList<PWNetwork> netList = PWNetwork.List;
                List<PWNetworkInterface> iofmList = new List<PWNetworkInterface>(netList.Count);
                PWNetworkInterface ionetw;
                foreach (PWNetwork netw in netList)
                {
                    ionetw = GetInterface(netw);
                    if (ionetw != null) iofmList.Add(ionetw);
                }
                return iofmList;
            }
        }

        /// <summary>
        /// Stops the network's threads, closes the port and removes the interface from the network
        /// layer and both interface lists. It then clears every module interface entry, not only
        /// this network's. The later blocks repeat the cancel, unsubscribe and close steps, each in
        /// its own try, so a failure in one does not skip the others.
        /// </summary>
        internal static void CloseNetwork(PWNetworkInterface ionetw)
        {
            PWNetwork netw = null;
            try
            {
                if (ionetw == null) return;
                netw = GetNetwork(ionetw);
                PWIO.StopNetwork(netw);
                try
                {
                    ionetw.CloseSerialPort();
                    PWNetworks.Instance.RemovePWNetworkInterface(ionetw);
                    lock (OpenNetworkInterfaces)
                        OpenNetworkInterfaces.Remove(ionetw);
                    lock (PWIO.NetworkInterfaces)
                        PWIO.NetworkInterfaces.Remove(ionetw);
                }
                catch (Exception) { }
                _imodules.Clear();
            }
            catch { }
            try
            {
                ApiCommand.CancelAll(netw);
                ionetw.RequestJoinPermission -= new EventHandler<PWRequestJoinPermissionEventArgs>(ionetw_OnRequestJoinPermission);
                _openNetworkInterfaces.Remove(ionetw);
                _networkconversiontable.Remove(ionetw);
            }
            catch { }
            try
            {
                ionetw.CloseSerialPort();
            }
            catch { }
        }

        /// <summary>
        /// Queues an interface for closing at most once. If the lock is not obtained within 500 ms,
        /// the request is dropped.
        /// </summary>
        internal static void AddAbortedNetwork(PWNetworkInterface nwio)
        {
            if (Monitor.TryEnter(_abortedNetworks, 500))
                try
                {
                    if (!_abortedNetworks.Contains(nwio)) _abortedNetworks.Add(nwio);
                }
                finally { Monitor.Exit(_abortedNetworks); }
        }

        /// <summary>
        /// Closes every queued interface and empties the queue. If the lock stays busy for 500 ms,
        /// the whole pass is skipped and the entries wait for the next call.
        /// </summary>
        internal static void CheckClosedNetworks()
        {
            try
            {
                if (Monitor.TryEnter(_abortedNetworks, 500))
                {
                    try
                    {
                        foreach (PWNetworkInterface ionetw in _abortedNetworks)
                        {
                            CloseNetwork(ionetw);
                        }
                        _abortedNetworks.Clear();
                    }
                    finally { Monitor.Exit(_abortedNetworks); }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the join, module info and appliance info subscribers, then empties the port and
        /// module tables and resets the network API.
        /// </summary>
        internal static void Close()
        {
            #region publish events
            _OnModuleJoinRequest = null;
            _OnModuleInfoUpdate = null;
            _OnApplianceInfoUpdate = null;
            #endregion

            ClosePorts();
            bool pw = PWDBObject.isOpen;
        }

        /// <summary>
        /// Empties the open interface, module interface and public network lists under their locks
        /// before resetting the API.
        /// </summary>
        internal static void ClosePorts()
        {
            lock (OpenNetworkInterfaces)
                OpenNetworkInterfaces.Clear();

            lock (PWIO._imodules)
                PWIO._imodules.Clear();

            lock (_publicNetworks)
                _publicNetworks.Clear();

            PWNetworks.ResetApi();
        }
        #endregion

        /// <summary>
        /// Parses the hex MAC text and passes it on to the numeric overload.
        /// </summary>
        internal static bool AddMacToNC(PWNetwork netw, string mac)
        {
            return AddMacToNC(netw, PWBin.HexStringToUInt64(mac));
        }

        /// <summary>
        /// Asks the NC to accept a MAC and waits up to 3000 ms. Returns true only on success within
        /// that time.
        /// </summary>
        internal static bool AddMacToNC(PWNetwork netw, ulong macid)
        {
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ADD_TO_NC, netw.NC);
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            cmd.ApiHandle = ((PWNCInterface)ionetw.NCModule.Specialized).SendAddModuleToNetworkRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, macid);
            if (cmd.Wait(3000) && cmd.IsSuccess)
            {
                dbgWrite("{0}:{1} Added MAC '{2} to NC", netw.Name, netw.NC.Name, PWBin.UInt64ToHexString(macid));
                return true;
            }
            else
            {
                dbgWrite("{0}:{1} Could not add MAC '{2} to NC", netw.Name, netw.NC.Name, PWBin.UInt64ToHexString(macid));
                return false;
            }
        }

        /// <summary>
        /// Third-party nodes are ignored unless the F_LegrandZed setting is on. A node is admitted
        /// when a join handler approves it, or when it is a stored module registered to the network
        /// whose MAC equals this interface's MAC. Admitted nodes go through ProcessModule.
        /// </summary>
        internal static void ionetw_OnRequestJoinPermission(object sender, PWRequestJoinPermissionEventArgs e)
        {
            PWNetwork netw = GetNetwork(e.NetworkInterface);
            if (netw.Id == 0) return;
            bool thirdparty = PWModuleInterface.IsThirdParty(e.ModuleMacId);
            if ((thirdparty && !PWSettings.F_LegrandZed)) return; // Ignore Legand nodes when not allowed

            PWModule mod = PWModule.GetByAddress(e.ModuleMacId);
            // Online state is cleared before the handlers are asked, so they see the node as
            // offline.
            mod.ClearOnline();
            // ask whether this node may join
            bool allow = (_OnModuleJoinRequest!=null) ? _OnModuleJoinRequest(netw, mod) : false;

            mod = PWIO.GetModule(e.ModuleMacId);
            // Example: a stored module already registered to the network with this interface's MAC
            // is let back in even when the handler refuses or no handler is subscribed.
            e.AllowNodeToJoin = allow || (mod.Id > 0 && mod.NetworkId != 0 && mod.Network.MACId == e.NetworkInterface.MacId);
            if (e.AllowNodeToJoin)
                ProcessModule(netw, mod);
        }

        /// <summary>
        /// Processes the joined node, then marks a third-party node as seen at once, or queries any
        /// other node without waiting.
        /// </summary>
        internal static void ionetw_ModuleJoinedNetwork(object sender, PWModuleJoinedNetworkEventArgs e)
        {
            PWModuleInterface iomod = e.Module;
            PWModule mod = PWModule.GetByAddress(PWBin.UInt64ToHexString(iomod.MacId));
            PWNetwork netw = GetNetwork(e.Module.NetworkInterface);
            ProcessModule(netw, mod);
            if (PWModuleInterface.IsThirdParty(mod.MACId))
            {
                mod.LastInfoDate = mod.LastSeenDate = DateTime.Now;
                mod.CallUpdateHandler(false);
            }
            else
                QueryNodeThread.QueryNodeDirectNoWait(mod, iomod);
        }

        /// <summary>
        /// Resets the failure count, status and every leave, reset and delete flag, stamps the join
        /// date, and takes the protocol version from the NC as "&lt;major&gt;.0". It moves the
        /// module out of another network and types third-party nodes as LGZED. It then stores the
        /// module, adds it to this network and raises onModuleInfoUpdate. Example: an NC at major
        /// version 2 gives "2.0".
        /// </summary>
        private static void ProcessModule(PWNetwork netw, PWModule mod)
        {
            bool thirdparty = PWModuleInterface.IsThirdParty(mod.MACId);
            bool newmodule = mod.Id == 0;
            mod.FailedCount = 0;
            mod.ProtocolVersion = netw.NC.ProtocolMajorVersionNumber.ToString() + ".0";
            mod.JoinAllowedDate = DateTime.Now;
            mod.HasLeft = mod.IsReset = false;
            mod.IsPendingDelete = mod.IsPendingLeave = mod.IsPendingReset = false;
            if ((mod.Network != null) && (mod.Network != netw))
                mod.Network.RemoveModule(mod);

            mod.Status = 0;
            if (thirdparty)
            {
                mod.Type = PWModule.TYPE_LGZED;
                if (newmodule)
                    dbgWrite("New Legrand member {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
                else
                    dbgWrite("Existing Legrand member {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
            }
            if (newmodule)
                dbgWrite("New member {0}:{1}-{2}", netw.Name, mod.Id, mod.MACAddress);
            else
                dbgWrite("Existing member {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
            mod.Store();
            netw.AddModule(mod);
            if (_OnModuleInfoUpdate != null) _OnModuleInfoUpdate(mod);
        }

        /// <summary>
        /// Module interfaces by MAC. Entries are removed per module in StopNetwork and cleared all
        /// at once on close.
        /// </summary>
        internal static Dictionary<ulong, PWModuleInterface> _imodules = new Dictionary<ulong, PWModuleInterface>();

        internal static List<PWNetworkInterface> NetworkInterfaces { get { return new List<PWNetworkInterface>(PWNetworks.Instance.NetworkList); } }

        /// <summary>
        /// Cache from interface to stored network. Only networks with a positive Id are added.
        /// </summary>
        private static Dictionary<PWNetworkInterface, PWNetwork> _networkconversiontable = new Dictionary<PWNetworkInterface, PWNetwork>();

        /// <summary>
        /// Returns the cached network, or looks it up by the interface MAC in hex and caches it
        /// when found. An unknown MAC returns the lookup result with Id 0, which callers check. An
        /// exception returns null.
        /// </summary>
        internal static PWNetwork GetNetwork(PWNetworkInterface ionetw)
        {
            try
            {
                PWNetwork netw;
                if (!_networkconversiontable.TryGetValue(ionetw, out netw) || netw.Id == 0)
                {
                    String ha = PWHexEncoding.UInt64ToHexString(ionetw.MacId);
                    netw = PWNetwork.GetByAddress(ha);
                    if (netw.Id > 0)
                    {
                        _networkconversiontable.Add(ionetw, netw);
                    }
                }
                return netw;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Makes the network's NC record match the interface's NC module. If it does not, the
        /// module with that MAC is stored as the NC, named after its MAC from index 10, and added
        /// to the network, and the network's NC is read again.
        /// </summary>
        internal static PWModule GetNC(PWNetworkInterface ionetw)
        {
            PWNetwork netw = GetNetwork(ionetw);
            PWModule mod = netw.NC;
            if (mod.Id <= 0 || mod.MACId != ionetw.NCModule.MacId)
            {
                mod = PWModule.GetByAddress(ionetw.NCModule.MacId);
                mod.Name = mod.MACAddress.Substring(10);
                mod.Type = PWModule.TYPE_NC;
                mod.Store();
                netw.AddModule(mod);
                mod = netw.NC;
            }
            return mod;
        }

        /// <summary>
        /// Same as GetNC, but for the MC, matched against the interface's own MAC.
        /// </summary>
        internal static PWModule GetMC(PWNetworkInterface ionetw)
        {
            PWNetwork netw = GetNetwork(ionetw);
            PWModule mod = netw.MC;
            if (mod.Id <= 0 || mod.MACId != ionetw.MacId)
            {
                mod = PWModule.GetByAddress(ionetw.MacId);
                mod.Name = mod.MACAddress.Substring(10);
                mod.Type = PWModule.TYPE_MC;
                mod.Store();
                netw.AddModule(mod);
                mod = netw.MC;
            }
            return mod;
        }

        /// <summary>
        /// Sets status 1, stores the module and raises onModuleInfoUpdate. A null module is
        /// ignored.
        /// </summary>
        internal static void UpdateModule(PWModule mod, DateTime timestamp)
        {
            if (mod == null) return;
            mod.Status = 1;
            mod.Store();
            if (_OnModuleInfoUpdate != null) _OnModuleInfoUpdate(mod);
        }

        #region network management

        /// <summary>
        /// Reads the NC's node table and reconciles each entry with stored modules. It returns two
        /// lists: the first holds MC, NC and every processed member, the second members still
        /// registered to another network. First the protocol is probed, the NC interface is
        /// re-queried up to three times, and the table request is retried for up to 300 seconds
        /// while the NC is online. Any failure returns the lists as they stand.
        /// </summary>
        internal static List<List<PWModule>> GetNCTable(PWNetwork netw)
        {
            List<PWModule> list = new List<PWModule>();
            List<PWModule> foundlist = new List<PWModule>();
            List<List<PWModule>> retval = new List<List<PWModule>>(2);
            retval.Add(list);
            retval.Add(foundlist);
            dbgWrite("Getting Node table {0}:{1}", netw.Id, netw.MACAddress);
            try
            {
                ApiCommand.CancelAll(netw);
                // Check if the targetted protocol is available on the network
                if (!QueryNodeThread.QueryNodeDirect(netw.NC, 4, 1))
                {
                    // protocol message was not replied to: switch to legacy
                    PWCore.SwitchProtocol(netw, -1);
                    // If neither probe gets an answer, the protocol is forced back to the MC's
                    // major version; a negative value means forced.
                    if (!QueryNodeThread.QueryNodeDirect(netw.NC, 4, 1))
                    {
                        // switch back
                        PWCore.SwitchProtocol(netw, -netw.MC.ProtocolMajorVersionNumber);
                    }
                }
                PWNetworkInterface ionetw = PWIO.GetInterface(netw);

                // from here back to target protocol
                PWCore.SwitchProtocol(netw, -netw.NC.ProtocolMajorVersionNumber);
                
                // By this point the protocol has been forced to the NC's major version, whatever
                // the probe found.
                PWModuleInterface iofm = PWIO.GetInterface(netw.NC);

                // if the NC node isn't even talking at protocol 3, return an empty list
                if (iofm == null) return retval;
                PWNCInterface ncInterface = (iofm.Specialized as PWNCInterface);
                for (int tries = 0; (tries < 3) && (ncInterface == null); tries++)
                {
                    QueryNodeThread.QueryNodeDirect(netw.NC, 4, 5);
                    ncInterface = (iofm.Specialized as PWNCInterface);
                }
                if (ncInterface == null) return retval;
                ApiCommand Cmd = null;
                DateTime endTime = DateTime.Now.AddSeconds(300);
                // Each round re-queries the NC up to three times, cancels pending commands and
                // waits up to 20 s for the table. A failed round pauses one second.
                do
                {
                    for (int idx = 0; (idx < 3) && !QueryNodeThread.QueryNodeDirect(netw.NC, 4, 5); idx++)
                    { }

                    ApiCommand.CancelAll(netw);
                    Cmd = new ApiCommand(ApiCommand.APICOMMAND.REQUEST_NC_TABLE, netw.NC);
                    Cmd.ApiHandle = ncInterface.SendPopulateModulesRequest(Cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
                    Cmd.WaitAndRetry(20000, 0);
                    if ( !Cmd.IsSuccess) System.Threading.Thread.Sleep(1000);
                } while (!Cmd.IsSuccess && (netw.NC.Online && (endTime>DateTime.Now)));
                ApiCommand.CancelAll(netw);
                if (!Cmd.IsSuccess) return retval;

                list.Add(netw.MC);
                list.Add(netw.NC);
                PWPopulateCommandResult result = Cmd.ApiResult as PWPopulateCommandResult;
                // then update all nodes
                foreach (KeyValuePair<int, ulong> item in result.ModuleTable)
                {
                    try
                    {
                        // A new MAC is stored, typed LGZED and activated only when third-party
                        // nodes are allowed. A known third-party node is attached when allowed. A
                        // known module of another network is taken over when it answers an info
                        // request through this or its old interface; otherwise it goes in the
                        // second list. Unattached modules are then added, and each gets an
                        // appliance check.
                        PWModule mod = PWModule.GetByAddress(item.Value);
                        if (mod.Id == 0)
                        {
                            mod.Status = 0;
                            if (PWModuleInterface.IsThirdParty(item.Value))
                            {
                                if (!PWSettings.F_LegrandZed)
                                { dbgWrite("Unallowed unknown 3rd party member {0}:{1}-{2}:{3}", netw.Name, item.Key, mod.MACAddress, mod.Type); }
                                else
                                {
                                    dbgWrite("Allowed unknown 3rd party member {0}:{1}-{2}:{3}", netw.Name, item.Key, mod.MACAddress, mod.Type);
                                    mod.Type = PWModule.TYPE_LGZED;
                                    mod.Status = 1;
                                }
                            }
                            dbgWrite("New member 000000:{1}-{2}:{3}", netw.Name, item.Key, mod.MACAddress, mod.Type);
                            mod.Store();
                        }
                        else if (PWModuleInterface.IsThirdParty(item.Value))
                        {
                            if (!PWSettings.F_LegrandZed)
                            { dbgWrite("Unallowed 3rd party member {0}:{1}-{2}:{3}", netw.Name, item.Key, mod.MACAddress, mod.Type); }
                            else
                            {
                                dbgWrite("Allowed 3rd party member {0}:{1}-{2}:{3}", netw.Name, item.Key, mod.MACAddress, mod.Type);
                                mod.Type = PWModule.TYPE_LGZED;
                                mod.Status = 1;
                                AddModuleToNetwork(netw, mod);
                            }
                        }
                        else if (mod.Network == null)
                        {
                            dbgWrite("Available member 000000:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
                        }
                        else if (mod.Network != netw)
                        {
                            PWNetwork othernetw = mod.Network;
                            PWNetworkInterface otherionetw = GetInterface(othernetw);
                            iofm = ionetw.GetModuleByMacId(mod.MACId);
                            if (iofm == null) iofm = otherionetw.GetModuleByMacId(mod.MACId);
                            if (iofm != null)
                            {
                                // The interface entry is pointed at this network before the info
                                // request, so the request goes out through this network.
                                iofm.NetworkInterface = ionetw;
                                Cmd = new ApiCommand(ApiCommand.APICOMMAND.INFO, mod);
                                Cmd.ApiHandle = iofm.SendModuleInfoRequest(Cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
                                Cmd.Wait(4000);
                                if (Cmd.IsSuccess)
                                {
                                    dbgWrite("Moved from network: {0}:{1}-{2}:{3}", othernetw.Name, mod.Id, mod.MACAddress, mod.Type);
                                    mod.Network.RemoveModule(mod);
                                }
                            }
                            if (mod.Network != null)
                            {
                                foundlist.Add(mod);
                                dbgWrite("Member of other network: {0}:{1}-{2}:{3}", othernetw.Name, mod.Id, mod.MACAddress, mod.Type);
                            }
                        }
                        else
                        {
                            dbgWrite("Existing member {0}:{1}-{2}:{3}", netw.Name, mod.Id, mod.MACAddress, mod.Type);
                        }
                        if (mod.Network == null)
                        {
                            AddModuleToNetwork(netw, mod);
                            if (mod.Network == null) dbgWrite("not attached");
                        }
                        else if (!netw.Modules.Contains(mod))
                            netw.Refresh();
                        list.Add(mod);
                        mod.LastAttemptDate = Constant.VALNELIX_MINDATE;
                        PWCore.CheckAndCreateNewAppliance(mod);
                    }
                    catch (Exception) { }
                }
                // LastNodeListRequest is set whenever the table request succeeded, since MC and NC
                // are in the list by then.
                if (list.Count > 0) netw.LastNodeListRequest = DateTime.Now;
                PWClassObject.FlushStorageCache(String.Format("GetNCTable('{0}')", netw.Name));
            }
            catch (Exception) { }

            return retval;
        }

        /// <summary>
        /// If the module belongs to another network that has an interface, a removal is sent to
        /// that NC when its port is open, without waiting for a reply, and the module is dropped
        /// from that interface's list. The module is then added to the target network. When the
        /// target has an interface, the module is registered there and pointed back to it.
        /// </summary>
        public static void AddModuleToNetwork(PWNetwork netw, PWModule mod)
        {
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            if (mod.Network != netw)
            {
                PWNetworkInterface otherionetw = GetInterface(mod.Network);
                if (otherionetw != null)
                {
                    otherionetw.GetModuleByMacId(mod.MACId);
                    try
                    {
                        if (otherionetw.IsPortOpen)
                        {
                            AcceptModulesThread.RemoveAllowed(mod.Network, mod.MACAddress);
                            ApiCommand removecmd = new ApiCommand(ApiCommand.APICOMMAND.REMOVE_FROM_NC, mod.Network.NC);
                            ((PWNCInterface)otherionetw.NCModule.Specialized).SendRemoveNodeFromNetworkRequest(removecmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, mod.MACId);
                        }
                    }
                    catch { }
                    otherionetw.RemoveModuleFromList(mod.MACId);
                }
            }
            netw.AddModule(mod);
            if (ionetw != null) ionetw.AddModuleByMacId(mod.MACId).NetworkInterface = ionetw;
        }
        #endregion

        public static bool Allow3rdPartyNodes { get; set; }
        /// <summary>
        /// Opens or closes joining on the NC, first querying the NC if its module info is missing.
        /// Allow3rdPartyNodes is passed along with the request. Returns false for a null or unsaved
        /// network, a missing NC interface, or a command that fails after retries.
        /// </summary>
        internal static bool SendAllowModulesToJoinRequest(PWNetwork netw, bool allow)
        {
            try
            {
                if (netw == null || netw.Id == 0) return false;
                PWModuleInterface ionc = GetInterface(netw.NC);
                if (ionc == null) return false;
                PWNCInterface iofm = ionc.Specialized as PWNCInterface;
                if (iofm == null) return false;
                if (iofm.Module.ModuleInfo == null)
                    if (!QueryNodeThread.QueryNodeDirect(netw.NC, ionc, 4000, 3))
                        return false;
                if (allow && PWSettings.F_LegrandZed) PWCore.dbgWrite("**** SendAllowModulesToJoinRequest[{0}] 3rd party {1}", netw, Allow3rdPartyNodes ? "allowed" : "ignored");
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ALLOW_NODES_TO_JOIN, netw.NC);
                cmd.ApiHandle = iofm.SendAllowNewModulesToJoinRequest(cmd, ApiCommand.ApiResultHandler,
                    PWRequestPriority.Normal,
                    allow,
                    Allow3rdPartyNodes);
                cmd.WaitAndRetry(5000, 2);
                return cmd.IsSuccess;
            }
            catch (Exception ex) { PWCore.dbgWrite("Exception in SendAllowModulesToJoinRequest[{0}] {1} - {2}", netw, ex.Message, ex.StackTrace); }
            return false;
        }

        /// <summary>
        /// Waits for the MC to answer, with up to nine half-second pauses and failure on the tenth
        /// miss. It then reads the public networks and makes up to five passes, requesting
        /// ownership as existing owner of the network whose NC MAC matches this network's NC.
        /// </summary>
        internal static bool RestartMC(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface( netw );
            PWModule ncmod = netw.NC;
            // Check if the target protocol is available on the network
            int attempts = 0;
            while (!QueryNodeThread.QueryNodeDirect(netw.MC, ionetw))
            {
                if (++attempts == 10) return false;
                System.Threading.Thread.Sleep(500);
            }

            ApiCommand getnetinfosCmd = new ApiCommand(ApiCommand.APICOMMAND.GET_PUBLIC_NETWORKS, netw.MC);
            getnetinfosCmd.ApiHandle = ionetw.SendPublicNetworkInfoRequest(getnetinfosCmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
                getnetinfosCmd.WaitAndRetry(20000, 1);
                if (!getnetinfosCmd.IsSuccess) return false;
            List<PWPublicNetworkInfo> publicnetworks = new List<PWPublicNetworkInfo>( ( (PWPublicNetworkInfoResult)getnetinfosCmd.ApiResult ).NetworkInfo );
            if (ncmod != null)
            {
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    // get the info about the network
                    foreach (PWPublicNetworkInfo i in publicnetworks)
                    {
                        // if this network is the target network, request ownership of it
                        if (PWFormat.MatchMac(PWBin.UInt64ToHexString(i.NCMacId), ncmod.MACAddress)
                            && RequestOwnership(netw, i, false))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps querying the MC, reopening the port when it is closed, until the MC answers. It
        /// then reads the public networks into _publicNetworks, which is emptied on failure, checks
        /// the stack status and returns that list.
        /// </summary>
        internal static List<PWPublicNetworkInfo> GetPublicNetworkInfoRequest(PWNetwork netw)
        {
            ApiCommand.CancelAll(netw);
            PWNetworkInterface ionetw = GetInterface(netw);

            // Check if the target protocol is available on the network
            while (!QueryNodeThread.QueryNodeDirect(netw.MC, ionetw))
            {
                if (!ionetw.IsPortOpen)
                    ionetw.OpenSerialPort();
                System.Threading.Thread.Sleep(500);
            }
            ionetw = GetInterface(netw);
            ApiCommand getnetinfocmd = new ApiCommand(ApiCommand.APICOMMAND.GET_PUBLIC_NETWORKS, netw.MC);
            getnetinfocmd.ApiHandle = ionetw.SendPublicNetworkInfoRequest(getnetinfocmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
            getnetinfocmd.WaitAndRetry(20000, 1);
            if (getnetinfocmd.IsSuccess)
            {
                _publicNetworks = new List<PWPublicNetworkInfo>(((PWPublicNetworkInfoResult)getnetinfocmd.ApiResult).NetworkInfo);
            }
            else
            {
                _publicNetworks = new List<PWPublicNetworkInfo>();
            }
            CheckStackStatus(netw);

            return _publicNetworks;
        }

        /// <summary>
        /// Requests ownership as a new or existing owner and waits up to 60 seconds.
        /// </summary>
        internal static bool RequestOwnership(PWNetwork netw, PWPublicNetworkInfo ninfo, bool newowner)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.REQUEST_OWNERSHIP, netw.MC);
            cmd.ApiHandle = ionetw.SendNCOwnershipRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, ninfo, newowner ? PWOwnershipKey.New : PWOwnershipKey.Existing);
            cmd.Wait(60000);
            return cmd.IsSuccess;
        }

        /// <summary>
        /// Returns true without switching when protocol switching is off or the MC speaks major
        /// version 1. Exceptions give false.
        /// </summary>
        internal static bool SwitchProtocol(PWModule mod)
        { 
            try
            {
                PWNetwork netw = mod.Network;
                if (!netw.SwitchProtocolsAllowed || netw.MC.ProtocolMajorVersionNumber==1)
                    return true;
                return SwitchProtocol(mod.Network, mod.ProtocolMajorVersionNumber);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// A negative version forces the switch even if it equals the current one, and its
        /// magnitude is used: -3 forces version 3, while 3 returns early when CurrentProtocol is
        /// already 3. With an MC at version 1, only CurrentProtocol is set. Going down to 1 from a
        /// newer NC first sets the NC time broadcast. CurrentProtocol is recorded even if the
        /// switch command failed, and the return value reports that command.
        /// </summary>
        internal static bool SwitchProtocol(PWNetwork netw, int majorversion)
        {
            try
            {
                if (netw.SwitchProtocolsAllowed == false)
                    return true;
                bool forcedswitch = majorversion < 0;
                majorversion = Math.Abs(majorversion);
                if (netw.MC.ProtocolMajorVersionNumber == 1)
                {
                    netw.CurrentProtocol = netw.MC.ProtocolMajorVersionNumber;
                    for (int attempts = 0; (!QueryNodeThread.QueryNodeDirect(netw.MC, 4, 3)) && (attempts < 10) ; attempts++)
                    {
                        ApiCommand.CancelAll(netw);
                    }
                    return true;
                }
                for(int attempts=0;(!QueryNodeThread.QueryNodeDirect(netw.MC,4,3)) &&(attempts<10) ;attempts++)
                {
                    ApiCommand.CancelAll(netw);
                }

                if (!forcedswitch && netw.CurrentProtocol == majorversion) return true;
                if (netw.NC.ProtocolMajorVersionNumber > 1 && majorversion == 1)
                {
                    PWNCInterface nciom = GetInterface(netw.NC).Specialized as Valnelix.IO.Network.PWNCInterface;
                    ApiCommand setbroadcastcmd = new ApiCommand(ApiCommand.APICOMMAND.SET_TIME_BROADCAST, netw.NC);
                    setbroadcastcmd.ApiHandle = nciom.SendSetTimeBroadcastIntervalRequest(setbroadcastcmd, ApiCommand.ApiResultHandler, PWRequestPriority.High, (byte)PWSettings.TimeSyncInterval, false);
                    setbroadcastcmd.Wait(3000);
                }

                PWNetworkInterface ionetw = GetInterface(netw);

                ApiCommand protocolcmd = new ApiCommand(ApiCommand.APICOMMAND.SWITCH_PROTOCOL, netw.MC);
                protocolcmd.ApiHandle = ionetw.SendSetCommunicationVersionRequest(protocolcmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, new PWSimpleVersion(majorversion, 0));
                protocolcmd.Wait(3000);
                for (int attempts = 0; (!QueryNodeThread.QueryNodeDirect(netw.MC, 4, 3)) && (attempts < 10) ; attempts++)
                {
                }
                netw.CurrentProtocol = majorversion;
                PWIO.dbgWrite("{0}: Protocol switched to {1}", netw.MACAddress, netw.CurrentProtocol);
                return ( protocolcmd.IsSuccess);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Adds the module to the group given as hex MAC on the given ports, with two retries of
        /// 3000 ms. Returns false when the module has no NR interface.
        /// </summary>
        internal static bool AddToBroadcastGroup(PWModule mod, String grpmac, PWPortMask ports)
        {
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ADD_TO_BROADCAST_GROUP, mod);
            PWNRInterface nrInterface = cmd.IOModule.Specialized as PWNRInterface;
            if (nrInterface == null) return false;
            ulong longgrpmac = PWHexEncoding.HexStringToUInt64(grpmac);
            cmd.ApiHandle = nrInterface.SendAddToBroadcastGroupRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, longgrpmac, 0, ports);
            cmd.WaitAndRetry(3000, 2);
            return cmd.IsSuccess;
        }

        internal static bool RemoveFromBroadcastGroup(PWModule mod, String grpmac)
        {
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.REMOVE_FROM_BROADCAST_GROUP, mod);
            PWNRInterface nrInterface = cmd.IOModule.Specialized as PWNRInterface;
            if (nrInterface == null) return false;
            ulong longgrpmac = PWHexEncoding.HexStringToUInt64(grpmac);
            cmd.ApiHandle = nrInterface.SendRemoveFromBroadcastGroupRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, longgrpmac, 0);
            cmd.WaitAndRetry(3000, 2);
            return cmd.IsSuccess;
        }

        /// <summary>
        /// Only online modules are cleared. If the interface has no specialised part yet, node info
        /// is queried once before the type check.
        /// </summary>
        internal static bool ClearBroadcastGroups(PWModule mod)
        {
            if (!mod.Online) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.CLEAR_BROADCAST_GROUPS, mod);
            if (cmd.IOModule == null) return false;
            if (cmd.IOModule.Specialized == null)
                QueryNodeThread.QueryNodeInfoDirect(mod, 5, 2);
            PWNRInterface nrInterface = cmd.IOModule.Specialized as PWNRInterface;
            if (nrInterface == null) return false;
            cmd.ApiHandle = nrInterface.SendClearGroupMacTableRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, 0);
            cmd.WaitAndRetry(3000, 2);
            return cmd.IsSuccess;
        }
        /// <summary>
        /// Sends a stack status request through module record 0 and waits up to 5 s, then reads
        /// StackIsUp from the interface. When the stack is up, the NC record is realigned to the
        /// interface's NC module, or its MAC is saved on the network, and the NC is queried.
        /// </summary>
        internal static bool CheckStackStatus(PWNetwork netw)
        {
            PWNetworkInterface ionetw = GetInterface(netw);
            if (ionetw == null) return false;
            ApiCommand cmdStack = new ApiCommand(ApiCommand.APICOMMAND.GET_STACK_STATUS, PWModule.Get(0));
            cmdStack.ApiHandle = ionetw.SendStackStatusRequest(cmdStack, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
            cmdStack.Wait(5000);
            if (ionetw.StackIsUp)
            {
                PWModule mod = netw.NC;
                if (mod.Id == 0 || mod.MACId != ionetw.NCModule.MacId)
                {
                    mod = GetModule(ionetw.NCModule);
                    netw.NC = mod;
                    mod = netw.NC;
                }
                else
                {
                    netw.Set("NCMACAddress", mod.MACAddress);
                    netw.Store();
                }
                QueryNodeThread.QueryNodeDirect(mod, ionetw.NCModule);
            }
            dbgWrite("{0}: Stack status: {1}", netw.MACAddress, ionetw.StackIsUp ? "Up" : "Down");
            return ionetw.StackIsUp;
        }
        /// <summary>
        /// Resolves a stored module to its interface through its network. Returns null for an
        /// unsaved module, a missing network or a network without an interface.
        /// </summary>
        internal static PWModuleInterface GetInterface(PWModule mod)
        {
            if (mod == null || mod.Id <= 0) return null;
            PWNetwork netw = mod.Network;
            if (netw == null) return null;
            PWNetworkInterface ionetw = PWIO.GetInterface(netw);
            if (ionetw == null) return null;
            return ionetw.GetModuleByMacId(mod.MACId);
        }

        internal static PWModule GetModule(PWModuleInterface iomod)
        {
            if (iomod == null) return null;
            return PWModule.GetByAddress( iomod.MacId );
        }

        internal static PWModule GetModule(ulong macid)
        {
            return PWModule.GetByAddress(macid);
        }

        /// <summary>
        /// Looks up the interface by the network's MAC. Returns null when the network is null or
        /// unknown to the network layer.
        /// </summary>
        internal static PWNetworkInterface GetInterface(PWNetwork netw)
        {
            return (netw != null) ? PWNetworks.Instance.GetNetworkByMacId(netw.MACId) : null;
        }

        /// <summary>
        /// Stops the NC-waiting threads and cancels all commands and queued requests across all
        /// networks.
        /// </summary>
        internal static void ClearQueues()
        {
            WaitForNCOnlineThread.StopThreads();
            ApiCommand.CancelAll();
            PWRequestQueueManager.CancelAll();
        }

        #region GetLogInterval

        /// <summary>
        /// Converts a wattage into corrected pulses for a span given in seconds.
        /// </summary>
        private static double UncorrectPulses(double usage, int seconds)
        {
            return CalcPulses.WattToCorrectedPulses(usage, (PowerConsumptionTimeSpan)seconds);
        }

        #endregion

        #region Clock

        /// <summary>
        /// Queues a clock set in local time for ZigBee NC, NR, Sense or Scan modules and returns
        /// the command. The handler is attached as PostTimeHandler. Other module types, or any
        /// exception, give null.
        /// </summary>
        internal static ApiCommand SetTime(PWModule mod, ApiCommand.ApiCommandHandler handler)
        {
            try
            {
                if (!mod.IsZigBee) return null;
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_LOG_CLOCK, mod);
                cmd.PostTimeHandler = handler;
                PWModuleInterface iomod = GetInterface(mod);

                switch (mod.Type)
                {
                    case PWModule.TYPE_NC:
                    case PWModule.TYPE_NR:
                        cmd.ApiHandle = (iomod.Specialized as PWNRInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, new PWClockInfo(DateTime.Now), false);
                        break;
                    case PWModule.TYPE_SENSE:
                        cmd.ApiHandle = (iomod.Specialized as PWSenseInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, new PWClockInfo(DateTime.Now), false);
                        break;
                    case PWModule.TYPE_SCAN:
                        cmd.ApiHandle = (iomod.Specialized as PWScanInterface).SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, new PWClockInfo(DateTime.Now), false);
                        break;
                    default:
                        return null;
                }
                return cmd;
            }
            catch
            { }
            return null;
        }

        #endregion

        #region Log erase
        /// <summary>
        /// A combined module erases each part and succeeds only if all parts do. Modules on
        /// protocol below 2, or not logging, count as done. Others are flagged LogNeedsCleared and
        /// stored. A non-SED gets a direct query whose result is returned. A SED returns false, and
        /// its log is cleared at its next wake in IONetw_AnnounceAwake.
        /// </summary>
        internal static bool EraseModuleLog(PWModule mod)
        {
            if (mod.IsCombi)
            {
                bool retval = true;
                foreach (PWModule mod2 in mod.CombinedModules)
                    retval &= EraseModuleLog(mod2);
                return retval;
            }
            if (mod.ProtocolMajorVersionNumber < 2 || !mod.IsLogging) return true;
            mod.LogNeedsCleared = true;
            mod.Store();
            if (!mod.IsSED)
                return QueryNodeThread.QueryNodeDirect(mod, 4, 1);
            return false;
        }
        #endregion
        
        #region Enocean

        /// <summary>
        /// Only STZE modules are accepted; any other RealType throws PWException. Returns null when
        /// the module has no interface.
        /// </summary>
        internal static PWStealthZEInterface EnOceanGetInterface(PWModule mod)
        {
            if (mod.RealType != PWModule.TYPE_STZE) { throw new PWException(String.Format("EnOceanEnableTeachMode: {0}, Wrong module type {1}, expected {2}", mod.Name, mod.RealType, PWModule.TYPE_STZE)); }
            PWModuleInterface iofm = GetInterface(mod);
            if (iofm == null) { return null; }
            return iofm.Specialized as PWStealthZEInterface;
        }
        
        /// <summary>
        /// Enables or disables teach mode and waits up to 2000 ms with one retry.
        /// </summary>
        internal static bool EnOceanSetTeachMode(PWModule mod, bool enable)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_TEACHMODE, mod);
            io.SendEnOceanSetTeachModeRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, enable);
            return cmd.WaitAndRetry(2000, 1);
        }

        /// <summary>
        /// Reads the parent's id table and syncs the child list. Each non-zero id is resolved or
        /// created as in Instance_EnOceanReportId and added. Children missing from the table are
        /// removed. On a failed read, the current child list is returned unchanged.
        /// </summary>
        internal static IList<PWModule> EnOceanGetIdTable(PWModule mod)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_GETIDTABLE, mod);
            if (io == null)return null;
            io.SendEnOceanGetIdTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal);
            if (!cmd.WaitAndRetry(2000, 1)) return mod.ZEChildModules;
            PWEnOceanGetIdTableResult result = cmd.ApiResult as PWEnOceanGetIdTableResult;
            if (result == null) return mod.ZEChildModules;
            List<string> foundlist = new List<string>();
            List<PWModule> removelist = new List<PWModule>(mod.ZEChildModules);
            foreach (uint id in result.IdTable)
            {
                if (id != 0)
                {
                    PWModule otherchild = PWModule.GetByAddress("EN" + PWBin.UInt32ToHexString(id));
                    if (otherchild.Id == 0) otherchild = PWModule.GetByAddress(mod.MACAddress.Substring(12) + "EN" + PWBin.UInt32ToHexString(id));
                    if (otherchild.Id <= 0)
                    {
                        otherchild.Name = otherchild.MACAddress;
                        otherchild.Type = PWModule.TYPE_ENOCEAN;
                        otherchild.FirstSeenDate = DateTime.Now;
                        otherchild.Store();
                    }
                    mod.ZEAddChildModule(otherchild);
                    removelist.Remove(otherchild);
                }
            }
            foreach (PWModule unusedmodule in removelist)
            {
                mod.ZERemoveChildModule(unusedmodule);
            }
            return mod.ZEChildModules;
        }

        /// <summary>
        /// The 32-bit id is the hex text after "EN" in the child's MAC, which works for both
        /// address forms. The child is added to the local list only after the parent confirms.
        /// </summary>
        internal static bool EnOceanAddId(PWModule mod, PWModule enmod)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_ADDID, mod);
            UInt32 enid = PWBin.HexStringToUInt32(enmod.MACAddress.Split(new string[] { "EN"}, StringSplitOptions.None)[1]);
            io.SendEnOceanAddToIdTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, enid);
            if (!cmd.WaitAndRetry(2000, 1)) return false;
            mod.ZEAddChildModule(enmod);
            return true;
        }

        /// <summary>
        /// With a null parent, only the child record is deleted. Otherwise a failed removal on the
        /// parent returns false and keeps the record.
        /// </summary>
        internal static bool EnOceanRemoveId(PWModule mod, PWModule enmod)
        {
            if (mod != null)
            {
                PWStealthZEInterface io = EnOceanGetInterface(mod);
                if (io == null) return false;
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_REMOVEID, mod);
                UInt32 enid = PWBin.HexStringToUInt32(enmod.MACAddress.Split(new string[] { "EN"}, StringSplitOptions.None)[1]);
                io.SendEnOceanDeleteFromIdTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, enid);
                if (!cmd.WaitAndRetry(2000, 1)) return false;
                mod.ZERemoveChildModule(enmod);
            }
            enmod.Delete();
            return true;
        }

        /// <summary>
        /// Reads the parse table in four requests starting at entries 0, 4, 8 and 12. Entries with
        /// a non-zero id are kept under their index, and the module's table is replaced with the
        /// result. Any failed request returns null and leaves the stored table as it was.
        /// </summary>
        internal static IDictionary<int, PWZECmdEntry> EnOceanGetCommandTable(PWModule mod)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return null;
            Dictionary<int, PWZECmdEntry> cmdTable = new Dictionary<int, PWZECmdEntry>(32);
            for (int retry = 0; retry < 4; retry++)
            {
                ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_GETCMDTABLE, mod);
                io.SendEnOceanGetParseTableEntriesRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal, (byte)(retry * 4));
                if (!cmd.WaitAndRetry(2000, 1)) return null;
                PWEnOceanGetParseTableEntriesResult result = cmd.ApiResult as PWEnOceanGetParseTableEntriesResult;
                if (result != null)
                {
                    foreach (PWEnOceanParseTableEntry pt in result.ParseTableEntries)
                    {
                        if (pt.EnOceanId != 0)
                        {
                            string mac = mod.MACAddress.Substring(12) + "EN" + PWBin.UInt32ToHexString(pt.EnOceanId);
                            PWZECmdEntry entry = new PWZECmdEntry((int)pt.Index, mac, pt.ExpectedData, pt.DataMask, pt.ExpectedStatus, pt.StatusMask, pt.Delay, pt.PortId, (byte)(pt.BroadcastStatus ? 1 : 0));
                            cmdTable.Add((int)pt.Index, entry);
                        }
                    }
                }
            }
            mod.ZECommands = cmdTable;
            return cmdTable;
        }

        /// <summary>
        /// Sends one parse-table entry at low priority. The local table is updated by the caller,
        /// as processEnOceanFrame does.
        /// </summary>
        internal static bool EnOceanAddCommand(PWModule mod, PWZECmdEntry entry)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_ADDCMD, mod);
            UInt32 enid = PWBin.HexStringToUInt32(entry.mac.Split(new string[] { "EN"}, StringSplitOptions.None)[1]);
            io.SendEnOceanAddToParseTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Low, enid, entry.data, entry.dataMask, entry.status, entry.statusMask, entry.delay, entry.portId, entry.broadcastStatus);
            if (!cmd.WaitAndRetry(2000, 1)) return false;
            return true;
        }

        /// <summary>
        /// Deletes the entry by its table index, sent as a byte.
        /// </summary>
        internal static bool EnOceanRemoveCommand(PWModule mod, PWZECmdEntry entry)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_REMOVECMD, mod);
            io.SendEnOceanDeleteFromParseTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Low, (byte)entry.index);
            if (!cmd.WaitAndRetry(2000, 1)) return false;
            return true;
        }

        internal static bool EnOceanClearIds(PWModule mod)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_CLEARIDS, mod);
            io.SendEnOceanClearIdTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal);
            if (!cmd.WaitAndRetry(2000, 1)) return false;
            mod.ZEClearChildModuleList();
            return true;
        }

        /// <summary>
        /// Clears the parent's parse table and drops the local table on success.
        /// </summary>
        internal static bool EnOceanClearCmds(PWModule mod)
        {
            PWStealthZEInterface io = EnOceanGetInterface(mod);
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.ZE_CLEARCMDS, mod);
            io.SendEnOceanClearParseTableRequest(cmd, new PWCommandResultHandler(Valnelix.Core.Threads.ProcessApiResultThread.ApiResultHandler), PWRequestPriority.Normal);
            if (!cmd.WaitAndRetry(2000, 1)) return false;
            mod.ZECommands = null;
            return true;
        }

        #endregion

        /// <summary>
        /// Reads the relay state used at power-up and caches it on the module. A missing NR
        /// interface or a failed read returns Open without updating the module.
        /// </summary>
        internal static PWEnum.PowerUpRelayState GetPowerUpRelayState(PWModule mod)
        {
            PWModuleInterface iomod = GetInterface(mod);
            PWNRInterface io = (iomod == null) ? null : iomod.Specialized as PWNRInterface;
            if (io == null) return PWEnum.PowerUpRelayState.Open;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_POWERUP_RELAY_STATE, mod);
            cmd.ApiHandle = io.GetInitialRelaisStateRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
            if (!cmd.WaitAndRetry(2000, 1)) return PWEnum.PowerUpRelayState.Open;
            return mod.PowerUpRelayState = (PWEnum.PowerUpRelayState)((PWCircleGetSetInitialRelaisStateResult)cmd.ApiResult).InitialRelaisState;
        }

        /// <summary>
        /// Stores the new state on the module only after the device confirms it.
        /// </summary>
        internal static bool SetPowerUpRelayState(PWModule mod, PWEnum.PowerUpRelayState state)
        {
            PWModuleInterface iomod = GetInterface(mod);
            PWNRInterface io = (iomod == null) ? null : iomod.Specialized as PWNRInterface;
            if (io == null) return false;
            ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_POWERUP_RELAY_STATE, mod);
            cmd.ApiHandle = io.SetInitialRelaisStateRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, (PWInitialRelaisStateType)(byte)(int)state);
            cmd.WaitAndRetry(2000, 1);
            if (cmd.IsSuccess)
            {
                mod.PowerUpRelayState = state;
                return true;
            }
            return false;
        }
    }
}
