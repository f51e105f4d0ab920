/*
 * Runs a single background thread that repeatedly collects candidate serial, USB and gateway ports
 * and scans each one. For networks it recognises, it starts node-info, switch-group and schedule
 * threads. It then records the open ports in a registry value, closes any networks queued by
 * CloseNetwork, and waits. Static methods control the one shared instance held in _instance, and a
 * kick makes the current pass stop and rescan at once. The wait between passes is short while
 * starting up, while networks are missing, or after another STRETCH was found, and otherwise falls
 * back to the default interval.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.Remote;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Net;


namespace Valnelix.Core.Threads
{
    public class CheckNetworkThread : PWThread
    {
        public bool _threadsStarted = false;
        private bool _startInfoThread;
        private bool _rescanPorts = false;
        /// <summary>
        /// The one running instance. The constructor sets it and StopThread clears it, so the
        /// static control methods all act on whichever thread was started last.
        /// </summary>
        private static CheckNetworkThread _instance = null;
        /// <summary>
        /// Shared by callers of CloseNetwork and by the thread loop, so every access locks the
        /// queue itself.
        /// </summary>
        private static Queue<PWNetwork> _networksToClose = new Queue<PWNetwork>();

        /// <summary>
        /// Any exception raised while checking the thread state is swallowed and reported as not
        /// running.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                try
                {
                    if ((_instance != null) && (_instance.IsAlive))
                        return true;
                }
                catch (Exception)
                { }
                return false;
            }
        }

        /// <summary>
        /// The constructor starts the thread itself, so creating the object is enough. An instance
        /// that is already running gets a kick instead.
        /// </summary>
        public static void StartThread( bool startinfothread )
        {
            if( !IsRunning )
                new CheckNetworkThread( startinfothread );
            else
                KickThread( startinfothread );
        }

        public static void StopThread()
        {
            if( IsRunning )
                _instance.Stop();

            _instance = null;
        }

        public static void PauseThread()
        {
            if( !IsRunning )
                return;

            // Pauses for 3600 * 1000 = 3,600,000 ms, which is one hour.
            _instance.Pause(3600 * 1000);
        }

        public static void ResumeThread()
        {
            if( !IsRunning )
                return;

            _instance.Resume();
        }

        /// <summary>
        /// The startinfothread flag is used only when a new thread has to be created, and a running
        /// instance keeps its original flag. Setting _rescanPorts makes the current pass leave its
        /// port loops early and skip the end-of-pass wait.
        /// </summary>
        public static void KickThread( bool startinfothread )
        {
            if( !IsRunning )
            {
                StartThread( startinfothread );
                return;
            }

            _instance._rescanPorts = true;
            _instance.Clear();
            _instance.Kick();
        }

        /// <summary>
        /// A network already waiting in the queue is not added twice. The kick makes the loop reach
        /// the closing step without waiting out the current delay.
        /// </summary>
        public static void CloseNetwork( PWNetwork netw )
        {
            lock( _networksToClose )
            {
                if( !_networksToClose.Contains(netw) )
                    _networksToClose.Enqueue(netw);
            }
            KickThread( false );
        }

        /// <summary>
        /// _instance is assigned before Start, so IsRunning can see the new thread straight away.
        /// The priority is set after Start, once the base class has created _thread.
        /// </summary>
        internal CheckNetworkThread( bool startinfothread )
        {
            _instance = this;
            _startInfoThread = startinfothread;
            base.Start();
            _thread.Priority = ThreadPriority.Lowest;
        }

        protected override void _Thread()
        {
            PWCore.dbgWrite("Starting CheckNetworkThread");

            // Holds the count returned by ConnectUSB in each pass. The wait logic compares it with
            // portssearched.
            int usbcnt = 0;

            // count some seconds to check the network devices faster after starting the program
            int fastcheckcnt = 20;
            // For the first five minutes after startup, every pass uses the fast-check wait path.
            DateTime faststop = DateTime.Now.AddMinutes(5);

            while( !_stopThread )
            {
                this.CheckPause("CheckNetworkThread");

                // Cleared at the top of each pass, so only kicks that arrive during this pass
                // interrupt it.
                _rescanPorts = false;
                bool foundStretch = false;
                int portssearched = 0;

                try
                {
                    usbcnt = PWCore.ConnectUSB();

                    // Ports come from the configured names first, then from working virtual COM
                    // ports, and finally from all serial port names the OS reports.
                    var ports = PWSettings.ComPortNames;
                    if( ports.Count == 0 )
                        ports = VcpInfo.GetWorkingPortNames();
                    if (ports.Count == 0)
                        ports = new List<string>(System.IO.Ports.SerialPort.GetPortNames());

                    // Adds the port of each defined interface and syncs each network's Active flag
                    // with whether its port is open.
                    lock (PWIO.OpenNetworkInterfaces)
                    {
                        foreach (PWNetworkInterface pwni in PWIO.DefinedNetworkInterfaces)
                        {
                            if ((pwni.PortName != null) && (!ports.Contains(pwni.PortName)))
                                ports.Add(pwni.PortName);

                            // if interface is active and already known then set the active flag
                            PWIO.GetNetwork(pwni).Active = pwni.IsPortOpen;
                        }
                    }

                    // Adds the connection strings of "slp" gateways that are not ignored and have
                    // a network.
                    if (!PWSettings.NoDiscover)
                    {
                        // Get Seriesport STRETCHes that are connected
                        List<PWGateway> connectedgws = PWGateway.ListByType("slp");
                        foreach (PWGateway gw in connectedgws)
                        {
                            Valnelix.Core.Gateways.StretchLite sl = Valnelix.Core.Gateways.StretchLite.Get(gw);
                            if ((!gw.Ignore) && (!ports.Contains(sl.ConnectionString)) && (sl.Network != null))
                                ports.Add(sl.ConnectionString);
                        }
                    }

                    // evaluate opened networks
                    List<PWNetwork> networks = new List<PWNetwork>(PWCore.OpenNetworks);

                    foreach (string portname in ports)
                    {
                        // A kick or a stop abandons the rest of this list, so the next pass starts
                        // from a fresh port list.
                        if( (_rescanPorts) || (_stopThread) )
                            break;

                        this.CheckPause("CheckNetworkThread");

                        try
                        {
                            // Excluded ports are matched as given, as uppercase, and as lowercase.
                            if (PWSettings.NonComPortNames.Contains(portname) || PWSettings.NonComPortNames.Contains(portname.ToUpper()) || PWSettings.NonComPortNames.Contains(portname.ToLower()))
                                continue;

                            // CIRCLEPLUS, STICK(USB) and Serial ports
                            PWNetwork pwnetw = ScanPortsThread.ScanPort(portname, false);
                            if ((pwnetw == null) || ( pwnetw.IsUpdatingFirmware) )
                                continue;

                            // Helper threads start only for networks that are already open or
                            // known to FindNC, and only when neither an accept thread nor an OTA
                            // thread is running for that network.
                            if( networks.Contains(pwnetw) || (ScanPortsThread.FindNC(pwnetw) != null) )
                            {
                                // Start NodeInfoThread
                                if( _startInfoThread && !AcceptModulesThread.IsThreadRunning(pwnetw) && !OTAThread.IsThreadRunning(pwnetw) )
                                {
                                    NodeInfoThread.StartThread(pwnetw, false);

                                    if( SendSwitchGroupThread.AutoUpdateGroups )
                                        SendSwitchGroupThread.StartThread(pwnetw);
                                    if( !SendScheduleThread.NoAutoUpdateSchedules )
                                        SendScheduleThread.StartThread(pwnetw);
                                }
                            }
                        }
                        catch (Exception _ex)
                        {
                            // Any other error is logged and the loop moves to the next port, so
                            // one bad port does not end the pass.
                            if (_ex is ThreadAbortException) break;
                            PWCore.dbgWrite(string.Format("Check Network Thread: {0}",_ex.Message));
                        }
                    }

                    if( _stopThread )
                        break;

                    // Builds entries of the form "PORT=Name|" for open ports and "PORT=|" for
                    // closed ones.
                    StringBuilder actnet = new StringBuilder();
                    IList<PWNetwork> networklist = PWNetwork.List;
                    foreach(PWNetwork pwnw in networklist)
                    {
                        if( _rescanPorts )
                            break;

                        if( pwnw == null )
                            continue;

                        this.CheckPause("CheckNetworkThread");

                        if( pwnw.Active )
                        {
                            PWNetworkInterface pwni = PWIO.GetInterface( pwnw );
                            if( pwni != null )
                            {
                                if( pwni.IsPortOpen )
                                    actnet.Append(pwni.PortName).Append("=").Append(pwnw.Name).Append("|");
                                else
                                    actnet.Append(pwni.PortName).Append("=|");
                            }
                        }
                        else
                        {
                            if( !PWSettings.NoDiscover )
                            {
                                // Check if exists gateway as ignored
                                PWGateway gw = PWGateway.GetByMCMac( pwnw.MACAddress );
                                // Inactive networks are queried only when the gateway found for
                                // the MAC has a non-positive Id or is not ignored.
                                if( (gw.Id <= 0) || (!gw.Ignore) )
                                {
                                    // We ask to all network modules if there is another stretch connected to the network 
                                    StretchInfo sri =
                                        StretchAnnounce.RequestPrivate( pwnw.MC.MACAddress, 3 );
                                    if( sri != null )
                                    {
                                        Valnelix.Core.Gateways.StretchLite.Get( sri );
                                        // Finding another STRETCH shortens the next wait to 5
                                        // seconds.
                                        foundStretch = true;
                                    }
                                }
                            }
                        }
                    }

                    // The trailing separator is dropped, so "COM3=Net1|COM4=|" is stored as
                    // "COM3=Net1|COM4=". An empty builder is stored as "none".
                    PWApplication.SetRegisterValue("Ports", (actnet.Length > 0 ? actnet.ToString( 0, actnet.Length - 1 ) : "none") );

                    // Close networks
                    while( true )
                    {
                        PWNetwork pwnw;
                        // Each network is dequeued under the lock, and the lock is released before
                        // PWCore.CloseNetwork runs, so CloseNetwork callers are not blocked while
                        // a network closes.
                        lock( _networksToClose )
                        {
                            if( _networksToClose.Count == 0 )
                                break;
                            pwnw = _networksToClose.Dequeue();
                        }
                        PWCore.dbgWrite("Check Network Thread: Closing network {0}", pwnw.Name);
                        PWCore.CloseNetwork(pwnw);
                    }
                }
                catch(Exception _ex)
                {
                    // An error that happens while stopping ends the loop instead of being logged.
                    if( _stopThread )
                        break;
                    if( !(_ex is ThreadAbortException) )
                        PWCore.dbgWrite(string.Format("Check Network Thread: {0}",_ex.Message));
                    if (PWSettings.TraceToWindow)
                        Tracing.Trace("checknetworks", " --- ", "Check Network Thread: {0}", _ex.Message);
                }

                // A kick skips the wait so the next pass starts at once.
                if (!_rescanPorts)
                {
                    // Waits are in seconds. On the fast path fastcheckcnt is decremented before it
                    // is tested: starting at 20, it gives 19 waits of 5 s and then 60 s once it
                    // reaches 0 or below. The counter changes only on this path.
                    int waittime;
                    if (foundStretch)
                        // speedup search for extra STRETCH networks
                        waittime = 5;
                    else if ((DateTime.Now < faststop) || (PWIO.OpenNetworkInterfaces.Count < PWSettings.ComPortNames.Count) || (portssearched < usbcnt))
                        // speedup search for missing networks
                        waittime = ((fastcheckcnt = fastcheckcnt - 1) > 0 ? 5 : 60);
                    else
                        // default wait time
                        waittime = Constant.NETWORK_STATUS_CHECK_INTERVAL_SECONDS;

                    // Wait some time before searching again
                    this.Wait(waittime*1000);
                }
            }

            // Reached when _stopThread is set or when an error occurs during shutdown.
            PWCore.dbgWrite("Stopping CheckNetworkThread");
        }
    }
}
