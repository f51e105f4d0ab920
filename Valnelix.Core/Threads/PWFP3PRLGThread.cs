/*
 * Polls one networked pulse-logging module per lowercase serial, which also serves as the gateway
 * MAC, on its own low-priority thread, and turns the pulse counters of its three channels into
 * stored power usage. The static methods keep a registry of running threads keyed by serial, and
 * each thread removes its own entry when it ends. Each loop pass finds the module's address from
 * the gateway table or by an announce query, reads NodeInfo.cgi for the state of the log ring
 * buffer, and resets the module clock when it drifts. It then reads log.cgi entries from the last
 * completed index onward, stores counter differences as pulse logs, passes them by hour to the
 * power log processing, and only after that saves the completed index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using Valnelix.Net;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.IO.Remote;

namespace Valnelix.Core.Threads
{
    internal class PWFP3PRLGThread : PWThread
    {
        /// <summary>
        /// Fields parsed from the NodeInfo.cgi response; CurrentLogIndex and MaxLogIndex describe
        /// the module's log ring buffer, and LogInterval is used as minutes throughout the loop.
        /// </summary>
        private class ModuleInfo
        {
            public string HWType;
            public string Mac;
            public string Serial;
            public DateTime FWVersion;
            public DateTime Clock;
            public int LogInterval;
            public int CurrentLogIndex;
            public int MaxLogIndex;
        }
        /// <summary>
        /// One log.cgi record; callers test Index and Date rather than null, since RequestLogEntry
        /// never returns null. Data has four slots so that slots 1 to 3 line up with PulseEntry1 to
        /// PulseEntry3; slot 0 is never filled.
        /// </summary>
        private class LogEntry
        {
            public int Index;
            public DateTime Date = DateTime.MinValue;
            public int[] Data = new int[4];
        }

        /// <summary>
        /// Running threads keyed by lowercase serial; entries are added in the constructor and
        /// removed by IsThreadRunning when dead, by StopThread, and in the thread's finally block.
        /// </summary>
        private static Dictionary<string, PWFP3PRLGThread> _instances = new Dictionary<string, PWFP3PRLGThread>();
        /// <summary>
        /// Lowercase month abbreviations whose position plus one gives the month number for
        /// firmware dates, so "dec" maps to 12.
        /// </summary>
        private static List<string> months = new List<string>(new string[] {"jan","feb","mar","apr","may","jun","jul","aug","sep","oct","nov","dec" });
        private string _pwfpserial;

        public static void SearchDevices()
        {
        }
        /// <summary>
        /// Lowercases the serial so the lookup matches the registry keys; a registered thread that
        /// is no longer alive is removed, which lets a later StartThread create a new one.
        /// </summary>
        public static bool IsThreadRunning(string serial)
        {
            serial = serial.ToLower();
            PWFP3PRLGThread t;
            lock (_instances)
            {
                try
                {
                    if (_instances.TryGetValue(serial, out t) && t.IsAlive)
                        return true;
                }
                catch { }
                _instances.Remove(serial);
            }
            return false;
        }
        /// <summary>
        /// Creates a thread only when none is alive for the serial; the constructor registers and
        /// starts it.
        /// </summary>
        public static void StartThread(string serial)
        {
            serial = serial.ToLower();
            if (!IsThreadRunning(serial))
                new PWFP3PRLGThread(serial);
        }
        /// <summary>
        /// A serial that is not registered returns without change; a registered one is removed even
        /// if Stop throws.
        /// </summary>
        public static void StopThread(string serial)
        {
            serial = serial.ToLower();
            try
            {
                if (!_instances.ContainsKey(serial))
                    return;
                _instances[serial].Stop();
            }
            catch (Exception) { }
            _instances.Remove(serial);
        }
        /// <summary>
        /// Copies the values first because each stopping thread removes its own entry in its
        /// finally block, which would otherwise change the dictionary during enumeration.
        /// </summary>
        public static void StopThreads()
        {
            List<PWFP3PRLGThread> l = new List<PWFP3PRLGThread>(_instances.Values);
            foreach (PWFP3PRLGThread t in l)
            {
                t.Stop();
            }
        }
        //------------------------------------------------------
        private PWFP3PRLGThread(string serial)
        {
            serial = serial.ToLower();
            // A serial that is already registered leaves this instance unregistered and never
            // started.
            if (_instances.ContainsKey(serial))
                return;
            lock (_instances)
            {
                _instances.Add(serial, this);
            }
            // The serial is passed to _ParameterizedThread as a one-element object array, which
            // that method requires.
            base.Start(new object[] { serial });
        }
        /// <summary>
        /// Any missing node, unparsable number or invalid firmware date throws and is caught, so
        /// the result is either filled in or null; only the clock is allowed to fail, and it then
        /// stays at DateTime.MinValue.
        /// </summary>
        private ModuleInfo RequestModuelInfo(string url)
        {
            try
            {
                ModuleInfo info = new ModuleInfo();

                XmlDocument doc = GetXmlRequest(url);
                if (doc == null)
                    return null;
                XmlNode node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/NodeInfo");


                info.HWType = node.SelectSingleNode("Type").InnerText;
                info.Mac = node.SelectSingleNode("MAC").InnerText.ToLower();
                // Serial is the MAC with colons and dashes removed, so "0a:1b-2c" becomes
                // "0a1b2c".
                info.Serial = info.Mac.Replace(":", "").Replace("-", "").ToLower();

                string txtfw = node.SelectSingleNode("FWVersion").InnerText;
                // Matches a form like "Dec 6 2011": month name, day, year. The group (\d+) keeps
                // all digits of the day, so a two-digit day like 16 reads as 16.
                Regex reg = new Regex(@"(\w+)\s+(\d+)\s(\d+)");
                Match m = reg.Match(txtfw);
                int month;
                if (m.Success)
                {
                    // A month name not in the list gives IndexOf -1 and month 0, which makes the
                    // DateTime constructor throw, so the whole result becomes null.
                    month = months.IndexOf(m.Groups[1].Value.ToLower()) + 1;
                    info.FWVersion = new DateTime(int.Parse(m.Groups[3].Value), month, int.Parse(m.Groups[2].Value));
                }
                else
                    info.FWVersion = DateTime.Parse(txtfw).ToUniversalTime();



                string t = node.SelectSingleNode("ClockInfo").InnerText;
                try
                {
                    // A clock that fails to parse leaves Clock at DateTime.MinValue, which the
                    // main loop then sees as more than five minutes off, so it resets the module
                    // clock.
                    info.Clock = DateTime.Parse(t).ToLocalTime();
                }
                catch { }

                info.LogInterval = int.Parse(node.SelectSingleNode("LogInterval").InnerText);
                info.CurrentLogIndex = int.Parse(node.SelectSingleNode("CurrentLogIndex").InnerText);
                info.MaxLogIndex = int.Parse(node.SelectSingleNode("MaxLogIndex").InnerText);

                return info;
            }
            catch (Exception) { }

            return null;
        }
        /// <summary>
        /// Posts the current UTC time as form fields with two-digit parts, so 9:05:03 gives
        /// dtHour=09&amp;dtMin=05&amp;dtSec=03, and reports success when the response is null or
        /// empty.
        /// </summary>
        private bool SetRTC(string url)
        {
            DateTime t = DateTime.Now;
            t = t.ToUniversalTime();
            string s = string.Format("dtYear={0}&dtMonth={1:00}&dtDay={2:00}&dtHour={3:00}&dtMin={4:00}&dtSec={5:00}",
                t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);

            string rsp = Http.PostRequest(url, "application/x-www-form-urlencoded", s);

            return string.IsNullOrEmpty(rsp);
        }
        /// <summary>
        /// Returns null when the HTTP request gives null or the text does not load as XML, so
        /// callers only need a null check.
        /// </summary>
        private XmlDocument GetXmlRequest(string url)
        {
            if (PWSettings.TraceToWindow)
                Tracing.Trace(_pwfpserial, "", "GET: {0}", url);

            string xml = Http.GetRequest(url, true);
            if (xml == null)
                return null;

            if (PWSettings.TraceToWindow)
                Tracing.Trace(_pwfpserial, "", "DATA: {0}", xml);

            Thread.Sleep(50);
            // Adds an XML declaration when the response lacks one, before loading.
            if (!xml.Trim().StartsWith("<?xml"))
                xml = "<?xml version=\"1.0\"?>\r\n" + xml;
            XmlDocument doc = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xml);
                return doc;
            }
            catch (Exception) { }
            return null;
        }
        //
        //<ReadLogResponse Type="P6" MAC="00:0d:6f:00:00:90:7b:d6">
        //  <ReadStatus>Success</ReadStatus>
        //  <IndexNo>1</IndexNo>
        //  <LogDate>2011-12-06T18:00:00CET</LogDate>
        //  <PulseEntry1>15</PulseEntry1>
        //  <PulseEntry2>0</PulseEntry2>
        //  <PulseEntry3>0</PulseEntry3>
        //  <PulseEntry4>0</PulseEntry4>
        //</ReadLogResponse>
        private LogEntry RequestLogEntry(string url, int interval, int ix)
        {
            // Failures before IndexNo is parsed leave Index at 0, which the read loop treats as a
            // failed read; a LogDate that fails to parse keeps the index but leaves Date at
            // DateTime.MinValue.
            LogEntry e = new LogEntry();
            try
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(_pwfpserial, "", "Requesting log entry {0}", ix);

                PWCore.dbgWrite("PWFP3PRLGThread.RequestLogEntry: {0}", url);
                XmlDocument doc = GetXmlRequest(url);

                if (doc == null)
                    return e;

                XmlNode node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/ReadLogResponse");

                string status = node.SelectSingleNode("ReadStatus").InnerText;
                // Any status other than Success returns the empty entry.
                if (status != "Success")
                    return e;

                int i = int.Parse(node.SelectSingleNode("IndexNo").InnerText);
                e.Index = i;
                DateTime d;
                if (!DateTime.TryParse(node.SelectSingleNode("LogDate").InnerText, out d))
                {
                    e.Date = DateTime.MinValue;
                    return e;
                }

                d = d.ToUniversalTime();
                // Rounds the UTC time down to the log interval: with interval 15, 18:37 becomes
                // 18:30, and seconds are left as they are. An interval of 0 would make the modulo
                // throw, which the main loop avoids by skipping LogInterval <= 0.
                e.Date = d.AddMinutes(-(d.Minute % interval));

                // Only channels 1 to 3 are read; a missing or unparsable PulseEntry sets its slot
                // to 0, which the main loop treats as no reading.
                for (int ii = 1; ii <=3; ii++)
                {
                    try
                    {
                        e.Data[ii] = int.Parse(node.SelectSingleNode(string.Format("PulseEntry{0}", ii)).InnerText);
                    }
                    catch
                    {
                        e.Data[ii] = 0;
                    }
                }
            }
            catch (Exception ee)
            {
                PWCore.dbgWrite("PWFP3PRLGThread.RequestLogEntry: {0}", ee.Message);
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(_pwfpserial, "ERR ", ee.Message);
            }
            return e;
        }

        /// <summary>
        /// Runs the polling loop until stopped or until the module reports the wrong type; each
        /// pass that ends early through continue, or through an exception, waits before retrying.
        /// </summary>
        protected override void _ParameterizedThread(object data)
        {
            //go until input is object array and length is 1
            if (!(data is object[]) || ((object[])data).Length != 1)
                return;

            this._thread.Priority = System.Threading.ThreadPriority.Lowest;
            // The serial is lowercased so it matches the registry key that the finally block
            // removes.
            string pwfpserial = ((object[])data)[0].ToString().ToLower();
            _pwfpserial = pwfpserial;

            try
            {
                PWCore.dbgWrite("Starting PWFP3PRLGThread for {0}", pwfpserial);

                // lastCleanup limits PWPulseLog.CleanUp to batches whose last hour is on a newer
                // day; doIPSearch forces an announce query instead of using the stored gateway
                // address.
                DateTime lastCleanup = DateTime.MinValue;
                bool doIPSearch = false;

                while (!this._stopThread)
                {
                    bool quickscan = false;

                    PWGateway gw = PWGateway.GetByMac(pwfpserial);

                    PWFPAnnounce.PWFPInfo info;
                    // The stored host and port are used only for a known gateway (Id > 0) when no
                    // search was requested; otherwise the module is looked up through
                    // PWFPAnnounce.
                    if (!doIPSearch && gw.Id > 0)
                    {
                        //use IP info from table instead of ip scan
                        info = new PWFPAnnounce.PWFPInfo(gw.MacAddress, gw.Type, gw.Host, gw.Port);
                    }
                    else
                    {
                        info = PWFPAnnounce.QueryForModule(pwfpserial, doIPSearch);
                        if (info == null)
                        {
                            PWCore.dbgWrite("Unknown PWFP module: {0}:", pwfpserial);
                            Wait(10000);
                            // After a failed query an unknown gateway keeps searching, while a
                            // known one alternates: with Id > 0 and doIPSearch true the result is
                            // false, so the next pass uses the table again.
                            doIPSearch = !doIPSearch || !(gw.Id > 0);
                            continue;
                        }
                    }
                    doIPSearch = false;

                    // Any other module type ends the thread for good; the finally block then
                    // unregisters it.
                    if (info.Type != "PWFP-3PRLG")
                    {
                        if (PWSettings.TraceToWindow)
                            Tracing.Trace(pwfpserial, "ERR ", "Incorrect module Type: {0}={1}:", pwfpserial, info.Type);

                        PWCore.dbgWrite("Incorrect module Type: {0}={1}:", pwfpserial, info.Type);
                        break;
                    }

                    try
                    {
                        // A gateway with Id 0 gets a new record named after the serial, flushed
                        // before its host and port are set.
                        if (gw.Id == 0)
                        {
                            gw.MacAddress = pwfpserial;
                            gw.Name = pwfpserial;
                            gw.Type = info.Type;
                            gw.Serial = pwfpserial;
                            gw.FirstSeenDate = DateTime.Now;
                            gw.Flush();
                        }

                        gw.Host = info.IPAddress;
                        // A non-numeric port throws here and falls to the catch below, which waits
                        // 10 seconds.
                        gw.Port = int.Parse(info.Port);

                        ModuleInfo mi = RequestModuelInfo(string.Format("http://{0}:{1}/NodeInfo.cgi", info.IPAddress, info.Port));
                        if (PWSettings.TraceToWindow)
                        {
                            if (mi == null || mi.Mac == null)
                                Tracing.Trace(pwfpserial, "ERR ", "NodeInfo failed: {0}:{1}", info.IPAddress, info.Port);
                            else if (mi.CurrentLogIndex <= 0)
                                Tracing.Trace(pwfpserial, "WARN", "Log index too low: {0}", mi.CurrentLogIndex);
                            else if (mi.LogInterval <= 0)
                                Tracing.Trace(pwfpserial, "ERR ", "Invalid log interval: {0}", mi.LogInterval);
                        }

                        // When NodeInfo gives no answer, the next pass queries for the module
                        // instead of using the stored address.
                        if (mi == null || mi.Mac == null)
                        {
                            Wait(10000);
                            doIPSearch = true;
                            continue;
                        }
                        // An empty log or an interval of 0 or less is waited out for a minute; the
                        // interval must be positive because RequestLogEntry takes the minute
                        // modulo it.
                        if (mi.CurrentLogIndex <= 0 || mi.LogInterval <= 0)
                        {
                            Wait(60000);
                            continue;
                        }

                        gw.LastSeenDate = DateTime.Now;
                        gw.Store();

                        // A drift of more than five minutes in either direction triggers SetRTC;
                        // local time is compared because RequestModuelInfo converted the module
                        // clock to local.
                        if (Math.Abs(DateTime.Now.Subtract(mi.Clock).TotalMinutes) > 5)
                        {
                            if (PWSettings.TraceToWindow)
                                Tracing.Trace(pwfpserial, "WARN", "Clock out of sync on PWFP module on port {0}: now={1}, module={2}", pwfpserial, PWFormat.ISODateTimeString(DateTime.Now), PWFormat.ISODateTimeString(mi.Clock));

                            PWCore.dbgWrite("Clock out of sync on PWFP module on port {0}: now={1}, module={2}", pwfpserial, PWFormat.ISODateTimeString(DateTime.Now), PWFormat.ISODateTimeString(mi.Clock));

                            if (SetRTC(string.Format("http://{0}:{1}/conf.htm", info.IPAddress, info.Port)))
                            {
                                if (PWSettings.TraceToWindow)
                                    Tracing.Trace(pwfpserial, "WARN", "Clock has been set.");

                                PWCore.dbgWrite("Clock has been set.");
                            }
                        }
                        // Slot 0 is null so that lSensors[1] to lSensors[3] match Data[1] to
                        // Data[3] and PulseEntry1 to PulseEntry3; each meter is identified by the
                        // module serial plus its channel number.
                        List<PWCustomMeter> lSensors = new List<PWCustomMeter>(4);
                        lSensors.Add(null);
                        lSensors.Add(PWCustomMeter.CheckMeter(1005, "P_", mi.Serial + "_1", null, DateTime.Now));
                        lSensors.Add(PWCustomMeter.CheckMeter(1005, "P_", mi.Serial + "_2", null, DateTime.Now));
                        lSensors.Add(PWCustomMeter.CheckMeter(1005, "P_", mi.Serial + "_3", null, DateTime.Now));

                        int interval = mi.LogInterval;

                        //--------------------
                        //get start up data
                        //--------------------
                        DateTime start = DateTime.MaxValue;
                        DateTime now = DateTime.Now.ToUniversalTime();
                        int startIx = 1;
                        LogEntry logre2 = null;
                        // Runs only when channel 1 has never completed an address. Entry 1 and the
                        // entry at CurrentLogIndex are each accepted when dated 2012 or later and
                        // before the running now, so startIx and now end as the index and date of
                        // the earliest accepted entry, or as 1 and the current UTC time if neither
                        // is accepted.
                        if (lSensors[1].Module.LastCompleteAddress < 1)
                        {
                            logre2 = RequestLogEntry(string.Format("http://{0}:{1}/log.cgi?Index=1", info.IPAddress, info.Port), interval, 1);
                            if (logre2.Date.Year >= 2012 && logre2.Date < now)
                            {
                                startIx = 1;
                                now = logre2.Date;
                            }
                            logre2 = RequestLogEntry(string.Format("http://{0}:{1}/log.cgi?Index={2}", info.IPAddress, info.Port, mi.CurrentLogIndex), interval, mi.CurrentLogIndex);
                            if (logre2.Date.Year >= 2012 && logre2.Date < now)
                            {
                                startIx = mi.CurrentLogIndex;
                                now = logre2.Date;
                            }
                        }

                        for (int ii = 1; ii <= 3; ii++)
                        {
                            PWCustomMeter sensor = lSensors[ii];

                            bool wasnew = false;

                            // Module metadata is copied only when the firmware date differs from
                            // the stored one.
                            if (sensor.Module.FirmwareVersion != mi.FWVersion)
                            {
                                sensor.Module.FirmwareVersion = mi.FWVersion;
                                sensor.Module.HardwareVersion = mi.HWType;
                                sensor.Module.LogDate = mi.Clock;
                                sensor.Module.LogInterval = mi.LogInterval;
                            }

                            // wasnew must be read before LogAddress is overwritten with
                            // CurrentLogIndex on the next line.
                            wasnew = sensor.Module.LogAddress < 1;

                            sensor.Module.LogAddress = mi.CurrentLogIndex;

                            // A new module with no appliance gets a submeter appliance named after
                            // the module, and its dates and addresses start at the chosen now and
                            // startIx; the FirstSeenDate check in the read loop then skips older
                            // readings.
                            if (wasnew && sensor.Module.Appliance == null)
                            {
                                //new instance, create target appliance
                                PWAppliance appl = PWAppliance.Get(0);
                                appl.Type = "submeter";
                                appl.Name = sensor.Module.Name;
                                appl.Store();
                                sensor.Module.AddAppliance(appl);

                                sensor.Module.CreatedDate = now.ToLocalTime();
                                sensor.Module.FirstSeenDate = now.ToLocalTime();
                                sensor.Module.LastRecievedLogDate = now.ToLocalTime();
                                sensor.Module.FirstSeenLogAddress = sensor.Module.LastCompleteAddress = startIx;
                            }

                            // start ends as the earliest creation date, in UTC, over the three
                            // channels, using the appliance date where one exists; the baseline
                            // check below compares against it.
                            if (sensor.Module.Appliance != null)
                            {
                                if (start > sensor.Module.Appliance.CreatedDate.ToUniversalTime())
                                    start = sensor.Module.Appliance.CreatedDate.ToUniversalTime();
                            }
                            else if (start > sensor.Module.CreatedDate.ToUniversalTime())
                                start = sensor.Module.CreatedDate.ToUniversalTime();

                        }

                        start = start.ToUniversalTime();

                        // Channel 1's LastCompleteAddress drives all three channels; when it
                        // equals CurrentLogIndex there is nothing new, and the pass waits 20
                        // seconds.
                        int rowIndex = Math.Max(lSensors[1].Module.LastCompleteAddress, 0);
                        if (rowIndex == mi.CurrentLogIndex)
                        {
                            Wait(20000);
                            continue;
                        }

                        // logre2 is the baseline: each reading's pulse counts are subtracted from
                        // those of the entry before it.
                        logre2 = RequestLogEntry(string.Format("http://{0}:{1}/log.cgi?Index={2}", info.IPAddress, info.Port, rowIndex), interval, rowIndex);

                        //not the correct actual sensor. too old. find correct sensor.
                        if (logre2.Date < start)
                        {
                            // Reached when the baseline is dated before start, which includes a
                            // failed read with DateTime.MinValue. Walks back from the newest index
                            // in steps of 24, then of 1 once at 24 or below, until an entry dated
                            // before start or index 0: from 60 it reads 36, 12, 11, 10 and so on.
                            int rid = mi.CurrentLogIndex;
                            do
                            {
                                rid -= rid > 24 ? 24 : 1;
                                Thread.Sleep(100);
                                logre2 = RequestLogEntry(string.Format("http://{0}:{1}/log.cgi?Index={2}", info.IPAddress, info.Port, rid), interval, rid);
                            } while (rid > 0 && logre2.Date >= start);
                            rowIndex = rid;
                        }

                        // The ring buffer has wrapped and the end was reached, so continue from entry 1
                        // with the entry at the end as the baseline.
                        if (mi.CurrentLogIndex < rowIndex && rowIndex >= mi.MaxLogIndex)
                            rowIndex = 1;

                        //get max 100 at a time
                        int lastIndex = mi.CurrentLogIndex >= rowIndex ? mi.CurrentLogIndex : mi.MaxLogIndex;
                        // lastIndex is CurrentLogIndex when it is not behind rowIndex, otherwise
                        // MaxLogIndex; at most 100 entries past rowIndex are read per pass, and
                        // quickscan then shortens the next wait. Example: rowIndex 10 and
                        // CurrentLogIndex 250 read 10 to 110.
                        if (lastIndex > rowIndex + 100)
                        {
                            quickscan = true;
                            lastIndex = rowIndex + 100;
                        }
                        // If no entry is read, the saved address stays at rowIndex.
                        int maxIndexDone = rowIndex;

                        List<DateTime> dates = new List<DateTime>();
                        DateTime minDate = DateTime.MaxValue;
                        DateTime maxDate = DateTime.MinValue;
                        // When the baseline came from rowIndex, the first pass compares that entry
                        // with a fresh read of itself, which gives zero differences.
                        for (int id = rowIndex; id <= lastIndex; id++)
                        {
                            LogEntry logre = null;
                            // Each index gets up to five attempts with 5 seconds after each
                            // failure; an index still unreadable ends the batch, and the next pass
                            // resumes from maxIndexDone.
                            for (int attempts = 0; attempts < 5 && (logre == null || logre.Index == 0); attempts++)
                            {
                                logre = RequestLogEntry(string.Format("http://{0}:{1}/log.cgi?Index={2}", info.IPAddress, info.Port, id), interval, id);
                                if (logre.Index <= 0)
                                    Thread.Sleep(5000);
                            }

                            if (logre.Index <= 0)
                                break;

                            DateTime loc = logre.Date.ToLocalTime();

                            for (int ii = 1; ii <= 3; ii++)
                            {
                                PWCustomMeter sensor = lSensors[ii];
                                // Entries earlier than a channel's FirstSeenDate are skipped for
                                // that channel; local time is used because FirstSeenDate was
                                // stored as local.
                                if (loc < sensor.Module.FirstSeenDate)
                                    continue;

                                if (sensor.Module.FirstSeenLogAddress <= 0)
                                    sensor.Module.FirstSeenLogAddress = logre.Index;

                                // A zero counter on either side counts as no reading, so no
                                // difference is stored.
                                if (logre.Data[ii] == 0 || logre2.Data[ii] == 0)
                                    continue;

                                // The counters are cumulative, so usage is the difference from the
                                // previous entry: 1530 after 1500 gives 30.
                                double power = logre.Data[ii] - logre2.Data[ii];
                                // A zero difference is stored only in local hours 0 and 23; at
                                // other hours it is skipped.
                                if (power == 0 && loc.Hour > 0 && loc.Hour < 23)
                                    continue;

                                PWPulseLog pl = PWPulseLog.Get(sensor.Module, logre.Date);
                                pl.PulseCount = power;
                                pl.Store();
                                // h is the entry's UTC hour, so 18:45 becomes 18:00; minDate and
                                // maxDate bound the hours that received pulse logs.
                                DateTime h = logre.Date.Date.AddHours(logre.Date.Hour);
                                if (!dates.Contains(h))
                                    dates.Add(h);
                                if (h < minDate)
                                    minDate = h;
                                if (h > maxDate)
                                    maxDate = h;

                            }

                            // maxIndexDone advances even when no channel stored anything for this
                            // entry.
                            maxIndexDone = id;

                            // The current entry becomes the baseline for the next index.
                            logre2 = logre;
                        }

                        // minDate <= maxDate holds only when at least one pulse log was stored in
                        // this batch.
                        if (minDate <= maxDate)
                        {
                            //we have work to do
                            for (int ii = 1; ii <= 3; ii++)
                            {
                                PWCustomMeter sensor = lSensors[ii];

                                //get all hours with correct pulse count
                                List<Hashtable> logs = PWPulseLog.GetData(sensor.Module, minDate, maxDate, 60);
                                // Each hourly row, keyed "ld" for date and "pl" for count, becomes
                                // a power log entry shifted back by the module's log interval, so
                                // with interval 15 a row at 18:00 is logged at 17:45.
                                List<PWModuleLog.LogEntry> les = new List<PWModuleLog.LogEntry>();

                                foreach (Hashtable ht in logs)
                                {
                                    DateTime dt = (DateTime)ht["ld"];
                                    dt = dt.ToLocalTime();
                                    double pl = (double)ht["pl"];
                                    PWPowerModuleLog.PowerLogEntry l = new PWPowerModuleLog.PowerLogEntry();
                                    l.valid = true;
                                    //dt is already local time, AddMinutes OK here
                                    l.logDate = dt.AddMinutes(-sensor.Module.LogInterval);
                                    l.usagekWh = pl;
                                    l.isProduction = false;
                                    les.Add(l);
                                }

                                // LastCompleteAddress is saved only after ProcessEntries returns,
                                // so an exception here leaves it unchanged, and the same range is
                                // read again on a later pass.
                                PWPowerModuleLog.ProcessEntries(sensor.Module, les, false, 0);
                                sensor.Module.LastCompleteAddress = maxIndexDone;
                                sensor.Module.Store();

                                // lastCleanup starts at DateTime.MinValue, so the first batch
                                // always cleans up; later batches clean only when their last day
                                // is newer.
                                if (maxDate.Date > lastCleanup)
                                    PWPulseLog.CleanUp(sensor.Module, maxDate.Date);
                            }
                            lastCleanup = maxDate.Date.ToUniversalTime();
                        }
                        else
                        {
                            //update
                            for (int ii = 1; ii <= 3; ii++)
                            {
                                // With no pulse logs the address still advances, so entries
                                // without usable readings are not read again.
                                PWCustomMeter sensor = lSensors[ii];
                                sensor.Module.LastCompleteAddress = maxIndexDone;
                                sensor.Module.Store();
                            }
                        }


                        // After a capped batch the next pass starts in 2 seconds; otherwise the
                        // wait is the log interval plus 2 minutes, so an interval of 15 gives 17
                        // minutes.
                        Wait(quickscan ? 2 * 1000 : (2 + lSensors[1].Module.LogInterval) * 60 * 1000);
                    }
                    catch (Exception ex)
                    {
                        // An exception while stopping ends the loop; any other is logged and
                        // retried after 10 seconds.
                        if (this._stopThread)
                            break;
                        PWCore.dbgWrite("PWFP3PRLGThread: {0}", ex.Message);
                        Wait(10000);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this._stopThread)
                    PWCore.dbgWrite(string.Format("PWFP3PRLGThread: {0}", ex.Message));
            }
            finally
            {
                // Unregistering here lets IsThreadRunning report false and StartThread create a
                // new thread for this serial.
                lock (_instances)
                {
                    _instances.Remove(pwfpserial);
                }

                PWIO.dbgWrite("PWFP3PRLGThread stopped.");
            }
        }
    }
}
