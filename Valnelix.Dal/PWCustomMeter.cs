/*
 * Keeps one PWCustomMeter per PWModule in a static dictionary, and turns cumulative meter readings
 * into module state and usage logs. On first use it registers a PWClassObject update handler that
 * drops the entry of any deleted module. The CheckMeter overloads find or create the module (by
 * uuid, by basename plus serial, or directly), fill in defaults and move the last-seen dates
 * forward. CheckMeterUsage and ProcessMeter compare each new total against a stored baseline and
 * spread the difference evenly over hourly appliance logs or fixed-minute logs. Callers set the
 * reading fields on a meter before calling ProcessMeter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Valnelix.Util;

namespace Valnelix.Dal
{
  /// <summary>
  /// Most likely used as static object, with only one entry per PWModule
  /// </summary>
  public class PWCustomMeter
  {
    #region Static methods

    /// <summary>
    /// Cache of meters keyed by module. It is created lazily by whichever of the constructor, Get
    /// or Find runs first, and the update handler is registered at that same moment.
    /// </summary>
    static Dictionary<PWModule, PWCustomMeter> _meters;

    /// <summary>
    /// Registers the new instance under mod and replaces any entry already stored for that module.
    /// Any exception is swallowed, so the caller still receives the object even if registration did
    /// not happen.
    /// </summary>
    private PWCustomMeter(PWModule mod)
    {
      try
      {
        this.Module = mod;
        if (PWCustomMeter._meters == null)
        {
          PWCustomMeter._meters = new Dictionary<PWModule, PWCustomMeter>();
          // The handler is registered on the base type, and ObjectUpdateHandler does its own
          // filtering for deleted PWModule objects.
          PWClassObject.SetUpdatehandler(typeof(PWClassObject), new PWClassObject.ObjectUpdateHandler(PWCustomMeter.ObjectUpdateHandler));
        }
        lock (PWCustomMeter._meters)
        {
          PWCustomMeter._meters[mod] = this;
        }
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Resolves the module by name and then returns its cached meter, creating one if needed. The
    /// constructor takes the same lock again, which works because Monitor locks are reentrant on
    /// the same thread.
    /// </summary>
    public static PWCustomMeter Get(string name)
    {
      if (PWCustomMeter._meters == null)
      {
        PWCustomMeter._meters = new Dictionary<PWModule, PWCustomMeter>();
        PWClassObject.SetUpdatehandler(typeof(PWClassObject), new PWClassObject.ObjectUpdateHandler(PWCustomMeter.ObjectUpdateHandler));
      }
      var mod = PWClassObject.GetByName(typeof(PWModule), name) as PWModule;
      PWCustomMeter meter;
      lock(PWCustomMeter._meters)
      {
        if (!PWCustomMeter._meters.TryGetValue(mod, out meter))
        {
          meter = new PWCustomMeter(mod);
        }
      }
      return meter;
    }

    /// <summary>
    /// Lookup only: returns null for an unknown module instead of creating a meter.
    /// </summary>
    public static PWCustomMeter Find(PWModule mod)
    {
      if (PWCustomMeter._meters == null)
      {
        PWCustomMeter._meters = new Dictionary<PWModule, PWCustomMeter>();
        PWClassObject.SetUpdatehandler(typeof(PWClassObject), new PWClassObject.ObjectUpdateHandler(PWCustomMeter.ObjectUpdateHandler));
      }
      PWCustomMeter meter;
      // Reads under the same lock as Get and the delete handler.
      lock (PWCustomMeter._meters)
      {
        if (!PWCustomMeter._meters.TryGetValue(mod, out meter)) return null;
      }
      return meter;
    }

    /// <summary>
    /// Removing deleted modules means a module later recreated under the same key gets a fresh
    /// meter with reset baselines.
    /// </summary>
    static internal void ObjectUpdateHandler(PWClassObject obj)
    {
      if (obj is PWModule && obj.IsDeleted)
      {
        lock (PWCustomMeter._meters)
        {
          PWCustomMeter._meters.Remove(obj as PWModule);
        }
      }
    }

    /// <summary>
    /// Find is checked once without the lock and again inside it, so two threads cannot both create
    /// a meter for the same module.
    /// </summary>
    public static PWCustomMeter CheckMeter(PWModule mod, DateTime timestamp)
    {
      PWCustomMeter meter = PWCustomMeter.Find(mod);
      if (meter == null)
      {
        lock (PWCustomMeter._meters)
        {
          meter = PWCustomMeter.Find(mod) ?? new PWCustomMeter(mod);
        }
      }
      // LastSeenDate only moves forward. An older timestamp still copies the meter's latest date
      // onto the module, and MINDATE itself leaves the dates untouched.
      if (timestamp > Constant.VALNELIX_MINDATE)
      {
        if (timestamp > meter.LastSeenDate) meter.LastSeenDate = timestamp;
        mod.LastInfoDate = mod.LastSeenDate = meter.LastSeenDate;
      }
      if (mod.LogDate < mod.CreatedDate)
      {
        mod.LogDate = mod.CreatedDate;
      }
      if (mod.LogInterval == 0)
      {
        mod.LogInterval = 60;
      }
      // The module is stored on every call, whether or not any value changed.
      mod.Store();
      return meter;
    }

    public static PWCustomMeter CheckMeter(int type, string guid, string name, DateTime timestamp)
    {
      // The guid must be exactly 32 characters and the name must not be empty; otherwise no module
      // is touched.
      if (guid.Length != 32 || name.Length == 0) return null;
      PWModule mod = PWClassObject.GetByUuid(typeof(PWModule), guid) as PWModule;
      // An Id of zero or less means the uuid lookup returned an unsaved module. It gets its
      // identity and defaults and is stored first so it has an Id before delegating.
      if (mod.Id <= 0)
      {
        mod.Type = type;
        mod.UUId = guid;
        mod.LogInterval = 60;
        mod.LastAttemptDate = Constant.VALNELIX_MINDATE;
        mod.FirstSeenDate = timestamp > Constant.VALNELIX_MINDATE ? timestamp : DateTime.Now;
        mod.Store();
      }
      // Name, MAC address, Online status and RelayClosed are rewritten on every report, not only
      // for new modules.
      mod.MACAddress = name;
      mod.Name = name;
      mod.Status = (int)PWEnum.Status.Online;
      mod.RelayClosed = true;
      return CheckMeter(mod, timestamp);
    }

    public static PWCustomMeter CheckMeter(int type, string basename, string serial, List<string> flags, DateTime timestamp)
    {
      // A serial longer than 20 characters is treated as hex-encoded text and decoded. A
      // 16-character serial gets a trailing '0' when the flags contain "K0", giving 17 characters.
      // The module name is basename plus serial.
      if (serial.Length == 0) return null;
      if (serial.Length > 20) serial = PWBin.CheckHexStringToString(serial).Trim();
      if (serial.Length == 16 && flags != null && flags.Contains("K0")) serial += '0';
      string name = basename + serial;
      PWCustomMeter meter = Get(name);
      // Unlike the module overload, this one does not compare the timestamp with MINDATE, and it
      // stores the module only when it is new.
      if (timestamp > meter.LastSeenDate) meter.LastSeenDate = timestamp;
      PWModule mod = meter.Module;
      // Type is overwritten on every call, so the latest report decides the module type.
      mod.Type = type;
      if (mod.Id == 0)
      {
        mod.MACAddress = name;
        mod.Name = name;
        mod.Status = (int)PWEnum.Status.Online;
        mod.LogInterval = 60;
        mod.RelayClosed = true;
        mod.LastInfoDate = mod.LastAttemptDate = Constant.VALNELIX_MINDATE;
        mod.FirstSeenDate = timestamp;
        mod.Store();
      }
      mod.LastInfoDate = mod.LastSeenDate = meter.LastSeenDate;
      if (mod.LogDate < mod.CreatedDate)
      {
        mod.LogDate = mod.CreatedDate;
      }
      if (mod.LogInterval == 0)
      {
        mod.LogInterval = 60;
      }

      return meter;
    }

    /// <summary>
    /// Expects at least ten digits in the form yy MM dd HH mm, with the year counted from 2000. A
    /// non-numeric pair returns null. A shorter string makes Substring throw, and an impossible
    /// month or day makes the DateTime constructor throw.
    /// </summary>
    public static PWCustomMeter CheckMeter(int type, string basename, string serial, List<string> flags, string timestamp)
    {
      DateTime timestampDT = Constant.VALNELIX_MINDATE;
      int year, mon, day, hour, min;
      if (
          !Int32.TryParse(timestamp.Substring(0, 2), out year) ||
          !Int32.TryParse(timestamp.Substring(2, 2), out mon) ||
          !Int32.TryParse(timestamp.Substring(4, 2), out day) ||
          !Int32.TryParse(timestamp.Substring(6, 2), out hour) ||
          !Int32.TryParse(timestamp.Substring(8, 2), out min)
        )
      {
        return null;
      }
      timestampDT = new DateTime(2000 + year, mon, day, hour, min, 0, DateTimeKind.Local);
      return CheckMeter(type, basename, serial, flags, timestampDT);
    }

    public static void CheckMeterUsage(PWCustomMeter met, DateTime date, String susage, PWEnum.LogDataType logtype)
    {
      double dvalue;
      // A usage string that does not parse with PWDBObject.NFI is ignored silently.
      if (!Double.TryParse(susage, NumberStyles.Number, PWDBObject.NFI, out dvalue)) return;
      CheckMeterUsage(met, date, dvalue, logtype);
    }

    public static void CheckMeterUsage(PWModule mod, DateTime date, double totalusage, PWEnum.LogDataType logtype)
    {
      // Runs CheckMeter first so the module's dates and defaults are refreshed, and the module
      // stored, before usage is logged.
      PWCustomMeter met = PWCustomMeter.CheckMeter(mod, date);
      CheckMeterUsage(met, date, totalusage, logtype);
    }

    public static void CheckMeterUsage(PWCustomMeter met, DateTime date, double totalusage, PWEnum.LogDataType logtype)
    {
      try
      {
        PWModule mod = met.Module;
        // Readings dated before the appliance was first seen, or for a module with no appliance,
        // are dropped.
        if (mod.Appliance == null || mod.Appliance.FirstSeenDate > date) return;
        date = date.ToLocalTime();
        // The first valid reading, or one that does not move forward in time, only sets the
        // baseline and logs nothing.
        if (met.PreviousLogDate < Constant.VALNELIX_VALIDDATE || date <= met.PreviousLogDate)
        {
          met.PreviousLogDate = date;
          met.PreviousTotalUsage = totalusage;
          return;
        }
        if (mod.Appliance.TariffType != (int)logtype)
        {
          mod.Appliance.TariffType = (int)logtype;
        }
        // Hours between readings are rounded. Example: baseline at 10:00 with total 100 and a
        // reading at 13:00 with 106 gives interval 3 and average 2, written to Usage_10, Usage_11
        // and Usage_12 of each hour's daily log.
        int interval = (int)Math.Round(date.Subtract(met.PreviousLogDate).TotalHours, 0);
        if (interval > 0)
        {
          double avgusage = (totalusage - met.PreviousTotalUsage) / interval;
          for (int hrs = 0; hrs < interval; hrs++)
          {
            DateTime logdate = met.PreviousLogDate.AddMinutes(0).AddHours(hrs);
            var log = PWApplianceLog.Get(logdate.Date, mod.Appliance.Id, mod.Appliance.TariffType);
            log.Set(String.Format("Usage_{0}", logdate.Hour), avgusage);
            log.Store();
          }
          mod.LogDate = met.PreviousLogDate;
        }
        // The baseline moves to this reading even when the interval rounds to zero, so the next
        // interval is measured from here.
        met.PreviousLogDate = date;
        met.PreviousTotalUsage = totalusage;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Spreads the module's usage growth over fixed-minute logs. The last total is kept in
    /// thousandths under "inva" plus the interval, and the aligned date under "inda" plus the
    /// interval. Example: interval 15 gives "inva15" and "inda15", and a total of 12.345 is stored
    /// as 12345.
    /// </summary>
    private static void ProcessInterval(PWModule mod, int interval)
    {
      try
      {
        string strinva = String.Format("inva{0}", interval);
        string strinda = String.Format("inda{0}", interval);
        int invatotalusage = mod.GetParameter(strinva, int.MinValue);
        double prevusage;
        if (invatotalusage == int.MinValue)
        {
          // init
          prevusage = mod.TotalUsage;
          // First call: the current total and aligned date become the baseline, so nothing is
          // logged for earlier usage.
          mod.SetParameter(strinva, (int)(prevusage * 1000));
          mod.SetParameter(strinda, PWMinuteLog.MakeDate(mod.LastSeenDate, interval));
          mod.Flush();
        }
        else
        {
          prevusage = (double)invatotalusage / 1000;
        }

        DateTime prevdate = mod.GetParameter<DateTime>(strinda, DateTime.MinValue);
        // A stored date older than the module's creation is treated as stale, so counting restarts
        // from the interval holding the last-seen time instead of spreading usage over years.
        if (prevdate < mod.CreatedDate) prevdate = PWMinuteLog.MakeDate(mod.LastSeenDate, interval);

        double addusage = mod.TotalUsage - prevusage;
        DateTime newdate = PWMinuteLog.MakeDate(mod.LastSeenDate, interval);
        int minutes = (int)newdate.Subtract(prevdate).TotalMinutes;
        // Example: prevdate 10:00, newdate 10:45 and interval 15 give 45 minutes and 3 intervals.
        // The loop then writes a third of the growth into the 10:00, 10:15 and 10:30 entries.
        int intervals = (minutes / interval);
        if (intervals > 0)
        {
          if (PWDBObject.DebugMode) PWDBObject.Trace(mod.Name, "usage={2}, prevusage={0}, prevdate={1}, inters={3}", prevusage, prevdate.ToString("yyyy-MM-dd HH:mm:ss"), mod.TotalUsage, intervals);
          addusage = addusage / intervals;
          List<PWMinuteLog> logs = new List<PWMinuteLog>();
          for (int i = 0; i < minutes; i += interval)
          {
            DateTime logdate = prevdate.AddMinutes(i);
            PWMinuteLog log = PWMinuteLog.Get(mod.Id, logdate, interval);
            log.Set(logdate.Minute, addusage);
            logs.Add(log);
            if (PWDBObject.DebugMode) PWDBObject.Trace(mod.Name, "usage={0}, time={1}", addusage, logdate.ToString("yyyy-MM-dd HH:mm:ss"));
          }
          // All logs are stored before the baseline moves, and then the new date and total are
          // saved as the next baseline.
          foreach (var log in logs) log.Store();
          mod.SetParameter(strinda, newdate);
          mod.SetParameter(strinva, (int)(mod.TotalUsage * 1000));
          mod.Flush();
        }
        else
        {
          // Still inside the same interval: the running difference is set on the current entry. No
          // Store or parameter update happens here, so the baseline stays at the interval start.
          PWMinuteLog log = PWMinuteLog.Get(mod.Id, prevdate, interval);
          log.Set(prevdate.Minute, addusage);
        }
      }
      catch(Exception ex)
      {
        if (PWDBObject.DebugMode) PWDBObject.Trace(mod.Name, "err={0}, trace={1}", ex.Message, ex.StackTrace);
      }
    }

    public static PWModule ProcessMeter(PWCustomMeter met, bool setlog)
    {
      PWModule mod = met.Module;
      // Power and total usage are net of production. Power is forced to 0 when the module has no
      // power meter.
      mod.PowerUsage = mod.HasPowerMeter ? met.CurrentUsage - met.CurrentProduction : 0;
      mod.TotalUsage = met.TotalUsage - met.TotalProduction;
      mod.LastInfoDate = DateTime.Now;
      // Minute logs are built at the configured interval and also at quarter-hour granularity
      // unless that is already the configured interval. This step is skipped for hourly modules
      // and when setlog is false.
      if (setlog && mod.LogInterval != (int)PWEnum.LogPeriodType.Hour)
      {
        ProcessInterval(mod, mod.LogInterval);
        if (mod.LogInterval != (int)PWEnum.LogPeriodType.QuarterHour)
        {
          ProcessInterval( mod, (int)PWEnum.LogPeriodType.QuarterHour);
        }
      }
      try
      {
        double prevusage = mod.GetParameter<double>("meva", double.MinValue);
        // "meva" holds the total in thousandths as a double. Either sentinel counts as
        // uninitialised and starts a new baseline without logging.
        if (prevusage == int.MinValue || prevusage == double.MinValue)
        {
          // init
          mod.SetParameter("meva", mod.TotalUsage * 1000);
          mod.SetParameter("meda", mod.LastSeenDate);
          mod.LogDate = mod.LastSeenDate;
          mod.Flush();
          prevusage = mod.TotalUsage;
        }
        else
        {
          prevusage = ((double)prevusage) / 1000;
        }
        PWAppliance appl = mod.Appliance;

        if (appl != null)
        {
          DateTime prevdate = mod.GetParameter<DateTime>("meda", DateTime.MinValue);
          if (prevdate < mod.CreatedDate)
          {
            prevdate = mod.LastSeenDate;
            mod.LogDate = prevdate;
            mod.SetParameter("meda", mod.LastSeenDate);
          }
            // The appliance is fixed up, stored and notified on every call with an appliance,
            // whether or not setlog is set.
            appl.DoNotSwitchOff = true;
            CheckFixedApplianceTypes(mod, appl);
            appl.Store();
            appl.CallUpdateHandler(true);
            if (setlog)
            {
              DateTime prevday = prevdate.Date;
              // The previous date is cut to the whole hour and the hour count is floored. Example:
              // 08:40 becomes 08:00, and a last-seen time of 11:10 gives 3 hours written to
              // Usage_8, Usage_9 and Usage_10.
              prevdate = prevday.AddHours(prevdate.Hour);
              int interval = (int)mod.LastSeenDate.Subtract(prevdate).TotalHours;
              // Returning here skips saving "meva", so the usage baseline stays put until at least
              // one whole hour has passed.
              if (interval < 1) return mod;
              double avgusage = (mod.TotalUsage - prevusage) / interval;
              for (int hrs = 0; hrs < interval; hrs++)
              {
                DateTime logdate = prevdate.AddHours(hrs);
                var log = PWApplianceLog.Get(logdate.Date, appl.Id, appl.TariffType);
                log.Set(String.Format("Usage_{0}", logdate.Hour), avgusage);
                log.Store();
              }
              mod.LogDate = prevdate;
              mod.SetParameter("meda", mod.LastSeenDate);
            }
        }
        mod.SetParameter("meva", mod.TotalUsage * 1000);
        mod.Flush();
      }
      catch (Exception)
      { 
        // Any failure returns null instead of the module.
        return null;
      }
      return mod;
    }

    /// <summary>
    /// Forces appliance type, tariff and flags to match what the module acts like. Submeters on a
    /// pwc module keep their type and only get DoNotSwitchOff. Other modules lose the gas or water
    /// central type and fall back to "zz_misc". The appliance is stored even when nothing changed.
    /// </summary>
    public static void CheckFixedApplianceTypes(PWModule mod, PWAppliance appl)
    {
      if (mod == null || appl == null) return;

      switch (mod.ActLikeType)
      {
        case (int)PWEnum.ModuleActLikeType.ModuleMeterpwc:
          if (appl.Type != "submeter")
          {
            appl.SkipInTotals = true;
            if (appl.Type != "pwcentral")
            {
              appl.Type = "pwcentral";
              appl.TariffType = (int)PWEnum.LogDataType.ElectricityUsage;
            }
          }
          appl.DoNotSwitchOff = true;
          break;
        case (int)PWEnum.ModuleActLikeType.ModuleMeterpww:
          appl.Type = "pwcentralwater";
          appl.TariffType = (int)PWEnum.LogDataType.WaterUsage;
          appl.SkipInTotals = true;
          appl.DoNotSwitchOff = true;
          break;
        case (int)PWEnum.ModuleActLikeType.ModuleMeterpwg:
          appl.Type = "pwcentralgas";
          appl.TariffType = (int)PWEnum.LogDataType.GasUsage;
          appl.SkipInTotals = true;
          appl.DoNotSwitchOff = true;
          break;
        case (int)PWEnum.ModuleActLikeType.ModuleMeterpwo:
        case PWModule.TYPE_PULSEMETER:
          appl.TariffType = (int)PWEnum.LogDataType.ElectricityUsage;
          appl.DoNotSwitchOff = true;
          break;
        default:
          if (appl.Type == "pwcentralgas" || appl.Type == "pwcentralwater") appl.Type = "zz_misc";
          break;
      }
      appl.Store();
    }

    public static double ConvertFloat(string num)
    {
      double val;
      // Unparsable input returns 0, which a caller cannot tell apart from a real zero reading.
      if (!Double.TryParse(num, NumberStyles.Number, PWDBObject.NFI, out val)) return 0;
      return val;
    }

    public static DateTime ConvertTimeStamp(string timestamp)
    {
      int year, mon, day, hour, min;
      if (
          !Int32.TryParse(timestamp.Substring(0, 2), out year) ||
          !Int32.TryParse(timestamp.Substring(2, 2), out mon) ||
          !Int32.TryParse(timestamp.Substring(4, 2), out day) ||
          !Int32.TryParse(timestamp.Substring(6, 2), out hour) ||
          !Int32.TryParse(timestamp.Substring(8, 2), out min)
        )
      {
        // Same format as the string CheckMeter overload, but a bad value yields MINDATE, which the
        // timestamp checks in CheckMeter then ignore.
        return Constant.VALNELIX_MINDATE;
      }
      return new DateTime(2000 + year, mon, day, hour, min, 0, DateTimeKind.Local);
    }

    #endregion

    #region Public members
    /// <summary>
    /// Raw readings filled in by the caller and read by ProcessMeter, which nets production against
    /// usage.
    /// </summary>
    public double CurrentUsage;
    public double CurrentProduction;
    public double TotalUsage;
    public double TotalProduction;
    /// <summary>
    /// Newest report time seen for this meter; the CheckMeter overloads only move it forward.
    /// </summary>
    public System.DateTime LastSeenDate = Constant.VALNELIX_MINDATE;
    public object ExternalMeter;
    public PWModule Module;
    private string _shortMessage;
    private string _longMessage;
    public string LastTelegram = "";

    // LOGGING
    public System.DateTime LastLogDate = Constant.VALNELIX_MINDATE;
    /// <summary>
    /// Baseline for CheckMeterUsage; it stays MINDATE until the first valid reading arrives.
    /// </summary>
    public DateTime PreviousLogDate = Constant.VALNELIX_MINDATE;
    public double PreviousTotalUsage;
    public double PreviousTotalProduction;

    // PROPERTIES
    public string ShortMessage
    {
      get { return _shortMessage; }
      set
      {
        // The "mesg" event fires on every assignment, even when the value is unchanged.
        if (value != _shortMessage) _shortMessage = value;
        Module.DoEvent("mesg", "short", value);
      }
    }
    public string LongMessage
    {
      get { return _longMessage; }
      set
      {
        if (value != _longMessage) _longMessage = value;
        // Same as ShortMessage: the event fires on every set, even with an unchanged value.
        Module.DoEvent("mesg", "long", value);
      }
    }
    public string ModelName;
    #endregion

    #region Public compatible attributes
    // TCP connection
    public int BusAddress = 0;
    public string TcpModelName = "";

    // TCP connection
    public string IpAddress;
    public int TcpPort;
    #endregion        
  }
}
