/*
 * Polls networked P1 readers over HTTP, with one background thread per configured port string, and
 * turns their telegrams and log records into stored electricity, gas and water meter readings. A
 * static dictionary keyed by port registers each running thread: the constructor adds the entry
 * and starts the thread, and the thread removes it when it exits. Each pass of the thread loop
 * resolves the host and checks the reader's clock, resetting it when it drifts. It then fetches
 * the current telegram and parses it with regex patterns loaded once from an ini file or the
 * built-in defaults. At most about every ten minutes it also pulls and replays the reader's log
 * records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

using Valnelix.Dal;
using Valnelix.Utils;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Debug;
using Valnelix.Net;
using Valnelix.IO.Remote;

namespace Valnelix.Core.Threads
{
    #region P1ReaderThread
    public class P1ReaderThread: Valnelix.Util.PWThread
    {
        /// <summary>
        /// Reads the count without taking the lock, so the answer can be stale by the time the
        /// caller uses it.
        /// </summary>
        public static Boolean IsAnyRunning
        {
            get
            {
                return _instances.Count > 0;
            }
        }
        /// <summary>
        /// Reports true only for a registered thread that is still alive; any other entry for the
        /// port is removed here so a new thread can be registered.
        /// </summary>
        public static Boolean IsThreadRunning(String port)
        {
            lock (_instances)
            {
                P1ReaderThread i;
                try
                {
                    // The try guards the IsAlive check; any exception counts as not running.
                    if (_instances.TryGetValue(port, out i) && i.IsAlive) 
                        return true;
                }
                catch { }
                _instances.Remove(port);
                return false;
            }
        }
        /// <summary>
        /// The check and the constructor do not share one lock, so two callers racing on the same
        /// port both reach the constructor, which skips registration if the key already exists.
        /// </summary>
        public static void StartThread(String port)
        {
            if (!IsThreadRunning(port))
                new P1ReaderThread(port);
        }
        /// <summary>
        /// Asks the registered thread to stop and drops its entry even when Stop throws; an unknown
        /// port does nothing.
        /// </summary>
        public static void StopThread(String port)
        {
            try
            {
                if (!_instances.ContainsKey(port))
                    return;
                _instances[port].Stop();
            }
            catch (Exception) { }
            _instances.Remove(port);
        }
        public static void StopThreads()
        {
            // The values are copied first because a stopping thread removes itself from the
            // dictionary in its finally block, which would change the collection during
            // enumeration.
            var l = new List<P1ReaderThread>(_instances.Values);
            foreach (P1ReaderThread i in l) // Stop all threads
                i.Stop();
        }

        #region Members
        /// <summary>
        /// Shared registry of running readers, keyed by the port string exactly as passed to
        /// StartThread; guarded by locking the dictionary itself.
        /// </summary>
        private static Dictionary<String, P1ReaderThread> _instances = new Dictionary<String, P1ReaderThread>();
        private                           DateTime        _lastTimestamp = DateTime.MinValue;
        /// <summary>
        /// Holds the port string as originally given, not the resolved address, so the finally
        /// block removes the same key the constructor added.
        /// </summary>
        private                           String          _p1port = null;
        /// <summary>
        /// The last electricity meter produced by a telegram or a "serial" log key; the log-sync
        /// branch in the thread loop runs only when this is set.
        /// </summary>
        private                           PWCustomMeter   _p1met = null;
        #endregion

        #region Methods
        #region Constructor
        /// <summary>
        /// Registers this instance under the port and then starts the thread with the port as its
        /// single argument; an already registered port leaves the new object unregistered and
        /// unstarted.
        /// </summary>
        private P1ReaderThread(String port)
        {
            if (_instances.ContainsKey(port))
                return;

            lock (_instances)
                _instances.Add(port, this);

            Start(new object[] { port });
        }
        #endregion

        #region ProcessPatterns
        /// <summary>
        /// Replaces the whole pattern table: each ini section becomes a device entry mapping
        /// pattern names to case-insensitive, multiline, compiled regexes.
        /// </summary>
        private static bool ProcessPatterns(String data)
        {
            var L = PWSettings.ProcessIniData(data);

            _meterPatterns = new Dictionary<string, Dictionary<string, Regex>>(L.Count);

            foreach (var i in L)
            {
                var p = i.Key;
                var M = new Dictionary<string, Regex>(i.Value.Count);

                foreach (var j in i.Value)
                {
                    M[j.Key] = new Regex(j.Value, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                }

                _meterPatterns[p] = M;

                PWCore.dbgWrite("Processed patterns for: {0}", p);
            }

            return true;
        }
        
        /// <summary>
        /// Loads the patterns lazily under the registry lock, so concurrent threads build the table
        /// at most once; later calls return true straight away.
        /// </summary>
        private static bool ReadPatterns()
        {
            lock (_instances)
            {
                if (_meterPatterns != null) return true;

                String data;
                if (!File.Exists(PWSettings.P1PatternsIni))
                {
                    PWCore.dbgWrite("File '{0}' not found, using defaults: '{0}'", PWSettings.P1PatternsIni);
                    
                    data = _defaultP1Patterns;
                }
                else 
                    data = File.ReadAllText(PWSettings.P1PatternsIni);

                return ProcessPatterns(data);
            }
        }
        #endregion

        #region ThreadProc
        /// <summary>
        /// The thread body loops until a stop is requested. Any exception escaping the inner steps
        /// ends the thread, and the finally block always unregisters it.
        /// </summary>
        protected override void _ParameterizedThread(object data)
        {
            // Start always passes a one-element array holding the port; any other shape returns
            // before the try, so the finally block does not run.
            if (!(data is object[]) || ((object[]) data).Length != 1)
                return;

            _thread.Priority = ThreadPriority.Lowest;
            var port = (String)((object[])data)[0];
            _p1port = port;

            try
            {
                ReadPatterns();
                PWCore.dbgWrite("Starting P1ReaderThread for {0}", port);
                // Starting one hour back makes the first successful telegram trigger a log sync
                // immediately.
                DateTime lastStored = DateTime.Now.AddHours(-1);
                DateTime timestamp = DateTime.MinValue;
                while (!_stopThread)
                {
                    // Resolving again on every pass picks up address changes. Each failed step
                    // waits 10 s and starts the pass over.
                    // A "host:port" setting keeps its port.
                    string[] hostport = port.Split(':');
                    IPAddress ip = IPResolver.Resolve(hostport[0]);
                    if (ip == null)
                    {
                        Wait(10000); // retry after 10 s
                        continue;
                    }
                    port = ip.ToString() + (hostport.Length > 1 ? ":" + hostport[1] : "");

                    // Update p1 time
                    String url = String.Format("http://{0}/cgi-bin/valnelix/p1/setdate/", port);
                    var s = Http.GetRequest(url, true);
                    if (s == null)
                    { // try it later
                        Wait(10000);
                        continue;
                    }
                    try
                    {
                        // Takes the text after the first "Date="; a reply without it throws here
                        // and the clock check is skipped for this pass.
                        String p1str = s.Split(new String[] { "Date=" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        if (DateTime.TryParse(p1str, out timestamp))
                        {
                            timestamp = timestamp.ToUniversalTime();
                            if (PWSettings.TraceToWindow)
                                Tracing.Trace(_p1port, " --> ", "P1-Reader date/time: {0} UTC is {1} local", timestamp, timestamp.ToLocalTime());

                            // For example a reader at 11:50 UTC against a local 12:00 UTC is 10
                            // minutes off, so it is sent the current UTC time as yyyyMMddHHmm.
                            if (Math.Abs(DateTime.Now.Subtract(timestamp.ToLocalTime()).TotalMinutes) > 5) // 5 minutes out-of-sync
                            {
                                String setdate = DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmm");
                                url = String.Format("http://{0}/cgi-bin/valnelix/p1/setdate/{1}", port, setdate);
                                s = Http.GetRequest(url, true);
                                PWIO.dbgWrite("P1-Reader date/time reset to {0} UTC", setdate);
                                if (PWSettings.TraceToWindow)
                                    Tracing.Trace(_p1port, " --> ", "P1-Reader date/time reset to {0} UTC", setdate);
                            }
                        }
                    }
                    catch { }

                    // Every pass that gets this far waits 8 s before fetching the telegram, which
                    // spaces out the polling.
                    Wait(8000);

                    // Collect p1 data
                    url = String.Format("http://{0}/cgi-bin/valnelix/p1/now", port);
                    s = Http.GetRequest(url, true);
                    if (s == null)
                    {
                        Wait(10000);
                        continue;
                    }

                    // The reply must contain exactly one "--P1Data--" separator with text after
                    // it; otherwise the pass ends without storing.
                    var L = s.Split(new String[] { "--P1Data--" }, StringSplitOptions.RemoveEmptyEntries);
                    if (L.Length == 2)
                    {
                        s = L[1].Trim();
                        // Only dates in the form yyyy-m-dThh:mm+hh:mm are accepted, so a "Z"
                        // suffix or seconds fail the match.
                        Match m = Regex.Match(s, "date=(\\d+-\\d+-\\d+T\\d+:\\d+\\+\\d+:\\d+)");
                        if (m.Success && DateTime.TryParse(m.Groups[1].Value, out timestamp))
                        {
                            timestamp = timestamp.ToUniversalTime();
                            if (PWSettings.TraceToWindow)
                                Tracing.Trace(_p1port, " --> ", "P1-Telegram date: {0} UTC", timestamp);

                            // Stores the telegram readings and sets _p1met; on failure it returns
                            // null and the log sync below is skipped.
                            var mod = ProcessP1Data(s, timestamp); // Store telegram
                            if (mod != null && _p1met != null)
                            {
                                // Store every 10 minutes
                                if (DateTime.Now.Subtract(lastStored).TotalMinutes <= 10 &&
                                    (DateTime.Now.Minute >= 10 ||
                                     DateTime.Now.Minute == lastStored.Minute))
                                    continue;

                                // Asks for log records starting one log interval before the
                                // module's last log date, so the most recent logged slot is
                                // fetched again.
                                var pos = _p1met.Module.LogDate.ToUniversalTime().AddMinutes(-_p1met.Module.GetLogInterval());
                                L = Http.GetRequest(String.Format("http://{0}/cgi-bin/valnelix/p1/log/{1}/{2}", port, pos.ToString("yyyyMMddHHmm"), _p1met.Module.GetLogInterval()), true)
                                        .Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                if (L.Length < 2)
                                    continue;

                                // Runs once per sync, after a usable log reply, and asks the
                                // reader to purge data older than 31 days.
                                Http.GetRequest(String.Format("http://{0}/cgi-bin/valnelix/p1/cleanup/{1}/15", port, DateTime.Now.AddDays(-31).ToString("yyyyMMddHHmm")), true);
                                lastStored = DateTime.Now;
                                // Records are parsed only when the header matches "-- Valnelix
                                // <date> --".
                                m = _loggerDateRE.Match(L[0]);
                                if (m.Success)
                                {
                                    for (int i = 1; i < L.Length; ++i)
                                    {
                                        s = L[i].Trim();
                                        if (s.Length == 0) continue;
                                        pos = ProcessLogData(s);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!_stopThread)
                    PWCore.dbgWrite(String.Format("P1ReaderThread: {0}", e.Message));
            }
            finally
            {
                // Runs on normal stop and on errors alike, so IsThreadRunning and StartThread see
                // the port as free again.
                lock (_instances)
                    _instances.Remove(_p1port);
                PWIO.dbgWrite("P1ReaderThread stopped.");
            }
        }
        #endregion

        /// <summary>
        /// Normalises the raw telegram text, then hands it to ProcessP1Telegram and returns the
        /// electricity module, or null on any error.
        /// </summary>
        private PWModule ProcessP1Data(String data, DateTime p1timestamp)
        {
            String port = _p1port;

            try
            {
                // replace and remove unwanted control chars
                data = data.Replace("\0", "").Replace("\x02", "\n").Replace("\r\n", "\n").Replace("\r", "").Replace("\n\n", "\n");
                if (data.Length == 0)
                    return null;

                // Strips leading control characters such as the newline left by STX; text made
                // only of control characters throws here and yields null.
                while (Char.IsControl(data[0]))
                    data = data.Remove(0, 1);

                _lastTimestamp = p1timestamp;
                // When the telegram parse returns null, reading Module throws, the catch returns
                // null, and _p1met stays null so no log sync happens.
                _p1met = ProcessP1Telegram(port, data, p1timestamp);

                return _p1met.Module;
            }
            catch (Exception e)
            {
                if (!_stopThread)
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(port, " --> ", "P1: Error {0}", e.Message);

                return null;
            }
        }
        /// <summary>
        /// Parses one telegram with the device's regex set, updates gas and water sub-meters as
        /// they match, and then builds, processes and stores the electricity meter. Returns null
        /// when the telegram or its serial number is missing.
        /// </summary>
        public static PWCustomMeter ProcessP1Telegram(String label, String data, DateTime p1timestamp)
        {
            DateTime timestamp = DateTime.MinValue;
            timestamp = p1timestamp.ToLocalTime();

            // The first line is discarded; everything after the first line break is treated as the
            // telegram.
            var L = data.Split(_linebreaks, 2, StringSplitOptions.None);
            if (L.Length < 2)
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(label, " --> ", "Empty telegram.");
                return null;
            }

            String telegram = L[1];
            data = telegram;
            if (PWSettings.TraceToWindow)
                Tracing.Trace(label, " <-- ", data);

            var t = data.Split(_linebreaks, 2, StringSplitOptions.RemoveEmptyEntries);
            // The first non-empty telegram line must be the "/" identification line, whose text
            // after the slash selects the pattern set.
            if (t.Length != 2 || !t[0].StartsWith("/"))
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(label, " --> ", "Unrecognized telegram; data ignored.");
                return null;
            }

            // Lowercased so it can match pattern section keys; unknown devices fall back to the
            // "default" set.
            var device = t[0].Substring(1).Trim().ToLower();
            data = t[1].Trim();
            while (Char.IsControl(data[0]))
                data = data.Remove(0, 1);

            ReadPatterns();

            Dictionary<string, Regex> patterns;
            if (!_meterPatterns.TryGetValue(device, out patterns))
                patterns = _meterPatterns["default"];

            String sn = "";
            String shortmessage = "";
            String longmessage = "";
            List<string> flags = new List<string>(0);

            double peakusage = 0;
            double usage = 0;
            double peakproduction = 0;
            double production = 0;
            double currentusage = 0;
            double currentproduction = 0;
            Valnelix.Util.PWEnum.SwitchState switchstate = Valnelix.Util.PWEnum.SwitchState.Unknown;

            PWCustomMeter p1met;
            var secmeters = new List<PWModule>();

            MatchCollection M;
            // Every match of every pattern is applied in turn, so when a pattern matches more than
            // once, the last match wins for single-value keys.
            foreach (var kvp in patterns)
            {
                M = kvp.Value.Matches(data);
                if (M.Count == 0) continue;
                foreach (Match m in M)
                {
                    try
                    {
                        double f = 0;
                        var v = m.Groups[1].Value;
                        double.TryParse(v, System.Globalization.NumberStyles.Any, PWDBObject.NFI, out f);
                        // Tests the pattern text, not the value: patterns with kW or kWh units are
                        // scaled by 1000, so 123.456 kWh becomes 123456 and is divided back later.
                        if (kvp.Value.ToString().Contains("kW"))
                            f *= 1000;

                        // Only these lowercase names take effect; other patterns, such as tariff
                        // or maximum current, match but are ignored.
                        switch (kvp.Key)
                        {
                            case "sn":
                                sn = v.Trim();
                                break;

                            case "peakusage":
                                peakusage = f;
                                break;

                            case "usage":
                                usage = f;
                                break;

                            case "peakproduction":
                                peakproduction = f;
                                break;

                            case "production":
                                production = f;
                                break;

                            case "currentusage":
                                currentusage = f;
                                break;

                            case "currentproduction":
                                currentproduction = f;
                                break;

                            case "switchstate":
                                // Either a positive number or the text "on" counts as On; anything
                                // else that matches counts as Off.
                                switchstate = f > 0 || v.ToLower() == "on" ? Valnelix.Util.PWEnum.SwitchState.On : Valnelix.Util.PWEnum.SwitchState.Off;
                                break;

                            case "shortmessage":
                                shortmessage = PWBin.CheckHexStringToString(v);
                                break;

                            case "longmessage":
                                longmessage = PWBin.CheckHexStringToString(v);
                                break;

                            // In this layout group 1 is the device type, group 2 the identifier,
                            // group 3 the timestamp text and group 5 the reading; types 3 and 7
                            // map to meters and other types are skipped.
                            case "secmeter":
                                v = m.Groups[3].Value;
                                p1met = null;
                                switch ((int)f)
                                {
                                    case 3: //gas
                                        p1met = PWCustomMeter.CheckMeter(1003, "G_", m.Groups[2].Value, null, v);
                                        break;
                                    case 7: // water
                                        p1met = PWCustomMeter.CheckMeter(1002, "W_", m.Groups[2].Value, null, v);
                                        break;
                                }
                                if (p1met != null && Double.TryParse(m.Groups[5].Value, System.Globalization.NumberStyles.Any, PWDBObject.NFI, out f))
                                {
                                    p1met.TotalUsage = f;
                                    if (!secmeters.Contains(p1met.Module))
                                        secmeters.Add(p1met.Module);
                                    p1met.LastTelegram = m.Value;
                                    PWCustomMeter.ProcessMeter(p1met, false);
                                }
                                break;

                            // Same as secmeter but with identifier and type swapped; each match
                            // appends another "K0" to the shared flags list that the electricity
                            // meter also receives.
                            case "secmeterkmp":
                                flags.Add("K0");
                                Double.TryParse(m.Groups[2].Value, System.Globalization.NumberStyles.Any, PWDBObject.NFI, out f);
                                v = m.Groups[3].Value;
                                p1met = null;
                                switch ((int)f)
                                {
                                    case 3: //gas
                                        p1met = PWCustomMeter.CheckMeter(1003, "G_", m.Groups[1].Value, flags, v);
                                        break;
                                    case 7: // water
                                        p1met = PWCustomMeter.CheckMeter(1002, "W_", m.Groups[1].Value, flags, v);
                                        break;
                                }
                                if (p1met != null && Double.TryParse(m.Groups[5].Value, System.Globalization.NumberStyles.Any, PWDBObject.NFI, out f))
                                {
                                    p1met.TotalUsage = f;
                                    if (!secmeters.Contains(p1met.Module))
                                        secmeters.Add(p1met.Module);
                                    PWCustomMeter.ProcessMeter(p1met, false);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (PWSettings.TraceToWindow)
                            Tracing.Trace(label, " --> ", "P1: Error {0}", ex.Message);
                    }
                }
            }
            PWIO.dbgWrite("SN={0}, tu={1}, tpu={2}, pp={3}, tpp={4}, cu={5}, cp={6}, sw={7}", sn, usage, peakusage, production, peakproduction, currentusage, currentproduction, switchstate);

            // Without a serial number no electricity meter is created, though any sub-meters above
            // have already been processed.
            if (sn.Length == 0)
                return null; // error

            p1met = PWCustomMeter.CheckMeter(1001, "E_", sn, flags, timestamp);
            p1met.CurrentUsage = currentusage;
            p1met.CurrentProduction = currentproduction;
            // Undoes the kWh scaling: a peak of 123456 and an off-peak of 654321 give a total of
            // 777.777.
            p1met.TotalUsage = (peakusage + usage) / 1000;
            p1met.TotalProduction = (peakproduction + production) / 1000;
            p1met.LastTelegram = telegram;
            {
                var mod = PWCustomMeter.ProcessMeter(p1met, false);

                // These settings are applied after ProcessMeter and are persisted by the Store
                // call at the end.
                mod.SetParameter("bipm", true);
                mod.RelayClosed = switchstate == Valnelix.Util.PWEnum.SwitchState.On;
                p1met.ShortMessage = shortmessage;
                p1met.LongMessage = longmessage;

                Valnelix.Core.Server.PteValnelix.AddMessage(mod.Name, timestamp, "0-0:96.13.1:" + shortmessage);
                Valnelix.Core.Server.PteValnelix.AddMessage(mod.Name, timestamp, "0-0:96.13.0:" + longmessage);

                if (PWSettings.TraceToWindow)
                {
                    Tracing.Trace(label, " --> ", "P1: E-Meter={0}, Usage={1}, Total={2}", mod.Name, mod.PowerUsage, mod.TotalUsage);
                    if (shortmessage.Length > 0)
                        Tracing.Trace(label, " --> ", "P1 short message: {0}", shortmessage);
                    if (longmessage.Length > 0)
                        Tracing.Trace(label, " --> ", "P1 long message: {0}", longmessage);

                    foreach (PWModule m in secmeters)
                        Tracing.Trace(label, " --> ", "P1: Sec-Meter={0}, Timestamp={1}, Total={2}", m.Name, m.LastInfoDate, m.TotalUsage);
                }

                mod.Store();
                return p1met;
            }
        }
        /// <summary>
        /// Parses one log record of "key=value" pairs split by '|', and stores the water, gas and
        /// electricity readings. Keys are handled in order, so "date" and "flags" must come before
        /// "serial". Returns the record date, or VALNELIX_MINDATE when the date does not parse. Any
        /// other error is swallowed and returns the date parsed so far.
        /// </summary>
        private DateTime ProcessLogData(String data)
        {
            DateTime p1timestamp = DateTime.MinValue;
            try
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(_p1port, " <-- ", data);

                var flags = new List<String>(0);
                
                double peakusage = 0;
                double usage = 0;
                double peakproduction = 0;
                double production = 0;

                // For example "date=...|flags=K0|serial=123|totalusage=5.1" gives four key=value
                // pairs; empty segments from doubled bars are dropped.
                String[] L = data.Trim().Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                String waterserialnumber = null;
                DateTime watertimestamp = Valnelix.Util.Constant.VALNELIX_MINDATE;
                double watertotalusage = 0;
                String gasserialnumber = null;
                DateTime gastimestamp = Valnelix.Util.Constant.VALNELIX_MINDATE;
                double gastotalusage = 0;

                foreach (String t in L)
                {
                    // A pair without '=' makes a[1] throw, which ends parsing and returns the date
                    // read so far.
                    String[] a = t.Split(new Char[] { '=' });
                    switch (a[0])
                    {
                        case "date":
                            if (!DateTime.TryParse(a[1], out p1timestamp))
                                return Valnelix.Util.Constant.VALNELIX_MINDATE;
                            p1timestamp = p1timestamp.ToLocalTime();
                            break;
                        case "flags":
                            // The comma list replaces any earlier flags and takes effect only for
                            // a "serial" key that follows it.
                            flags = new List<string>(a[1].Split(new String[] { ",", }, StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "serial":
                            _p1met = PWCustomMeter.CheckMeter(1001, "E_", a[1].Trim(), flags, p1timestamp);
                            break;
                        case "totalusage":
                            Double.TryParse(a[1], System.Globalization.NumberStyles.Number, PWDBObject.NFI, out usage);
                            break;
                        case "totalpeakusage":
                            Double.TryParse(a[1], System.Globalization.NumberStyles.Number, PWDBObject.NFI, out peakusage);
                            break;
                        case "totalproduction":
                            Double.TryParse(a[1], System.Globalization.NumberStyles.Number, PWDBObject.NFI, out production);
                            break;
                        case "totalpeakproduction":
                            Double.TryParse(a[1], System.Globalization.NumberStyles.Number, PWDBObject.NFI, out peakproduction);
                            break;

                        case "waterserial":
                            waterserialnumber = a[1];
                            break;
                        case "watertimestamp":
                            watertimestamp = PWCustomMeter.ConvertTimeStamp(a[1]);
                            break;
                        case "watertotalusage":
                            watertotalusage = PWCustomMeter.ConvertFloat(a[1]);
                            break;

                        case "gasserial":
                            gasserialnumber = a[1];
                            break;
                        case "gastimestamp":
                            gastimestamp = PWCustomMeter.ConvertTimeStamp(a[1]);
                            break;
                        case "gastotalusage":
                            gastotalusage = PWCustomMeter.ConvertFloat(a[1]);
                            break;
                    }
                }

                if (waterserialnumber != null)
                {
                    PWCustomMeter p1met = PWCustomMeter.CheckMeter(1002, "W_", waterserialnumber, null, watertimestamp);
                    PWCustomMeter.CheckMeterUsage(p1met, watertimestamp, watertotalusage, Valnelix.Util.PWEnum.LogDataType.WaterUsage);
                    PWCustomMeter.ProcessMeter(p1met, true);
                }

                if (gasserialnumber != null)
                {
                    PWCustomMeter p1met = PWCustomMeter.CheckMeter(1003, "G_", gasserialnumber, null, gastimestamp);
                    PWCustomMeter.CheckMeterUsage(p1met, gastimestamp, gastotalusage, Valnelix.Util.PWEnum.LogDataType.GasUsage);
                    PWCustomMeter.ProcessMeter(p1met, true);
                }

                // The electricity reading stored is net: usage minus production, both summed over
                // the peak and off-peak registers.
                double totusage = peakusage + usage;
                double totprod = production + peakproduction;
                if (_p1met != null)
                {
                    PWCustomMeter.CheckMeterUsage(_p1met, p1timestamp, totusage - totprod, Valnelix.Util.PWEnum.LogDataType.ElectricityUsage);
                    PWCustomMeter.ProcessMeter(_p1met, true);
                }
            } // try
            catch
            {
            }

            return p1timestamp;
        }

        /// <summary>
        /// Ini text used when the patterns file is missing; each key is a regex whose first group
        /// captures the value, and SecMeter entries use further groups.
        /// </summary>
        private static String _defaultP1Patterns = @"[Default]
SN=^0\-0\:96\.1\.1[^(]*\(([^)]*?)\)$
PeakUsage=^1\-0\:1\.8\.1[^(]*\(([^*]*).*?kWh\)$
Usage=^1\-0\:1\.8\.2[^(]*\(([^*]*).*?kWh\)$
PeakProduction=^1\-0\:2\.8\.1[^(]*\(([^*]*).*?kWh\)$
Production=^1\-0\:2\.8\.2[^(]*\(([^*]*).*?kWh\)$
TariffIndicator=^0\-0\:96\.14\.0[^(]*\(([^*]*?)\)$
MaxCurrent=^0\-0\:17\.0\.0[^(]*\(([^*]*).*?A\)$
SwitchState=^0\-0\:96\.3\.10[^(]*?\((\w*?)\)$
CurrentUsage=^1\-0\:1\.7\.0[^(]*?\(([^*]*).*?kW\)$
CurrentProduction=^1\-0\:2\.7\.0[^(]*?\(([^*]*).*?kW\)$
SecMeter=   \d+\-\d+\:24\.1\.0\((\d*)\)\s*\d+\-\d+\:96\.1\.0\(([^\)]*)\)\s*\d+\-\d+\:24\.3\.0\(([^\)]*)\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\(([^\)]*)\)\s*\(([^\)]*)\)
SecMeterKmp=\d+\-\d+\:96\.1\.0\(([^\)]*)\)\s*\d+\-\d+\:24\.1\.0\((\d*)\)\s*\d+\-\d+\:24\.3\.0\(([^\)]*)\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\(([^\)]*)\)\s*\(([^\)]*)\)
ShortMessage=^0\-0\:96\.13\.1[^(]*\(([^)]*)\)
LongMessage=^0\-0\:96\.13\.0[^(]*\(([^)]*)\)
";

        /// <summary>
        /// Built once by ReadPatterns and then shared by all threads; null until first use.
        /// </summary>
        private static Dictionary<String, Dictionary<String, Regex>> _meterPatterns = null;
        /// <summary>
        /// Matches the header line of a log reply; records are parsed only when it matches.
        /// </summary>
        private static Regex _loggerDateRE = new Regex(@"--\sValnelix\s(\d+-\d+-\d+ \d+:\d+:\d+)\s--", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Both CR and LF count as breaks, so the two-part splits above separate at the first of
        /// either.
        /// </summary>
        private static char[] _linebreaks = new Char[] { '\n', '\r' };

        #endregion ProcessPatterns

    }
    #endregion P1ReaderThread

}
