/*
 * Keeps one background thread per gateway that copies a remote gateway's meter modules, appliances
 * and rooms into local objects and pulls their interval logs into stored minute and hourly logs.
 * StartThread creates a thread registered in the shared _instances map. Its loop resolves the
 * gateway and corrects the clock of gateways whose firmware major version is below 3. It then
 * calls RequestSmileModules five times per cycle and RequestSmileLogs on the first pass whenever
 * _nextLogRequest is due. RequestSmileModules rebuilds the local tree and fills the shared
 * _allGatewaysAllLogs cache that CalculateUsage reads, while RequestSmileLogs walks each meter
 * module forward in five-day windows and hands each batch to ProcessSmileLogResult. Each module's
 * progress through its logs is kept in its LastCompleteAddress and LastConsecutiveLogDate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Valnelix.Core.Remote;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Rest.Core;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.Measurements;
using Valnelix.Rest.Core.DataModel.Protocols;
using Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements;
using Valnelix.Rest.Core.DataModel.Services;
using Valnelix.Rest.Core.DataModel.Services.Meters;
using Valnelix.Rest.Core.DataModel.System.Status;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// RestGatewayThread.
    /// </summary>
    public partial class RestGatewayThread : PWThread
    {
        /// <summary>
        /// MeterValues.
        /// </summary>
        public class MeterValues
        {
            /// <summary>
            /// Consumed.
            /// </summary>
            public double Consumed;

            /// <summary>
            /// Produced.
            /// </summary>
            public double Produced;

            /// <summary>
            /// Total.
            /// </summary>
            public double Total;

            /// <summary>
            /// Constructor.
            /// </summary>
            public MeterValues()
            {
                // Total is not set here and keeps its default of zero; CalculateUsage sets it once
                // both sums are known.
                Consumed = Produced = 0;
            }
        }

        /// <summary>
        /// The meter type codes are stored in PWModule.Type, where a value below LogTypeElectricity
        /// marks a module with no meter type yet. With LogTypeNone as default, DetermineMeterType
        /// returns a non-positive result for a module without a meter protocol.
        /// </summary>
        private const int LogTypeNone = -1;
        private const int LogTypeElectricity = 1001;
        private const int LogTypeWater = 1002;
        private const int LogTypeGas = 1003;
        private const int LogTypeElectricityProduced = 1004;
        /// <summary>
        /// LogTypeAny has the same value as LogTypeElectricityProduced. As a default it makes every
        /// module with protocols count as a meter, and a module known only by Dsmr, P1 or S0 keeps
        /// type 1004, because the electricity branch needs type &lt;= 0.
        /// </summary>
        private const int LogTypeAny = 1004;

        /// <summary>
        /// The meter type of a gateway module from the protocols it speaks (gas and water meters by
        /// their DSMR or S0 protocol, other DSMR, P1 and S0 meters are electricity), else deflt.
        /// A module without a meter type gets the type found; the result is the module's type, or
        /// deflt when none is found (not a meter when deflt is LogTypeNone).
        /// </summary>
        private static int DetermineMeterType(PWGateway gway, Module mod, PWModule pwm, int deflt)
        {
            int type = deflt;
            // Gas and water protocols win over electricity in any order, because electricity is
            // only set while no type is known. With LogTypeNone and protocols Dsmr then DsmrGas,
            // type goes from -1 to 1001 to 1003; with DsmrGas then Dsmr it stays 1003.
            foreach (Protocol prot in mod.Protocols)
            {
                if (prot is DsmrGas || prot is S0Gas)
                    type = LogTypeGas;
                else if (prot is S0Water)
                    type = LogTypeWater;
                else if (type <= 0 && (prot is Dsmr || prot is P1 || prot is S0))
                    type = LogTypeElectricity;
            }
            // No meter protocol and a non-positive default: the module is left untouched and
            // nothing is stored.
            if (type <= 0)
                return type;
            // Only a module with no meter type yet is typed and stored. A module that is already
            // typed keeps its own type, and that type is what gets returned, so the result can
            // differ from the type found above.
            if (pwm.Type < LogTypeElectricity)
            {
                pwm.Type = type;
                pwm.HardwareVersion = mod.VendorModel;
                // Named as SmileP1Thread names meters: E_, G_ or W_ and the meter's serial (a
                // module without a name is no module of the lists).
                if (string.IsNullOrEmpty(pwm.MACAddress))
                {
                    Dsmr dsmr = mod.Protocols.OfType<Dsmr>().FirstOrDefault();
                    // The serial comes from the first Dsmr protocol with a non-empty Serial,
                    // passed through PWBin.CheckHexStringToString and trimmed; otherwise the
                    // module Id is used. A gas module without a Dsmr serial therefore gets G_
                    // followed by its Id.
                    string ser = dsmr != null && !string.IsNullOrEmpty(dsmr.Serial) ? PWBin.CheckHexStringToString(dsmr.Serial).Trim() : mod.Id;
                    pwm.MACAddress = (type == LogTypeGas ? "G_" : type == LogTypeWater ? "W_" : "E_") + ser;
                }
                // Store persists the new type, hardware version and name in one write.
                pwm.Store();
            }
            return pwm.Type;
        }

        /// <summary>
        /// Retrieve the thread status.
        /// </summary>
        public static bool IsAnyRunning
        {
            get
            {
                // Counts registered entries without taking the lock. An entry stays until
                // StopThread, IsThreadRunning or the thread's own finally block removes it.
                return _instances.Count > 0;
            }
        }

        /// <summary>
        /// Return if specific gateway is running.
        /// </summary>
        /// <param name="gway">Gateway.</param>
        public static bool IsThreadRunning(PWGateway gway)
        {
            lock (_instances)
            {
                RestGatewayThread inst;
                try
                {
                    // An entry whose thread is no longer alive is treated as not running.
                    if (_instances.TryGetValue(gway, out inst) && inst.IsAlive)
                    {
                        return true;
                    }
                }
                catch
                {
                    // intentionally left blank
                }
                // Reached only when no live thread is registered, so a stale entry for a finished
                // thread is dropped and StartThread can register a new one.
                _instances.Remove(gway);
            }
            return false;
        }

        /// <summary>
        /// Start a gateway thread for specific gateway.
        /// </summary>
        /// <param name="gway">Gateway.</param>
        public static void StartThread(PWGateway gway)
        {
            // The constructor registers and starts the thread itself, so creating the object is
            // all that is needed.
            if (!IsThreadRunning(gway))
            {
                new RestGatewayThread(gway);
            }
        }

        /// <summary>
        /// Stop thread for gateway.
        /// </summary>
        /// <param name="gway">Gateway.</param>
        public static void StopThread(PWGateway gway)
        {
            try
            {
                if (!_instances.ContainsKey(gway))
                {
                    return;
                }
                // Stop is called on the registered thread, and the entry is removed below even
                // when Stop throws.
                _instances[gway].Stop();
            }
            catch (Exception)
            {
                // intentionally left blank
            }
            _instances.Remove(gway);
        }

        /// <summary>
        /// Stop threads.
        /// </summary>
        public static void StopThreads()
        {
            // Stop is called on a copy of the values, since each thread's finally block removes
            // its own entry and a dictionary that changes during enumeration throws.
            List<RestGatewayThread> running = new List<RestGatewayThread>(_instances.Values);
            foreach (RestGatewayThread gwthread in running)
            {
                gwthread.Stop();
            }
        }

        /// <summary>
        /// Supplies each thread's random start-up delay of 1000 to 4999 ms, which spreads out the
        /// first requests of several gateway threads.
        /// </summary>
        private static readonly Random _rand = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Holds one entry per gateway; adds and most removals take a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<PWGateway, RestGatewayThread> _instances =
            new Dictionary<PWGateway, RestGatewayThread>();

        /// <summary>
        /// Shared across all gateway threads and keyed by log Id. RequestSmileModules stores each
        /// location log that belongs to a meter module, and CalculateUsage reads LatestValue, Unit
        /// and UpdatedDate from it; every access locks the dictionary.
        /// </summary>
        private static readonly Dictionary<string, Log> _allGatewaysAllLogs = new Dictionary<string, Log>();

        private string _serial;

        private Smile _smile;

        /// <summary>
        /// Marks when RequestSmileLogs may next run; the thread loop compares it with the current
        /// time on the first pass of each cycle.
        /// </summary>
        private DateTime _nextLogRequest;

        private RestGatewayThread(PWGateway gway)
        {
            // Set an hour back so the first cycle requests logs at once.
            _nextLogRequest = DateTime.Now.AddHours(-1);

            // A gateway that is already registered gets no second thread, and this object is then
            // never started.
            if (_instances.ContainsKey(gway))
            {
                return;
            }

            lock (_instances)
            {
                _instances.Add(gway, this);
            }
            // Needed. Otherwise gateway of "false" wil be passed
            object[] pars = new object[] { gway };
            // The gateway is wrapped in a one-element array, which _ParameterizedThread checks for
            // before it casts.
            Start(pars);
        }

        /// <summary>
        /// ParameterizedThread.
        /// </summary>
        /// <param name="data"></param>
        protected override void _ParameterizedThread(object data)
        {
            // Anything other than a one-element array ends the thread at once.
            if (!(data is object[]) || ((object[])data).Length != 1)
                return;

            _thread.Priority = ThreadPriority.Lowest;

            PWGateway gway = (PWGateway)((object[])data)[0];
            if (gway.Ignore)
            {
                return;
            }

            // The gateway may not be resolved yet; the loop below retries until it is.
            _smile = gway.RGateway as Smile;
            _serial = gway.Serial;

            DateTime nextUpdate = DateTime.MinValue;
            try
            {
                // The upper bound of Next is exclusive, so the delay is 1000 to 4999 ms.
                int initDelay = _rand.Next(1000, 5000);
                PWCore.dbgWrite("Starting RestGatewayThread for {0} with delay of {1} msec", gway.Name, initDelay);
                Wait(initDelay);
                const bool include = true;
                PWCore.dbgWrite("Starting RestGatewayThread for {0}", gway.Name);

                while (!_stopThread)
                {
                    // wait for the smile and webserver to come online...
                    int delay = 5000;
                    // Retries resolution with a delay that grows by one second per try, from 5 s
                    // up to 60 s: 5000, 6000, and so on to 60000, then 60000 on every further try.
                    // A stop request ends the thread during this wait.
                    while (_smile == null)
                    {
                        _smile = PWCore.ResolveGateway(gway);
                        if (_smile != null)
                        {
                            break;
                        }
                        Wait(delay);
                        if (_stopThread)
                            return;
                        if (delay < 60000)
                            delay += 1000;
                    }
                    try
                    {
                        // Only gateways with firmware major version below 3 get their clock
                        // checked. The check runs at most once per cycle and not again for 15
                        // minutes after a correction.
                        if (_smile.FirmwareVersion.Major < 3 && DateTime.Now > nextUpdate)
                        {
                            string url = _smile.GetUrl("configuration/time");
                            string result = Http.GetRequest(url, "smile", _smile.ShortId, include);
                            // No answer drops the resolved gateway, so the next cycle resolves it
                            // again and this cycle's module and log polling is skipped.
                            if (result == null)
                            {
                                // reconnect...
                                _smile = null;
                                continue;
                            }
                            // Takes the text inside the first CDATA section of the reply as the
                            // gateway's time.
                            Match match = Regex.Match(result, @"\[CDATA\[([^\]]*)");
                            if (match.Success)
                            {
                                DateTime gtime;
                                if (DateTime.TryParse(match.Groups[1].Value, out gtime))
                                {
                                    // A gap of more than five minutes either way is corrected by
                                    // posting the local time in ISO format with time zone. A reply
                                    // that does not parse as a date leaves the clock alone.
                                    if (Math.Abs(DateTime.Now.Subtract(gtime).TotalMinutes) > 5)
                                    {
                                        string rfc3339now = PWFormat.ISODateStringTZ(DateTime.Now);
                                        result = Http.PostRequest(url, "text/xml",
                                                                  string.Format(
                                                                      "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><configuration><time><![CDATA[{0}]]></time></configuration>",
                                                                      rfc3339now), "smile", _smile.ShortId);
                                        nextUpdate = DateTime.Now.AddMinutes(15);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors in the clock check are reported and logged, and polling then goes
                        // on.
                        PWPortal.SendCrashReport(e);
                        if (!_stopThread)
                            PWCore.dbgWrite(string.Format("RestGatewayThread: {0}", e.Message));
                    }
                    try
                    {
                        // Runs five module refreshes, five seconds apart. Logs are fetched only on
                        // the first pass and only once _nextLogRequest has passed, so a full
                        // cycle, with the extra wait below, takes about 30 seconds plus request
                        // time.
                        for (int i = 0; !_stopThread&&i < 5; i++)
                        {
                            RequestSmileModules(gway);
                            if (i == 0 && _nextLogRequest < DateTime.Now)
                            {
                                RequestSmileLogs(gway);
                            }
                            Wait(5000);
                        }
                    }
                    catch (Exception exc)
                    {
                        // An error ends the rest of the five passes but not the thread.
                        if (!_stopThread)
                            PWCore.dbgWrite(string.Format("RestGatewayThread: {0}", exc.Message));
                    }
                    Wait(5000);
                }
            }
            catch (Exception exc)
            {
                if (!_stopThread)
                    PWCore.dbgWrite(string.Format("RestGatewayThread: {0}", exc.Message));
            }
            finally
            {
                lock (_instances)
                {
                    // Runs on every exit from the try block, so a stopped or failed thread frees
                    // its gateway for StartThread.
                    _instances.Remove(gway);
                }
                PWIO.dbgWrite("RestGatewayThread stopped.");
            }
        }

        /// <summary>
        /// Sums a meter's readings into consumed and produced parts, scaling Wh and W units by
        /// 0.001. When maxageminutes is positive, undated values and values older than that many
        /// minutes are skipped; zero or less turns the age check off. Values that do not parse are
        /// ignored.
        /// </summary>
        private static MeterValues CalculateUsage(Meter rcmtr, int maxageminutes)
        {
            MeterValues vals = new MeterValues();

            double cons;
            // A meter without measurements falls back to the shared log cache, which holds only
            // logs seen by RequestSmileModules; logs missing from the cache add nothing.
            if (rcmtr.Measurements.Count == 0)
            {
                foreach (Log li in rcmtr.Logs)
                {
                    Log log;
                    bool found;
                    lock (_allGatewaysAllLogs)
                        found = _allGatewaysAllLogs.TryGetValue(li.Id, out log);
                    if (found)
                    {
                        if (maxageminutes > 0)
                        {
                            if (!log.UpdatedDate.HasValue || DateTime.Now.Subtract(log.UpdatedDate.Value).TotalMinutes > maxageminutes)
                                continue;
                        }
                        if (double.TryParse(log.LatestValue, NumberStyles.Any, PWDBObject.NFI, out cons))
                        {
                            if (log.Unit == LogUnit.WattsPerHour || log.Unit == LogUnit.Watts)
                            {
                                // Example: a reading of 1500 in W becomes 1.5 added to Consumed,
                                // and a reading of -800 in Wh adds 0.8 to Produced.
                                cons *= 0.001d;
                            }
                            // A negative reading or an electricity production log counts as produced,
                            // and its magnitude is added to Produced.
                            if (cons < 0 || log.Type == LogType.ElectricityProduced)
                            {
                                vals.Produced += Math.Abs(cons);
                            }
                            else
                            {
                                vals.Consumed += cons;
                            }
                        }
                    }
                }
            }
            else
            {
                // Here the direction alone decides: a produced measurement is added as it is,
                // without taking its absolute value.
                foreach (Measurement mmt in rcmtr.Measurements)
                {
                    if (maxageminutes > 0)
                    {
                        if (!mmt.LogDate.HasValue || DateTime.Now.Subtract(mmt.LogDate.Value).TotalMinutes > maxageminutes)
                            continue;
                    }
                    if (double.TryParse(mmt.Value, NumberStyles.Any, PWDBObject.NFI, out cons))
                    {
                        if (mmt.Unit == "Wh" || mmt.Unit == "W")
                        {
                            cons *= 0.001d;
                        }
                        if (mmt.Direction == LogDirection.Produced)
                        {
                            vals.Produced += cons;
                        }
                        else
                        {
                            vals.Consumed += cons;
                        }
                    }
                }
            }
            // With 1.5 consumed and 0.8 produced, Total is 0.7; a negative Total means more was
            // produced than consumed.
            vals.Total = vals.Consumed - vals.Produced;

            return vals;
        }

        /// <summary>
        /// Rebuilds the gateway's local modules, appliances and rooms from the remote lists, then
        /// removes any module, room or appliance that was not matched. Returns null without
        /// changing anything when the gateway is not resolved or the module list cannot be read.
        /// </summary>
        internal static IList<PWModule> RequestSmileModules(PWGateway gway)
        {
            // Copies of the current children. Each child matched below is taken out of its list,
            // so whatever is left at the end gets removed, and a Remove that fails means the
            // object is new and is added to the gateway.
            List<PWModule> removeModules = new List<PWModule>(gway.Modules);
            List<PWAppliance> removeAppliances = new List<PWAppliance>(gway.Appliances);
            List<PWRoom> removeRooms = new List<PWRoom>(gway.Rooms);

            Smile smile = gway.RGateway as Smile;
            if (smile == null)
                return null;

            ModuleCollection modules = smile.GetModules(null);
            if (modules == null)
                return null;

            // The gateway counts as seen once its module list has been read.
            gway.LastSeenDate = DateTime.Now;

            // Meter Modules are supported...
            string telegram = null;
            // Fetched at most once per call and shared by every meter. An empty string means no
            // telegram was available and stops further requests in this call.
            Dictionary<string, Module> meterModules = new Dictionary<string, Module>();
            Dictionary<string, Module> logModules = new Dictionary<string, Module>();

            if (modules != null)
            {
                foreach (Module mod in modules)
                {
                    // Deleted modules and modules without protocols are not treated as meters.
                    if (mod.DeletedDate.HasValue || mod.Protocols.Count == 0)
                        continue;
                    foreach (Service srv in mod.Services)
                    {
                        // Maps each service Id, and each log Id of a meter, to its module. Add
                        // throws on an Id seen twice, which ends the refresh before anything is
                        // removed.
                        meterModules.Add(srv.Id, mod);
                        if (srv is Meter)
                        {
                            foreach (Log li in ((Meter) srv).Logs)
                            {
                                logModules.Add(li.Id, mod);
                            }
                        }
                    }
                }
            }
            {
                ApplianceCollection appliances = smile.GetAppliances(null);
                if (appliances != null)
                {
                    foreach (Appliance app in appliances)
                    {
                        // A deleted appliance, or one without services, is detached from its
                        // module. It also stays in removeAppliances and is removed from the
                        // gateway at the end.
                        if (app.DeletedDate.HasValue || app.Services.Count == 0)
                        {
                            // deleted...

                            PWAppliance pwa = PWAppliance.GetByUuid(app.Id);
                            if (pwa != null && pwa.Module != null)
                            {
                                pwa.Module.RemoveAppliance(pwa);
                            }
                            continue;
                        }

                        RStateObject robj = RStateObject.Get(app);
                        foreach (Service srv in app.Services)
                        {
                            Module mod;
                            if (meterModules.TryGetValue(srv.Id, out mod))
                            {
                                RStateObject cobj = RStateObject.Set(mod);
                                PWModule pwm = cobj.LObject as PWModule;
                                // With LogTypeAny as default, every matched module passes this
                                // check and is given a meter type if it had none.
                                if (DetermineMeterType(gway, mod, pwm, LogTypeAny) > 0)
                                {
                                    if (!removeModules.Remove(pwm))
                                        gway.AddModule(pwm);

                                    PWCustomMeter cm = PWCustomMeter.CheckMeter(pwm, pwm.LastSeenDate);

                                    // Only request telegram when there is one module. (Request can timeout easiliy.)
                                    if (telegram == null)
                                    {
                                        RawData t = smile.GetLastRawdata();
                                        // CRLF and bare LF both end up as CRLF: a text with one of
                                        // each is first reduced to LF only, then every LF becomes
                                        // CRLF.
                                        telegram = t == null
                                                       ? ""
                                                       : (cm.LastTelegram = t.Data.Replace("\r\n", "\n").Replace(
                                                           "\n",
                                                           "\r\n"));
                                    }
                                    cm.LastTelegram = telegram;

                                    // The local appliance is created only when none is linked to
                                    // the remote one.
                                    if (robj == null)
                                        robj = RStateObject.Set(app);
                                    PWAppliance pwa = robj.LObject as PWAppliance;
                                    pwa.ViewOnly = true;
                                    pwa.Type = app.Type;

                                    pwa.CreatedDate = pwa.FirstSeenDate = app.CreatedDate.Value;
                                    pwa.Name = app.Name;
                                    // LastSeenDate only moves forward, so a later time set from
                                    // logs is not overwritten by an older modification date.
                                    if (app.ModifiedDate.Value > pwa.LastSeenDate)
                                    {
                                        pwa.LastSeenDate = app.ModifiedDate.Value;
                                    }
                                    pwa.Store();
                                    pwm.AddAppliance(pwa);

                                    // The appliance shows the module's total and current usage.
                                    pwa.TotalUsage = pwm.TotalUsage;
                                    pwa.CurrentUsage = pwm.PowerUsage;

                                    if (!removeAppliances.Remove(pwa))
                                        gway.AddAppliance(pwa);

                                    PWCustomMeter.CheckFixedApplianceTypes(pwm, pwa);
                                    // An appliance is tied to the first of its services that maps
                                    // to a meter module.
                                    break;
                                }
                            }
                        }
                    }
                }
                {
                    LocationCollection locations = smile.GetLocations(null);
                    // Locations with neither services nor logs are skipped. A location's room is
                    // created only once one of its logs or services maps to a meter module, and
                    // both loops below share that room through pwr.
                    foreach (Location loc in locations)
                    {
                        if (loc.DeletedDate.HasValue || (loc.Services.Count == 0 && loc.Logs.Count == 0))
                            continue;

                        PWRoom pwr = null;

                        foreach (Log li in loc.Logs)
                        {
                            Module mod;
                            if (logModules.TryGetValue(li.Id, out mod))
                            {
                                lock (_allGatewaysAllLogs)
                                {
                                    // Each matched log replaces the cached copy under its Id, so
                                    // CalculateUsage sees the latest value.
                                    _allGatewaysAllLogs[li.Id] = li;
                                }
                                RStateObject cobj = RStateObject.Set(mod);
                                PWModule pwm = cobj.LObject as PWModule;
                                // With LogTypeNone, only a module with a gas, water, Dsmr, P1 or
                                // S0 protocol is treated as a meter here.
                                if (DetermineMeterType(gway, mod, pwm, LogTypeNone) > 0)
                                {
                                    if (!removeModules.Remove(pwm))
                                        gway.AddModule(pwm);

                                    PWCustomMeter cm = PWCustomMeter.CheckMeter(pwm, pwm.LastSeenDate);
                                    if (telegram == null)
                                    {
                                        RawData t = smile.GetLastRawdata();
                                        telegram = t == null
                                                       ? ""
                                                       : (cm.LastTelegram = t.Data.Replace("\r\n", "\n").Replace(
                                                           "\n",
                                                           "\r\n"));
                                    }
                                    cm.LastTelegram = telegram;

                                    if (pwr == null)
                                    {
                                        RStateObject reference = RStateObject.Get(loc);
                                        // weird that this is necessary - load just happens
                                        if (reference == null)
                                        {
                                            reference = RStateObject.Set(loc);
                                        }
                                        pwr = reference.LObject as PWRoom;
                                        pwr.ViewOnly = true;
                                        pwr.Type = loc.Type;

                                        pwr.CreatedDate = (DateTime) loc.CreatedDate;
                                        string name = loc.Name.Trim();
                                        // A location with an empty or blank name takes the
                                        // gateway's name.
                                        pwr.Name = string.IsNullOrEmpty(name) ? gway.Name : name;

                                        pwr.Store();

                                        if (!removeRooms.Remove(pwr))
                                            gway.AddRoom(pwr);
                                    }
                                    string electrictype = "";
                                    // A module whose type is still below LogTypeElectricity and
                                    // whose name has an underscore as its second character is
                                    // typed from the first letter, E, W or G. That letter also
                                    // becomes the suffix of the appliance name.
                                    if (pwm.Name.Length > 2 && pwm.Name[1] == '_' && pwm.Type < LogTypeElectricity)
                                    {
                                        electrictype = pwm.Name[0].ToString();
                                        switch (pwm.Name[0])
                                        {
                                            case 'E':
                                                pwm.Type = LogTypeElectricity;
                                                break;
                                            case 'W':
                                                pwm.Type = LogTypeWater;
                                                break;
                                            case 'G':
                                                pwm.Type = LogTypeGas;
                                                break;
                                            default:
                                                switch (pwm.Type)
                                                {
                                                    case LogTypeWater:
                                                        electrictype = "W";
                                                        break;
                                                    case LogTypeGas:
                                                        electrictype = "G";
                                                        break;
                                                    case LogTypeElectricity:
                                                    case LogTypeElectricityProduced:
                                                        electrictype = "E";
                                                        break;
                                                    default:
                                                        electrictype = "";
                                                        break;
                                                }
                                                break;
                                        }
                                    }
                                    // Subappliances...
                                    PWAppliance pwa = pwm.Appliance;
                                    // A module without an appliance gets a new one from
                                    // PWAppliance.Get(0), dated by the location's creation. Either
                                    // way the name is the room name, a space and the type letter.
                                    if (pwa == null)
                                    {
                                        pwa = PWAppliance.Get(0);
                                        pwa.CreatedDate = pwa.FirstSeenDate = (DateTime) loc.CreatedDate;
                                        pwa.Name = pwr.Name + " " + electrictype;
                                        pwm.AddAppliance(pwa);
                                    }
                                    else
                                    {
                                        pwa.Name = pwr.Name + " " + electrictype;
                                    }
                                    pwa.TotalUsage = pwm.TotalUsage;
                                    pwa.CurrentUsage = pwm.PowerUsage;
                                    // Meters in a location of type building become the central
                                    // appliance; all others are submeters.
                                    pwa.Type = pwr.Type == "building" ? "pwcentral" : "submeter";
                                    PWCustomMeter.CheckFixedApplianceTypes(pwm, pwa);
                                    pwr.AddAppliance(pwa);
                                    if (!removeAppliances.Remove(pwa))
                                        gway.AddAppliance(pwa);
                                    // Linking the room makes RequestSmileLogs fetch this
                                    // appliance's logs by location instead of by appliance.
                                    pwa.UseLogFromRoom = pwr;
                                }
                            }
                        }
                        // Same steps for each service of the location that maps to a meter module.
                        // A module reached by both a log and a service is handled twice, while pwr
                        // keeps a single room per location.
                        foreach (Service srv in loc.Services)
                        {
                            Module mod;
                            if (meterModules.TryGetValue(srv.Id, out mod))
                            {
                                RStateObject cobj = RStateObject.Set(mod);
                                PWModule pwm = cobj.LObject as PWModule;
                                if (DetermineMeterType(gway, mod, pwm, LogTypeNone) > 0)
                                {
                                    if (!removeModules.Remove(pwm))
                                        gway.AddModule(pwm);

                                    PWCustomMeter cm = PWCustomMeter.CheckMeter(pwm, pwm.LastSeenDate);
                                    if (telegram == null)
                                    {
                                        RawData t = smile.GetLastRawdata();
                                        telegram = t == null
                                                       ? ""
                                                       : (cm.LastTelegram = t.Data.Replace("\r\n", "\n").Replace(
                                                           "\n",
                                                           "\r\n"));
                                    }
                                    cm.LastTelegram = telegram;

                                    if (pwr == null)
                                    {
                                        RStateObject reference = RStateObject.Get(loc);
                                        // weird that this is necessary - load just happens
                                        if (reference == null)
                                        {
                                            reference = RStateObject.Set(loc);
                                        }
                                        pwr = reference.LObject as PWRoom;
                                        pwr.ViewOnly = true;
                                        pwr.Type = loc.Type;

                                        pwr.CreatedDate = (DateTime) loc.CreatedDate;
                                        string name = loc.Name.Trim();
                                        pwr.Name = string.IsNullOrEmpty(name) ? gway.Name : name;

                                        pwr.Store();

                                        if (!removeRooms.Remove(pwr))
                                            gway.AddRoom(pwr);
                                    }
                                    string electrictype = "";
                                    if (pwm.Name.Length > 2 && pwm.Name[1] == '_' && pwm.Type < LogTypeElectricity)
                                    {
                                        electrictype = pwm.Name[0].ToString();
                                        switch (pwm.Name[0])
                                        {
                                            case 'E':
                                                pwm.Type = LogTypeElectricity;
                                                break;
                                            case 'W':
                                                pwm.Type = LogTypeWater;
                                                break;
                                            case 'G':
                                                pwm.Type = LogTypeGas;
                                                break;
                                            default:
                                                switch (pwm.Type)
                                                {
                                                    case LogTypeWater:
                                                        electrictype = "W";
                                                        break;
                                                    case LogTypeGas:
                                                        electrictype = "G";
                                                        break;
                                                    case LogTypeElectricity:
                                                    case LogTypeElectricityProduced:
                                                        electrictype = "E";
                                                        break;
                                                    default:
                                                        electrictype = "";
                                                        break;
                                                }
                                                break;
                                        }
                                    }
                                    // Subappliances...
                                    PWAppliance pwa = pwm.Appliance;
                                    if (pwa == null)
                                    {
                                        pwa = PWAppliance.Get(0);
                                        pwa.CreatedDate = pwa.FirstSeenDate = (DateTime) loc.CreatedDate;
                                        pwa.Name = pwr.Name + " " + electrictype;
                                        pwm.AddAppliance(pwa);
                                    }
                                    else
                                    {
                                        pwa.Name = pwr.Name + " " + electrictype;
                                    }
                                    pwa.TotalUsage = pwm.TotalUsage;
                                    pwa.CurrentUsage = pwm.PowerUsage;
                                    pwa.Type = pwr.Type == "building" ? "pwcentral" : "submeter";
                                    PWCustomMeter.CheckFixedApplianceTypes(pwm, pwa);
                                    pwr.AddAppliance(pwa);
                                    if (!removeAppliances.Remove(pwa))
                                        gway.AddAppliance(pwa);
                                    pwa.UseLogFromRoom = pwr;
                                }
                            }
                        }
                    }
                    // remove all missing modules, they are likely deleted...
                    foreach (PWModule del in removeModules)
                    {
                        // Whatever was not matched in this pass is removed from the gateway:
                        // modules first, then rooms, then appliances.
                        gway.RemoveChild(del);
                    }

                    // remove all missing rooms, they are likely deleted...
                    foreach (PWRoom del in removeRooms)
                    {
                        gway.RemoveChild(del);
                    }

                    // Remove all missing appliances, there are likely deleted...
                    foreach (PWAppliance del in removeAppliances)
                    {
                        gway.RemoveChild(del);
                    }

                    return gway.Modules;
                }
            }
        }

        /// <summary>
        /// Pulls interval logs for each meter module of the gateway, from where its progress
        /// stopped up to now, and sets _nextLogRequest. Always returns null.
        /// </summary>
        internal List<PWModule> RequestSmileLogs(PWGateway gway)
        {
            Smile smile = gway.RGateway as Smile;
            if (smile == null)
                return null;

            gway.Refresh();
            // MaxValue is the starting point for finding the earliest next request time over all
            // modules below.
            _nextLogRequest = DateTime.MaxValue;

            IList<PWModule> removeModules = gway.Modules;
            foreach (PWModule mod in removeModules)
            {
                try
                {
                    PWAppliance app = mod.Appliance;
                    if (app == null)
                        continue;
                    PWRoom room = app != null ? app.UseLogFromRoom : null;
                    // Starts at midnight one day before the last complete hour. An appliance
                    // created at 10:00 with LastCompleteAddress 30 gives 16:00 the next day, then
                    // that day's midnight, then one day back, which is midnight of the creation
                    // day.
                    DateTime logdate = app.CreatedDate.AddHours(mod.LastCompleteAddress).Date.AddDays(-1);
                    string logtype;
                    // Only gas, water and electricity modules are fetched; electricity requests
                    // its produced and consumed logs together.
                    switch (mod.Type)
                    {
                        default:
                            continue;
                        case LogTypeGas:
                            logtype = "gas_consumed";
                            break;
                        case LogTypeWater:
                            logtype = "water_consumed";
                            break;
                        case LogTypeElectricity:
                        case LogTypeElectricityProduced:
                            logtype = "electricity_produced,electricity_consumed";
                            break;
                    }
                    int numreq = 0;
                    // Stops after 200 stored log objects, counted from ProcessSmileLogResult's
                    // results, or once the window start reaches now; each window covers five days.
                    while (numreq < 200 && logdate < DateTime.Now)
                    {
                        IntervalLogCollection logs = null;
                        int interval = mod.GetLogInterval();
                        int numdays = 5;
                        int[] availableIntervals = new int[] {1, 3, 5, 15, 60};
                        // Requests every available interval at least as long as the module's own.
                        // A module logging every 5 minutes is asked for 5, 15 and 60 minute logs,
                        // and each batch is stored with its own interval.
                        foreach (int intv in availableIntervals)
                        {
                            if (intv >= interval)
                            {
                                if (_stopThread)
                                    return null;
                                try
                                {
                                    // A module whose appliance is linked to a room is queried by
                                    // the room's lower-cased UUId; otherwise it is queried by the
                                    // appliance's UUId.
                                    if (room != null)
                                    {
                                        // weird that this is necessary - load not working proper
                                        logs = smile.GetIntervalLogsByLocation(room.UUId.ToLower(), logdate, numdays, logtype,
                                                                               intv);
                                    }
                                    else if (app != null)
                                    {
                                        logs = smile.GetIntervalLogsByAppliance(app.UUId, logdate, numdays, logtype, intv);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    // Failed requests are swallowed, so one bad window does not
                                    // stop the others.
                                    if (logs != null && logs.Count > 0)
                                    {
                                        numreq += ProcessSmileLogResult(mod, logs, intv);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // keep track...
                        int numhours = (int) (logdate.Subtract(mod.Appliance.CreatedDate).TotalHours);
                        // numhours counts the hours from appliance creation to this window's
                        // start. Progress only moves forward and stays below LogAddress.
                        if (numhours < mod.LogAddress && numhours > mod.LastCompleteAddress)
                        {
                            mod.LastCompleteAddress = numhours;
                            mod.LastConsecutiveLogDate = logdate;
                        }
                        logdate = logdate.AddDays(numdays);
                    }
                    // Ending before now means the 200 cap was hit, so the next cycle fetches again
                    // at once. Otherwise the module is due again after a third of its log
                    // interval, at least two minutes: an interval of 60 gives 20 minutes and 5
                    // gives 2.
                    if (logdate < DateTime.Now)
                    {
                        // try again as soon as possible...
                        _nextLogRequest = DateTime.Now.AddHours(-1);
                    }
                    else
                    {
                        DateTime next = DateTime.Now.AddMinutes(Math.Max(2, mod.GetLogInterval() / 3));
                        if (next < _nextLogRequest)
                            _nextLogRequest = next;
                    }
                }
                catch (Exception)
                {
                }
                // Reached by modules that were fetched or whose fetch threw; modules without an
                // appliance or a meter type continue before this and are not stored.
                mod.LastSeenDate = DateTime.Now;
                mod.Store();
            }
            // When no module set a time, logs are requested again on the next cycle rather than
            // never.
            if (_nextLogRequest == DateTime.MaxValue)
                _nextLogRequest = DateTime.Now.AddHours(-1);
            return null;
        }

        /// <summary>
        /// Sums one batch of interval logs per timestamp and writes the sums as minute logs when
        /// interval is below 60, otherwise as hourly slots of day logs. Returns the number of
        /// distinct log objects stored, which RequestSmileLogs counts toward its cap.
        /// </summary>
        private int ProcessSmileLogResult(PWModule mod, IntervalLogCollection logs, int interval)
        {
            Dictionary<DateTime, double> dict = new Dictionary<DateTime, double>();

            foreach (IntervalLog l in logs)
            {
                if (l.Period != null)
                {
                    // Wh and W are scaled by 0.001 and produced types are negated, so at one hour
                    // 1200 Wh consumed and 300 Wh produced sum to 1.2 - 0.3 = 0.9.
                    double mult = 1;
                    switch (l.Unit)
                    {
                        case LogUnit.WattsPerHour:
                        case LogUnit.Watts:
                            mult = 0.001;
                            break;
                    }
                    // Production logs count as production and are stored as negative values.
                    if (l.Type == LogType.ElectricityProduced || l.Type == LogType.GasProduced ||
                        l.Type == LogType.WaterProduced)
                    {
                        mult *= -1;
                    }

                    try
                    {
                        // Determine Interval.
                        // Default = 60 min
                        int dispInterval = 60;
                        // PT5M and PT15M periods keep minutes in the timestamp; any other period
                        // is cut to the hour.
                        switch (l.Period.Interval.ToUpper())
                        {
                            case "PT5M":
                                dispInterval = 5; // minutes
                                break;
                            case "PT15M":
                                dispInterval = 15; // minutes
                                break;
                        }

                        foreach (Measurement m in l.Period.Measurements)
                        {
                            // Seconds are always dropped.
                            DateTime dt = m.LogDate.Value.Date;
                            dt = dt.AddHours(m.LogDate.Value.Hour);
                            PWAppliance pwa = mod.Appliance;
                            if (dispInterval < 60)
                            {
                                dt = dt.AddMinutes(m.LogDate.Value.Minute);
                            }

                            // Measurements from before the appliance was first seen are skipped.
                            if (dt < pwa.FirstSeenDate)
                            {
                                // Garbage..
                                continue;
                            }
                            // The module and appliance last-seen dates move forward to the newest
                            // measurement.
                            if (dt > mod.LastSeenDate)
                            {
                                mod.LastSeenDate = dt;
                            }
                            if (dt > pwa.LastSeenDate)
                            {
                                pwa.LastSeenDate = dt;
                            }
                            double vol;
                            if (double.TryParse(m.Value, NumberStyles.Any, PWDBObject.NFI, out vol))
                            {
                                vol *= mult;
                                // Only meter-typed modules collect values; equal timestamps from
                                // different logs are added together.
                                switch (mod.Type)
                                {
                                    default:
                                        continue;
                                    case LogTypeGas:
                                    case LogTypeWater:
                                    case LogTypeElectricity:
                                    case LogTypeElectricityProduced:
                                        double dummy;
                                        if (dict.TryGetValue(dt, out dummy))
                                        {
                                            dict[dt] = dummy + vol;
                                        }
                                        else
                                        {
                                            dict[dt] = vol;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            List<PWApplianceLog> dayLogs = new List<PWApplianceLog>();
            List<PWMinuteLog> minuteLogs = new List<PWMinuteLog>();
            // The requested interval, not the period of each log, decides between minute and
            // hourly storage.
            if (interval < 60)
            {
                foreach (KeyValuePair<DateTime, double> kvp in dict)
                {
                    DateTime dt = kvp.Key;

                    // Strip minutes according to interval.
                    if (dt.Minute % interval != 0)
                    {
                        dt.AddMinutes((-dt.Minute % interval));
                    }

                    double vol = kvp.Value;
                    // Fetches the minute log for this module, time and interval, and puts the
                    // value in the slot for the timestamp's minute. Contains keeps each returned
                    // object in the list only once, so each is stored once.
                    PWMinuteLog minlog = PWMinuteLog.Get(mod.Id, dt, interval);
                    minlog.Set(dt.Minute, vol);
                    if (!minuteLogs.Contains(minlog))
                    {
                        minuteLogs.Add(minlog);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<DateTime, double> kvp in dict)
                {
                    DateTime dt = kvp.Key;
                    double vol = kvp.Value;
                    // Hours since the appliance was created, used as the module's progress
                    // address.
                    int nhours = (int) (dt.Subtract(mod.Appliance.CreatedDate).TotalHours);

                    // Fetches the day log for this date, appliance and tariff type; the value goes
                    // into the slot named by the hour, so 14:00 writes Usage_14.
                    PWApplianceLog dayLog = PWApplianceLog.Get(dt.Date, mod.Appliance.Id, mod.Appliance.TariffType);
                    {
                        dayLog.Set("Usage_" + dt.Hour, vol);
                    }
                    if (!dayLogs.Contains(dayLog))
                    {
                        dayLogs.Add(dayLog);
                    }

                    // As in RequestSmileLogs, progress moves forward only and stays below
                    // LogAddress.
                    if (nhours < mod.LogAddress && nhours > mod.LastCompleteAddress)
                    {
                        mod.LastCompleteAddress = nhours;
                        mod.LastConsecutiveLogDate = dt;
                    }
                }
            }
            // Store logs, no point in doing this within the loop above.
            foreach (PWMinuteLog minlog in minuteLogs)
            {
                minlog.Store();
            }
            foreach (PWApplianceLog dayLog in dayLogs)
            {
                dayLog.Store();
            }
            return minuteLogs.Count + dayLogs.Count;
        }
    }
}
