/*
 * Records temperature and humidity readings per module in a main log table and in a companion
 * table whose name ends in "_tmp", and turns stored readings into gap-filled series for display.
 * Incoming samples go through GetFromHour or GetFromInterval. These keep each module's last logged
 * time in a shared, locked dictionary and return a new row object only when the sample is later
 * than that time. Store then writes the row and, from time to time, purges older tmp rows. GetData
 * averages readings into time buckets from both tables and merges them, and FormatData pads
 * missing buckets and totals min, max and average figures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;
using System.Text;

namespace Valnelix.Dal {
	public class PWSenseLog: PWDataObject 
	{
        /// <summary>
        /// Created once by Init and returned by Root.
        /// </summary>
        internal static PWSenseLog _instance;
		internal static string _tablename;
        /// <summary>
        /// Name of the companion table: the main table name with "_tmp" added.
        /// </summary>
        internal static string _tmptablename;

        /// <summary>
        /// Latest accepted log time per module. It is filled lazily from the table's MAX(LogDate)
        /// and moved forward whenever a sample is accepted. GetFromHour and GetFromInterval share
        /// it and lock on the dictionary itself.
        /// </summary>
        private static Dictionary<PWModule, DateTime> _sensloglastdate = new Dictionary<PWModule, DateTime>();
        /// <summary>
        /// Static, so it holds whatever the most recent FormatData call read from the
        /// "UseFahrenheit" flag; AddToList reads it.
        /// </summary>
        internal static bool UseFahrenheit;

		public override void Init() {
			// Only the first call sets the table names and instance; later calls change nothing.
			if (_instance!=null) return;
			_tablename = PWDataObject.GetTableName(GetType());
            _tmptablename = _tablename + "_tmp";
			_instance = new PWSenseLog();
		}

		public override string TableName {
			get { return _tablename; }
		}

		/// <summary>
		/// Returns the fixed name whatever the argument; it does not read _tablename.
		/// </summary>
		public static string GetTableName(bool isproducing)
		{
			return "Sense_Log";
		}
		public static PWSenseLog Root {
			get{return _instance;}
		}

		public static void ClearCache() {}

		public int moduleId;
		public int RoomId;
		public DateTime LogDate;
        public double Temperature;
        public double Humidity;
 
        /// <summary>
        /// True while this row does not exist in the table yet, so Store issues an INSERT instead
        /// of an UPDATE.
        /// </summary>
        public bool _newRow;
        private PWModule _module;

        /// <summary>
        /// Moves every main-table row of the module inside the date range to the given room; the
        /// tmp table is left as it is.
        /// </summary>
        public static void AssignData(PWModule mod, PWRoom room, DateTime startdate, DateTime enddate)
        {
            string query = "UPDATE [{0}] SET [RoomID]={1} WHERE [ModuleID]={2} AND {3}";
            query = string.Format(query,
                _tablename,
                room.Id,
                mod.Id,
                PWDBObject.SQLBetweenDateTimes("LogDate", startdate, enddate));
            PWDBObject.ExecuteQuery(query);
        }

		/// <summary>
		/// Copies the columns into the fields in order. If a cast fails or a column is missing, the
		/// exception is swallowed, so fields copied before the failure keep their new values and
		/// the rest keep their old ones.
		/// </summary>
		public void _init(Hashtable row) {
			if (row!=null) {
                try
                {
                    moduleId    = (int)   row["ModuleID"];
                    LogDate     = (DateTime)row["LogDate"];
                    Temperature = (double)row["Temperature"];
                    Humidity    = (double)row["Humidity"];
                    RoomId = (int)row["RoomID"];
                }
                catch (Exception)
                {
                }
			}
		}

		public PWSenseLog() { }

		public PWSenseLog(Hashtable row):base(row) {_init(row);}

        /// <summary>
        /// Accepts a sample only when its hour is later than the hour of the last logged time.
        /// Example: with the last time at 10:45, a sample at 10:59 truncates to 10:00, which is not
        /// later, so the result is null. A sample at 11:02 truncates to 11:00, is accepted, and the
        /// cache stores 11:02 untruncated. The returned row is not written yet; the caller must
        /// Store it.
        /// </summary>
        public static PWSenseLog GetFromHour(PWModule mod, DateTime date, double temperature, double humidity)
        {
            lock (_sensloglastdate)
            {
                DateTime lastdate;
                if (!_sensloglastdate.TryGetValue(mod, out lastdate))
                {
                    // get last date from database
                    string sql = (PWDBObject.IsSqlite ? "TYPES DATETIME;" : "") + "SELECT MAX([LogDate]) AS ld FROM [{0}] WHERE [ModuleId]={1}";
                    Hashtable row = PWDBObject.FetchRow(string.Format(sql,_tablename,mod.Id));
                    // When FetchRow returns null, the sample's own date seeds the cache, so this
                    // first call returns null because its hour is not later than itself.
                    lastdate = _sensloglastdate[mod] = row != null ? (DateTime)row["ld"] : date;
                }
                // Strips the ticks below a whole hour, e.g. 10:45:30 becomes 10:00:00.
                lastdate = lastdate.AddTicks(-(lastdate.Ticks % TimeSpan.TicksPerHour));
                if (date.AddTicks(-(date.Ticks % TimeSpan.TicksPerHour)) > lastdate)
                {
                    _sensloglastdate[mod] = date;
                    return new PWSenseLog(mod, date, temperature, humidity, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// An interval of 60 uses the hourly rule. Any other interval value is not used further: a
        /// sample is accepted whenever its exact time is strictly later than the cached one.
        /// </summary>
        public static PWSenseLog GetFromInterval(PWModule mod, DateTime date, double temperature, double humidity)
        {
            int interval = mod.GetLogInterval();
            if (interval == 60)
            {
                return GetFromHour(mod, date, temperature, humidity);
            }

            lock (_sensloglastdate)
            {
                DateTime lastdate;
                if (!_sensloglastdate.TryGetValue(mod, out lastdate))
                {
                    // get last date from database
                    string sql = (PWDBObject.IsSqlite ? "TYPES DATETIME;" : "") + "SELECT MAX([LogDate]) AS ld FROM [{0}] WHERE [ModuleId]={1}";
                    Hashtable row = PWDBObject.FetchRow(string.Format(sql, _tablename, mod.Id));
                    lastdate = _sensloglastdate[mod] = row != null ? (DateTime)row["ld"] : date;
                }
                if (date > lastdate)
                {
                    _sensloglastdate[mod] = date;
                    return new PWSenseLog(mod, date, temperature, humidity, true);
                }
                else
                {
                    return null;
                }
            }
        }

		/// <summary>
		/// Loads the main-table row with this module and this exact LogDate, if there is one, and
		/// then fills in the room.
		/// </summary>
		public PWSenseLog(PWModule mod, DateTime date) {
			_module = mod;
			moduleId = mod.Id;
			LogDate = date;
			Load(mod.Id, date);

            SetRoom(mod, date);
		}


        /// <summary>
        /// Does not query the database: LoadTemp marks the row as new, so a later Store inserts it.
        /// </summary>
        public PWSenseLog(PWModule mod, DateTime date, double temperature, double humidity, bool tmp)
        {
			_module = mod;
			moduleId = mod.Id;
			LogDate = date;
			LoadTemp(mod.Id, date);

            Temperature = temperature;
            Humidity    = humidity;

            SetRoom(mod, date);
		}

        /// <summary>
        /// A positive RoomId is kept. Otherwise a date on or after the module's RoomLinkDate takes
        /// the module's current room, and an earlier date takes the first room related to the
        /// module at that date, or 0 when there is none.
        /// </summary>
        public void SetRoom(PWModule mod, DateTime date)
        {
            if (RoomId > 0) return;

            // determine roomId by module
            if (date >= mod.RoomLinkDate)
            {
                RoomId = mod.RoomId;
                return;
            }

            List<int> rooms = mod.GetRelatedIds(typeof(PWRoom), date);
            RoomId = rooms.Count > 0 ? rooms[0] : 0;
        }

		public PWModule Module {
			get{
				// Fetches the module again when none is cached or the cached one no longer matches
				// moduleId, for example after _init has changed moduleId.
				if (_module==null || _module.Id!=moduleId)
					_module = PWModule.Get(moduleId);
				return _module;
			}
		}

		public Hashtable Load(int id, DateTime date) {
            return Load(_tablename, id, date);
		}

        /// <summary>
        /// Resets the loaded data and the pending changes and marks the row as new, without reading
        /// any table.
        /// </summary>
        public Hashtable LoadTemp(int id, DateTime date)
        {
            _newRow = true;
            data = new Hashtable();
            updatedData = new Hashtable();
            return data;
        }

		/// <summary>
		/// Looks up the row by ModuleID and exact LogDate. When no row is found, data becomes empty
		/// and the row is marked new. updatedData is reset either way, so later Set calls collect
		/// only new changes.
		/// </summary>
		public Hashtable Load(string tbl, int id, DateTime date) {
			string d = PWDBObject.ToSQLDateTime(date);
			data = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}",tbl,id,d));
			_newRow = data==null;
			if (_newRow) {
				data = new Hashtable();
			} else {
				_init(data);
			}
			updatedData = new Hashtable();
			return data;
		}

		/// <summary>
		/// Save to database
		/// </summary>
		public void Store(PWModule module) {
            Store(_tablename, module);
		}

        public void StoreTemp(PWModule module)
        {
            Store(_tmptablename, module);
        }
        /// <summary>
        /// Binds the row to the given module, fills in the room, and sets every column, including
        /// ChangedDate as the current time. It then inserts a new row, or updates the row with this
        /// ModuleID and LogDate.
        /// </summary>
        public void Store(string tbl, PWModule mod)
        {
			AssertTableName();
			_module = mod;
			moduleId = mod.Id;

            if (moduleId == 0)
            {
                // This only logs a message; the row is still stored with ModuleID 0.
                PWDBObject.dbgWrite("Data not assigned to module!");
            }


            SetRoom(mod, LogDate);

			Set("ModuleID", moduleId);
			Set("RoomID", RoomId);
			Set("LogDate", LogDate);
			Set("Temperature", Temperature);
            Set("Humidity", Humidity);
			Set("ChangedDate", DateTime.Now);

			string query;
			if (_newRow) {
                query = PWDBObject.BuildInsert(tbl, updatedData, null);
				// After the insert, later Store calls on this object update that same row.
				_newRow = false;
			} else {
				if (updatedData.Count==0) return; // after creation no changes are made!
				query = PWDBObject.BuildUpdate(tbl, updatedData, string.Format("[ModuleID]={0} AND [LogDate]={1}", moduleId, PWDBObject.ToSQLDateTime(LogDate)));
			}
			PWDBObject.ExecuteQuery(query);

            // Runs only for main-table writes, when the module's InfoCount is a multiple of 5,
            // including 0. It deletes the module's tmp rows at or before this LogDate, since the
            // main table now covers that period.
            if (tbl != _tmptablename && mod.InfoCount % 5 == 0) // every 5th update
            {
                query = string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]<={2}", _tmptablename, moduleId, PWDBObject.ToSQLDateTime(LogDate));
                PWDBObject.ExecuteQuery(query);
            }
        }

        /// <summary>
        /// Buckets the main table first, then reads the tmp table from the last main bucket onward.
        /// Example: if the main buckets end at 12:00, the tmp query starts at 12:00, and MergeData
        /// keeps only the tmp buckets after 12:00.
        /// </summary>
        public static List<Hashtable> GetData(IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> data = GetData(_tablename, mods, startdate, enddate, interval);
            if (data.Count > 0)
            {
                Hashtable last = data[data.Count - 1];
                // The bucket column may come back as a DateTime or as some other value; any other
                // value is parsed from its string form.
                startdate = last["ld"] is DateTime ? (DateTime)last["ld"] : DateTime.Parse(last["ld"].ToString());
            }

            List<Hashtable> tempdata = GetData(_tmptablename, mods, startdate, enddate, interval);

            return MergeData(data, tempdata);
        }
        /// <summary>
        /// Room-based version of the module query; it uses the same main-then-tmp merge.
        /// </summary>
        public static List<Hashtable> GetData(IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> data = GetData(_tablename, rooms, startdate, enddate, interval);
            if (data.Count > 0)
            {
                Hashtable last = data[data.Count - 1];
                startdate = last["ld"] is DateTime ? (DateTime)last["ld"] : DateTime.Parse(last["ld"].ToString());
            }

            List<Hashtable> tempdata = GetData(_tmptablename, rooms, startdate, enddate, interval);

            return MergeData(data, tempdata);
        }

        /// <summary>
        /// Appends the tmp buckets that are strictly later than the last main bucket, then returns
        /// the main list after changing it in place. If either list is empty, the other list is
        /// returned unchanged. This relies on the lists being in ascending order, which GetData's
        /// ORDER BY provides.
        /// </summary>
        public static List<Hashtable> MergeData(List<Hashtable> data, List<Hashtable> tempdata)
        {
            if (tempdata.Count == 0) return data;
            if (data.Count == 0) return tempdata;

            Hashtable last = data[data.Count - 1];
            DateTime lastdate = last["ld"] is DateTime ? (DateTime)last["ld"] : DateTime.Parse(last["ld"].ToString());

            foreach (Hashtable tmpd in tempdata)
            {
                DateTime tmpdate = tmpd["ld"] is DateTime ? (DateTime)tmpd["ld"] : DateTime.Parse(tmpd["ld"].ToString());
                if (tmpdate > lastdate) data.Add(tmpd);
            }

            return data;
        }

        public static List<Hashtable> GetData(string tbl, IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
            // A null or empty module list, or a start after the end, returns an empty list without
            // querying.
            if (mods == null || mods.Count == 0 || startdate > enddate) return new List<Hashtable>(0);

            StringBuilder sb = new StringBuilder();
            foreach (PWModule mod in mods)
            {
                // Each id gets a leading comma; the Remove below drops the first one, giving
                // "3,7,9".
                sb.Append(",").Append(mod.Id.ToString());
            }
            sb.Remove(0, 1);

            string whr = string.Format("[ModuleID] IN ({0}) AND {1}", sb.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
            return GetData(tbl, whr, interval);
        }
        public static List<Hashtable> GetData(string tbl, IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            if (rooms == null || rooms.Count == 0 || startdate > enddate) return new List<Hashtable>(0);

            StringBuilder sb = new StringBuilder();
            foreach (PWRoom room in rooms)
            {
                sb.Append(",").Append(room.Id.ToString());
            }
            sb.Remove(0, 1);

            string whr = string.Format("[RoomID] IN ({0}) AND {1}", sb.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
            return GetData(tbl, whr, interval);
        }

        /// <summary>
        /// Rounds each LogDate to the nearest multiple of interval minutes and averages temperature
        /// and humidity per bucket to one decimal, in ascending bucket order. The SQLite branch
        /// divides Unix seconds by interval*60. For example, with interval 15 a reading at 10:08 is
        /// 40.53 quarter-hours past midnight, which rounds up to 10:15. The other branch counts
        /// minutes from VALNELIX_MINDATE.
        /// </summary>
        public static List<Hashtable> GetData(string tbl, string whr, int interval)
        {
            string tStartSql = PWDBObject.IsSqlite
                ? string.Format("DateTime(Round(strftime('%s',[LogDate])/{0}.0)*{0},'unixepoch')", interval * 60)
                : string.Format("DATEADD('n',ROUND(DATEDIFF('n',{1},[LogDate])/{0})*{0},{1})", interval, PWDBObject.ToSQLDate(Valnelix.Util.Constant.VALNELIX_MINDATE));

            string query = string.Format("SELECT {0} AS ld, Round(AVG([Temperature]),1) AS tem, Round(AVG([Humidity]),1) AS hum FROM [{1}] WHERE {2} GROUP BY {0} ORDER BY {0}",
                tStartSql,
                tbl,
                whr);
            return PWDBObject.FetchList(query);
        }


        /// <summary>
        /// The start is cut to midnight, and the end is moved one day on, less one minute, e.g. an
        /// until of midnight on the 5th becomes 23:59 on the 5th. For the interval resolutions, the
        /// resolution's integer value is used as the bucket length in minutes.
        /// </summary>
        public static PWFormattedEnvironmentDataList FormatData(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            DateTime firstdate = from.Date;
            DateTime lastdate = until.AddDays(1).AddMinutes(-1);
            // Read again on every call; AddToList then converts every series built in this call.
            UseFahrenheit = PWDBObject.GetFlag("UseFahrenheit");

            PWFormattedEnvironmentDataList info;
            switch (resolution)
            {
                case PWEnum.LogPeriodType.Minute:
                case PWEnum.LogPeriodType.Hour:
                case PWEnum.LogPeriodType.Day:
                case PWEnum.LogPeriodType.Month:
                case PWEnum.LogPeriodType.QuarterHour:
                case PWEnum.LogPeriodType.FiveMinutes:
                case PWEnum.LogPeriodType.HalfHour:
                    info = FormatDataPerInterval(list, firstdate, lastdate, vtype, dtype, (int)resolution);
                    break;

                case PWEnum.LogPeriodType.Week:
                    info = FormatDataPerWeek(list, firstdate, lastdate, vtype, dtype);
                    // Only the weekly path sets resolution on the result here.
                    info.resolution = resolution;
                    break;

                default:
                    // Resolutions not listed here give null.
                    return null;
            }
            return info;
        }


        /// <summary>
        /// When the flag is on, a temperature that is a number is converted from Celsius, e.g. 20
        /// becomes 68. In the Climate view, real readings update the min and max values and add to
        /// the running sums and counts. Every entry, placeholders included, widens firstdate and
        /// lastdate and is appended to the list.
        /// </summary>
        public static void AddToList(PWFormattedEnvironmentDataList info, PWFormattedEnvironmentData data)
        {
            if (data==null) return;
            PWEnum.LogViewType viewtype = info.viewtype;
            if (UseFahrenheit && !double.IsNaN(data.temperature))
            {
                data.temperature = (data.temperature * 1.8) + 32;
            }
            switch (viewtype)
            {
                case PWEnum.LogViewType.Climate: // Sense (no meas/accu)

                    if (!double.IsNaN(data.temperature))
                    {
                        info.maxvalue = Math.Max(info.maxvalue, data.temperature);
                        info.minvalue = Math.Min(info.minvalue, data.temperature);
                        if (data.temperature < info.mintemperature)
                            info.mintemperature = data.temperature;
                        if (data.temperature > info.maxtemperature)
                            info.maxtemperature = data.temperature;
                        // This adds to a sum; the Format methods divide it by the count once all
                        // rows are in.
                        info.averagetemperature += data.temperature;
                        info.dataTcount++;
                    }

                    if (!double.IsNaN(data.temperature))
                    {
                        if (data.humidity < info.minhumidity)
                            info.minhumidity = data.humidity;
                        if (data.humidity > info.maxhumidity)
                            info.maxhumidity = data.humidity;
                        info.averagehumidity += data.humidity;
                        info.dataHcount++;
                    }
                    
                    break;
            }
            if (data.logdate < info.firstdate) info.firstdate = data.logdate;
            if (data.logdate > info.lastdate) info.lastdate = data.logdate;
            info.list.Add(data);
        }

        /// <summary>
        /// Moves the start back to the first day of the week in the current UI culture, e.g. from a
        /// Wednesday back to Monday when Monday comes first. It steps by 10080 minutes (7 days) and
        /// adds an entry for each empty week before, between and after the rows.
        /// </summary>
        public static PWFormattedEnvironmentDataList FormatDataPerWeek(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            int interval = 10080;
            PWFormattedEnvironmentDataList info = new PWFormattedEnvironmentDataList(dtype, 10);
            DateTime firstdate = from.Date;
            while (firstdate.DayOfWeek != System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek) firstdate = firstdate.AddDays(-1);
            info.firstdate = firstdate;
            info.lastdate = until;
            info.viewtype = vtype;
            info.interval = interval;
            DateTime prev = info.firstdate;
            foreach (Hashtable hash in list)
            {
                DateTime logdate = hash["ld"] is DateTime ? (DateTime)hash["ld"] : DateTime.Parse(hash["ld"].ToString());
                int nr = PWFormat.WeekNumber(logdate);
                int expect = PWFormat.WeekNumber(prev);
                while (nr > expect)
                {
                    PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, expect);
                    newdata.logdate = prev;
                    AddToList(info, newdata);
                    prev = prev.AddMinutes(interval);
                    expect = PWFormat.WeekNumber(prev);
                }
                // Only the first row drives the leading fill; the second loop repeats the same
                // check and finds no gap there.
                break;
            }
            foreach (Hashtable hash in list)
            {
                DateTime logdate = hash["ld"] is DateTime ? (DateTime)hash["ld"] : DateTime.Parse(hash["ld"].ToString());
                int nr = PWFormat.WeekNumber(logdate);
                int expect = PWFormat.WeekNumber(prev);
                while (nr > expect)
                {
                    PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, expect);
                    newdata.logdate = prev;
                    AddToList(info, newdata);
                    prev = prev.AddMinutes(interval);
                    expect = PWFormat.WeekNumber(prev);
                }
                PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, nr);
                data.logdate = logdate;
                data.temperature = (double)hash["tem"];
                data.humidity = (double)hash["hum"];
                AddToList(info, data);
                // The next expected week is one week after this row, not after the padded
                // position.
                prev = logdate.AddMinutes(interval);
            }
            while (prev < until)
            {
                PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, PWFormat.WeekNumber(prev));
                newdata.logdate = prev;
                AddToList(info, newdata);
                prev = prev.AddMinutes(interval);
            }

            if (info.dataTcount > 0) info.averagetemperature /= info.dataTcount;
            if (info.dataHcount > 0) info.averagehumidity /= info.dataHcount;
            return info;
        }

        /// <summary>
        /// Walks the rows in ascending order. For every slot from midnight of the start date up to
        /// each row, it adds a NaN placeholder, stepping by interval minutes. Example: with
        /// interval 60 and a first row at 03:00, placeholders go in at 00:00, 01:00 and 02:00.
        /// After each row the next slot is the row time plus interval, and a row earlier than that
        /// slot is still added.
        /// </summary>
        public static PWFormattedEnvironmentDataList FormatDataPerInterval(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
        {
            PWFormattedEnvironmentDataList info = new PWFormattedEnvironmentDataList(dtype, 10);
            info.firstdate = from.Date;
            info.lastdate = until;
            info.viewtype = vtype;
            info.interval = interval;
            DateTime prev = info.firstdate;
            foreach (Hashtable hash in list)
            {
                DateTime logdate = hash["ld"] is DateTime ? (DateTime)hash["ld"] : DateTime.Parse(hash["ld"].ToString());
                while (logdate > prev)
                {
                    PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, prev);
                    newdata.temperature = double.NaN;
                    newdata.humidity = double.NaN;
                    AddToList(info, newdata);
                    prev = prev.AddMinutes(interval);
                }
                break;
            }
            foreach (Hashtable hash in list)
            {
                DateTime logdate = hash["ld"] is DateTime ? (DateTime)hash["ld"] : DateTime.Parse(hash["ld"].ToString());
                PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, logdate);
                data.temperature = (double)hash["tem"];
                data.humidity = (double)hash["hum"];
                if (logdate > prev)
                {
                    while (logdate > prev)
                    {
                        PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, prev);
                        newdata.temperature = double.NaN;
                        newdata.humidity = double.NaN;
                        AddToList(info, newdata);
                        prev = prev.AddMinutes(interval);
                    }
                }

                if (logdate < info.firstdate) info.firstdate = logdate;
                if (logdate > info.lastdate) info.lastdate = logdate;

                AddToList(info, data);
                prev = logdate.AddMinutes(interval);
            }
            while (prev < until)
            {
                PWFormattedEnvironmentData newdata = new PWFormattedEnvironmentData(dtype, prev);
                newdata.temperature = double.NaN;
                newdata.humidity = double.NaN;
                // Trailing placeholders go straight into the list without AddToList, so they
                // change neither firstdate nor lastdate.
                info.list.Add(newdata);
                prev = prev.AddMinutes(interval);
            }

            if (info.dataTcount > 0) info.averagetemperature /= info.dataTcount;
            if (info.dataHcount > 0) info.averagehumidity /= info.dataHcount;
            return info;
        }

        /// <summary>
        /// Finds the earliest and latest LogDate between VALNELIX_MINDATE and now. With no row, it
        /// returns Now and Today. A value not after VALNELIX_MINDATE is replaced by Today.
        /// </summary>
        public static DateTime[] GetLogPeriod()
        {
            string query = string.Format((PWDBObject.IsSqlite ? "TYPES DATETIME,DATETIME;" : "") + "SELECT MIN([LogDate]) AS [min], MAX([LogDate]) AS [max] FROM [{0}] WHERE [Logdate] BETWEEN {1} AND {2}",
                _tablename, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE), PWDBObject.SQLNow);
            Hashtable row = PWDBObject.FetchRow(query);
            if (row == null) return new DateTime[2] { DateTime.Now, DateTime.Today };
            return new DateTime[2] { 
                (DateTime)row["min"] > Constant.VALNELIX_MINDATE ? (DateTime)row["min"] : DateTime.Today, 
                (DateTime)row["max"] > Constant.VALNELIX_MINDATE ? (DateTime)row["max"] : DateTime.Today};
        }
    }
}
