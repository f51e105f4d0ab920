/*
 * Runs one background polling thread per serial port to read electricity meter telegrams and turn
 * them into stored usage data. Each thread opens the port, sends an identification request, picks
 * a set of regex patterns by the reported meter id and sends a second request for the telegram. It
 * then parses the readings with those patterns and updates the meter and module records. Every
 * pass spreads the total usage gained since the last saved reading evenly over the elapsed whole
 * hours in appliance logs. A static registry keyed by port name stops duplicate threads, and
 * patterns load once from an INI file or from built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.IO.Ports;
using Valnelix.Dal;
using Valnelix.Util;
using System.Globalization;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Instances are built only through StartThread; the constructor registers the instance and
    /// starts it at once.
    /// </summary>
    public class P6k21cThread : PWThread
    {
        /// <summary>
        /// Group 3, everything after three characters and a digit, is trimmed and used as the key
        /// that selects a pattern section.
        /// </summary>
        static Regex _meterIdPattern = new Regex(@"/(.{3})(\d)(.*)$");

        /// <summary>
        /// Built-in INI used when the patterns file is missing; in each key, group 1 captures the
        /// reading's value.
        /// </summary>
        static string _defaultP0Patterns =
        @"[Default]
SN=0\-0\:96\.1\.1[^(]*\(([^)]*)\)
SNC=C.1.0[^\(]{0,4}\(([^\)]*)\)
PeakUsage=1\.8\.1[^(]*\(([\d\.]*)\**\s*kWh\)
Usage=1\.8\.2[^(]*\(([\d\.]*)\**\s*kWh\)
PeakProduction=2\.8\.1[^(]*\(([\d\.]*)\**\s*kWh\)
Production=2\.8\.2[^(]*\(([\d\.]*)\**\s*kWh\)
CurrentUsage=1\.7\.0[^(]*\(([\d\.]*)\**\s*kW\)
CurrentProduction=2\.7\.0[^(]*\(([\d\.]*)\**\s*kW\)
SwitchState=96\.3\.10[^(]*\(([\d\.]*)\)
";


        /// <summary>
        /// Registry of running threads keyed by port name; a thread removes itself when its loop
        /// ends.
        /// </summary>
        static Dictionary<string, P6k21cThread> _instances = new Dictionary<string, P6k21cThread>();
        /// <summary>
        /// Section name to lower-cased key to compiled regex; it stays null until ReadPatterns
        /// first runs and is then built only once.
        /// </summary>
        static Dictionary<string, Dictionary<string, Regex>> _meterPatterns = null;

        /// <summary>
        /// Set by the serial event handler every time data arrives; ReadData waits on it to detect
        /// when the line goes quiet.
        /// </summary>
        private AutoResetEvent _dataEvent = new AutoResetEvent(false);
        private object _bufLock = new object();
        private string _receiveddata = "";
        private string _p0port;
        private SerialLine _comport;
        private string _telegram;
        private PWCustomMeter _p0met;

        public static bool IsAnyRunning { get { return _instances.Count > 0; } }

        /// <summary>
        /// Also prunes the registry: an entry whose thread is no longer alive, or a lookup that
        /// fails, ends with the port removed.
        /// </summary>
        public static bool IsThreadRunning(string port)
        {
            P6k21cThread th;
            lock (_instances)
            {
                try
                {
                    if (_instances.TryGetValue(port, out th))
                    {
                        if (th.IsAlive)
                            return true;
                    }
                }
                catch { }
                _instances.Remove(port);
            }
            return false;
        }
        /// <summary>
        /// A new thread is created only when no live thread holds the port.
        /// </summary>
        public static void StartThread(string port)
        {
            if (IsThreadRunning(port)) return;
            P6k21cThread th = new P6k21cThread(port);
        }
        /// <summary>
        /// Stops and unregisters one port; an exception from Stop is ignored and the entry is still
        /// removed.
        /// </summary>
        public static void StopThread(string port)
        {
            try
            {                
                if(_instances.ContainsKey(port))
                    _instances[port].Stop();
            }
            catch (Exception) { }
            _instances.Remove(port);
        }
        /// <summary>
        /// Iterates over a copy because stopping threads remove themselves from _instances.
        /// </summary>
        public static void StopThreads()
        {
            List<P6k21cThread> l = new List<P6k21cThread>(_instances.Values);
            foreach (P6k21cThread th in l)
            {
                th.Stop();
            }
        }
        /// <summary>
        /// If the port is already registered, the object returns here unregistered and its thread
        /// is never started.
        /// </summary>
        private P6k21cThread(string port)
        {
            if (_instances.ContainsKey(port)) return;
            lock (_instances)
                _instances.Add(port, this);

            base.Start(new object[] { port });
        }

        /// <summary>
        /// Rebuilds _meterPatterns from the INI text; keys are lower-cased to match the case labels
        /// in RequestTelegram, and every regex ignores case and treats the input as multi-line.
        /// </summary>
        static bool ProcessPatterns(string data)
        {
            Dictionary<string, Dictionary<string, string>> dict = Settings.PWSettings.ProcessIniData(data);
            _meterPatterns = new Dictionary<string, Dictionary<string, Regex>> (dict.Count);
            foreach (KeyValuePair<string, Dictionary<string, string>> pp in dict)
            {
                string k = pp.Key;
                Dictionary<string, Regex> rev = new Dictionary<string,Regex>(pp.Value.Count);
                foreach (KeyValuePair<string, string> ps in pp.Value)
                {
                    rev[ps.Key.ToLower()] = new Regex(ps.Value, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                }
                _meterPatterns[k] = rev;
                PWCore.dbgWrite("Processed patterns for: {0}", k);
            }
            return true;
        }
        /// <summary>
        /// Holds the registry lock, so threads starting at the same time load the patterns only
        /// once.
        /// </summary>
        static bool ReadPatterns()
        {
            lock (_instances)
            {
                if (_meterPatterns != null) return true;
                string data;
                if (!System.IO.File.Exists(Settings.PWSettings.P0PatternsIni))
                {
                    PWCore.dbgWrite("File '{0}' not found, using defaults: '{0}'", Settings.PWSettings.P0PatternsIni);
                    data = _defaultP0Patterns;
                }
                else
                {
                    data = System.IO.File.ReadAllText(Settings.PWSettings.P0PatternsIni);
                }
                return ProcessPatterns(data);
            }
        }

        /// <summary>
        /// The port is created and its handlers attached only once; later calls just reopen it if
        /// it is closed. Open failures are logged and return false.
        /// </summary>
        protected bool OpenPort(string port)
        {            
            try
            {
                if (_comport != null && _comport.IsOpen)
                    return true;
                // Clears any pending signal so ReadData does not return on data from before this
                // open.
                _dataEvent.Reset();
                if (_comport == null)
                {
                    // Opened at 300 baud, even parity, 7 data bits and one stop bit, with lines
                    // ending in CRLF.
                    _comport = new SerialLine(port, 300, Parity.Even, 7, StopBits.One);
                    _comport.Encoding = Encoding.UTF8;
                    _comport.NewLine = "\r\n";
                    _comport.ReadTimeout = 500;
                    _comport.DataReceived += new SerialDataReceivedEventHandler(_comport_DataReceived);
                    _comport.ErrorReceived += new SerialErrorReceivedEventHandler(_comport_ErrorReceived);
                }
                _comport.Open();
                return true;
            }
            catch (Exception x)
            {
                PWCore.dbgWrite("Exception in OpenPort('{0}'): {1}", port, x.Message);
            }
            return false;
        }

        void _comport_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            PWCore.dbgWrite("_comport_ErrorReceived: {0}", e.ToString());
        }

        /// <summary>
        /// Runs on the serial event thread; it appends under _bufLock and signals _dataEvent so
        /// that ReadData can wait for the line to go quiet.
        /// </summary>
        void _comport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_bufLock)
            {
                string s = _comport.ReadExisting();
                _receiveddata += s;
                _dataEvent.Set();
            }
        }

        /// <summary>
        /// Clears the signal and the buffer before writing, so the next ReadData sees only the
        /// reply to this request.
        /// </summary>
        void SendData(string data)
        {
            if (OpenPort(_p0port))
            {
                _dataEvent.Reset();
                lock (_bufLock)
                {
                    _receiveddata = "";
                }
                lock (_comport)
                {
                    _comport.Write(data);
                }
            }
        }
        void SendData(byte[] data)
        {
            if (OpenPort(_p0port))
            {
                _dataEvent.Reset();
                lock (_bufLock)
                {
                    _receiveddata = "";
                }
                lock (_comport)
                {
                    _comport.Write(data, 0, data.Length);
                }
                // Blocks until the output buffer drains, so the reply timing starts after the
                // request has left the port.
                while (_comport.BytesToWrite > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// The loop keeps waiting while chunks keep arriving and ends only after a full timeout
        /// with no new data. With 500 ms it returns 500 ms after the last chunk, so the total wait
        /// can be much longer than the timeout.
        /// </summary>
        string ReadData(int timeout)
        {
            do
            {
            }
            while (_dataEvent.WaitOne(timeout, false));
            string s;
            lock (_bufLock)
            {
                s = _receiveddata;
                _receiveddata = "";
            }
            PWCore.dbgWrite("Received on {0}: {1}", _p0port, s);

            return s;
        }

        /// <summary>
        /// Returns null when no id or telegram arrives within five attempts or no serial number is
        /// parsed; otherwise it stores the module and returns it.
        /// </summary>
        PWModule RequestTelegram()
        {
            Match mi = null;
            string s = "";
            string smartid="";
            // Up to five tries: the identification request is sent, and only a reply that matches
            // the id pattern leads to the telegram request, whose non-blank reply ends the loop.
            for (int n = 0; n < 5; n++)
            {
                SendData(new byte[] { 47,63,33,13,10});
                string idstring = ReadData(500);
                mi = _meterIdPattern.Match(idstring);
                if (mi.Success)
                {
                    smartid = mi.Groups[3].Value.Trim();
                    SendData(new byte[]{6,48,48,48, 13,10});
                    s = _telegram = ReadData(1000);
                    if (s.Trim().Length > 0) break;
                }
            }
            // A failed last match or an empty telegram means no reading for this pass.
            if (mi == null || !mi.Success || s.Length == 0) return null;
            Dictionary<string, Regex> re;
            // Meter ids with no section of their own fall back to the "default" section.
            if (!_meterPatterns.TryGetValue(smartid, out re))
            {
                re = _meterPatterns["default"];
            }

            // s should hold the telegram
            PWCustomMeter meter = null;
            string sn = "";
            List<string> devs = new List<string>(0);
            double peakusage1 = 0;
            double usage1 = 0;
            double peakproduction1 = 0;
            double production1 = 0;
            double currentusage1 = 0;
            double currentproduction1 = 0;
            double vv;
            // When a pattern matches more than once, the last match wins because each one
            // overwrites the same variable.
            foreach (KeyValuePair<string, Regex> rep in re)
            {
                MatchCollection ms = rep.Value.Matches(s);
                if (ms.Count == 0) continue;
                foreach (Match m in ms)
                {
                    try
                    {
                        vv = 0;
                        var vvs = m.Groups[1].Value.Trim();
                        // A value that does not parse stays 0 rather than failing the whole
                        // telegram.
                        double.TryParse(vvs, NumberStyles.Any, PWDBObject.NFI, out vv);
                        // Any pattern whose text contains "kW", including kWh, is scaled by 1000.
                        // A usage of "001234.567*kWh" becomes 1234567, and the division by 1000
                        // below turns it back into 1234.567 for TotalUsage, while a current
                        // reading of "0.450*kW" becomes 450.
                        if (rep.Value.ToString().Contains("kW"))
                            vv *= 1000;
                        // Keys with no case here, such as switchstate, are matched but their
                        // values are dropped.
                        switch (rep.Key)
                        {
                            case "sn":
                            case "snc":
                                sn = vvs;
                                break;
                            case "peakusage":
                                peakusage1 = vv;
                                break;
                            case "usage":
                                usage1 = vv;
                                break;
                            case "peakproduction":
                                peakproduction1 = vv;
                                break;
                            case "production":
                                production1 = vv;
                                break;
                            case "currentusage":
                                currentusage1 = vv;
                                break;
                            case "currentproduction":
                                currentproduction1 = vv;
                                break;
                        }
                    }
                    catch (Exception x)
                    {
                        if (Settings.PWSettings.TraceToWindow)
                        {
                            Debug.Tracing.Trace(_p0port, " --> ", "P1: Error {0}", x.Message);
                        }
                    }

                }
            }
            PWIO.dbgWrite("SN={0}, tu={1}, tpu={2}, pp={3}, tpp={4}, cu={5}, cp={6}", sn, usage1, peakusage1, production1, peakproduction1, currentusage1, currentproduction1);
            if (Settings.PWSettings.TraceToWindow)
            {
                Debug.Tracing.Trace(_p0port, " --> ", "SN={0}, tu={1}, tpu={2}, pp={3}, tpp={4}, cu={5}, cp={6}", sn, usage1, peakusage1, production1, peakproduction1, currentusage1, currentproduction1);
            }

            // A telegram without a serial number cannot be tied to a meter, so nothing is stored.
            if (sn.Length == 0) return null;

            meter = PWCustomMeter.CheckMeter(1001, "E_", sn, devs, DateTime.Now);

            meter.CurrentUsage = currentusage1;
            meter.CurrentProduction = currentproduction1;
            // Peak and off-peak counters are added together; for example, 1200000 + 800000 gives
            // 2000 after the division by 1000.
            meter.TotalUsage = (peakusage1 + usage1) / 1000d;
            meter.TotalProduction = (peakproduction1 + production1) / 1000d;
            meter.LastTelegram = _telegram;

            PWModule m2 = meter.Module;
            // Net power is usage minus production; for 450 and 120 that is 330, and it is negative
            // when production is higher.
            m2.PowerUsage = currentusage1 - currentproduction1;
            m2.RelayClosed = true;
            m2.TotalUsage = (peakusage1 + usage1) / 1000d;
            m2.Store();

            if (Settings.PWSettings.TraceToWindow)
            {
                Debug.Tracing.Trace(_p0port, " --> ", "P0: E-Meter={0}, Usage={1}, Total={2}", m2.Name, m2.PowerUsage, m2.TotalUsage);
            }

            _p0met = meter;
            return m2;
        }

        /// <summary>
        /// Expects an object array holding exactly one port name and silently returns for anything
        /// else.
        /// </summary>
        protected override void _ParameterizedThread(object data)
        {
            if (!(data is object[]))
                return;
            if (((object[])data).Length != 1)
                return;

            _thread.Priority = ThreadPriority.Lowest;

            string port = (string)((object[])data)[0];
            _p0port = port;

            try
            {
                ReadPatterns();
                PWCore.dbgWrite("Starting P6k21cThread for {0}", port);
                while (!_stopThread)
                {
                    try
                    {
                        PWModule mod = RequestTelegram();
                        // With no reading, four zero bytes go out and the pass ends; the finally
                        // block still waits 10 seconds before the next try.
                        if (mod == null)
                        {
                            var askCode = new byte[4];
                            SendData(askCode);
                            continue;
                        }
                        DateTime mlda = mod.GetParameter("meda", DateTime.MinValue);
                        // The first reading only records a baseline of the time and the total in
                        // thousandths ("meva") and writes no logs.
                        if (mlda < Constant.VALNELIX_MINDATE)
                        {
                            mod.SetParameter("meda", DateTime.Now);
                            mod.SetParameter("meva", (int)(mod.TotalUsage * 1000));
                            mod.LogDate = mlda;
                            mod.Flush();
                            continue;
                        }                        
                        // Truncates the baseline time to the start of its hour, so log slots line
                        // up with whole hours.
                        mlda = mlda.AddMinutes(-mlda.Minute).AddSeconds(-mlda.Second);
                        // Whole hours since that hour start; fewer than one means the pass waits
                        // for the next hour.
                        int hours = (int)DateTime.Now.Subtract(mlda).TotalHours;
                        if (hours < 1)
                            continue;
                        double pmeva = mod.GetParameter("meva", 0) / 1000d;
                        // A total below the baseline, such as after a meter reset, is skipped and
                        // the baseline is left unchanged.
                        if (mod.TotalUsage < pmeva)
                            continue;
                        // Spreads the gain evenly over the elapsed hours. With a baseline at
                        // 13:00, a time of 16:20, a stored meva of 1000000 and a current total of
                        // 1003.6, hours is 3 and usc is 1.2, written to Usage_13, Usage_14 and
                        // Usage_15.
                        double usc = (mod.TotalUsage - pmeva) / (double)(hours);
                        for (int n = 0; n < hours; n++)
                        {
                            DateTime x = mlda.AddHours(n);
                            PWApplianceLog al = PWApplianceLog.Get(x.Date, mod.Appliance.Id, mod.Appliance.TariffType);
                            al.Set(string.Format("Usage_{0}", x.Hour), usc);
                            al.Store();
                        }
                        mod.LogDate = mlda;
                        mod.SetParameter("meda", DateTime.Now);
                        mod.SetParameter("meva", (int)(mod.TotalUsage * 1000));
                        mod.Flush();
                    }
                    catch (Exception x)
                    {
                        if (!_stopThread)
                            PWCore.dbgWrite(string.Format("P6k21cThread: {0}", x.Message));
                    }
                    finally
                    {
                        // Runs after every pass, including those ended by continue, so polling
                        // happens at most every 10 seconds.
                        if (!_stopThread)
                            Wait(10000);
                    }
                }
            }
            catch (Exception x)
            {
                if (!_stopThread)
                    PWCore.dbgWrite(string.Format("P6k21cThread: {0}", x.Message));
            }
            finally
            {
                // Always unregisters and closes the port, so StartThread can start the port again
                // later.
                lock (_instances)
                    _instances.Remove(port);
                try { if (_comport != null) _comport.Close(); } catch (Exception) { }
                PWIO.dbgWrite("P6k21cThread stopped.");
            }
        }

        /// <summary>
        /// Captures the date and time between the markers in a line such as "-- Valnelix
        /// &lt;date&gt; &lt;time&gt; --".
        /// </summary>
        static Regex _loggerDateRE = new Regex(@"--\sValnelix\s(\d+-\d+-\d+ \d+:\d+:\d+)\s--", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
