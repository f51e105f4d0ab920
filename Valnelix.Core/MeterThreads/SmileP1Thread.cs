/*
 * Keeps one background polling thread per Modbus gateway and tracks them in a static registry
 * keyed by gateway. StartThread reuses a live thread or constructs a new one; the constructor
 * registers it and starts the loop. Each cycle drops a TCP link that has been silent for more than
 * 30 seconds and reconnects it. It then asks each in-network module's meter for energy and power
 * data and processes the replies, pacing cycles to about 10 seconds. When the loop ends, the
 * thread removes itself from the registry so a later StartThread can replace it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;

using Valnelix.Core.Gateways;
using Valnelix.Core.Meters;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.IO;
using Valnelix.Util;

namespace Valnelix.Core.MeterThreads
{
    public class SmileP1Thread : PWThread
    {
        #region static
        /// <summary>
        /// Shared by all gateways; GetThread, the constructor and the thread's finally block change
        /// it only under lock on the dictionary itself.
        /// </summary>
        private static Dictionary<ModbusGateway, SmileP1Thread> _instances = new Dictionary<ModbusGateway, SmileP1Thread>();

        public static bool IsAnyRunning
        {
            get { return _instances.Count > 0; }
        }

        /// <summary>
        /// Returns the registered thread only while it is alive; otherwise drops any stale entry so
        /// that the constructor's Dictionary.Add does not throw for an existing key.
        /// </summary>
        private static SmileP1Thread GetThread(ModbusGateway gateway)
        {
            lock (_instances)
            {
                try
                {
                    SmileP1Thread thr = null;
                    if (_instances.TryGetValue(gateway, out thr) && thr.IsAlive)
                    {
                        return thr;
                    }
                }
                catch
                {
                }
                _instances.Remove(gateway);
                return null;
            }
        }

        /// <summary>
        /// Failures from lookup or construction are logged and swallowed, so callers never see an
        /// exception from here.
        /// </summary>
        public static void StartThread(PWGateway gway)
        {
            ModbusGateway gateway = ModbusGateway.Get(gway);
            SmileP1Thread thr = null;
            try
            {
                thr = GetThread(gateway);
            }
            catch (Exception ex)
            {
                PWCore.dbgWrite("ModBus.StartThread: {0} :{1}", gway.Name, ex.Message);
            }
            if (thr == null)
            {
                try
                {
                    thr = new SmileP1Thread(gateway);
                }
                catch (Exception ex)
                {
                    PWCore.dbgWrite("ModBus.StartThread: {0} :{1}", gway.Name, ex.Message);
                }
            }
        }

        /// <summary>
        /// Iterates over a copy because each stopping thread removes itself from _instances in its
        /// finally block.
        /// </summary>
        public static void StopThreads()
        {
            List<SmileP1Thread> lst = new List<SmileP1Thread>(_instances.Values);
            foreach (SmileP1Thread th in lst)
            {
                th.Stop();
            }
        }
        #endregion

        /// <summary>
        /// Parses a port string of the form model@host:port/address, e.g. "M1@gw:502/3" gives Model
        /// "M1", Host "gw", Port 502, Address 3 and Parent "gw:502". A non-matching string throws
        /// on mc[0], a non-numeric port or address throws in int.Parse.
        /// </summary>
        private struct MeterInfo
        {
            public string Model;
            public string Host;
            public int Port;
            public int Address;
            public string Parent;

            static Regex _portReg = new Regex(@"([^@]*)@([^:]*):([^/]*)/(.*)");
            public MeterInfo(string port)
            {
                MatchCollection mc = _portReg.Matches(port);

                Model = mc[0].Groups[1].Value;
                Host = mc[0].Groups[2].Value;
                Port = int.Parse(mc[0].Groups[3].Value);
                Address = int.Parse(mc[0].Groups[4].Value);
                Parent = string.Format("{0}:{1}", Host, Port);
            }
        }

        string _name;
        ModbusGateway _gateway;
        private SmileP1Thread(ModbusGateway gateway)
        {
            _name = gateway.Gateway.Name;
            _gateway = gateway;

            lock (_instances)
            {
                _instances.Add(gateway, this);
            }
            // The thread body accepts only an empty object array and exits immediately on any
            // other argument.
            Start(new object[0]);
        }

        private PWModule RequestAndProcessTelegram()
        {
            return null;
        }

        protected override void _ParameterizedThread(object data)
        {
            if (!(data is object[]) || ((object[])data).Length != 0)
            {
                return;
            }
            _thread.Priority = ThreadPriority.BelowNormal;
            try
            {
                PWCore.dbgWrite("Starting SmileP1Thread for {0}", _name);

                while (!_stopThread)
                {
                    // The deadline is set before the work so that time spent polling counts
                    // against the 10-second cycle.
                    DateTime nextTelegram = DateTime.Now.AddSeconds(10);
                    try
                    {

                        if (_gateway.IsConnected)
                        {
                            // Thirty seconds without received data is treated as a dead link;
                            // disconnecting makes the next check reconnect it.
                            if (DateTime.Now.Subtract(_gateway.LastDataReceivedTimeStamp).TotalSeconds > 30)
                            {
                                _gateway.Disconnect();
                            }
                        }
                        if (!_gateway.IsConnected)
                        {
                            _gateway.ConnectTcp();
                        }
                        foreach (var m in _gateway.Gateway.Modules)
                        {
                            // Modules flagged out of network, or whose appliance is, are not
                            // polled.
                            if (m.NotInNetWork)
                            {
                                continue;
                            }
                            if (m.Appliance != null && m.Appliance.NotInNetwork)
                            {
                                continue;
                            }

                            var me = ModbusMeter.Get(m);
                            //request energy data from slave meter
                            _gateway.ReadEnergyUsage(me);
                            Thread.Sleep(100);
                            //request power data from slave meter
                            _gateway.ReadPowerUsage(me);
                            // ProcessResponses runs only after both requests are sent and this 500
                            // ms wait has passed.
                            Wait(500);
                            _gateway.ProcessResponses();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors raised while stopping are not logged; otherwise the loop logs and
                        // carries on with the next cycle.
                        if (!_stopThread)
                        {
                            PWCore.dbgWrite(String.Format("SmileP1Thread: {0}", ex.Message));
                            if (PWDBObject.DebugMode)
                            {
                                PWDBObject.Trace(_name, "SmileP1Thread: {0}", ex.Message);
                            }
                        }
                    }

                    // E.g. a cycle taking 3 s leaves delay near 7000 ms; a cycle over 10 s gives a
                    // negative delay and the next cycle starts at once.
                    int delay = (int)nextTelegram.Subtract(DateTime.Now).TotalMilliseconds;
                    if (delay > 0)
                    {
                        PWCore.dbgWrite(String.Format("SmileP1Thread: delay={0}", delay));
                    }
                    if (!_stopThread && delay > 0)
                    {
                        Wait(Math.Min(delay, 10000));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_stopThread)
                {
                    PWCore.dbgWrite(String.Format("SmileP1Thread: {0}", ex.Message));
                }
            }
            finally
            {
                // Removing the entry lets GetThread report no thread, so StartThread can create a
                // replacement.
                lock (_instances)
                {
                    _instances.Remove(_gateway);
                }
                PWIO.dbgWrite("SmileP1Thread stopped.");
            }
        }
    }
}
