/*
 * Keeps usage values in hourly rows with one column per interval slot, in tables whose names carry
 * the interval in minutes. Instances come from the static Get cache, keyed by interval, by module
 * id or negated appliance id, and by hour; Get builds and loads each row. Set fills slots, and
 * Store works out TotalUsage and then inserts or updates. Static routines work on whole tables:
 * RecalculateTotals rewrites totals and then RecalculateHours copies hourly totals into appliance
 * logs, CheckForHoles and CorrectHoles fill slots marked empty, and GetData with
 * FormatDataPerInterval query per-slot sums and lay them out for display. Init must run first so
 * the table name and column names exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;
using System.Text;


namespace Valnelix.Dal
{
    public class PWMinuteLog : PWDataObject
    {
        /// <summary>
        /// Three-level cache: interval, then module id (negative for an appliance key), then hour.
        /// Once an instance is created it stays here, so repeated Get calls for the same key return
        /// the same object and share its pending updates.
        /// </summary>
        internal static Dictionary<int, Dictionary<int, Dictionary<DateTime, PWMinuteLog>>> _cache = new Dictionary<int, Dictionary<int, Dictionary<DateTime, PWMinuteLog>>>(10); // main cache
        /// <summary>
        /// Set by Init; once it is non-null, later Init calls return early.
        /// </summary>
        internal static PWMinuteLog _instance = null; // dummy root instance
        /// <summary>
        /// Base table name; each interval has its own table named base_interval.
        /// </summary>
        internal static string _tablename;
        /// <summary>
        /// Column names Usage_00..Usage_59 indexed by minute, filled by SetMinCols. Set and Get
        /// index it directly, so it must be filled before they run.
        /// </summary>
        private static string[] _mincols = new string[60];
        /// <summary>
        /// True when Load found no stored row; Store then inserts instead of updating, and clears
        /// the flag.
        /// </summary>
        private bool _newRow;

        /// <summary>
        /// Alter data table to use non-default intervals.
        /// Creates a new table with interval columns
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static bool AlterTable(int interval)
        {
            // Rejects intervals that don't divide 60. For 7 the integer 60/7 is 8 but the double
            // is about 8.57, so the result is false; for 15 both are 4. An interval of 0 throws at
            // the integer division.
            double d = 60 / (double)interval;
            if ((60 / interval) != d) return false;

            // The new table is named base_interval and carries the fixed columns; slot columns are
            // added one by one only if this create query succeeds.
            if (ForceQuery(string.Format("CREATE TABLE [{0}_{1}] ([ModuleID] INT DEFAULT 0, [ApplianceID] INT DEFAULT 0, [TariffType] INT DEFAULT 1,[TariffIndex] INT DEFAULT 1, [Interval] INT DEFAULT {1}, [LogDate] DATE DEFAULT {2}, [TotalUsage] DOUBLE DEFAULT 0,[ChangedDate] DATE DEFAULT {2})", _tablename, interval, ToSQLDate(Constant.NULLDATE))))
            {
                // With interval 15 this adds Usage_00, Usage_15, Usage_30 and Usage_45, each
                // defaulting to the empty-log marker.
                for (int i = 0; i < 60; i += interval)
                {
                    ForceQuery(string.Format("ALTER TABLE [{0}_{1}] ADD COLUMN [Usage_{2:00}] DOUBLE DEFAULT {3}", _tablename, interval, i, Constant.EMPTY_LOG_VALUE));
                }
            }
            return true;
        }

        /// <summary>
        /// Get or create MinuteLog object instance
        /// </summary>
        /// <param name="modid"></param>
        /// <param name="dt"> in local time </param>
        /// <returns></returns>
        public static PWMinuteLog Get(int modid, DateTime dt, int interval)
        {
            // The lock covers lookup, construction and the database load, so concurrent callers
            // never build two instances for one key.
            lock (_cache)
            {
                Dictionary<int, Dictionary<DateTime, PWMinuteLog>> dic;
                if (!_cache.TryGetValue(interval, out dic))
                {
                    dic = _cache[interval] = new Dictionary<int, Dictionary<DateTime, PWMinuteLog>>(10);
                }
                Dictionary<DateTime, PWMinuteLog> d;
                if (!dic.TryGetValue(modid, out d))
                {
                    d = dic[modid] = new Dictionary<DateTime, PWMinuteLog>(1000);
                }
                PWMinuteLog log;
                // Truncates to the hour so every minute of an hour maps to the same row: 14:37
                // becomes 14:00.
                dt = dt.Date.AddHours(dt.Hour);
                if (!d.TryGetValue(dt, out log))
                {
                    // The constructor sets Interval before Load, which needs it to pick the table
                    // name.
                    log = d[dt] = new PWMinuteLog(modid, dt, interval);
                    log.Load(modid, dt);
                }
                // Load may overwrite Interval from the stored row; a stored 0 is replaced by the
                // requested interval.
                if (log.Interval == 0) log.Interval = interval;
                return log;
            }
        }

        /// <summary>
        /// limit date to whole hour values allowed by interval
        /// </summary>
        /// <param name="date"> in local time </param>
        /// <param name="interval"></param>
        /// <returns> date </returns>
        public static DateTime MakeDate(DateTime date, int interval)
        {
            DateTime day = date.Date;
            // Floors the minute to a multiple of interval and drops the seconds: 14:37:20 with
            // interval 5 gives 14:35.
            date = day.AddHours(date.Hour).AddMinutes(date.Minute - date.Minute % interval);
            return date;
        }

        /// <summary>
        /// LogDate property
        /// </summary>
        public DateTime LogDate { get; protected set; }
        public int Hour { get; protected set; }
        /// <summary>
        /// Stays 0 for logs created with a negative id, which are keyed on the appliance instead.
        /// </summary>
        public int ModuleId { get; protected set; }
        public int ApplianceId { get; protected set; }

        public override void Init()
        {
            // Runs once; later calls on any instance return at once.
            if (_instance != null) return;

            _tablename = GetTableName(this.GetType());
            _instance = new PWMinuteLog();
            SetMinCols();
        }

        /// <summary>
        /// update internal ids
        /// </summary>
        /// <param name="row"></param>
        public void _init(Hashtable row)
        {
            if (row == null) return;
            // A missing key or a wrong type ends the copy silently and keeps the fields already
            // read.
            try
            {
                ModuleId = (int)row["ModuleID"];
                ApplianceId = (int)row["ApplianceID"];

                DateTime dt = ((DateTime)row["LogDate"]);
                this.Hour = dt.Hour;
                // LogDate keeps only the date and hour of the stored value.
                this.LogDate = dt.Date.AddHours(Hour);
                Interval = (int)row["Interval"];
                this.TotalUsage = (double)row["TotalUsage"];
            }
            catch (Exception) { }
        }

        /// <summary>
        /// TableName property
        /// </summary>
        public override string TableName
        {
            // Depends on Interval, so Interval must be set before Load or Store; a base name with
            // interval 5 gives base_5.
            get { return string.Format("{0}_{1}",_tablename,Interval); }
        }

        /// <summary>
        /// default ctor
        /// </summary>
        public PWMinuteLog() : base() { }

        /// <summary>
        /// initialize using input row
        /// </summary>
        /// <param name="row"></param>
        public PWMinuteLog(Hashtable row) : base(row) 
        {
            _init(row);
        }

        /// <summary>
        /// create new object
        /// </summary>
        /// <param name="modid"></param>
        /// <param name="date"> in local time </param>
        /// <param name="interval"></param>
        public PWMinuteLog(int modid, DateTime date, int interval)
        {
            // A negative modid stands for an appliance: -7 means appliance 7 with no module, and
            // ModuleID is not written.
            if (modid < 0)
            {
                ApplianceId = -modid;
            }
            else
            {
                Set("ModuleID", ModuleId = modid);
                // A module id is resolved to its appliance through PWModule.Get.
                ApplianceId = PWModule.Get(modid).ApplianceId;
            }
            // Appliance ids of 0 or below are written as 0.
            Set("ApplianceID", ApplianceId > 0 ? ApplianceId : 0);
            Hour = date.Hour;
            Set("LogDate", LogDate = date.Date.AddHours(Hour));
            Set("Interval", Interval = interval);
        }

        /// <summary>
        /// load row data from database
        /// </summary>
        /// <param name="row"></param>
        public Hashtable Load(int modid, DateTime date)
        {
            // The row key is the start of the hour, in the date's own time.
            string sdatetime = ToSQLDateTime(date.Date.AddHours(date.Hour));
            if (modid < 0)
            {
                // Appliance-keyed rows match on ApplianceID and module-keyed rows on ModuleID.
                data = FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ApplianceID]={1} AND [LogDate]={2}", TableName, -modid, sdatetime));
            } else {
                data = FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}", TableName, modid, sdatetime));
            }
            _newRow = (data == null);
            if (_newRow)
            {
                data = new Hashtable();
            }
            else
            {
                _init(data);
            }
            // Resets pending updates so that Store writes only the Set calls made after this.
            updatedData = new Hashtable();
            return data;
        }

        static public void SetMinCols()
        {
            // Fills the names once; a non-null first entry means they are already filled.
            if (_mincols[0] == null)
            {
                for (int i = 0; i < 60; i++)
                    _mincols[i] = string.Format(@"Usage_{0:00}", i);
            }
        }
        /// <summary>
        /// set usage
        /// </summary>
        /// <param name="minute"></param>
        /// <param name="usage"></param>
        public bool Set(int minute, double usage)
        {
            // Only slot minutes are accepted: with Interval 15, minute 20 returns false and
            // nothing is written. A minute outside 0..59 throws on the array index.
            if (minute % Interval != 0) return false;
            Set(_mincols[minute], usage);
            return true;
        }

        /// <summary>
        /// get usage
        /// </summary>
        /// <param name="minute"></param>
        /// <returns></returns>
        public double Get(int minute)
        {
            // A minute that is not a slot returns the unexisting marker rather than a value.
            if (minute % Interval != 0) return Constant.UNEXISTING_LOG_VALUE;
            string col = _mincols[minute];

            // A slot column absent from the row data reads as 0.
            if (!data.ContainsKey(col))
                return 0;

            return (double)data[col];
        }

        public int Interval { get; set; }

        public double TotalUsage { get; private set; }

        public bool Store()
        {
            // An existing row with no pending changes has nothing to write. New rows always go on
            // to the insert.
            if (!HasPendingUpdate && !_newRow) return true;
            if (Interval == 0) throw new PWException("Interval is not set");

            // TotalUsage is the sum of the slot columns present in data; with Interval 15 these
            // are Usage_00, _15, _30 and _45.
            double tu = 0;
            for (int i = 0; i < 60; i += Interval)
            {
                string col=string.Format(@"Usage_{0:00}", i);
                if (data.ContainsKey(col))
                    tu += (double)data[col];
            }
            TotalUsage = tu;

            // The appliance is read here, but its tariff feeds the row only when ApplianceId is
            // positive; otherwise both tariff columns get 1.
            PWAppliance appl = PWAppliance.Get(ApplianceId);

            Set("ModuleID", ModuleId);
            Set("ApplianceID", ApplianceId > 0 ? ApplianceId : 0);
            Set("TariffType", ApplianceId > 0 ? appl.TariffType : 1);
            // TariffIndex keeps only the low 8 bits of TariffType when bit 4096 is clear, and the
            // whole value when that bit is set.
            Set("TariffIndex", ApplianceId > 0 ? ((appl.TariffType & 4096) == 0 ? appl.TariffType & 255 : appl.TariffType) : 1);
            Set("Interval", Interval);
            Set("LogDate", LogDate);
            Set("TotalUsage", tu);
            // All key and total columns are set again on every store, so an insert carries the
            // full row.
            Set("ChangedDate", DateTime.Now);

            string qry;
            if (_newRow)
            {
                qry = BuildInsert(TableName, updatedData);
                // _newRow is cleared before the query runs, so a later Store updates the row.
                _newRow = false;
            }
            else
            {
                // Module-keyed rows update by ModuleID; appliance-keyed rows, where ModuleId is 0,
                // update by ApplianceID.
                if (ModuleId > 0)
                {
                    qry = BuildUpdate(TableName, updatedData, string.Format("[ModuleID]={0} AND [LogDate]={1}", ModuleId, ToSQLDateTime(LogDate)));
                }
                else
                {
                    qry = BuildUpdate(TableName, updatedData, string.Format("[ApplianceID]={0} AND [LogDate]={1}", ApplianceId, ToSQLDateTime(LogDate)));
                }
            }
            ExecuteQuery(qry);
            return true;
        }

        public static int RecalculateTotals(DateTime changedDate)
        {
            // Only these four interval tables are recalculated.
            int[] ilist = new int[] { 1, 3, 5, 15 };
            string set = "", qry;
            int updateqty = 0;

            foreach (int interval in ilist)
            {
                // Advances the shared progress step once per interval.
                PWValnelix._busyCallback(PWValnelix._step++, null);
                // create totals
                StringBuilder sb = new StringBuilder(200);
                for (int i = 0; i < 60; i += interval)
                {
                    //column name formatted to keep all strings 2 digits
                    sb.AppendFormat(@"+[usage_{0:00}]", i);
                }
                // Drops the leading '+'. For interval 15 this gives
                // [usage_00]+[usage_15]+[usage_30]+[usage_45].
                set = sb.ToString().Substring(1);

                // RECALULATE LogTotal
                qry = string.Format(@"UPDATE Minute_Log_{0} set [ChangedDate]={3}, [TotalUsage]=({1}) WHERE [ChangedDate]>={2}", interval, set, ToSQLDateTime(changedDate), SQLNow);
                // Each updated row also gets ChangedDate set to the database's now, so it still
                // matches the changedDate filter that RecalculateHours applies next. The count
                // adds up the rows updated across all four tables.
                updateqty += ExecuteQuery(qry);
            }
            // Hourly appliance logs are refreshed only when some row changed, and without hole
            // correction.
            if (updateqty > 0)
                RecalculateHours(changedDate, false);

            return updateqty;
        }

        // for interval = 1,3,5 or 15 MINUTES. DO NOT support for interval = 2, 30 base is 60 / interval

        /// <summary>
        /// transfer changed minute totals into the hourly appliance logs
        /// </summary>
        /// <param name="changedDate"></param>
        /// <returns> affected rows </returns>
        public static int RecalculateHours(DateTime changedDate, bool checkholes)
        {
            // Selects the minute rows changed at or after changedDate.
            string whr = string.Format(@"[ChangedDate]>={0}", ToSQLDateTime(changedDate));
            List<PWApplianceLog> list = new List<PWApplianceLog>();
            
            // Per appliance, the hours already copied. The map is shared by all intervals, so the
            // first table (1, then 3, 5, 15) holding a row for an appliance and hour supplies its
            // value, and later tables are ignored for that hour.
            Dictionary<int, List<DateTime>> dic = new Dictionary<int,List<DateTime>>();

            int upheadcount = 0;

            foreach (int interval in new int[] { 1, 3, 5, 15 })
            {
                // Any failure, such as a missing table, abandons the rest of that interval and
                // moves on to the next one.
                try
                {
                    string TableName = string.Format("{0}_{1}", _tablename, interval);
                    // Rows are ordered by ApplianceID then LogDate, so rows of one appliance
                    // arrive together; that is why the hour list is looked up only when the
                    // appliance changes.
                    string qry = BuildQuery(TableName, @"[ApplianceID],[LogDate],[TotalUsage]", whr, @"[ApplianceID],[LogDate]", 0);
                    List<Hashtable> lst = FetchList(qry);
                    int currentapplid = -1;
                    List<DateTime> dts = new List<DateTime>();
                    foreach (Hashtable row in lst)
                    {
                        // Progress callback every 4000 rows.
                        if ((upheadcount++ % 4000) == 0) PWValnelix._busyCallback(PWValnelix._step++, null);

                        var applid = (int)row["ApplianceID"];
                        if (currentapplid != applid)
                        {
                            if (!dic.TryGetValue(applid, out dts))
                            {
                                dic[applid] = dts = new List<DateTime>();
                            }
                            currentapplid = applid;
                        }                        
                        var date = (DateTime)row["LogDate"];
                        if (!dts.Contains(date))
                        {
                            dts.Add(date);

                            // Gets the appliance log for the row's date.
                            PWApplianceLog log = PWApplianceLog.Get(date.Date, applid, 1);
                            // Hole correction may rewrite this minute row, but the total used
                            // below is the one already fetched.
                            if (checkholes) CorrectHoles(applid, date, interval);

                            var totu = (double)row["TotalUsage"];

                            // The hour's minute total goes into the appliance log column named by
                            // the unpadded hour, e.g. Usage_7.
                            log.Set(string.Format("Usage_{0}",date.Hour), totu);

                            // Each appliance log is listed once, however many hours it receives.
                            if (!list.Contains(log))
                            {
                                list.Add(log);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            // storing PWApplianceLogs: required by: Appliances and Energy Uasge grids in update new programs
            foreach (PWApplianceLog log in list)
            {
                // Progress callback every 100 stores, continuing the same counter.
                if ((upheadcount++ % 100) == 0) PWValnelix._busyCallback(PWValnelix._step++, null);
                log.Store();
            }

            // Returns the number of distinct appliance logs stored, not the number of minute rows
            // read.
            return list.Count;
        }

        /// <summary>
        /// when this fuction is called, the appliance 1-minute data grid contains the latest data for 1-minute values
        /// this function calculates 5,15 minutes from the current values in place and stores the results (do not pass interval<5)
        /// DO NOT USE FOR Appliance data
        /// </summary>
        /// <param name="minute"></param>
        public List<PWMinuteLog> AcumulatePeriod(int minute)
        {
            double u;
            // periods must be from smaller to greater to assure messages are not overwritten
            List<PWMinuteLog> list = new List<PWMinuteLog>(4);
            PWMinuteLog curr;
            
            foreach(int period in new int[]{5,15})
            {
                // Only periods longer than this log's interval are built.
                if (period <= Interval) continue;
                // p2 is the offset of the last slot inside a period.
                int p2 = period - Interval;

                // need to store at last period mark
                if (minute % period != p2) continue;
                // Acts only at the last slot of a period. With Interval 1 and period 5, minute 9
                // gives 9 % 5 = 4 = p2, so minutes 5..9 are summed and stored at minute 5 of the
                // 5-minute log; for period 15, minute 14 sums minutes 0..14 into minute 0.
                u = 0;
                for (int minu = minute - p2; minu<=minute; minu+=Interval)
                {
                    u += Get(minu);
                }
                // The period log is fetched through the cache by this log's ModuleId and hour. It
                // is changed here but not stored, so callers store the returned logs.
                curr = PWMinuteLog.Get(ModuleId, LogDate, period);
                curr.Set(minute - p2, u);
                list.Add(curr);
            }
            return list;
        }

        /// <summary>
        /// Get totals for each appliance/hour
        /// </summary>
        /// <param name="appls"></param>
        /// <param name="startdate"></param>
        /// <param name="enddate"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static List<System.Collections.Hashtable> GetData(IList<PWAppliance> appls, DateTime startdate, DateTime enddate, int tarifftype, int interval)
        {
            // Defaults to day-aligned date filtering.
            return GetData(appls, startdate, enddate, tarifftype, interval, true);
        }
        public static List<System.Collections.Hashtable> GetData(IList<PWAppliance> appls, DateTime startdate, DateTime enddate, int tarifftype, int interval, bool allign)
        {
            List<System.Collections.Hashtable> lst = new List<System.Collections.Hashtable>(0);
            // Returns an empty result for no appliances or for a start after the end.
            if (appls == null || appls.Count == 0 || startdate.CompareTo(enddate) > 0) return lst;

            StringBuilder sb = new StringBuilder(appls.Count * 2);
            if (appls.Count == 1)
            {
                // A single appliance is queried as it is, without the filtering below.
                sb.Append(appls[0].Id);
            }
            else
            {
                bool skp = true;
                bool nopw = true;

                foreach (PWAppliance appl in appls)
                {
                    // skp stays true only if every appliance is SkipInTotals, and nopw only if
                    // every one is pwcentral; the scan stops once both are false.
                    if (skp && !appl.SkipInTotals) skp = false;
                    if (nopw && appl.Type != "pwcentral") nopw = false;
                    if (!skp && !nopw) break;
                }

                foreach (PWAppliance appl in appls)
                {
                    // pwcentral and SkipInTotals appliances are dropped unless the whole list is
                    // of that kind: for a pwcentral A, a plain B and a skipped C, only B is kept.
                    if (!nopw && appl.Type == "pwcentral") continue;
                    if (!skp && appl.SkipInTotals) continue;
                    sb.Append(',').Append(appl.Id);
                }

                // Removes the leading comma; when nothing was appended, the result is empty.
                if (sb.Length > 1) sb.Remove(0, 1);
                else return lst;
            }

            // allign chooses between the date-only and the date-time form of the range filter on
            // LogDate. A positive tarifftype also filters on TariffType.
            string whr = string.Format("{0} AND [ApplianceID] IN ({1})", allign ? SQLBetweenDates("LogDate", startdate, enddate) : SQLBetweenDateTimes("LogDate", startdate, enddate), sb.ToString());
            if (tarifftype > 0)
            {
                whr += string.Format(" AND [TariffType]={0}", tarifftype);
            }
            sb = new StringBuilder(240);
            {
                string MIN_DBL = (1e-07).ToString(NFI);
                const string QRY_COLS = "SELECT [LogDate] AS ld, [TariffIndex] AS ti, SUM([TotalUsage]) AS u,SUM([TotalUsage]) AS p {0} FROM [{1}_{2}] WHERE {3} GROUP BY [LogDate],[TariffIndex] ORDER BY [LogDate], [TariffIndex]";

                // For each slot, mu sums the non-negative values and mp the negative ones; a row
                // whose value has the other sign adds the empty-log marker instead. Aliases carry
                // the unpadded minute, as in mu0 or mp15.
                for (int i = 0; i < 60; i += interval)
                {
                    string colj = string.Format(@"[Usage_{0:00}]", i);
                    sb.Append(',').AppendFormat(@"SUM(IIF({0}>=0,{0},{1})) AS mu", colj, Constant.EMPTY_LOG_VALUE).Append(i);
                    sb.Append(',').AppendFormat(@"SUM(IIF({0}<0,{0},{1})) AS mp", colj, Constant.EMPTY_LOG_VALUE).Append(i); 
                    // effectivelly strip out a production that cannot be used as Capacity value
                }
                string cols = sb.ToString();

                // Rows are grouped per hour and TariffIndex and ordered by them;
                // FormatDataPerInterval reads them in this order when it fills gaps.
                return FetchList(string.Format(QRY_COLS, cols, _tablename, interval, whr, MIN_DBL));
            }
        }

        static public PWFormattedLogDataList FormatDataPerInterval(List<Hashtable> list, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval, bool allign)
        {
            PWFormattedLogDataList fdl = new PWFormattedLogDataList(PWEnum.LogPeriodType.Hour, dtype, list.Count);
            ((PWFormattedDataList)fdl).viewtype = vtype;
            // Sub-hour slot values get the kW unit and a factor of 60/interval, which is 4 for
            // 15-minute slots.
            if (interval < 60)
            {
                fdl.unit = "{kW}";
                fdl.factor= 60.0/interval;
            }
            try
            {
                DateTime start = DateTime.MaxValue;
                var sloghours = new Dictionary<PWEnum.LogDataType, DateTime>(); // to insert missing hours if any

                List<PWEnum.LogDataType> types = new List<PWEnum.LogDataType>(5);

                // First pass: collects each TariffIndex seen and the earliest date, truncated to
                // its day when allign is set and to its hour otherwise.
                foreach (var row in list)
                {
                    PWEnum.LogDataType tidx = (PWEnum.LogDataType)(int)row["ti"];
                    if (!types.Contains(tidx)) types.Add(tidx);

                    var currdate = (DateTime)row["ld"];
                    if (currdate < start) start = allign ? currdate.Date : currdate.Date.AddHours(currdate.Hour);
                }

                // Gap filling for every tariff starts from that earliest mark.
                foreach (var ti in types)
                {
                    sloghours[ti] = start;
                }

                DateTime limit = DateTime.Now.AddMinutes(-interval);

                foreach (Hashtable tab in list)
                {
                    DateTime currdate = (DateTime)tab["ld"];
                    PWEnum.LogDataType tariffIdx = (PWEnum.LogDataType)(int)tab["ti"];
                    // fill out hours that may be missing from the database (all 0 usage)
                    DateTime slog = sloghours[tariffIdx];
                    // Adds NONE_LOG_VALUE entries for each slot of every hour from the tariff's
                    // mark up to, but not including, the row's hour.
                    for (; slog < currdate; slog = slog.AddHours(1))
                    {
                        for (int j = 0; j < 60; j += interval)
                        {
                            PWFormattedLogData l = new PWFormattedLogData(tariffIdx, Constant.NONE_LOG_VALUE);
                            l.date = slog.AddMinutes(j);
                            l.index = j;
                            PWApplianceLog.AddToList(fdl, l);
                        }
                    }

                    //set all the bins

                    PWEnum.LogDataType tariffType = tariffIdx & PWEnum.LogDataType.ValuesMask;
                    // The consumption tariff uses the index masked by ValuesMask; the production
                    // tariff uses the index with ForceProduction set.
                    PWTariff tariff = PWTariff.GetByDate(currdate, tariffType);
                    PWTariff productionTariff = PWTariff.GetByDate(currdate, tariffIdx | PWEnum.LogDataType.ForceProduction);

                    Boolean isoffpeak;
                    // Off-peak applies only when the tariff has a last peak hour of 0 or more and
                    // the date is a peak date, and then only to hours outside
                    // FirstPeakHour..LastPeakHour. With 7..22, hour 23 is off-peak and hour 22 is
                    // not.
                    if( tariff.LastPeakHour >= 0 && tariff.IsPeakDate(currdate))
					{
					    isoffpeak = currdate.Hour < tariff.FirstPeakHour || currdate.Hour > tariff.LastPeakHour;
					}
					else
					{
					    isoffpeak = false;
					}

                    for (int j = 0; j < 60; j += interval)
                    {
                        PWFormattedLogData l = new PWFormattedLogData(tariffIdx);
                        l.date = currdate.AddMinutes(j);
                        // Slots dated at or after one interval before now are left out.
                        if (l.date >= limit) continue;
                        l.index = j;

                        double usage = (double)tab["mu" + j.ToString()];
                        double pro = (double)tab["mp" + j.ToString()];
                        // cons is usage minus the production sum when both exceed the empty-log
                        // marker, usage alone when only usage does, and the negated production sum
                        // otherwise.
                        double cons = usage > Constant.EMPTY_LOG_VALUE ? pro > Constant.EMPTY_LOG_VALUE ? usage - pro : usage : -pro;

                        // Off-peak rows pass the value in the second amount argument of AddToData,
                        // and other rows in the first.
                        if (isoffpeak)
                        {
                            PWApplianceLog.AddToData(fdl, tariff, productionTariff, l, 0, cons);
                        }
                        else
                        {
                            PWApplianceLog.AddToData(fdl, tariff, productionTariff, l, cons, 0);
                        }

                        PWApplianceLog.AddToList(fdl, l);
                    }
                    // Stores the mark reached by the filling loop for this tariff.
                    sloghours[tariffIdx] = slog;
                }
                // fill out empty records at the end of the period
                DateTime end;
                // Trailing filler is added only for ElectricityUsage. It runs from one interval
                // after that tariff's mark to the end of its day (when allign is set) or of its
                // hour, plus one minute.
                if (sloghours.TryGetValue(PWEnum.LogDataType.ElectricityUsage, out end))
                {
                    DateTime stop = allign ? end.Date.AddDays(1).AddMinutes(1) : end.AddHours(1).AddMinutes(1);
                    for (DateTime d = end.AddMinutes(interval); d < stop; d = d.AddMinutes(interval))
                    {
                        PWFormattedLogData l = new PWFormattedLogData(PWEnum.LogDataType.ElectricityUsage, Constant.NONE_LOG_VALUE);
                        l.date = d;
                        l.index = d.Minute;
                        PWApplianceLog.AddToList(fdl, l);
                    }
                }
            }
            catch(Exception) {}
            // Any exception ends the work silently, and the list built so far is returned.
            return fdl;
        }

        static public DateTime SetData(PWAppliance appl, DateTime logdate, List<double> values, int interval)
        {
            List<PWMinuteLog> list = new List<PWMinuteLog>();
            foreach (var l in values)
            {
                double usage = (double)l;
                // The negated appliance id selects the appliance-keyed log for the hour of
                // logdate, so a run of values can span several hourly rows.
                PWMinuteLog seld = PWMinuteLog.Get(-appl.Id, logdate, interval);
                // If the minute of logdate is not a slot of interval, Set drops the value.
                seld.Set(logdate.Minute, usage);
                if (!list.Contains(seld)) list.Add(seld);
                // With interval 15 and three values from 10:30, slots 10:30 and 10:45 go to the
                // 10:00 row and 11:00 goes to the 11:00 row; 11:15 is returned.
                logdate = logdate.AddMinutes(interval);
            }
            // Each row touched is stored once, after all values are set.
            foreach (PWMinuteLog l in list)
            {
                l.Store();
            }
            return logdate;
        }

        static public int CheckForHoles()
        {
            // for 1/2/3/5/15
            int rows = 0;
            // Checks these five interval tables and adds up the rows found.
            int[] is_ = new int[] { 1, 2, 3, 5, 15 };
            foreach (var interval in is_)
            {
                rows += CheckForHoles(interval);
            }
            return rows;
        }


        static public int CheckForHoles(int interval)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Adds an OR test for each slot after the first, since Usage_00 is already tested in
            // the query text.
            for (int i = interval; i < 60; i += interval)
            {
                string cn = string.Format(@"[Usage_{0:00}]", i);
                sb.Append(string.Format(@" OR {0} = {1}", cn, Constant.EMPTY_LOG_VALUE));
            }
            // Selects rows with a positive ApplianceID where at least one slot holds the empty-log
            // marker.
            const string SQLQRY = "SELECT [ApplianceID] AS id, [LogDate] AS ld FROM [{0}_{1}] WHERE [ApplianceID]>0 AND ( [Usage_00]={2} {3} )";
            string qry = string.Format(SQLQRY, _tablename, interval, Constant.EMPTY_LOG_VALUE, sb.ToString());
            List<Hashtable> lst = FetchList(qry);

            if (lst.Count > 0)
            {
                foreach(var row in lst)
                {
                    int applid=(int)row["id"];
                    if(applid>0)
                    {
                        var ld = (DateTime)row["ld"];
                        CorrectHoles(applid, ld,interval);
                    }
                }
            }
            // Returns the number of rows found, whether or not each could be corrected.
            return lst.Count;
        }

        static public int CorrectHoles(int applid, DateTime logdate, int interval)
        {
            try
            {
                // Holds minute values at index 60+minute: 60..119 for this hour, 60-interval for
                // the previous hour's last slot and 120 for the next hour's first, so every
                // neighbour of a slot has an index.
                double[] prevvalues = new double[2 * 60 + 1];
                PWMinuteLog seld = PWMinuteLog.Get(-applid, logdate, interval);
                PWMinuteLog prevld = null;
                PWMinuteLog nextld = null;
                // There is nothing to correct when no row is stored for this hour.
                if(seld._newRow)
                {
                    return 0;
                }

                int correcteds = 0;
                List<int> minutes = new List<int>();
                for (int i = 0; i<60; i+=interval)
                {
                    double usage = (double)seld.Get(i);

                    // A hole is a slot exactly equal to the empty-log marker.
                    if (usage == Constant.EMPTY_LOG_VALUE)
                    {
                        minutes.Add(i);
                    }
                    prevvalues[60 + i] = usage;
                }

                if (minutes.Count > 0)
                {
                    // The neighbouring hours are loaded only when a hole sits in the first or last
                    // slot; a missing neighbour row counts as empty.
                    if (minutes.Contains(0))
                    {
                        prevld = PWMinuteLog.Get(-applid, logdate.AddHours(-1), interval);
                        prevvalues[60 - interval] = prevld._newRow ? Constant.EMPTY_LOG_VALUE : (double)prevld.Get(60 - interval);
                    }
                    if (minutes.Contains(60 - interval))
                    {
                        nextld = PWMinuteLog.Get(-applid, logdate.AddHours(1), interval);
                        prevvalues[120] = nextld._newRow ? Constant.EMPTY_LOG_VALUE : (double)nextld.Get(0);
                    }

                    foreach (int min in minutes)
                    {
                        // Neighbours are read from the values taken at the start; corrections are
                        // not written back to the array, so each hole is judged against the
                        // original neighbours.
                        double prev = prevvalues[60 + min - interval];
                        double curr = prevvalues[60 + min];
                        double next = prevvalues[60 + min + interval];
                        // A hole is left as it is when either neighbour is itself empty.
                        if (next == Constant.EMPTY_LOG_VALUE || prev == Constant.EMPTY_LOG_VALUE) continue;

                        // The neighbour with the larger magnitude is split in half between its own
                        // slot and the hole. With interval 15, Usage_00 = 4, Usage_15 empty and
                        // Usage_30 = 1, both Usage_00 and Usage_15 become 2. Equal magnitudes
                        // leave the hole.
                        switch (Math.Sign(Math.Abs(next) - Math.Abs(prev)))
                        {
                            case -1: // prev is greater than next
                                seld.Set(min, prev / 2.0);
                                // For the first slot, the previous neighbour lives in the previous
                                // hour's row.
                                if (min == 0) prevld.Set(60 - interval, prev / 2.0);
                                else seld.Set(min - interval, prev / 2.0);
                                correcteds++;
                                break;
                            case 1:// next is greater than prev
                                seld.Set(min, next / 2.0);
                                // For the last slot, the next neighbour lives in the next hour's
                                // row.
                                if (min == 60 - interval) nextld.Set(0, next / 2.0);
                                else seld.Set(min + interval, next / 2.0);
                                correcteds++;
                                break;
                            case 0:// both are equal: do nothing
                                break;
                        }
                    }
                    // Rows are written only when something was corrected; neighbour rows loaded
                    // above are stored as well.
                    if (correcteds > 0)
                    {
                        seld.Store();
                        if (prevld != null) prevld.Store();
                        if (nextld != null) nextld.Store();
                    }
                }

                return correcteds;
            }
            catch(Exception) {}
            // An exception ends the correction and reports 0, even if some rows were already
            // stored.
            return 0;
        }

    }
}
