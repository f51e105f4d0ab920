/*
 * Polls Smile P1 smart-meter gateways over HTTP, with one background thread per gateway kept in a
 * shared static map. Each pass of the thread loop resolves the gateway and reads the current
 * module list and telegram through RequestCurrentInfo. That call creates or updates modules, their
 * appliances and their custom meters. When an import is due, the loop then asks RequestLogData for
 * hourly cumulative logs one day at a time, starting from the earliest missing log date. It hands
 * each day to ProcessLog, which feeds the usage values to PWCustomMeter.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Rest.Core;

namespace Valnelix.Core.Threads
{
  class SmileP1Thread : PWThread
  {
    /// <summary>
    /// Matches a telegram line with the code 0-0:96.1.1 and captures the text inside its first
    /// parentheses. ParseMeterInfo decodes that hex text into the electricity meter's serial.
    /// </summary>
    private static Regex _eSerialRegex = new Regex(@"^0\-0\:96\.1\.1[^(]*\(([^)]*?)\)$", RegexOptions.Compiled | RegexOptions.Multiline);
    /// <summary>
    /// Matches three consecutive telegram lines coded 24.1.0, 96.1.0 and 24.3.0, plus a value on
    /// the following line. Group 1 is the 24.1.0 value and group 2 the hex serial; ParseMeterInfo
    /// uses only these two. Groups 3 to 5 capture the 24.3.0 fields and the next-line value.
    /// </summary>
    private static Regex _gSerialRegex = new Regex(@"^\d+\-\d+\:24\.1\.0\((\d*)\)\s*\d+\-\d+\:96\.1\.0\(([^\)]*)\)\s*\d+\-\d+\:24\.3\.0\(([^\)]*)\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\(([^\)]*)\)\s*\(([^\)]*)\)$", RegexOptions.Compiled | RegexOptions.Multiline);

    /// <summary>
    /// Maps each gateway to its thread. Entries are added by the constructor and removed by
    /// IsThreadRunning, StopThread and the thread's finally block.
    /// </summary>
    private static Dictionary<PWGateway, SmileP1Thread> _instances = new Dictionary<PWGateway, SmileP1Thread>();

    private string _serial;
    private Smile _smile;

    /// <summary>
    /// Returns true only for a registered instance that is alive. In every other case the entry is
    /// removed, so a later StartThread can register a fresh thread. Any exception while checking
    /// counts as not running.
    /// </summary>
    public static bool IsThreadRunning(PWGateway gway)
    {
      lock (_instances)
      {
        SmileP1Thread instance;
        try
        {
          if (_instances.TryGetValue(gway, out instance) && instance.IsAlive)
            return true;
        }
        catch { }
        _instances.Remove(gway);
      }
      return false;
    }

    public static void StartThread(PWGateway gway)
    {
      // The constructor registers and starts the thread itself, so the new object need not be kept
      // here.
      if (!IsThreadRunning(gway))
        new SmileP1Thread(gway);
    }
    /// <summary>
    /// Asks the registered thread to stop and then drops its entry. A failing Stop is ignored, and
    /// the entry is removed anyway.
    /// </summary>
    public static void StopThread(PWGateway gway)
    {
      try
      {
        if (!_instances.ContainsKey(gway))
          return;

        _instances[gway].Stop();
      }
      catch (Exception)
      {
      }
      lock (_instances)
        _instances.Remove(gway);
    }
    public static void StopThreads()
    {
      // Copies the values first, because a stopping thread may remove itself from _instances in
      // its finally block while the loop is still running.
      var values = new List<SmileP1Thread>(_instances.Values);
      foreach (SmileP1Thread t in values)
        t.Stop();
    }

    public static DateTime ParseDate(string sdt)
    {
      // A '-' at index 2 marks a two-digit year, so "20" is prepended: "13-05-07-16:05:17" becomes
      // "2013-05-07-16:05:17". Strings shorter than three characters throw, and callers catch
      // this.
      if (sdt[2] == '-') sdt = "20" + sdt; // "13-05-07-16:05:17"
      return DateTime.Parse(sdt);
    }

    #region Methods
    private SmileP1Thread(PWGateway gway)
    {
      // If the gateway already has an entry, nothing is registered or started. Otherwise the
      // gateway is passed as a one-element array, the form _ParameterizedThread checks for.
      if (_instances.ContainsKey(gway))
        return;

      lock (_instances)
        _instances.Add(gway, this);

      this.Start(new object[] { gway });
    }

    /// <summary>
    /// The ":port" of the gateway's address in its URLs; none for port 80 or no port.
    /// </summary>
    private static string PortPart(PWGateway gway)
    {
      // Port 8080 gives ":8080", while 0 or 80 give an empty string.
      return gway.Port > 0 && gway.Port != 80 ? ":" + gway.Port : "";
    }

    /// <summary>
    /// Fetches url and parses the response as XML, returning null when the request yields null or
    /// parsing fails. Requests and responses are traced only when PWSettings.TraceToWindow is set.
    /// </summary>
    private static XmlDocument GetXmlRequest(string smileid, string url)
    {
      var ctx = string.IsNullOrEmpty(smileid) ? "SmileP1Thread" : "Smile " + smileid;
      if (PWSettings.TraceToWindow)
        Tracing.Trace(ctx, smileid, "GET: {0}", url);

      string data = Http.GetRequest(url, true);
      if (data == null)
        return null;

      if (PWSettings.TraceToWindow)
        Tracing.Trace(ctx, smileid, "DATA: {0}", data);

      Thread.Sleep(50);
      // A missing XML declaration is added before parsing.
      if (!data.Trim().StartsWith("<?xml"))
        data = "<?xml version=\"1.0\"?>\r\n" + data;

      XmlDocument xmldoc = new XmlDocument();
      try
      {
        xmldoc.LoadXml(data);
        return xmldoc;
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// For each module, the series are walked in sorted type-name order, and the type of the last
    /// non-empty series decides how the collected values are applied. Null data or any failure is
    /// swallowed by the catch, and the result is false in every case.
    /// </summary>
    private bool ProcessLog(Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> data)
    {
      try
      {
        foreach (var moduleLogs in data)
        {
          var mod = moduleLogs.Key;
          SortedDictionary<DateTime, double> usages = null;
          PWEnum.LogDataType type = 0;  //match type of data later, may default to no processing

          foreach (var meterRead in moduleLogs.Value)
          if (meterRead.Value.Count > 0)
          {
            switch (meterRead.Key)
            {
              case "gas_consumed": type = PWEnum.LogDataType.GasUsage; usages = meterRead.Value; break;
              case "water_consumed": type = PWEnum.LogDataType.WaterUsage; usages = meterRead.Value; break;
              case "electricity_consumed": type = PWEnum.LogDataType.ElectricityUsage; usages = meterRead.Value; break;
              // Production is subtracted from the series already in usages, so
              // electricity_consumed must have been seen first; keys are sorted, and
              // "electricity_consumed" sorts before "electricity_produced". With no consumed
              // series, production alone is taken as negative usage.
              case "electricity_produced":
                type = PWEnum.LogDataType.ElectricityProduction;
                if (usages == null) usages = new SortedDictionary<DateTime, double>();
                foreach (var p in meterRead.Value)
                  if (usages.ContainsKey(p.Key))
                    usages[p.Key] = usages[p.Key] - p.Value;
                  else
                    usages[p.Key] = -p.Value;
                break;

              // ignore any data type that can not be handled appropriately
              default: type = 0; break;
            }
          }

          //if a type was found, process the collected usages using that type
          if (type != 0)
            foreach (var item in usages)
            {
              // Values come in ascending hour order, so each hour is checked against the meter in
              // sequence.
              PWCustomMeter.CheckMeterUsage(mod, item.Key, item.Value, type);
              mod.LastRecievedLogDate = item.Key; //the last item holds the largest date of the imported log.
            }
        }
      }
      catch (Exception) { }

      return false;
    }

    /// <summary>
    /// Requests the cumulative logs for the 24 hours starting at date's UTC hour. It builds a map
    /// of module, then series type, then local hour, to a value in kWh. firstdate is the earliest
    /// period start_date seen, or DateTime.MaxValue if none parses. Null is returned for a null
    /// gateway, a date before VALNELIX_MINDATE, a failed request or any exception.
    /// </summary>
    private static Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>> RequestLogData(PWGateway gway, DateTime date, out DateTime firstdate)
    {
      firstdate = DateTime.MaxValue;
      try
      {
        if (gway == null) return null;

        if (date < Constant.VALNELIX_MINDATE) return null;

        // {3:00} writes the UTC hour as two digits followed by "00" minutes, so hour 7 gives
        // "0700" in both the from and to values.
        const string url = "http://{0}{1}/smartmeter/modules/cumulative_logs?from={2}{3:00}00&to={4}{3:00}00";
        date = date.ToUniversalTime();
        var req = string.Format(url, gway.Host, PortPart(gway), PWFormat.CompactDateString(date), date.Hour, PWFormat.CompactDateString(date.AddDays(1)));
        var xmldoc = GetXmlRequest(gway.Serial, req);
        if (xmldoc == null) return null;

        var xsms = xmldoc.DocumentElement.OwnerDocument.SelectNodes("/modules/module");

        var data = new Dictionary<PWModule, SortedDictionary<string, SortedDictionary<DateTime, double>>>();
        foreach (XmlNode xsm in xsms)
        {
          var id = xsm.Attributes.GetNamedItem("id").InnerText;
          // Only 32-character ids are treated as module uuids. Unknown modules (Id 0) are skipped
          // here rather than created.
          if (id.Length == 32)
          {
            var mod = PWModule.GetByUuid(id);
            if (mod.Id == 0) continue;

            SortedDictionary<string, SortedDictionary<DateTime, double>> pars;
            if (!data.TryGetValue(mod, out pars))
              data[mod] = pars = new SortedDictionary<string, SortedDictionary<DateTime, double>>();

            var xpars = xsm.SelectNodes("cumulative_logs/cumulative_log");
            foreach (XmlNode xpar in xpars)
            {
              var type = xpar.SelectSingleNode("type").InnerText;
              var unit = xpar.SelectSingleNode("unit").InnerText.ToLower();

              SortedDictionary<DateTime, double> par;
              if (!pars.TryGetValue(type, out par))
                pars[type] = par = new SortedDictionary<DateTime, double>();

              // Wh is scaled to kWh, so 1500 Wh becomes 1.5.
              var factor = unit == "wh" ? 0.001 : 1.0; //We allways user kwh

              //find earliest date of imported data
              try
              {
                DateTime fromdate;
                var sdt = xpar.SelectSingleNode("period").Attributes["start_date"].InnerText;
                if (DateTime.TryParse(sdt, out fromdate))
                  if (fromdate < firstdate) firstdate = fromdate;
              }
              catch { }

              var xvals = xpar.SelectNodes("period/measurement");
              // Groups measurements by local hour and then by tariff indicator. Only the first
              // value for each pair is kept, and unparseable measurements are dropped by the inner
              // catch.
              var values = new SortedDictionary<DateTime, Dictionary<string, double>>();
              foreach (XmlNode xval in xvals)
              {
                try
                {
                  var sdt = xval.Attributes.GetNamedItem("log_date").InnerText;
                  var dt = ParseDate(sdt);
                  dt = dt.ToLocalTime();
                  // Truncates to the whole hour, so 16:45 becomes 16:00.
                  dt = dt.Date.AddHours(dt.Hour);

                  Dictionary<string, double> dic;
                  if (!values.TryGetValue(dt, out dic))
                    values[dt] = dic = new Dictionary<string, double>();

                  var indic = xval.Attributes.GetNamedItem("tariff_indicator") != null ? xval.Attributes.GetNamedItem("tariff_indicator").InnerText : "";
                  if (!dic.ContainsKey(indic))
                    dic[indic] = factor * double.Parse(xval.InnerText, PWDBObject.NFI);
                }
                catch { }
              }

              // Sums the tariffs of each hour: peak 1.2 plus off-peak 0.3 gives 1.5. A later log
              // of the same type overwrites hours already set.
              foreach (var val in values)
              {
                var tot = 0.0;
                foreach (var iv in val.Value.Values)
                  tot += iv;
                par[val.Key] = (tot);
              }
            }
          }
        }
        return data;

      }
      catch (Exception)
      { }
      return null;
    }

    /// <summary>
    /// Reads the module list and the telegram for the current quarter hour. For each module with
    /// cumulative logs, it creates or updates the module, registers it on the gateway, and sets its
    /// type, dates and totals. It then links an appliance and updates the module's custom meter.
    /// Returns the modules, or null on any failure.
    /// </summary>
    internal static List<PWModule> RequestCurrentInfo(PWGateway gway)
    {
      if (gway == null) return null;
      try
      {
        const string url = "http://{0}{1}/smartmeter/modules";
        var req = string.Format(url, gway.Host, PortPart(gway));
        var xmldoc = GetXmlRequest(gway.Serial, req);
        if (xmldoc == null)
          return null;
        var mods = new List<PWModule>();
        var xsms = xmldoc.DocumentElement.OwnerDocument.SelectNodes("/modules/module");
        var currtime = DateTime.Now;
        // Rounds down to the quarter hour (16:52 becomes 16:45) and converts to UTC. The telegram
        // request covers that minute plus the next 14.
        currtime = currtime.Date.AddHours(currtime.Hour).AddMinutes(currtime.Minute / 15 * 15);
        currtime = currtime.ToUniversalTime();  //let's get logging from the gateway's perspective first
        req = string.Format("http://{0}{1}/smartmeter/telegrams?from={2}&to={3}", gway.Host, PortPart(gway), PWFormat.CompactDateTimeString(currtime), PWFormat.CompactDateTimeString(currtime.AddMinutes(14)));

        xmldoc = GetXmlRequest(gway.Serial, req);
        var xnode = (xmldoc != null) ? xmldoc.SelectSingleNode("telegrams/telegram") : null;
        // Only the first telegram is used. Its local time is DateTime.MinValue when there is none.
        DateTime tldt = (xnode != null) ? ParseDate(xnode.Attributes.GetNamedItem("log_date").InnerText).ToLocalTime() : DateTime.MinValue;

        foreach (XmlNode xsm in xsms)
        {
          string sid = xsm.Attributes.GetNamedItem("id").InnerText;
          if (sid.Length != 32) continue;

          var xpars = xsm.SelectNodes("cumulative_logs/cumulative_log");
          if (xpars.Count == 0) continue;

          var mod = PWModule.GetByUuid(sid);
          // A new module (Id 0) is stored at once so it gets an id. That also triggers the
          // appliance linking further down.
          var mcre = mod.Id == 0;
          if (mcre) mod.Store();

          if (!mods.Contains(mod))
          {
            mods.Add(mod);
            gway.AddModule(mod);
          }

          double energyUsageDay = 0;
          double energyUsageNight = 0;
          double energyProductionDay = 0;
          double energyProductionNight = 0;
          foreach (XmlNode xpar in xpars)
          {
            var type = xpar.SelectSingleNode("type").InnerText;
            // The meter type comes from the series name prefix, and later series override earlier
            // ones.
            if (type.StartsWith("gas")) mod.Type = PWModule.TYPE_GMETER;
            else if (type.StartsWith("electricity")) mod.Type = PWModule.TYPE_EMETER;
            else if (type.StartsWith("water")) mod.Type = PWModule.TYPE_WMETER;

            var unit = xpar.SelectSingleNode("unit").InnerText.ToLower();
            if (string.IsNullOrEmpty(mod.Name)) mod.Name = type;

            var xper = xpar.SelectSingleNode("period");

            var sdt = xper.Attributes.GetNamedItem("start_date").InnerText;
            var dt = ParseDate(sdt);
            var tlra = dt.ToLocalTime();
            // An earlier period start moves the created, first-seen and last-received dates back
            // to it.
            if (tlra < mod.CreatedDate)
            {
              mod.CreatedDate = mod.FirstSeenDate = mod.LastRecievedLogDate = tlra;
              mod.Flush();
            }

            // Keeps the log import from starting before the module was first seen.
            if (mod.LastRecievedLogDate < mod.FirstSeenDate)
            {
              mod.LastRecievedLogDate = mod.FirstSeenDate;
              mod.Flush();
            }

            sdt = xper.Attributes.GetNamedItem("end_date").InnerText;
            dt = ParseDate(sdt);
            tlra = dt.ToLocalTime();
            if (tlra > mod.LogDate) mod.LogDate = tlra;

            var factor = unit == "wh" ? 0.001 : 1.0; //We allways user kwh
            var xval = xpar.SelectSingleNode("period/measurement");
            sdt = xval.Attributes.GetNamedItem("log_date").InnerText;
            dt = ParseDate(sdt);
            tlra = dt.ToLocalTime();
            if (tlra > mod.LastSeenDate) mod.LastSeenDate = tlra;

            // Only the first measurement of each period is read, scaled to kWh.
            var val = factor * double.Parse(xval.InnerText, PWDBObject.NFI);
            string indicator = xval.Attributes.GetNamedItem("tariff_type") != null ? xval.Attributes.GetNamedItem("tariff_type").InnerText : "";

            // Electricity readings are split by tariff_type into peak (day) and off-peak (night),
            // and other tariffs are ignored. Gas and water go into the night slot so the sums
            // below include them.
            switch (type)
            {
              case "electricity_consumed": 
                if (indicator == "nl_peak")
                  energyUsageDay = val;
                else if (indicator == "nl_offpeak")
                  energyUsageNight = val;
                break;
              case "electricity_produced":
                if (indicator == "nl_peak")
                  energyProductionDay = val;
                else if (indicator == "nl_offpeak")
                  energyProductionNight = val;
                break;
              case "gas_consumed":
              case "water_consumed":
                energyUsageNight = val; 
                break;
            }
          }

          double tcp = 0.0;
          double tcu = 0.0;

          xpars = xsm.SelectNodes("point_logs/point_log");
          foreach (XmlNode xpar in xpars)
          {
            var type = xpar.SelectSingleNode("type").InnerText;
            if (type.StartsWith("gas")) mod.Type = PWModule.TYPE_GMETER;
            else if (type.StartsWith("electricity")) mod.Type = PWModule.TYPE_EMETER;
            else if (type.StartsWith("water")) mod.Type = PWModule.TYPE_WMETER;
            
            var unit = xpar.SelectSingleNode("unit").InnerText.ToLower();
            // kW is scaled to W, so 1.2 kW becomes 1200. The last point value of each type becomes
            // the current usage or production.
            var factor = unit == "kw" ? 1000 : 1;
            var xval = xpar.SelectSingleNode("period/measurement");
            var sdt = xval.Attributes.GetNamedItem("log_date").InnerText;
            var dt = ParseDate(sdt);
            var tlra = dt.ToLocalTime();
            var val = factor * double.Parse(xval.InnerText, PWDBObject.NFI);
            if (tlra > mod.LastSeenDate)
              mod.LastSeenDate = tlra;
            switch (type)
            {
              case "electricity_consumed":
                tcu = val;
                break;
              case "electricity_produced":
                tcp = val;
                break;}
          }
          
          // Net total: usage 100 + 50 with production 20 + 10 gives 120.
          var usage = (energyUsageDay + energyUsageNight) - (energyProductionDay + energyProductionNight);
          var cusage = tcu - tcp;
          mod.TotalUsage = usage;
          mod.PowerUsage = cusage;
          mod.Store();

          var tl = (xnode != null) ? ParseMeterInfo(xnode, tldt, mod) : "";

          PWAppliance pwa;
          // For a new module, an appliance with this name is looked up first. If none exists,
          // another module with the same name that has an appliance gives it up, and that module
          // gets an 'X' suffix.
          if (mcre)
          {
            pwa = PWAppliance.GetBySerial(null, mod.Name);
            if (pwa.Id == 0)
            {
              var pwm = PWClassObject.GetByName(typeof(PWModule), mod.Name) as PWModule;
              if (pwm.Id > 0 && pwm.Appliance != null)
              {
                pwa = pwm.Appliance;
                pwm.RemoveAppliance(pwa);
                pwm.Name += 'X';
                pwm.Store();
              }
              else  //Have to store with a new serial otherwise would break statistics
                pwa.Store();
            }

            mod.AddAppliance(pwa);
          }
          else
            pwa = mod.Appliance;

          if (pwa != null)
          {
            // Widens the appliance's dates to cover the module's.
            if (pwa.CreatedDate > mod.CreatedDate)
              pwa.FirstSeenDate = pwa.CreatedDate = mod.CreatedDate;

            if (pwa.LastSeenDate < mod.LastSeenDate)
              pwa.LastSeenDate = mod.LastSeenDate;

            PWCustomMeter.CheckFixedApplianceTypes(mod, pwa);
            
            pwa.TotalUsage = mod.TotalUsage;
            if (string.IsNullOrEmpty(pwa.Name))
              pwa.Name = pwa.FindNextName("P1 " + PWValnelix.GetApplianceType(pwa.Type).Title);
            pwa.Store();
          }

          // Copies the day and night sums and the current point values onto the module's custom
          // meter, along with the telegram text.
          var meter = PWCustomMeter.CheckMeter(mod, mod.LastSeenDate);
          meter.TotalProduction  = energyProductionDay + energyProductionNight; 
          meter.TotalUsage       = energyUsageDay + energyUsageNight;
          meter.CurrentProduction = tcp;
          meter.CurrentUsage = tcu;
          meter.LastTelegram = tl;
        }
        return mods;
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception x)
      {
        if (!PWProcess.IsTerminating)
          PWCore.dbgWrite("SmileP1Thread.RequestCurrentInfo: {0}", x.Message);
      }
      return null;
    }

    /// <summary>
    /// Collapses doubled newlines and keeps the text between "[CDATA[" and the next "]]" when
    /// present. Gas modules return the matched block only when group 1 is "3". Electricity modules
    /// return the telegram's local time, a newline and the whole telegram. Either kind names a
    /// module that has no MAC address yet after its decoded serial. Other types return an empty
    /// string.
    /// </summary>
    private static string ParseMeterInfo(XmlNode tlnd, DateTime tldt, PWModule mod)
    {
      string telegram = tlnd.InnerText.Replace("\n\n", "\n");
      if (telegram.Contains("[CDATA["))
        telegram = telegram.Split(new[] { "[CDATA[", "]]" }, StringSplitOptions.None)[1];

      string tl = "";
      switch (mod.Type)
      {
        case 1003: //Gas meter
          {
            Match m = _gSerialRegex.Match(telegram);
            if (m.Success && m.Groups[1].Value == "3") //Only from gas meter
            {
              if (string.IsNullOrEmpty(mod.MACAddress))
              {
                string ser = PWBin.CheckHexStringToString(m.Groups[2].Value).Trim();
                mod.MACAddress = mod.Name = "G_" + ser;
                mod.Flush();
              }
              tl = m.Value; 
            }
          }
          break;
        case 1001: //Energy meter
          {
            tl = string.Format("{0}{1}{2}", tldt, "\n", telegram);
            
            if (string.IsNullOrEmpty(mod.MACAddress))
            {
              Match m = _eSerialRegex.Match(telegram); 
               if (m.Success)
               {   
                string ser = PWBin.CheckHexStringToString(m.Groups[1].Value).Trim();
                mod.MACAddress = mod.Name = "E_" + ser;
                mod.Flush();
              }
            }            
          }
          break;
      }

      return tl;
    }
    #endregion

    #region Thread-implementation

    /// <summary>
    /// Expects a one-element array holding the gateway and runs at lowest priority until
    /// _stopThread is set. Each pass resolves the Smile and reads current info, waiting 30 s when
    /// that fails. When due, it imports history day by day, then waits about 5.1 s before the next
    /// pass.
    /// </summary>
    protected override void _ParameterizedThread(Object data)
    {
      if (!(data is object[]) || ((object[])data).Length != 1)
        return;

      if (!(data is object[]) || ((object[])data).Length != 1) return;

      _thread.Priority = ThreadPriority.Lowest;

      PWGateway gway = (PWGateway)((object[])data)[0];
      _smile = gway.RGateway as Smile;
      _serial = gway.Serial;

      try
      {
        // Starts an hour in the past so the first pass imports history at once.
        var timenext = DateTime.Now.AddHours(-1);

        PWCore.dbgWrite("Starting SmileP1Thread for {0}", gway.Name);

        while (!_stopThread)
        {
          //Continue or re-resolve;
          int nextWait = 5000;
          while (_smile == null)
          {
            _smile = PWCore.ResolveGateway(gway);
            if (_smile != null) break;
            Wait(nextWait);
            if (_stopThread)
              return;
            // Resolve retries back off as 5000, 6000 and so on up to 60000 ms.
            if (nextWait < 60000)
              nextWait += 1000;
          }

          // Request the data
          try
          {
            var mods = RequestCurrentInfo(gway);
            if (mods == null)
            {
              Wait(30000);
              continue;
            }

            //Find first time data was missing, 
            DateTime dti = DateTime.MaxValue;
            DateTime dte = DateTime.MinValue;
            foreach (var mod in mods)
            {
              // Starts one log interval before the earliest last-received date, so the last
              // interval is fetched again: 16:00 with a 15-minute interval gives 15:45.
              if (mod.LastRecievedLogDate > Constant.VALNELIX_MINDATE)
                if (dti > mod.LastRecievedLogDate)
                  dti = mod.LastRecievedLogDate.AddMinutes(-mod.LogInterval);

              if (mod.LogDate > dte) //last log data 
                dte = mod.LogDate;
            }

            // Dates earlier than VALNELIX_MINDATE are raised to it.
            if (dti < Constant.VALNELIX_MINDATE) dti = Constant.VALNELIX_MINDATE;

            if (timenext < DateTime.Now)
            {
              int ix = 0;
              do
              {
                DateTime time;
                var logdata = RequestLogData(gway, dti, out time);
                ProcessLog(logdata);

                // Jumps to the first date the gateway reported if that is later than dti.
                // Otherwise it moves to midnight of the next day, so 16:00 becomes 00:00 the
                // following day.
                if (time > dti)
                  dti = time;
                else
                  dti = dti.Date.AddDays(1);

                Wait(500);  //Spread extra request a little
                // Refreshes current info on the 1st, 11th, 21st and later tenth iterations while a
                // long import runs.
                if (ix++ % 10 == 0)
                  RequestCurrentInfo(gway);  //Extra updates during import

              } while (dti.Date <= dte.Date);

              // The next history import is not attempted for five minutes.
              timenext = DateTime.Now.AddMinutes(5); // longer wait before the extra history update request
            }
          }
          catch (Exception x)
          {
            // An exception raised while stopping ends the loop instead of being logged.
            if (_stopThread)
              break;

            PWCore.dbgWrite("SmileP1Thread: {0}", x.Message);
            Wait(20000);
          }

          Wait(5100);

        }
      }
      catch (Exception x)
      {
        if (!_stopThread)
          PWCore.dbgWrite(string.Format("SmileP1Thread: {0}", x.Message));
      }
      finally
      {
        // Removing the entry here lets StartThread create a new thread for this gateway later.
        lock (_instances)
          _instances.Remove(gway);
        PWIO.dbgWrite("SmileP1Thread stopped.");
      }
    }
    #endregion

    #region Subclasses

    private class LogEntry
    {
      public int Index;
      public DateTime Date = DateTime.MinValue;
      public int[] Data = new int[4];
    }

    #endregion
  }
}
