using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWPulseLog : PWDataObject
    {
        internal static PWPulseLog _instance = null; // dummy root instance
        /// <summary>
        /// The cache is keyed by module object, then by the exact date passed in, with no rounding.
        /// </summary>
        private static Dictionary<PWModule, Dictionary<DateTime, PWPulseLog>> _pulselogcache=new Dictionary<PWModule,Dictionary<DateTime,PWPulseLog>>();
        internal static string _tablename;

        public int ModuleId;
        public DateTime LogDate;
        public double PulseCount;

        public bool _newRow = false;

        private PWModule _module;

        public static ulong CalcId(int modid, int logaddress)
        {
            // The module id fills the upper 32 bits and the log address the lower 32, e.g. module
            // 2 and address 5 give 0x0000000200000005.
            return ((ulong)modid << 32) | (uint)logaddress;
        }

        public override void Init()
        {
            if (_instance != null) return;

            _tablename = GetTableName(this.GetType());
            _instance = new PWPulseLog();
        }

        public override string TableName
        {
            get { return _tablename; }
        }

        /// <summary>
        /// Root property
        /// </summary>
        public static PWPulseLog Root
        {
            get { return _instance; }
        }

        /// <summary>
        /// update internal ids
        /// </summary>
        /// <param name="row"></param>
        public void _init(Hashtable row)
        {
            if (row == null) return;
            try
            {
                ModuleId = (int)row["ModuleID"];
                // Stored dates are already UTC, as in the date constructor, and are marked as such.
                LogDate = DateTime.SpecifyKind((DateTime)row["LogDate"], DateTimeKind.Utc);
                PulseCount = (double)row["PulseCount"];
            }
            catch (Exception) { }
        }

        /// <summary>
        /// default ctor
        /// </summary>
        public PWPulseLog() : base() { }

        /// <summary>
        /// initialize using input row
        /// </summary>
        /// <param name="row"></param>
        public PWPulseLog(Hashtable row)
            : base(row)
        {
            _init(row);
        }
        /// <summary>
        /// Get pulse log for a module (cached)
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static PWPulseLog Get(PWModule mod, DateTime date)
        {
            lock (_pulselogcache)
            {
                Dictionary<DateTime, PWPulseLog> d;
                if (!_pulselogcache.TryGetValue(mod, out d))
                {
                    _pulselogcache[mod] = d = new Dictionary<DateTime, PWPulseLog>();
                }
                PWPulseLog log;
                if (!d.TryGetValue(date, out log))
                {
                    // A new log is loaded from the database at creation, so later Get calls reuse
                    // its state without reading again.
                    d[date] = log = new PWPulseLog(mod, date);
                }
                return log;
            }
        }

        /// <summary>
        /// constructor to build new record
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="date"></param>
        public PWPulseLog(PWModule mod, DateTime date)
        {
            _module = mod;
            ModuleId = mod.Id;
            LogDate = date.ToUniversalTime();
            // The query uses the UTC form held in LogDate.
            Load(mod.Id, LogDate);
        }

        public PWModule Module
        {
            get
            {
                // The cached module is refetched whenever ModuleId has changed.
                return _module == null || _module.Id != ModuleId 
                    ? _module = PWModule.Get(ModuleId)
                    : _module;
            }
        }

        /// <summary>
        /// load from database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public Hashtable Load(int id, DateTime date)
        {
            return Load(_tablename, id, date);
        }

        public Hashtable Load(string tbl, int id, DateTime date)
        {
            string sdatetime = ToSQLDateTime(date);
            data = FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}", tbl, id, sdatetime));
            _newRow = (data == null);
            if (_newRow)
            {
                data = new Hashtable();
            }
            else
            {
                _init(data);
            }
            updatedData = new Hashtable();
            return data;
        }

        /// <summary>
        /// store row in database
        /// </summary>
        /// <param name="seldata"></param>
        public void Store()
        {
            Store(_tablename);
        }

        public void Store(string tbl)
        {
            AssertTableName();
            // Storing with module 0 logs a warning but still writes the row.
            if (ModuleId == 0) dbgWrite("Data not assigned to module!");
            Set("ModuleID", ModuleId);
            Set("LogDate", LogDate);
            Set("PulseCount", PulseCount);
            Set("ChangedDate", DateTime.Now);
            string qry;
            if (_newRow)
            {
                qry = BuildInsert(tbl, updatedData);
                _newRow = false;
            }
            else
            {
                // An existing row is written only when something was Set; the Set calls above
                // always fill updatedData, so in practice updates always run.
                if (this.updatedData.Count == 0) return;
                qry = BuildUpdate(tbl, updatedData, string.Format("[ModuleID]={0} AND [LogDate]={1}", ModuleId, ToSQLDateTime(LogDate)));
            }
            ExecuteQuery(qry);
        }

        /// <summary>
        /// before x date (not including)
        /// deletes all pulselogs of the module
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="startdate"></param>
        public static void CleanUp(PWModule mod, DateTime startdate)
        {
            // The delete removes older rows of the given module only.
            string qry = string.Format(@"DELETE FROM {0} WHERE [ModuleID]={2} AND [LogDate]<{1}", _tablename, ToSQLDate(startdate), mod.Id);
            ForceQuery(qry);
        }


        public static List<Hashtable> GetData(PWModule mod, DateTime startdate, DateTime enddate, int interval)
        {
            if (mod == null || startdate > enddate) return new List<Hashtable>(0);

            string whr = string.Format("[ModuleID] = {0} AND {1}", mod.Id, SQLBetweenDates("LogDate", startdate, enddate));

            return GetData(_tablename, whr, interval);
        }

        public static List<Hashtable> GetData(string tbl, string whr, int interval)
        {
            // Dates are rounded to the nearest interval mark, in seconds since the epoch on SQLite
            // or in minutes from a base date otherwise.
            string colj = IsSqlite
                ? string.Format(@"DateTime(Round(strftime('%s',[LogDate])/{0}.0)*{0},'unixepoch')", interval*60)
                : string.Format(@"DATEADD('n',ROUND(DATEDIFF('n',{1},[LogDate])/{0})*{0},{1})", interval, ToSQLDate(Constant.VALNELIX_MINDATE));

            // SQLite hands the rounded date back as text; TYPES gives it (and the sum) its type, as callers read them.
            return FetchList(string.Format((IsSqlite ? "TYPES DATETIME,DOUBLE;" : "") + @"SELECT {0} AS ld, SUM([PulseCount]) AS pl FROM [{1}] WHERE {2} GROUP BY {0} ORDER BY {0}", colj, tbl, whr));
        }
    }
}
