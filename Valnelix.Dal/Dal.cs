/*
 * Reads and writes per-module sensor readings in a main log table and a companion "_tmp" table
 * whose names Init sets, so Init must run before any query. Each record is keyed by module id and
 * a LogDate rounded down to the module's log interval; constructing one loads the existing row if
 * present, and Store then inserts or updates it. GetFromHour uses a shared, locked cache of last
 * dates to hand out at most one new record per module per clock hour. GetData averages readings
 * into time buckets from both tables and merges them.
 */
#region USING

using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Valnelix.Util;
using Util = Valnelix.Util;

#endregion

namespace Valnelix.Dal
{
	public class PWDataException : PWException
	{
		public PWDataException(Type clss, string message)
			: base(clss, message)
		{
		}
		public PWDataException(Type clss, string message, Exception e)
			: base(clss, message, e)
		{
		}
	}

    public class PWSensorLog : PWDataObject
    {
        internal static PWSensorLog _instance = null;

        /// <summary>
        /// Both names stay null until Init has run; the temp name is always the main name plus
        /// "_tmp".
        /// </summary>
        internal static string _tablename = null;
        internal static string _tmptablename = null;

        internal static bool UseFahrenheit = false;

        /// <summary>
        /// Last logged time per module, filled lazily from the database by GetFromHour and guarded
        /// by locking the dictionary itself.
        /// </summary>
        static Dictionary<PWModule, DateTime> _sensorloglastdate = new Dictionary<PWModule, DateTime>();

        public int moduleId;
        public int RoomId;
        public DateTime LogDate;
        public double SensorValue1;
        public double SensorValue2;
        public double SensorValue3;
        public double SensorValue4;

        /// <summary>
        /// True when Load found no row for the key, so the next Store issues an INSERT instead of
        /// an UPDATE.
        /// </summary>
        public bool _newRow = false;
        internal PWModule _module = null;

        override public void Init()
        {
            if (_instance != null)
                return;

            _tablename = GetTableName(this.GetType());
            _tmptablename = _tablename+"_tmp";
            _instance = new PWSensorLog();
        }

        override public string TableName
        {
            get { return _tablename; }
        }

        static public string GetTableName(bool isproducing)
        {
            // for now irrelevant
            return "Sensor_Log";
        }

        static public PWSensorLog Root
        {
            get { return _instance; }
        }

        static public void ClearCache()
        {
        }

        /// <summary>
        /// Sets RoomID to the room's id on every main-table row of the module whose LogDate falls
        /// in the range built by SQLBetweenDateTimes; temp-table rows are not touched.
        /// </summary>
        static public void AssignData(PWModule mod, PWRoom room, DateTime startdate, DateTime enddate)
        {
            string cmd = "UPDATE [{0}] SET [RoomID]={1} WHERE [ModuleID]={2} AND {3}";
            string query;
            query = string.Format(cmd, _tablename, room.Id, mod.Id, PWDBObject.SQLBetweenDateTimes("LogDate", startdate, enddate));
            PWDBObject.ExecuteQuery(query);
        }

		/// <summary>
		/// Copies a fetched row into the fields by column name; the first missing column or failed
		/// cast ends the copy silently, leaving that field and the ones after it unchanged. A null
		/// row changes nothing.
		/// </summary>
		public void _init(Hashtable row)
		{
			if ( row != null )
			{
				try
				{
					moduleId = (int)row["ModuleID"];
					LogDate = (DateTime)row["LogDate"];
                    SensorValue1 = (double)row["Value1"];
                    SensorValue2 = (double)row["Value2"];
                    SensorValue3 = (double)row["Value3"];
                    SensorValue4 = (double)row["Value4"];
                    RoomId = (int)row["RoomID"];
				}
				catch ( Exception ) {}
			}
		}

        public PWSensorLog()
        {
        }

        public PWSensorLog(Hashtable row)
            : base(row)
        {
            _init(row);
        }

        /// <summary>
        /// Returns a record only when date falls in a later clock hour than the module's last time,
        /// and then stores date as that last time; otherwise null. Example: last 10:15 truncates to
        /// 10:00; date 10:50 gives 10:00, not later, so null; date 11:05 gives 11:00, later, so a
        /// record is made and 11:05 kept.
        /// </summary>
        static public PWSensorLog GetFromHour(PWModule mod, DateTime date, double value1, double value2, double value3, double value4)
        {
            PWSensorLog pwl = null;

            DateTime ld;
            lock (_sensorloglastdate)
            {
                if ( ! _sensorloglastdate.TryGetValue(mod, out ld))
                {
                    // The first call for a module seeds the cache from the newest main-table
                    // LogDate. When no row comes back the cache holds date itself, so that first
                    // call returns null.
                    Hashtable row = PWDBObject.FetchRow(string.Format(
                        (PWDBObject.IsSqlite ? "TYPES DATETIME;" : "") + "SELECT MAX([LogDate]) AS ld FROM [{0}] WHERE [ModuleId]={1}", _tablename, mod.Id));
                    // A module with no rows gets MAX() back as null and starts from the earliest date.
                    // Date is only used when no row is returned at all.
                    ld = _sensorloglastdate[mod] = row == null ? date
                        : (row["ld"] == null || row["ld"] is DBNull) ? DateTime.MinValue : (DateTime)row["ld"];
                }
                ld = ld.AddTicks(-(ld.Ticks % TimeSpan.TicksPerHour));
                  // start van het uur
                if (date.AddTicks(-(date.Ticks % TimeSpan.TicksPerHour)) > ld)
                { // nieuw uur
                    _sensorloglastdate[mod] = date;
                    pwl = new PWSensorLog(mod, date, value1, value2, value3, value4, true); // alleen een tijdelijke is nodig
                }
            }
            return pwl;
        }

        /// <summary>
        /// Rounds date down to the module's log interval and then to the whole minute, loads the
        /// matching main-table row if any, and fills RoomId. Example: interval 5 and 10:37:42 drops
        /// 37 % 5 = 2 minutes to 10:35:42, then the seconds to 10:35:00. The interval must be
        /// positive.
        /// </summary>
        public PWSensorLog(PWModule mod, DateTime date)
        {
            _module = mod;
            this.moduleId = mod.Id;
            this.LogDate = date.AddMinutes(-(date.Minute % mod.GetLogInterval()));  // round to pre-interval
            this.LogDate = this.LogDate.AddTicks(-(this.LogDate.Ticks % TimeSpan.TicksPerMinute));
            Load(mod.Id, this.LogDate);
            SetRoom(mod, this.LogDate);
        }

        /// <summary>
        /// Uses the same key and row lookup as the two-argument constructor; the given values then
        /// replace whatever the loaded row held.
        /// </summary>
        public PWSensorLog(PWModule mod, DateTime date, double value1, double value2, double value3, double value4, bool tmp)
            : this(mod, date)
        {
            SensorValue1 = value1;
            SensorValue2 = value2;
            SensorValue3 = value3;
            SensorValue4 = value4;
        }

        /// <summary>
        /// Keeps a positive RoomId. Otherwise a date on or after the module's RoomLinkDate takes
        /// the module's current room, and an earlier date takes the first room related to the
        /// module at that date, or 0 when there is none.
        /// </summary>
        public void SetRoom(PWModule mod, DateTime date)
        {
            if (this.RoomId > 0)
            {
                return;
            }
            else if (date >= mod.RoomLinkDate)
            {
                this.RoomId = mod.RoomId;
            }
            else
            {
                List<int> lst = mod.GetRelatedIds(typeof(PWRoom), date);
                this.RoomId = lst.Count > 0 ? lst[0] : 0;
            }
        }

        public PWModule Module
        {
            get
            {
                if (_module==null || _module.Id != this.moduleId)
                {
                    return _module = PWModule.Get(this.moduleId);
                }
                else
                {
                    return _module;
                }
            }
        }

        public Hashtable Load(int id, DateTime date)
        {
            return this.Load(_tablename, id, date);
        }

        public Hashtable LoadTemp(int id, DateTime date)
        {
            // don't bother looking.
            this._newRow = true;
            this.data = new Hashtable();
            this.updatedData = new Hashtable();
            return this.data;
        }

        /// <summary>
        /// Looks up the row with this module id and exact LogDate in the given table; when absent
        /// the record is marked new with empty data, otherwise the fields are filled from it.
        /// updatedData is reset so only later Set calls count as changes.
        /// </summary>
        public Hashtable Load(string tbl, int id, DateTime date)
        {
            string sqldate = PWDBObject.ToSQLDateTime(date);
            this.data = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}", tbl, id, sqldate));
            this._newRow = this.data == null;
            if (_newRow)
            {
                this.data = new Hashtable();
            }
            else
            {
                this._init(this.data);
            }
            this.updatedData = new Hashtable();
            return this.data;
        }

		public void Store( PWModule module )
		{
			this.Store(_tablename,module);
        }

        public void StoreTemp(PWModule module)
        {
            this.Store(_tmptablename, module);
        }

        /// <summary>
        /// Writes every field through Set, then inserts when the row is new, clearing the flag so a
        /// second Store updates, or updates the row keyed by module and LogDate; the update is
        /// skipped when updatedData is empty.
        /// </summary>
        public void Store(string tbl, PWModule mod)
        {
			AssertTableName();

            _module = mod;
            this.moduleId = mod.Id;
            if (moduleId == 0)
            {
                PWDBObject.dbgWrite("Data not assigned to module!");
            }
            SetRoom(mod, LogDate);
            Set("ModuleID", this.moduleId);
            Set("RoomID", this.RoomId);
            Set("LogDate", this.LogDate);
            Set("Value1", this.SensorValue1);
            Set("Value2", this.SensorValue2);
            Set("Value3", this.SensorValue3);
            Set("Value4", this.SensorValue4);
            Set("ChangedDate", DateTime.Now);
			string query;
			if (this._newRow)
			{
				query = PWDBObject.BuildInsert(tbl, this.updatedData, null);
				this._newRow = false;
            }
            else
			{
                if (this.updatedData.Count == 0)
                    return;
                query = PWDBObject.BuildUpdate(tbl, this.updatedData, 
                        string.Format("[ModuleID]={0} AND [LogDate]={1}", this.moduleId, PWDBObject.ToSQLDateTime(this.LogDate)));
            }
            PWDBObject.ExecuteQuery(query);
            // After a main-table write, and only when the module's InfoCount is a multiple of 5,
            // this module's temp rows up to this LogDate are deleted because the main table now
            // holds that period.
            if (tbl!=_tmptablename && mod.InfoCount%5==0)
            { // every now and then, cleanup tmp data
                query = string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]<={2}",
                    _tmptablename, this.moduleId, PWDBObject.ToSQLDateTime(this.LogDate));
                PWDBObject.ExecuteQuery(query);
            }
        }

        /// <summary>
        /// Reads averaged buckets from the main table, then reads the temp table from the last main
        /// bucket onward and appends what is newer. The bucket time may come back as a DateTime or
        /// as text, hence the parse.
        /// </summary>
        static public List<Hashtable> GetData(IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> data = PWSensorLog.GetData(_tablename, mods, startdate, enddate, interval);

            if (data.Count > 0)
            {
                Hashtable row = data[data.Count - 1];
                startdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
            }
            List<Hashtable> tmpdata = PWSensorLog.GetData(_tmptablename, mods, startdate, enddate, interval);
            return PWSensorLog.MergeData(data, tmpdata);
        }

        static public List<Hashtable> GetData(IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> data = PWSensorLog.GetData(_tablename, rooms, startdate, enddate, interval);

            if (data.Count > 0)
            {
                Hashtable row = data[data.Count - 1];
                startdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
            }
            List<Hashtable> tmpdata = PWSensorLog.GetData(_tmptablename, rooms, startdate, enddate, interval);
            return PWSensorLog.MergeData(data, tmpdata);
        }

        /// <summary>
        /// Appends to data, and returns it, only the temp rows whose bucket time is strictly later
        /// than data's last bucket; data is changed in place. Example: main buckets end at 10:00
        /// and temp holds 10:00 and 10:15, so only 10:15 is added.
        /// </summary>
        static public List<Hashtable> MergeData(List<Hashtable> data, List<Hashtable> tempdata)
        {
            if (tempdata.Count == 0) { return data; }
            if (data.Count == 0) { return tempdata; }

            Hashtable row = data[data.Count - 1];
            DateTime last = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
            DateTime ld;
            foreach (Hashtable t in tempdata)
            {
                ld = t["ld"] is DateTime ? (DateTime)t["ld"] : DateTime.Parse(t["ld"].ToString());
                if (ld > last)
                {
                    data.Add(t);
                }
            }
            return data;
        }

        /// <summary>
        /// Returns an empty list for no modules or a reversed range; otherwise builds an IN list of
        /// ids, dropping the leading comma, and filters LogDate with SQLBetweenDates.
        /// </summary>
        static public List<Hashtable> GetData(string tbl, IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
			if (mods == null || mods.Count == 0 || startdate > enddate) return new List<Hashtable>(0);

            StringBuilder ids = new StringBuilder();
            foreach (PWModule mod in mods)
            {
                ids.Append(",").Append(mod.Id.ToString());
            }
            ids.Remove(0,1);

            string whr = string.Format("[ModuleID] IN ({0}) AND {1}", ids.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
            return GetData(tbl, whr, interval);
        }

        static public List<Hashtable> GetData(string tbl, IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            if (rooms == null || rooms.Count == 0 || startdate > enddate) return new List<Hashtable>(0);
            
            StringBuilder ids = new StringBuilder();
            foreach (PWRoom room in rooms)
            {
                ids.Append(",").Append(room.Id.ToString());
            }
            ids.Remove(0,1);
            
            string whr = string.Format("[RoomID] IN ({0}) AND {1}", ids.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
            return GetData(tbl, whr, interval);
        }
        
        /// <summary>
        /// Groups rows into interval-minute buckets and averages each value to one decimal, ordered
        /// by bucket time. SQLite rounds Unix seconds to the nearest multiple of interval*60;
        /// otherwise minutes since VALNELIX_MINDATE are rounded to a multiple of interval. Example
        /// with SQLite and interval 15: 10:08 rounds to 10:15 and 10:07 to 10:00.
        /// </summary>
        static public List<Hashtable> GetData(string tbl, string whr, int interval)
        {
            string ld = PWDBObject.IsSqlite
                ? string.Format("DateTime(Round(strftime('%s',[LogDate])/{0}.0)*{0},'unixepoch')",interval*60)
                : string.Format("DATEADD('n',ROUND(DATEDIFF('n',{1},[LogDate])/{0})*{0},{1})",interval, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE));
            string query = string.Format(
                "SELECT {0} AS ld, Round(AVG([Value1]),1) AS val1, Round(AVG([Value2]),1) AS val2,Round(AVG([Value3]),1) AS val3, Round(AVG([Value4]),1) AS val4 FROM [{1}] WHERE {2} GROUP BY {0} ORDER BY {0}"
                , ld, tbl, whr);
            return PWDBObject.FetchList(query);
        }

        static public PWFormattedEnvironmentDataList FormatData(IList<Hashtable> list,
            DateTime from, DateTime until,
            PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            return null;
        }

        /// <summary>
        /// Returns the first and last LogDate between VALNELIX_MINDATE and now. With no rows it
        /// returns now and today; a bound not later than VALNELIX_MINDATE is replaced by today.
        /// </summary>
        static public DateTime[] GetLogPeriod()
        {
            string query = string.Format((PWDBObject.IsSqlite ? "TYPES DATETIME,DATETIME;" : "") + "SELECT MIN([LogDate]) AS [min], MAX([LogDate]) AS [max] FROM [{0}] WHERE [Logdate] BETWEEN {1} AND {2}"
                , _tablename, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE), PWDBObject.SQLNow);
            Hashtable row = PWDBObject.FetchRow(query);
            if (row == null || row["min"] == null || row["min"] is DBNull || row["max"] == null || row["max"] is DBNull) { return new DateTime[] { DateTime.Now, DateTime.Today }; }
            return new DateTime[] { (DateTime)row["min"]>Constant.VALNELIX_MINDATE ? (DateTime)row["min"] : DateTime.Today, (DateTime)row["max"]>Constant.VALNELIX_MINDATE ? (DateTime)row["max"] : DateTime.Today };
        }
    }
}
