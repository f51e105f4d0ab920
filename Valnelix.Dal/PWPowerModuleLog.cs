/*
 * Handles power-module log rows. Each row holds four slots of a date and a kWh reading, and a
 * negative reading marks production. ProcessEntries matches each valid slot to the appliance
 * linked at that time. For intervals other than 60 minutes it fills minute logs and, for short
 * intervals, 3- and 15-minute sums; at the end of each hour it fills the appliance's hourly usage.
 * Each touched log is stored once at the end. ProcessCombinedEntries fills hourly usage through
 * the parent module's combination. ReprocessModule replays stored rows through the base class's
 * row handler. Init sets the table name and root instance once.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWPowerModuleLog : PWModuleLog
    {
        public static bool BidirectionalLoggingEnabled { get; set; }
        /// <summary>
        /// Set once by Init and exposed through Root.
        /// </summary>
        internal static PWModuleLog _instance = null;
        /// <summary>
        /// Set by Init. The base GetTableName returns it, so it stays null until Init has run.
        /// </summary>
        internal static string _tablename;

        public static PWDataObject Root
        {
            get
            {
                return (_instance);
            }
        }

        public static bool ProcessRow(PWModule mod, Hashtable row)
        {
            try
            {
                int modid = (int)row["ModuleID"];
                // Rows of another module are rejected.
                if (modid != mod.Id)
                {
                    return (false);
                }
                List<LogEntry> lel = new List<LogEntry>(4);
                for (int i = 0; i < 4; i++)
                {
                    lel.Add(new PowerLogEntry(row, i));
                }
                // Success is reported only as a non-null result, which here is a new log object
                // for address 0.
                return (ProcessEntries(mod, lel, true,0) != null);
            }
            catch (Exception)
            {
            }
            return (false);
        }

        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> les, bool store, uint logaddress)
        {
            try
            {
                List<PWApplianceLog> applianceLogs = new List<PWApplianceLog>(4);
                List<PWMinuteLog> mins = new List<PWMinuteLog>(4);
                // The foreach casts every entry to PowerLogEntry. Any other type throws, which the
                // catch turns into a null result.
                foreach (PowerLogEntry le in les)
                {
                    if (le.valid)
                    {
                        DateTime logdate = le.logDate.ToLocalTime();
                        PWAppliance appliance = mod.Appliance;
                        // The module's current appliance is used unless there is none or the
                        // reading predates its link. In that case the first related appliance at
                        // that date is loaded. Readings with no such appliance, or from before its
                        // FirstSeenDate, are skipped.
                        if ((appliance == null) || (logdate < mod.ApplianceLinkDate))
                        {
                            List<int> applianceIds = mod.GetRelatedIds(typeof(PWAppliance), logdate);
                            if (applianceIds.Count == 0)
                            {
                                continue;
                            }
                            appliance = PWAppliance.GetFromHistory(applianceIds[0], logdate);
                            if ((appliance == null) || (appliance.Id == 0) || (appliance.FirstSeenDate > logdate))
                            {
                                continue;
                            }
                        }
                        // A production reading is used only for a producer appliance, and a
                        // consumption reading only for a consumer.
                        if (le.isProduction != appliance.IsProducer)
                        {
                            continue;
                        }
                        int modloginterval = mod.GetLogInterval();
                        if (modloginterval != 60)
                        {
                            PWMinuteLog current = PWMinuteLog.Get(mod.Id, logdate, modloginterval);
                            // The reading goes into the minute log at the reading's minute.
                            current.Set(logdate.Minute, le.usagekWh);
                            if (!mins.Contains(current))
                            {
                                mins.Add(current);
                            }
                            if (modloginterval < 15)
                            {
                                // Intervals under 15 minutes also fill 15-minute sums, and
                                // intervals under 3 also fill 3-minute sums. The walk starts at
                                // the latest multiple of the interval at or before the block start
                                // and runs to this minute. The result is sum/cnt × min(cnt,
                                // secmin). For example, interval 10, minute 20, secmin 15 gives
                                // beginmin 15, readings at 10 and 20, cnt 20, and stores sum ×
                                // 15/20.
                                foreach (int secmin in new int[] { 3, 15 })
                                {
                                    if (modloginterval < secmin)
                                    {
                                        int cnt = 0;
                                        double sumusage = 0;
                                        int beginmin = (logdate.Minute - (logdate.Minute % secmin));
                                        for (int i = (beginmin % modloginterval == 0 ? beginmin : beginmin - (beginmin % modloginterval)); i <= logdate.Minute; i += modloginterval)
                                        {
                                            cnt += modloginterval;
                                            sumusage += current.Get(i);
                                        }
                                        PWMinuteLog secminute = PWMinuteLog.Get(mod.Id, logdate, secmin);
                                        secminute.Set(beginmin, sumusage / cnt * Math.Min(cnt, secmin));
                                        if (!mins.Contains(secminute))
                                        {
                                            mins.Add(secminute);
                                        }
                                    }
                                }
                            }
                            // The last reading of the hour (for example, minute 45 with a
                            // 15-minute interval) stores the minute log. It then writes the log's
                            // total to Usage_<hour> if that column is absent or the new value is
                            // larger in magnitude.
                            if (logdate.Minute + modloginterval >= 60)
                            {
                                current.Store();
                                double hourUsage = current.TotalUsage;
                                PWApplianceLog applianceLog = PWApplianceLog.Get(logdate.Date, appliance.Id, 1);
                                string fieldname = String.Format("Usage_{0}", logdate.Hour);
                                if (!applianceLog.HasColumn(fieldname) || (Math.Abs(hourUsage) > Math.Abs((double)applianceLog[fieldname])))
                                {
                                    applianceLog.Set(fieldname, hourUsage);
                                }
                                if (!applianceLogs.Contains(applianceLog))
                                {
                                    applianceLogs.Add(applianceLog);
                                }
                            }
                        }
                        else
                        {
                            // With a 60-minute interval only readings at minute 0 count. They use
                            // the same larger-magnitude rule, and the appliance log is queued only
                            // when it changed.
                            if (logdate.Minute == 0)
                            {
                                PWApplianceLog applianceLog = PWApplianceLog.Get(logdate.Date, appliance.Id, 1);
                                string fieldname = String.Format("Usage_{0}", logdate.Hour);
                                if (!applianceLog.HasColumn(fieldname) || (Math.Abs(le.usagekWh) > Math.Abs((double)applianceLog[fieldname])))
                                {
                                    applianceLog.Set(fieldname, le.usagekWh);
                                    if (!applianceLogs.Contains(applianceLog))
                                    {
                                        applianceLogs.Add(applianceLog);
                                    }
                                }
                            }
                            
                        }
                    }
                }
                // Appliance logs are stored first, then minute logs, each once, whatever number of
                // readings touched it.
                foreach (PWApplianceLog applianceLog in applianceLogs)
                {
                    applianceLog.Store();
                }
                foreach (PWMinuteLog min in mins)
                {
                    min.Store();
                }
                // The returned object is built by the cache-backed constructor for logaddress;
                // without store the result is null.
                return (store) ? new PWPowerModuleLog(mod.Id, (int)logaddress) : null;
            }
            catch (Exception)
            {
            }
            return (null);
        }

        public static PWModuleLog ProcessCombinedEntries(PWModule mod, List<LogEntry> les, bool store, uint logaddress)
        {
            try
            {
                List<PWApplianceLog> applianceLogs = new List<PWApplianceLog>(4);
                foreach (PowerLogEntry le in les)
                {
                    if (le.valid)
                    {
                        DateTime logdate = le.logDate.ToLocalTime();
                        // Takes the appliance, link date and related ids from the parent module
                        // instead of this module.
                        PWAppliance appliance = mod.ParentModule.Appliance;
                        if ((appliance == null) || (logdate < mod.ParentModule.ApplianceLinkDate))
                        {
                            List<int> applianceIds = mod.ParentModule.GetRelatedIds(typeof(PWAppliance), logdate);
                            if (applianceIds.Count == 0)
                            {
                                continue;
                            }
                            appliance = PWAppliance.GetFromHistory(applianceIds[0], logdate);
                            if ((appliance == null) || (appliance.Id == 0) || (appliance.FirstSeenDate > logdate))
                            {
                                continue;
                            }
                        }
                        if (le.isProduction != appliance.IsProducer)
                        {
                            continue;
                        }
                        double combinedUsage;
                        // The parent combines this module's reading with its other ones. When it
                        // returns false the reading is skipped, and no minute logs are written on
                        // this path.
                        if (!mod.ParentModule.SetComboLogEntry(logdate, mod, le.usagekWh, out combinedUsage))
                        {
                            continue;
                        }
                        PWApplianceLog applianceLog = PWApplianceLog.Get(logdate.Date, appliance.Id, 1);
                        string fieldname = String.Format("Usage_{0}", logdate.Hour);
                        if (!applianceLog.HasColumn(fieldname) || (Math.Abs(combinedUsage) > Math.Abs((double)applianceLog[fieldname])))
                        {
                            applianceLog.Set(fieldname, combinedUsage);
                        }
                        if (!applianceLogs.Contains(applianceLog))
                        {
                            applianceLogs.Add(applianceLog);
                        }
                    }
                }
                foreach (PWApplianceLog applianceLog in applianceLogs)
                {
                    applianceLog.Store();
                }
                return (store) ? new PWPowerModuleLog(mod.Id, (int)logaddress) : null;
            }
            catch (Exception)
            {
            }
            return (null);
        }

        /// <summary>
        /// Always returns 0, whether rows were processed or not.
        /// </summary>
        public static int ReprocessModule(PWModule mod, DateTime fromdate)
        {
            if (mod == null)
            {
                return 0;
            }
            try
            {
                string tn=_tablename;
                // Selects every row after FirstSeenLogAddress. Each row goes through
                // LogRowReprocessingHandler, which resolves the module and its type per row.
                String sql = String.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogAddress]>{2} ORDER BY [LogAddress]", tn, mod.Id, mod.FirstSeenLogAddress, ToSQLDate(fromdate));
                ProcessRows(sql, new RowProcessingHandler(PWModuleLog.LogRowReprocessingHandler));
                // After replay, the appliance total is recalculated from the updated appliance
                // logs.
                if (mod.Appliance != null)
                {
                    PWApplianceLog.CalcApplianceTotal(mod.Appliance);
                }
                return 0;
            }
            catch
            {
            }
            return 0;
        }

        public PWPowerModuleLog()
            : base()
        {
        }

        public PWPowerModuleLog(int modid, int logaddress)
            : base(modid, logaddress)
        {
        }

        public override void Init()
        {
            // Later calls return at once, so the table name is fixed by the first call.
            if (_instance != null)
            {
                return;
            }
            _tablename = PWDataObject.GetTableName(GetType());
            _instance = new PWPowerModuleLog();
        }

        public override string TableName
        {
            get { return _tablename; }
            
        }
        public override List<LogEntry> LogData
        {
            get
            {
                // Builds new entries from Row on each read; changing them has no effect on the row
                // unless they are assigned back through the setter.
                List<LogEntry> log = new List<LogEntry>(4);
                for (int i = 0; i < 4; i++)
                {
                    PowerLogEntry ple = new PowerLogEntry(Row, i);
                    log.Add(ple);
                }
                return (log);
            }
            // Writes the entries into the four slots of the row. Valid readings above 0 and below
            // 0.001 kWh per hour of interval are raised to that floor. For example, a 15-minute
            // interval gives 0.00025. Zero readings and placeholder entries are written as they are.
            // Production entries are stored negative.
            set
            {
                int LogInterval = Module.GetLogInterval();
                double minimalUsage=Constant.MINIMAL_LOG_VALUE*((double)LogInterval/60);
                int cnt = value.Count;
                for (int i = 0; i < cnt; i++)
                {
                    PowerLogEntry ple=value[i] as PowerLogEntry;
                    // The absolute value is written back into the caller's entry objects, so after
                    // assignment their usagekWh is never negative.
                    double usage=Math.Abs(ple.usagekWh);
                    if( ple.valid && usage > 0 && usage< minimalUsage){
                        ple.usagekWh = minimalUsage;
                    }else{
                        ple.usagekWh = usage;
                    }

                    this["LogDate" + i] = ple.logDate;
                    this["UsagekWh" + i] = ple.isProduction ? -ple.usagekWh : ple.usagekWh;
                }
            }
        }

        public class PowerLogEntry : LogEntry
        {
            public double usagekWh;
            public bool isProduction;
            public int direction;

            public PowerLogEntry()
            {
            }

            public PowerLogEntry(Hashtable row, int ix):base(row,ix)
            {
                // A negative stored value marks production; the entry keeps its magnitude.
                double ukwh = (double)row["UsagekWh" + ix];
                if (ukwh < 0)
                {
                    isProduction = true;
                    usagekWh = -ukwh;
                }
                else
                {
                    usagekWh = ukwh;
                }
                // Replaces the date-based validity set by the base constructor. Only zero, or a
                // value at least MINIMAL_LOG_VALUE, counts as valid.
                valid = (usagekWh == 0) || (usagekWh >= Constant.MINIMAL_LOG_VALUE);
            }

            public override void SetNonexisting()
            {
                // Marks the slot as missing by setting it invalid with NULLDATE and a fixed tiny
                // usage.
                valid = false;
                logDate = Constant.NULLDATE;
                usagekWh = 0.000000002;
            }

            public override void SetIgnore()
            {
                // Leaves valid unchanged and writes VALNELIX_IGNOREDATE with a different tiny
                // usage than SetNonexisting.
                logDate = Constant.VALNELIX_IGNOREDATE;
                usagekWh = 0.000000001;
            }
        }
    }
}
