/*
 * Records the periods during which each module was switched on, keyed by module and start date, in
 * a main table and a parallel "_tmp" table, and turns those rows into lists for display. Init must
 * run first, since every static query reads the table names it sets. An instance is built for one
 * module and start date, loads any matching row, and Store then inserts or updates it; a
 * main-table store may also clear older temp rows of that module. The read methods query both
 * tables and reconcile them: on/off queries drop temp rows already covered by the main table, and
 * minutes queries merge per-interval buckets. The Format methods clip periods, spread minutes over
 * fixed buckets, average them across modules, fill empty buckets and compute occupation
 * percentages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// One on/off period of a module: its start and end, the room it is booked to and its length in
    /// whole minutes. Static members work on the shared tables named in Init.
    /// </summary>
    public class PWScanLog : PWDataObject
    {
		#region Variables
        /// <summary>
        /// Single instance made by Init and returned by Root; once it is set, Init returns at once,
        /// so the table names are computed only once.
        /// </summary>
        internal static PWScanLog _instance;
        /// <summary>
        /// Main table name, set by Init and null until then; every static query formats it into its
        /// SQL.
        /// </summary>
        internal static string _tablename;
		/// <summary>
		/// Temp table name, always the main name with "_tmp" appended; Store(string, PWModule)
		/// compares against it to skip the temp cleanup when storing into this table.
		/// </summary>
		internal static string _tmptablename;

        public int moduleId;
        public DateTime switchOnDate;
        public DateTime switchOffDate;
        public int RoomId;
        /// <summary>
        /// Length in whole minutes, rounded from the on/off difference and held at zero or above by
        /// the constructors.
        /// </summary>
        public int minutes;

        /// <summary>
        /// True when Load found no row or LoadTemp ran; Store then inserts instead of updating and
        /// clears the flag.
        /// </summary>
        public bool _newRow;

        /// <summary>
        /// Cached module; the Module property refetches it whenever its Id no longer matches
        /// moduleId.
        /// </summary>
        private PWModule _module;
		#endregion
		#region Init
        /// <summary>
        /// Runs once per process: later calls return at once because _instance is already set.
        /// </summary>
        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _tmptablename = _tablename + "_tmp";
            _instance = new PWScanLog();
        }

        public override string TableName
        {
            get { return _tablename; }
        }

        /// <summary>
        /// Returns one fixed name whatever the flag is; Init does not use it, because it calls
        /// GetTableName with a Type.
        /// </summary>
        public static string GetTableName(bool isproducing)
        {
            return "Scan_Log";
        }

        public static PWScanLog Root
        {
            get { return _instance; }
        }

        /// <summary>
        /// Has an empty body; there is nothing to clear.
        /// </summary>
        public static void ClearCache()
        {
        }
		#endregion
		
		#region Constructors
        public PWScanLog()
        { }
        
        /// <summary>
        /// Copies the five columns of a fetched row; each must be present and hold exactly an int
        /// or a DateTime, or the unboxing cast throws. A null row leaves every field at its
        /// default.
        /// </summary>
        public PWScanLog(Hashtable row)
            : base(row)
        {
            if (row != null)
            {
                moduleId = (int)row["ModuleID"];
                switchOnDate = (DateTime)row["SwitchOnDate"];
                switchOffDate = (DateTime)row["SwitchOffDate"];
                RoomId = (int)row["RoomID"];
                minutes = (int)row["Minutes"];
            }
        }

        /// <summary>
        /// Builds the period for one module and start date, then reads any existing main-table row
        /// with the same module and start, so a later Store updates that row instead of adding a
        /// second one.
        /// </summary>
        public PWScanLog(PWModule mod, DateTime ondate, DateTime offdate)
        {
            _module = mod;
            moduleId = mod.Id;
            switchOnDate = ondate;
            switchOffDate = offdate;
            // Example: on at 10:00:00 and off at 10:44:40 gives 44.67 minutes, rounded to 45; an
            // off date before the on date is clamped to 0 on the next line.
            minutes = (int)Math.Round(switchOffDate.Subtract(switchOnDate).TotalMinutes);
            if (minutes < 0) { minutes = 0; }
            Load(mod.Id, ondate);
            SetRoom(mod, ondate);
        }
		/// <summary>
		/// Same as the constructor above but for the temp table: LoadTemp never queries, so a later
		/// Store always inserts. The bool value is not read; it only selects this overload.
		/// </summary>
		public PWScanLog(PWModule mod, DateTime ondate, DateTime offdate, bool tmp)
		{
			_module = mod;
			moduleId = mod.Id;
			switchOnDate = ondate;
			switchOffDate = offdate;
			minutes = (int)Math.Round(switchOffDate.Subtract(switchOnDate).TotalMinutes);
			if (minutes < 0) { minutes = 0; }
			LoadTemp(mod.Id, ondate);
			SetRoom(mod, ondate);
		}

        /// <summary>
        /// Leaves a positive RoomId alone. Otherwise a date at or after the module's RoomLinkDate
        /// takes the module's current room, and an earlier date takes the first room linked to the
        /// module on that date, or 0 when there is none.
        /// </summary>
        public void SetRoom(PWModule mod, DateTime date)
        {
            if (RoomId > 0) return;
            if (date >= mod.RoomLinkDate)
            {
                RoomId = mod.RoomId;
            }
            else
            {
                // Only the first related room is used when several were linked on that date.
                List<int> roomids = mod.GetRelatedIds(typeof(PWRoom), date);
                RoomId = roomids.Count > 0 ? roomids[0] : 0;
            }
        }
		#endregion

		#region AssignData
		/// <summary>
		/// Moves every main-table row of one module whose start lies in the given range to the
		/// given room, in a single UPDATE; the temp table is not touched.
		/// </summary>
		public static void AssignData(PWModule mod, PWRoom room, DateTime startdate, DateTime enddate)
		{
			PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [RoomID]={1} WHERE [ModuleID]={2} AND {3}", _tablename, room.Id, mod.Id, PWDBObject.SQLBetweenDateTimes("SwitchOnDate", startdate, enddate)));
		}

        /// <summary>
        /// Repair pass over the main table. It deletes rows with ModuleID 0, then gives every row
        /// with RoomID 0 or below the room the module had at that row's start date. Rows are
        /// rewritten one by one, keyed by module and exact start date.
        /// </summary>
        public static void AssignData()
        {
            // Rows with no module are removed before the room lookup, so PWModule.GetFromHistory
            // is never asked for module 0.
            PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}] WHERE [ModuleID]=0", _tablename));
            List<int> moduleids = PWDBObject.FetchIntList(string.Format("SELECT DISTINCT [ModuleID] FROM [{0}] WHERE [RoomID]<=0", _tablename));
            int count = 0;

            foreach (int id in moduleids)
            {
                List<Hashtable> rows = PWDBObject.FetchList(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [RoomID]<=0", _tablename, id)); 
                foreach (Hashtable rec in rows)
                {
                    // Reports progress at counts 0, 100, 200 and so on, passing the running count
                    // for both arguments.
                    if ((count % 100) == 0 && _propgressCallback != null)
                    {
                        _propgressCallback(count, count);
                    }
                    count++;

                    DateTime logdate = (DateTime)rec["SwitchOnDate"];
                    // Uses the module as it stood on the log date, so its RoomLinkDate and room
                    // links match that time.
                    PWModule mod = PWModule.GetFromHistory((int)rec["ModuleID"], logdate);
                    int roomid;
                    // Here a log date equal to RoomLinkDate takes the else branch, while SetRoom
                    // uses the current room for that case.
                    if (logdate > mod.RoomLinkDate)
                    {                        
                        roomid = mod.RoomId;
                    }
                    else
                    {
	                    List<int> roomids = mod.GetRelatedIds(typeof(PWRoom), logdate);
	                    // -1 marks a row for which no room was found; it still matches RoomID<=0,
	                    // so the next run of this pass tries it again.
	                    roomid = roomids.Count > 0 ? roomids[0] : -1;
                    }

                    rec["RoomID"] = roomid;
                    rec["ChangedDate"] = DateTime.Now;
                    // Writes back every column of the fetched row, now with the new RoomID and
                    // ChangedDate.
                    string query = PWDBObject.BuildUpdate(_tablename, rec, string.Format("[ModuleID]={0} AND [SwitchOnDate]={1}", (int)rec["ModuleID"], PWDBObject.ToSQLDateTime(logdate)));
                    PWDBObject.ExecuteQuery(query);
                }
            }
        }
        #endregion
		
        /// <summary>
        /// Lazily fetched module for moduleId; if moduleId was changed after caching, the next read
        /// fetches the matching module again.
        /// </summary>
        public PWModule Module
        {
            get
            {
                if (_module == null || _module.Id != moduleId)
                {
                    return _module = PWModule.Get(moduleId);
                }
                return _module;
            }
        }
		#region Load / Store
        /// <summary>
        /// Reads the row for this module and start from the main table; see the three-argument
        /// overload.
        /// </summary>
        public Hashtable Load(int id, DateTime ondate)
        {
            return Load(_tablename, id, ondate);
        }
        /// <summary>
        /// Starts an empty new row without querying; both parameters are unused, so the next Store
        /// always inserts.
        /// </summary>
        public Hashtable LoadTemp(int id, DateTime ondate)
        {
            _newRow = true;
            data = new Hashtable();
            updatedData = new Hashtable();
            return data;
        }
        /// <summary>
        /// Looks up the row by module and exact start date. When none exists, data becomes an empty
        /// table and _newRow is set, so Store inserts. updatedData starts empty, so Store writes
        /// only what is set after this call.
        /// </summary>
        public Hashtable Load(string tbl, int id, DateTime ondate)
        {
            string sqldate = PWDBObject.ToSQLDateTime(ondate);
            data = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [SwitchOnDate]={2}", tbl, id, sqldate));
            _newRow = (data == null);
            if (_newRow) { data = new Hashtable(); }
            updatedData = new Hashtable();
            return data;
        }

		
        /// <summary>
        /// Stores into the main table, which can also trigger the temp cleanup in Store(string,
        /// PWModule).
        /// </summary>
        public void Store(PWModule module)
        {
			Store(_tablename, module);
        }
		
		/// <summary>
		/// Stores into the temp table; the temp cleanup in Store(string, PWModule) is skipped for
		/// this table.
		/// </summary>
		public void StoreTemp(PWModule module)
		{
			Store(_tmptablename, module);				
		}
		
        /// <summary>
        /// Adopts the given module, fills in a missing room, sets every column and then inserts or
        /// updates. The query form depends on _newRow, which Load or LoadTemp must have set
        /// beforehand.
        /// </summary>
        public void Store(string tbl, PWModule mod)
        {
            AssertTableName();

            _module = mod;
            moduleId = mod.Id;
            // A module id of 0 only writes a debug message; the row is still stored, and the
            // AssignData() repair pass later deletes such rows from the main table.
            if (moduleId == 0) { PWDBObject.dbgWrite("Data not assigned to module!"); }
            // Fills RoomId only when it is not already positive, using the start date of the
            // period.
            SetRoom(mod, switchOnDate);
            Set("ModuleID", moduleId);
            Set("RoomID", RoomId);
            Set("SwitchOnDate", switchOnDate);
            Set("SwitchOffDate", switchOffDate);
            // Minutes is computed again here without the constructors' clamp; rows whose minutes
            // are zero or below are left out by the Minutes>0 filter of every read query.
            Set("Minutes", (int)Math.Round(switchOffDate.Subtract(switchOnDate).TotalMinutes)); 
            Set("ChangedDate", DateTime.Now);

            string query;
            if (_newRow)
            {
                // After the insert the flag is cleared, so storing the same object again updates
                // the row it just inserted.
                query = PWDBObject.BuildInsert(tbl, updatedData, null);
                _newRow = false;
            }
            else
            {
                // Nothing is written when no column was set since Load.
                if (updatedData.Count == 0) return;
                // An existing row is matched by its module and exact start date, the same row
                // that Load read.
                query = PWDBObject.BuildUpdate(tbl, updatedData, string.Format("[ModuleID]={0} AND [SwitchOnDate]={1}", moduleId, PWDBObject.ToSQLDateTime(switchOnDate)));
            }
            PWDBObject.ExecuteQuery(query);
            // Only main-table stores clean up, and only when the module's InfoCount is a multiple
            // of 5: a count of 10 triggers it and 11 does not. The DELETE removes this module's
            // temp rows whose start is at or before this row's start.
            if (tbl != _tmptablename && mod.InfoCount % 5 == 0)
            {
				query = string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [SwitchOnDate]<={2}", _tmptablename, moduleId, PWDBObject.ToSQLDateTime(switchOnDate));
				PWDBObject.ExecuteQuery(query);
		    }
        }
		#endregion

        #region OLD On/Off data
        /// <summary>
        /// Rows from both tables for the given rooms and date range. Temp rows are appended after
        /// the main rows, so the combined list is not sorted as a whole.
        /// </summary>
        public static List<Hashtable> GetOnOffData(IList<PWRoom> rooms, DateTime startdate, DateTime enddate)
        {
            List<Hashtable> currenttable = GetOnOffData(_tablename, rooms, startdate, enddate);
            List<Hashtable> temptable = GetOnOffData(_tmptablename, rooms, startdate, enddate);
            if (currenttable.Count > 0)
            {
                // Temp rows are kept per module only from the end of that module's last row in
                // the main table onward.
                temptable = SkipStoredOnOffData(currenttable, temptable);
            }
            // The main rows keep the Name and SwitchOnDate order from the query, and the temp rows
            // follow them.
            currenttable.AddRange(temptable);
            return currenttable;
        }
		
        /// <summary>
        /// Same as the room overload, with the rows selected by module id instead of room.
        /// </summary>
        public static List<Hashtable> GetOnOffData(IList<PWModule> mods, DateTime startdate, DateTime enddate)
        {
            List<Hashtable> currenttable = GetOnOffData(_tablename, mods, startdate, enddate);
            List<Hashtable> temptable = GetOnOffData(_tmptablename, mods, startdate, enddate);
            if (currenttable.Count > 0)
            {
                temptable = SkipStoredOnOffData(currenttable, temptable);
            }
            currenttable.AddRange(temptable);
            return currenttable;
        }

        /// <summary>
        /// Finds the latest end date of each module in the main rows and drops the temp rows of
        /// that module that end strictly before it. Example: a main end at 12:00 drops a temp row
        /// ending 11:30 but keeps one ending 12:00, and keeps every temp row of a module absent
        /// from the main rows.
        /// </summary>
        private static List<Hashtable> SkipStoredOnOffData(List<Hashtable> current, List<Hashtable> temp)
        {
            Dictionary<int, DateTime> lastoff = new Dictionary<int, DateTime>();
            foreach (Hashtable rec in current)
            {
                int id = (int)rec["id"];
                DateTime offd = (DateTime)rec["offd"];
                DateTime last;
                if (!lastoff.TryGetValue(id, out last) || offd > last) { lastoff[id] = offd; }
            }
            List<Hashtable> result = new List<Hashtable>(temp.Count);
            foreach (Hashtable rec in temp)
            {
                DateTime last;
                if (lastoff.TryGetValue((int)rec["id"], out last) && (DateTime)rec["offd"] < last) { continue; }
                result.Add(rec);
            }
            return result;
        }

        /// <summary>
        /// Joins the given table with the module table and returns one row per period with a
        /// positive Minutes in the given rooms, as rm, id, nm, ond, offd and mn, ordered by module
        /// name and start. It returns an empty list when there are no rooms or the start is after
        /// the end.
        /// </summary>
        public static List<Hashtable> GetOnOffData(string tbl, IList<PWRoom> rooms, DateTime startdate, DateTime enddate)
        {
            if (rooms == null || rooms.Count == 0 || startdate > enddate) return new List<Hashtable>(0);
            StringBuilder id_in = new StringBuilder();
            foreach (PWRoom room in rooms)
            {
                // Builds ",3,7" for rooms 3 and 7; the leading comma is removed below.
                id_in.Append(",").Append(room.Id);
            }
            // The early return guarantees at least one id, so there is always a leading comma to
            // remove.
            id_in.Remove(0, 1);
            // A period is kept when its start or its end falls in the range, as SQLBetweenDates
            // builds it.
            string condition = "[RoomID] IN ({0}) AND [ModuleID]=[{1}].[Id] AND [Minutes]>0 AND ({2} OR {3})";
            string where = string.Format(condition, id_in.ToString(), PWModule._instance.TableName,
                PWDBObject.SQLBetweenDates("SwitchOnDate", startdate, enddate),
                PWDBObject.SQLBetweenDates("SwitchOffDate", startdate, enddate)
                );

            // [Name] and [Id] come from the module table, which the WHERE clause ties to ModuleID.
            string select = string.Format("SELECT [RoomId] as rm, [{0}].[ID] AS id, [Name] AS nm, [SwitchOnDate] AS ond,[SwitchOffDate] as offd, [Minutes] as mn FROM [{0}],[{1}] WHERE {2} ORDER BY [Name],[SwitchOnDate]", PWModule._instance.TableName, tbl, where);
            return PWDBObject.FetchList(select);
        }
		
        /// <summary>
        /// Same query as the room overload, except that ModuleID is matched against the list.
        /// </summary>
        public static List<Hashtable> GetOnOffData(string tbl, IList<PWModule> mods, DateTime startdate, DateTime enddate)
        {
            if (mods == null || mods.Count == 0 || startdate > enddate) return new List<Hashtable>(0);
            StringBuilder id_in = new StringBuilder();
            foreach (PWModule mod in mods)
            {
                id_in.Append(",").Append(mod.Id);
            }
            id_in.Remove(0, 1);
            // Rows of these modules are returned whatever room they are booked to.
            string condition = "[ModuleID] IN ({0}) AND [ModuleID]=[{1}].[Id] AND [Minutes]>0 AND ({2} OR {3})";
            string where = string.Format(condition, id_in.ToString(), PWModule._instance.TableName,
                PWDBObject.SQLBetweenDates("SwitchOnDate", startdate, enddate),
                PWDBObject.SQLBetweenDates("SwitchOffDate", startdate, enddate)
                );
            string select = string.Format("SELECT [RoomId] as rm, [{0}].[ID] AS id, [Name] AS nm, [SwitchOnDate] AS ond,[SwitchOffDate] as offd, [Minutes] as mn FROM [{0}],[{1}] WHERE {2} ORDER BY [Name],[SwitchOnDate]", PWModule._instance.TableName, tbl, where);
            return PWDBObject.FetchList(select);
        }
        #endregion

        #region New minutes data
        /// <summary>
        /// Bucketed minutes for the given modules from both tables, merged so that each bucket is
        /// counted only once.
        /// </summary>
        public static List<Hashtable> GetMinutesData(IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> truedata = GetMinutesData(_tablename, mods, startdate, enddate, interval);
            List<Hashtable> tempdata = GetMinutesData(_tmptablename, mods, startdate, enddate, interval);
            return MergeMinutesData(truedata, tempdata);
        }
        /// <summary>
        /// Bucketed minutes for the given rooms from both tables, merged in the same way.
        /// </summary>
        public static List<Hashtable> GetMinutesData(IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            List<Hashtable> truedata = GetMinutesData(_tablename, rooms, startdate, enddate, interval);
            List<Hashtable> tempdata = GetMinutesData(_tmptablename, rooms, startdate, enddate, interval);
            return MergeMinutesData(truedata, tempdata);
        }
        /// <summary>
        /// Folds the temp buckets into the main buckets and returns the main list, changed in
        /// place, or simply the other list when one list is empty. A temp bucket of a module absent
        /// from the main rows is appended. Otherwise it is dropped if it starts before that
        /// module's latest main bucket, appended if it starts after it, and added into it if it
        /// starts at the same time.
        /// </summary>
        public static List<Hashtable> MergeMinutesData(List<Hashtable> data, List<Hashtable> tempdata)
        {
            if (tempdata.Count == 0) { return data; }
            if (data.Count == 0) { return tempdata; }

            Dictionary<int, Hashtable> modsub = new Dictionary<int, Hashtable>();
            List<int> idstodo = new List<int>(0);
            foreach (Hashtable temprec in tempdata)
            {
                // Collects each module seen in the temp data once.
                int tempid = (int)temprec["md"];
                if (!idstodo.Contains(tempid)) { idstodo.Add(tempid); }
            }
            // The loop walks the main rows backwards until the latest bucket of every module in
            // the temp data is found, so modsub holds each module's latest main bucket.
            for (int i = data.Count - 1; idstodo.Count > 0 && i >= 0; i--)
            {
                Hashtable rec = data[i];
                int modid = (int)rec["md"];
                if (!modsub.ContainsKey(modid))
                {
                    modsub[modid] = rec;
                    idstodo.Remove(modid);
                }
            }
            foreach (Hashtable rec in tempdata)
            {
                int modid = (int)rec["md"];
                if (!modsub.ContainsKey(modid))
                {
                    // Appended rows follow the sorted main rows, so the returned list is sorted
                    // only up to that point.
                    data.Add(rec);
                    continue;
                }
                DateTime ondate = (DateTime)modsub[modid]["ond"];
                DateTime newdate = (DateTime)rec["ond"];
                if (newdate < ondate) { continue; }
                if (newdate > ondate)
                {
                    data.Add(rec);
                    continue;
                }
                // Example: a latest main bucket at 10:15 with 12 minutes and a temp bucket at
                // 10:15 with 3 give 15. A temp bucket at 10:00 was skipped above, and one at 10:30
                // is appended.
                modsub[modid]["mn"] = (double)modsub[modid]["mn"] + (double)rec["mn"];
            }
            return data;
        }
        /// <summary>
        /// Returns one row per module and rounded start, as md, ond and mn, ordered by bucket and
        /// then module; MergeMinutesData's backward scan relies on that order.
        /// </summary>
        public static List<Hashtable> GetMinutesData(string tbl, IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
        {
            if (mods == null || mods.Count == 0 || startdate > enddate) return new List<Hashtable>(0);
            StringBuilder id_in = new StringBuilder();
            foreach (PWModule mod in mods)
            {
                id_in.Append(",").Append(mod.Id);
            }
            id_in.Remove(0, 1);
            string condition = "[ModuleID] IN ({0}) AND [ModuleID]=[{1}].[Id] AND [Minutes]>0 AND ({2} OR {3})";
            string where = string.Format(condition, id_in.ToString(), PWModule._instance.TableName,
                PWDBObject.SQLBetweenDates("SwitchOnDate", startdate, enddate),
                PWDBObject.SQLBetweenDates("SwitchOffDate", startdate, enddate)
                );
            // Both branches round each start to the nearest multiple of the interval, not down to
            // it. With a 15-minute interval, a start at 10:08 goes to 10:15 and a start at 10:07
            // goes to 10:00. SQLite rounds epoch seconds by interval*60, and the other dialect
            // rounds minutes counted from VALNELIX_MINDATE.
            string round = PWDBObject.IsSqlite
			? string.Format("DateTime(Round(strftime('%s',[SwitchOnDate])/{0}.0)*{0},'unixepoch')", interval * 60)
			: string.Format("DATEADD('n',ROUND(DATEDIFF('n',{1},[SwitchOnDate])/{0})*{0},{1})", interval, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE));
            // Grouping is by module and rounded start. The whole length of each period is credited
            // to that one bucket, and FormatMinutesDataPerInterval later spreads it over the
            // following buckets.
            // SQLite: minutes from the epoch seconds; TYPES gives the rounded start and the sum their types.
            string select = PWDBObject.IsSqlite
                ? "TYPES INTEGER,DATETIME,DOUBLE;SELECT [ModuleID] as md, {0} AS ond, SUM((strftime('%s',[SwitchOffDate])-strftime('%s',[SwitchOnDate]))/60) as mn FROM [{1}],[{2}] WHERE {3} GROUP BY [ModuleID], {0} ORDER BY {0},[ModuleID]"
                : "SELECT [ModuleID] as md, {0} AS ond, SUM(DATEDIFF('n',[SwitchOnDate],[SwitchOffDate])) as mn FROM [{1}],[{2}] WHERE {3} GROUP BY [ModuleID], {0} ORDER BY {0},[ModuleID]";
            // The rounding expression is formatted into the SELECT, GROUP BY and ORDER BY alike,
            // so all three use the same bucket.
            select = string.Format(select, round, PWModule._instance.TableName, tbl, where);
            return PWDBObject.FetchList(select);
        }
        /// <summary>
        /// Same as the module overload, but selected by room. Grouping is still by module, so
        /// periods of one module in several of the listed rooms share its buckets.
        /// </summary>
        public static List<Hashtable> GetMinutesData(string tbl, IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
        {
            if (rooms == null || rooms.Count == 0 || startdate > enddate) return new List<Hashtable>(0);
            StringBuilder id_in = new StringBuilder();
            foreach (PWRoom room in rooms)
            {
                id_in.Append(",").Append(room.Id);
            }
            id_in.Remove(0, 1);
            string condition = "[RoomID] IN ({0}) AND [ModuleID]=[{1}].[Id] AND [Minutes]>0 AND ({2} OR {3})";
            string where = string.Format(condition, id_in.ToString(), PWModule._instance.TableName,
                PWDBObject.SQLBetweenDates("SwitchOnDate", startdate, enddate),
                PWDBObject.SQLBetweenDates("SwitchOffDate", startdate, enddate)
                );
            string round = PWDBObject.IsSqlite
				? string.Format("DateTime(Round(strftime('%s',[SwitchOnDate])/{0}.0)*{0},'unixepoch')", interval * 60)
				: string.Format("DATEADD('n',ROUND(DATEDIFF('n',{1},[SwitchOnDate])/{0})*{0},{1})", interval, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE));
            // SQLite: minutes from the epoch seconds; TYPES gives the rounded start and the sum their types.
            string select = PWDBObject.IsSqlite
                ? "TYPES INTEGER,DATETIME,DOUBLE;SELECT [ModuleID] as md, {0} AS ond, SUM((strftime('%s',[SwitchOffDate])-strftime('%s',[SwitchOnDate]))/60) as mn FROM [{1}],[{2}] WHERE {3} GROUP BY [ModuleID], {0} ORDER BY {0},[ModuleID]"
                : "SELECT [ModuleID] as md, {0} AS ond, SUM(DATEDIFF('n',[SwitchOnDate],[SwitchOffDate])) as mn FROM [{1}],[{2}] WHERE {3} GROUP BY [ModuleID], {0} ORDER BY {0},[ModuleID]";
            // The placeholders match the module overload: rounding expression, module table, log
            // table, WHERE clause.
            select = string.Format(select, round, PWModule._instance.TableName, tbl, where);
            return PWDBObject.FetchList(select);
        }

        #endregion
        #region Flexible/Generic On/Off data
        /// <summary>
        /// Widens the range to whole days: the start goes to midnight of from, and the end to one
        /// minute before the same time on the day after until. An until at midnight gives 23:59
        /// that day, and an until at 14:00 gives 13:59 the next day. Only the Hour resolution is
        /// handled; any other returns null.
        /// </summary>
        public static PWFormattedOnOffDataList FormatOnOffData(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            DateTime start = from.Date;
            DateTime end = until.AddDays(1).AddMinutes(-1);
            PWFormattedOnOffDataList data;
            switch (resolution)
            {
                case PWEnum.LogPeriodType.Hour: data = FormatOnOffDataPerHour(list, start, end, vtype, dtype); break;
                default: return null;
            }
            if (data == null) { return null; }
            data.resolution = resolution;
            return data;
        }
        /// <summary>
        /// Uses the same whole-day range. For interval resolutions the enum value itself is passed
        /// as the bucket length in minutes; Week goes to its own method and any other value gives
        /// null.
        /// </summary>
        public static PWFormattedMinutesDataList FormatMinutesData(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            DateTime start = from.Date;
            DateTime end = until.AddDays(1).AddMinutes(-1);
            PWFormattedMinutesDataList data;
            switch (resolution)
            {
                case PWEnum.LogPeriodType.Minute:
                case PWEnum.LogPeriodType.TwoMinutes:
                case PWEnum.LogPeriodType.ThreeMinutes:
                case PWEnum.LogPeriodType.FiveMinutes:
                case PWEnum.LogPeriodType.QuarterHour:
                case PWEnum.LogPeriodType.HalfHour:
                case PWEnum.LogPeriodType.Hour:
                case PWEnum.LogPeriodType.Day: data = FormatPercentageDataPerInterval(list, start, end, vtype, dtype, (int)resolution); break;
                case PWEnum.LogPeriodType.Week: data = FormatPercentageDataPerWeek(list, start, end, vtype, dtype); break;
                default: return null;
            }
            if (data == null) { return null; }
            data.resolution = resolution;
            return data;
        }

        /// <summary>
        /// Has an empty body; it changes nothing.
        /// </summary>
        public static void AddToData(PWFormattedOnOffDataList info, PWTariff tar, PWFormattedOnOffData data, double usage, double peakusage)
        {
        }
        /// <summary>
        /// Adds one period under its label. The date range grows to cover both of the period's
        /// dates, and the total minutes always grow. The maximum and minimum minutes change only in
        /// the OnOff view.
        /// </summary>
        public static void AddToList(PWFormattedOnOffDataList info, string nm, PWFormattedOnOffData data)
        {
            if (data == null) { return; }
            switch (info.viewtype)
            {
                case Valnelix.Util.PWEnum.LogViewType.OnOff:
                    info.maxvalue = Math.Max(info.maxvalue, data.minutes);
                    info.minvalue = Math.Min(info.minvalue, data.minutes);
                    break;
            }
            if (data.offdate < info.firstdate) { info.firstdate = data.offdate; }
            if (data.ondate < info.firstdate) { info.firstdate = data.ondate; }
            // The lastdate is raised to the latest date seen.
            if (data.offdate > info.lastdate) { info.lastdate = data.offdate; }
            if (data.ondate > info.lastdate) { info.lastdate = data.ondate; }
            info.totalminutes += data.minutes;
            // Each label gets its own list, created on first use.
            if (!info.list.ContainsKey(nm))
            {
                info.list.Add(nm, new List<PWFormattedOnOffData>());
            }
            info.list[nm].Add(data);
            info.datacount++;
        }
        /// <summary>
        /// Adds one bucket. Maximum, minimum, total minutes and datacount change only in the
        /// Occupation view, so for other views datacount stays 0 and the average in
        /// FormatPercentageDataPerInterval comes out 0.
        /// </summary>
        public static void AddToList(PWFormattedMinutesDataList info, PWFormattedMinutesData data)
        {
            if (data == null) { return; }
            switch (info.viewtype)
            {
                case Valnelix.Util.PWEnum.LogViewType.Occupation:
                    info.maxvalue = Math.Max(info.maxvalue, data.minutes);
                    info.minvalue = Math.Min(info.minvalue, data.minutes);
                    info.totalminutes += data.minutes;
                    info.datacount++;
                    break;
            }
            if (data.logdate < info.firstdate) { info.firstdate = data.logdate; }
            if (data.logdate > info.lastdate) { info.lastdate = data.logdate; }
            info.list.Add(data);
        }

        /// <summary>
        /// Turns on/off rows into periods clipped to the range and grouped by a "room\nmodule"
        /// label, or by the module name alone when no room is found. Modules that have a room may
        /// then get extra periods running up to now, marked special 1 or 2.
        /// </summary>
        public static PWFormattedOnOffDataList FormatOnOffDataPerHour(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            PWFormattedOnOffDataList info = new PWFormattedOnOffDataList(dtype,10);
            info.viewtype = vtype;
            // Starts from the module with id 0, so the first row triggers a lookup unless its id
            // equals that module's Id; in that case nm stays "".
            PWModule mod = PWModule.Get(0);
            string nm = "";
            Dictionary<PWModule, string> modulenames = new Dictionary<PWModule, string>();
            foreach (Hashtable row in list)
            {
                PWFormattedOnOffData data = new PWFormattedOnOffData(dtype);
                data.ondate = (DateTime)row["ond"];
                if (data.ondate < from) { data.ondate = from; }
                data.offdate = (DateTime)row["offd"];
                if (data.offdate > until) { data.offdate = until; }
                // The minute count is truncated, not rounded: 44.9 minutes counts as 44.
                data.minutes = (int)data.offdate.Subtract(data.ondate).TotalMinutes;
                int modid = (int)row["id"];
                // Rows come ordered by Name and SwitchOnDate, so a module's rows are consecutive
                // and the lookup runs once per run of rows. When no room is found, the module
                // name alone is the label.
                if (modid != mod.Id)
                {
                    mod = PWModule.GetFromHistory(modid, data.ondate);
                    // A module that cannot be resolved at that date has its row skipped; mod now
                    // has Id 0, so each later row of that module is looked up again and skipped
                    // too.
                    if (mod.Id == 0) { continue; }
                    PWRoom room = mod.Room;
                    if (room == null)
                    {
                        List<Hashtable> roomids = mod.GetRelatedByDate(typeof(PWRoom), "[RoomId]", null, null, data.ondate);
                        if (roomids.Count > 0)
                        {
                            room = PWClassObject.GetFromHistory(typeof(PWRoom), (int)roomids[0]["RoomId"], data.ondate) as PWRoom;
                        }
                    }
                    if (room != null)
                    {
                        nm = string.Format("{0}\n{1}", room.Name, mod.Name);
                        // Only modules with a room are recorded here, so only they get the extra
                        // periods below. Two modules with the same room and name share one label
                        // and one list.
                        if (!modulenames.ContainsKey(mod))
                        {
                            modulenames.Add(mod, nm);
                        }
                    }
                    else
                    {
                        nm = mod.Name;
                    }
                }
                AddToList(info, nm, data);
            }

            foreach (KeyValuePair<PWModule, string> kvp in modulenames)
            {
                mod = kvp.Key;
                List<PWFormattedOnOffData> list2 = info.list[kvp.Value];
                if (list2.Count > 0)
                {
                    // Special 1 applies when the module's last "on" broadcast is before the end of
                    // the range.
                    if (mod.LastReceivedOnBroadcast < until)
                    {
                        DateTime lastentry = list2[list2.Count - 1].offdate;
                        // When the broadcast time is older than the last stored end, the first
                        // sensor log entry after that end (in UTC) replaces it on the module
                        // object, converted back to local time.
                        if (mod.LastReceivedOnBroadcast < lastentry)
                        {
                            PWSensorModuleLog.SensorLogEntry le = PWSensorModuleLog.GetNearestEntryAfter(mod, lastentry.ToUniversalTime(), 1);
                            if (le != null)
                            {
                                mod.LastReceivedOnBroadcast = le.logDate.ToLocalTime();
                            }
                        }
                        // Adds a period from that broadcast time to now, unless it is still before
                        // the last stored end.
                        if (mod.LastReceivedOnBroadcast >= lastentry)
                        {
                            PWFormattedOnOffData data = new PWFormattedOnOffData(dtype);
                            data.ondate = mod.LastReceivedOnBroadcast;
                            data.offdate = DateTime.Now;
                            data.minutes = (int)data.offdate.Subtract(data.ondate).TotalMinutes;
                            data.special = 1;
                            AddToList(info, kvp.Value, data);
                        }
                    }
                    
                    // When the module was seen within its log interval, a special=2 period is
                    // added from the last stored end to now.
                    if (DateTime.Now < mod.LastSeenDate.AddMinutes(mod.GetLogInterval()))
                    {
                        // If a special 1 period was just appended, list2 now ends with it, so this
                        // period starts at that period's end, which is the current time.
                        DateTime lastentry = list2[list2.Count - 1].offdate;
                        PWFormattedOnOffData data = new PWFormattedOnOffData(dtype);
                        data.ondate = lastentry;
                        data.offdate = DateTime.Now;
                        data.minutes = (int)data.offdate.Subtract(data.ondate).TotalMinutes;
                        data.special = 2;
                        AddToList(info, kvp.Value, data);
                    }

                }
            }
            
            return info;
        }

        /// <summary>
        /// Builds the per-interval buckets, then sets each bucket's occupation as a percentage of
        /// the interval: 9 minutes of a 15-minute bucket give round(100/15*9) = 60. The list's
        /// first and last dates start at the range bounds, and AddToList only extends them.
        /// </summary>
        public static PWFormattedMinutesDataList FormatPercentageDataPerInterval(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
        {
            SortedList<DateTime, PWFormattedMinutesData> modsub = FormatMinutesDataPerInterval(list, from, until, vtype, dtype, interval);
            PWFormattedMinutesDataList info = new PWFormattedMinutesDataList(dtype, list.Count);
            info.viewtype = vtype;
            info.interval = interval;
            info.firstdate = from;
            info.lastdate = until;
            foreach (KeyValuePair<DateTime, PWFormattedMinutesData> kvp in modsub)
            {
                kvp.Value.occupation = (int)Math.Round((100 / (double)interval) * kvp.Value.minutes);
                AddToList(info, kvp.Value);
            }
            // Average minutes per counted bucket, or 0 when none was counted.
            info.avgvalue = info.datacount > 0 ? info.totalminutes / info.datacount : 0;
            return info;
        }
        /// <summary>
        /// Weekly version: the range is widened to whole weeks and occupation is computed against
        /// the Week enum value taken as minutes.
        /// </summary>
        public static PWFormattedMinutesDataList FormatPercentageDataPerWeek(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            int interval = (int)PWEnum.LogPeriodType.Week;
            DateTime newfrom = from.Date;
            // The start steps back to the first day of the week of the UI culture.
            while ((int)newfrom.DayOfWeek != (int)System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek)
            {
                newfrom = newfrom.AddDays(-1);
            }
            // The end becomes one minute before the same time on the following day, as in
            // FormatMinutesData.
            DateTime newuntil = until.AddDays(1).AddMinutes(-1);
            SortedList<int, PWFormattedMinutesData> modsub = FormatMinutesDataPerWeek(list, newfrom, newuntil, vtype, dtype);
            PWFormattedMinutesDataList info = new PWFormattedMinutesDataList(dtype, list.Count);
            info.viewtype = vtype;
            info.interval = interval;
            info.firstdate = newfrom;
            info.lastdate = newuntil;
            foreach (KeyValuePair<int, PWFormattedMinutesData> kvp in modsub)
            {
                kvp.Value.occupation = (int)Math.Round((100 / (double)interval) * kvp.Value.minutes);
                AddToList(info, kvp.Value);
            }
            return info;
        }

        /// <summary>
        /// Per module, spreads each row's minutes forward from its bucket, filling at most interval
        /// minutes per bucket. It then adds the modules together bucket by bucket, divides by the
        /// number of modules, and finally adds empty buckets across the range.
        /// </summary>
        public static SortedList<DateTime, PWFormattedMinutesData> FormatMinutesDataPerInterval(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
        {
            Dictionary<int, SortedList<DateTime, PWFormattedMinutesData>> dictmod = new Dictionary<int, SortedList<DateTime, PWFormattedMinutesData>>(1);
            SortedList<DateTime, PWFormattedMinutesData> modsub;
            foreach (Hashtable row in list)
            {
                int modid = (int)row["md"];
                if (!dictmod.TryGetValue(modid, out modsub))
                {
                    modsub = dictmod[modid] = new SortedList<DateTime, PWFormattedMinutesData>(list.Count);
                }
                DateTime logdate = (DateTime)row["ond"];
                // The cast goes through double: the minutes column must arrive boxed as a double.
                int minutes = (int)(double)row["mn"];
                while (minutes > 0)
                {
                    PWFormattedMinutesData data;
                    if (!modsub.TryGetValue(logdate, out data))
                    {
                        data = modsub[logdate] = new PWFormattedMinutesData(dtype,logdate);
                    }
                    // Example with interval 15: 40 minutes at 10:00 give 15 at 10:00, 15 at 10:15
                    // and 10 at 10:30. If 10:00 already held 10, it is still capped at 15 and the
                    // rest carries on as before.
                    data.minutes = Math.Min(data.minutes + minutes, interval);
                    minutes -= interval;
                    logdate = logdate.AddMinutes(interval);
                }
            }
            SortedList<DateTime, PWFormattedMinutesData> result = null;
            if (dictmod.Count > 0)
            {
                // The divisor is the number of modules in the data, including modules with no
                // entry for a given bucket. Example: 15 and 6 give 21/2 = 10.5, which Math.Round
                // turns into 10.
                int divider = dictmod.Count;
                foreach (KeyValuePair<int, SortedList<DateTime, PWFormattedMinutesData>> kvp in dictmod)
                {
                    if (result == null)
                    {
                        // The first module's list becomes the result itself, so its bucket objects
                        // are changed by the sums below.
                        result = kvp.Value;
                    }
                    else
                    {
                        foreach (KeyValuePair<DateTime, PWFormattedMinutesData> subkvp in kvp.Value)
                        {
                            PWFormattedMinutesData pwfmd2;
                            if (!result.TryGetValue(subkvp.Key, out pwfmd2))
                            {
                                result[subkvp.Key] = pwfmd2 = subkvp.Value;
                            }
                            else
                            {
                                pwfmd2.minutes += subkvp.Value.minutes;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<DateTime, PWFormattedMinutesData> kvp in result)
                {
                    kvp.Value.minutes = (int)Math.Round((double)kvp.Value.minutes / (double)divider);
                }
            } else {
                result = new SortedList<DateTime, PWFormattedMinutesData>(0);
            }
            // Adds empty buckets at from, from+interval and so on, up to but not including until.
            // A bucket from the data that is not on this grid stays under its own key.
            for (DateTime logdate = from; logdate < until; logdate = logdate.AddMinutes(interval))
            {
                if (!result.ContainsKey(logdate))
                {
                    result[logdate] = new PWFormattedMinutesData(dtype,logdate);
                }
            }
            return result;
        }
        /// <summary>
        /// Weekly version of FormatMinutesDataPerInterval. The minutes are stepped forward by the
        /// Week enum value taken as minutes, and a week's overflow is carried into the next one.
        /// </summary>
        public static SortedList<int, PWFormattedMinutesData> FormatMinutesDataPerWeek(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            Dictionary<int, SortedList<int, PWFormattedMinutesData>> dictmod = new Dictionary<int, SortedList<int, PWFormattedMinutesData>>(1);
            int interval = (int)PWEnum.LogPeriodType.Week;
            SortedList<int, PWFormattedMinutesData> modsub;
            foreach (Hashtable row in list)
            {
                int modid = (int)row["md"];
                if (!dictmod.TryGetValue(modid, out modsub))
                {
                    modsub = dictmod[modid] = new SortedList<int, PWFormattedMinutesData>(list.Count);
                }
                DateTime logdate = (DateTime)row["ond"];
                int minutes = (int)(double)row["mn"];
                while (minutes > 0)
                {
                    // The buckets are keyed by PWFormat.WeekNumber, which holds the year
                    // (year*100+week), so weeks of different years stay apart in calendar order.
                    int subid = PWFormat.WeekNumber(logdate);
                    PWFormattedMinutesData data;
                    if (!modsub.TryGetValue(subid, out data))
                    {
                        data = modsub[subid] = new PWFormattedMinutesData(dtype, subid);
                    }
                    // Example with interval W: a week already holding W−100 that receives 300
                    // reaches W+200. The check below caps it at W and carries the 200 over into
                    // the following week.
                    data.minutes += Math.Min(minutes, interval);
                    minutes -= interval;
                    if (data.minutes > interval)
                    {
                        minutes = data.minutes - interval;
                        data.minutes = interval;
                    }
                    logdate = logdate.AddMinutes(interval);
                }
            }
            SortedList<int, PWFormattedMinutesData> result = null;
            if (dictmod.Count > 0)
            {
                // Averages across modules as in the interval version, rounding the same way.
                int divider = dictmod.Count;
                foreach (KeyValuePair<int, SortedList<int, PWFormattedMinutesData>> kvp in dictmod)
                {
                    if (result == null)
                    {
                        result = kvp.Value;
                    }
                    else
                    {
                        foreach (KeyValuePair<int, PWFormattedMinutesData> subkvp in kvp.Value)
                        {
                            PWFormattedMinutesData pwfmd2;
                            if (!result.TryGetValue(subkvp.Key, out pwfmd2))
                            {
                                result[subkvp.Key] = pwfmd2 = subkvp.Value;
                            }
                            else
                            {
                                pwfmd2.minutes += subkvp.Value.minutes;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<int, PWFormattedMinutesData> kvp in result)
                {
                    kvp.Value.minutes = (int)Math.Round((double)kvp.Value.minutes / (double)divider);
                }
            }
            else
            {
                result = new SortedList<int, PWFormattedMinutesData>(0);
            }
            // Adds an empty bucket for every week number met while stepping from the widened start
            // to the end.
            for (DateTime logdate = from; logdate < until; logdate = logdate.AddMinutes(interval))
            {
                int subid = PWFormat.WeekNumber(logdate);
                if (!result.ContainsKey(subid))
                {
                    result[subid] = new PWFormattedMinutesData(dtype, subid);
                }
            }
           return result;
        }
		#endregion

        /// <summary>
        /// Returns the earliest start and latest end of the main-table rows that start between
        /// VALNELIX_MINDATE and now. With no row, it returns the current time first and midnight
        /// today second.
        /// </summary>
        public static DateTime[] GetLogPeriod()
        {
            string query = string.Format((PWDBObject.IsSqlite ? "TYPES DATETIME,DATETIME;" : "") + "SELECT MIN([SwitchOnDate]) AS [min], MAX([SwitchOffDate]) AS [max] FROM [{0}] WHERE [SwitchOndate] BETWEEN {1} AND {2}", _tablename, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE), PWDBObject.SQLNow);
            Hashtable row = PWDBObject.FetchRow(query);
            if (row == null) { return new DateTime[] { DateTime.Now, DateTime.Today }; }
            // A minimum or maximum at or before VALNELIX_MINDATE is replaced by today.
            return new DateTime[] {
                (DateTime)row["min"]>Constant.VALNELIX_MINDATE ? (DateTime)row["min"] : DateTime.Today,
                (DateTime)row["max"]>Constant.VALNELIX_MINDATE ? (DateTime)row["max"] : DateTime.Today
                };
        }

    }
}
