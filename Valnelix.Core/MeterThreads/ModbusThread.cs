/*
 * Runs one background polling thread per Modbus gateway, kept in a static registry so that each
 * gateway has at most one live thread. StartThread looks up the gateway's thread and constructs a
 * new one only when none is alive. The constructor registers the thread and starts the loop, and
 * the loop's finally block removes the entry again. About every ten seconds the loop makes sure
 * the TCP connection is fresh, asks each module in the network for energy and power readings, and
 * lets the gateway process the replies. StopThreads signals every registered thread to stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


using System.Text.RegularExpressions;
using System.Threading;

using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.Core.Commands;
using Valnelix.Core.Meters;

using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.Core.Gateways;

namespace Valnelix.Core.MeterThreads
{
    public class ModbusThread : PWThread
    {
        /// <summary>
        /// Registry of threads keyed by gateway; the constructor adds an entry, and it is removed
        /// when the thread ends or when GetThread finds it dead.
        /// </summary>
        private static Dictionary<ModbusGateway, ModbusThread> _instances = new Dictionary<ModbusGateway, ModbusThread>();
        private string _name;
        private ModbusGateway _gateway;

        public static bool IsAnyRunning
        {
            get { return _instances.Count > 0; }
        }
        /// <summary>
        /// Returns the registered thread only if it is still alive. A missing or dead entry, or any
        /// exception while checking it, leads to the entry being removed and null returned, so the
        /// caller creates a replacement.
        /// </summary>
        private static ModbusThread GetThread(ModbusGateway gateway)
        {
            lock (_instances)
            {
                try
                {
                    ModbusThread thrd;
                    if (_instances.TryGetValue(gateway, out thrd) && (thrd.IsAlive))
                        return thrd;
                }
                catch { }
                // Got a problem in the thread
                _instances.Remove(gateway);
            }
            return null;
        }

        /// <summary>
        /// Resolves the gateway wrapper with ModbusGateway.Get and builds a thread only when
        /// GetThread found no live one. Failures are only logged, so the caller never sees an
        /// error.
        /// </summary>
        public static void StartThread(PWGateway gway)
        {
            ModbusGateway modbusgw = ModbusGateway.Get(gway);
            ModbusThread thrd = null;

            try
            {
                thrd = GetThread(modbusgw);
            }
            catch (Exception e)
            {
                PWCore.dbgWrite("ModBus.StartThread: {0} :{1}", gway.Name, e.Message);
            }

            if (thrd == null)
            {
                try
                {
                    thrd = new ModbusThread(modbusgw);
                }
                catch (Exception exc)
                {
                    PWCore.dbgWrite("ModBus.StartThread: {0} :{1}", gway.Name, exc.Message);
                }
            }
        }

        public static void StopThreads()
        {
            // Iterates a copy because each thread removes itself from _instances when it ends,
            // which would otherwise change the dictionary during enumeration.
            List<ModbusThread> thrds = new List<ModbusThread>(_instances.Values);
            foreach (ModbusThread mThrd in thrds)
            {
                mThrd.Stop();
            }
        }

        /// <summary>
        /// Parsed form of a port string such as "M@gw:502/7", which gives Model "M", Host "gw",
        /// Port 502, Address 7 and Parent "gw:502".
        /// </summary>
        private struct MeterInfo
        {
            static Regex _portReg = new Regex(@"([^@]*)@([^:]*):([^/]*)/(.*)");

            public string Model;
            public string Host;
            public int Port;
            public int Address;
            public string Parent;

            public MeterInfo(string port)
            {
                // A string that does not match leaves the collection empty, so match[0] throws;
                // non-numeric port or address parts make int.Parse throw.
                MatchCollection match = _portReg.Matches(port);
                Model = match[0].Groups[1].Value;
                Host = match[0].Groups[2].Value;
                Port = int.Parse(match[0].Groups[3].Value);
                Address = int.Parse(match[0].Groups[4].Value);
                Parent = String.Format("{0}:{1}", Host, Port);
            }
        }


        /// <summary>
        /// Registers in _instances before the loop starts. Dictionary.Add throws if the gateway
        /// already has an entry, and StartThread only logs that.
        /// </summary>
        private ModbusThread(ModbusGateway gateway)
        {
            _name = gateway.Gateway.Name;
            _gateway = gateway;
            lock (_instances)
            {
                _instances.Add(gateway, this);
            }

            // The empty object array is the only argument _ParameterizedThread accepts; any other
            // argument makes the thread return at once.
            Start(new object[0]);
        }

        private PWModule RequestAndProcessTelegram()
        {
            return null;
        }

        protected override void _ParameterizedThread(Object data)
        {

            if (!(data is object[]) || (((object[])data).Length != 0))
                return;

            _thread.Priority = ThreadPriority.BelowNormal;

            try
            {
                try
                {
                    PWCore.dbgWrite("Starting ModBusThread for {0}", _name);
                    while (!_stopThread)
                    {
                        // The deadline is taken before polling, so the time spent polling shortens
                        // the wait at the end of the cycle.
                        DateTime nextT = DateTime.Now.AddSeconds(10);

                        try
                        {
                            if (_gateway.IsConnected)
                            {
                                // A connection that has received nothing for more than 30 seconds
                                // is dropped here and rebuilt just below.
                                if (DateTime.Now.Subtract(_gateway.LastDataReceivedTimeStamp).TotalSeconds > 30)
                                {
                                    _gateway.Disconnect();
                                }
                            }
                            if (!_gateway.IsConnected)
                            {
                                _gateway.ConnectTcp();
                            }
                            _gateway.Gateway.LastSeenDate = DateTime.Now;

                            foreach (PWModule modul in _gateway.Gateway.Modules)
                            {
                                if (modul.NotInNetWork)
                                    continue;

                                if (modul.Appliance != null && modul.Appliance.NotInNetwork)
                                    continue;

                                // Each module takes at least 600 ms: an energy request, a 100 ms
                                // sleep, a power request, then Wait(500) before ProcessResponses
                                // handles the replies received so far.
                                ModbusMeter Meter = ModbusMeter.Get(modul);
                                _gateway.ReadEnergyUsage(Meter);

                                System.Threading.Thread.Sleep(100);

                                _gateway.ReadPowerUsage(Meter);

                                Wait(500);
                                _gateway.ProcessResponses();
                            }
                        }
                        catch (Exception E)
                        {
                            // An error in one cycle is logged, and traced in debug mode, and the
                            // loop continues; nothing is logged once a stop has been requested.
                            if (!_stopThread)
                            {
                                PWCore.dbgWrite(String.Format("ModBusThread: {0}", E.Message));
                                if (PWDBObject.DebugMode)
                                    PWDBObject.Trace(_name, "ModbusThread: {0}", E.Message);
                            }
                        }
                        // Remaining time to the deadline: 3,200 ms of polling leaves 6,800 ms. A
                        // cycle that overran waits 1,000 ms instead, and the wait is capped at
                        // 10,000 ms.
                        int to = (int)nextT.Subtract(DateTime.Now).TotalMilliseconds;
                        if (to < 0)
                            to = 1000;

                        if (to > 0)
                        {
                            PWCore.dbgWrite(String.Format("ModBusThread: delay={0}", to));
                            if (!_stopThread)
                                Wait(Math.Min(to, 10000));
                        }
                    } // forever
                }
                catch (Exception E)
                {
                    if (!_stopThread)
                    {
                        PWCore.dbgWrite(String.Format("ModBusThread: {0}", E.Message));
                    }
                }
            }
            finally
            {
                // Removing the entry on every exit lets StartThread create a fresh thread for this
                // gateway later.
                lock (_instances)
                {
                    _instances.Remove(_gateway);
                }
                PWIO.dbgWrite("ModBusThread stopped.");
            }
        }
    }
}
