/*
 * Keeps sensor-module log rows, four entries per row, and turns them into higher-level records.
 * Each module gets a lazily loaded cache of entries keyed by index, plus a list of switch-off
 * entries still waiting for their switch-on. ProcessRow and ProcessIncompleteEntries both feed
 * ProcessEntries. For type 0x5 modules, ProcessEntries stores sense logs from each valid entry;
 * for type 0x6, it pairs a switch-off with the nearest earlier switch-on and stores a scan log. A
 * FIFO-bounded cache reuses PWSensorModuleLog objects by module and log address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWSensorModuleLog : PWModuleLog
    {
        internal static PWModuleLog _instance;
        internal static string _tablename;

        /// <summary>
        /// Per-module entry cache, keyed by entry index (LogAddress * 4 + slot). ProcessEntries
        /// locks each inner dictionary before reading or changing it.
        /// </summary>
        internal static Dictionary<int, SortedDictionary<int, SensorLogEntry>> _sensorlogcache = new Dictionary<int, SortedDictionary<int, SensorLogEntry>>();

        /// <summary>
        /// Loads on first use from the database, starting two addresses before the module's
        /// LastCompleteAddress, so that recent switch-on entries are there to pair with. Only the
        /// outer dictionary is locked here, so the database read also happens under that lock.
        /// </summary>
        internal static SortedDictionary<int, SensorLogEntry> _getSensorLogCache(int id)
        {
            SortedDictionary<int, SensorLogEntry> cache;
            lock (_sensorlogcache)
            {
                if (!_sensorlogcache.TryGetValue(id, out cache))
                {
                    PWModule module = PWModule.Get(id);
                    cache = GetEntries(id, module.LastCompleteAddress - 2);
                    _sensorlogcache[id] = cache;
                }
            }
            return cache;
        }

        /// <summary>
        /// Per-module switch-off entries that ProcessEntries could not yet pair with a switch-on
        /// entry.
        /// </summary>
        internal static Dictionary<int, List<SensorLogEntry>> _sensorincompletelog = new Dictionary<int, List<SensorLogEntry>>();

        internal static List<SensorLogEntry> _getSensorIncompleteLog(int id)
        {
            List<SensorLogEntry> incomplete;
            lock (_sensorincompletelog)
            {
                if (!_sensorincompletelog.TryGetValue(id, out incomplete))
                {
                    incomplete = new List<SensorLogEntry>();
                    _sensorincompletelog[id] = incomplete;
                }
            }
            return incomplete;
        }

        #region Functions

        /// <summary>
        /// Each row expands into four SensorLogEntry objects, and only valid ones are kept. For
        /// example, a row at LogAddress 10 yields indices 40 to 43. A later row with the same index
        /// overwrites an earlier one.
        /// </summary>
        public static SortedDictionary<int, SensorLogEntry> GetEntries(int id, int startaddress)
        {
            SortedDictionary<int, SensorLogEntry> entries = new SortedDictionary<int, SensorLogEntry>();
            PWModule module = PWModule.Get(id);
            string sql = String.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogAddress]>={2}", _tablename, id, startaddress);
            List<Hashtable> rows = FetchList(sql);
            foreach (Hashtable row in rows)
            {
                for (int ix = 0; ix < 4; ix++)
                {
                    SensorLogEntry entry = new SensorLogEntry(row, ix);
                    if (entry.valid)
                    {
                        entries[entry.index] = entry;
                    }
                }
            }
            return entries;
        }

        #endregion

        #region Static Accessors

        public static PWDataObject Root
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Passes store=true, so ProcessEntries returns a new object unless it throws, and the
        /// result is then true.
        /// </summary>
        public static bool ProcessRow(PWModule mod, Hashtable row)
        {
            try
            {
                Int32 id = (Int32)row["ModuleID"];
                if (id != mod.Id)
                    return false;
                List<LogEntry> les = new List<LogEntry>(4);
                for (int i = 0; i < 4; i++)
                    les.Add(new SensorLogEntry(row, i));

                // A row belonging to another module, or any exception, gives false.
                return (ProcessEntries(mod, les, true, 0) != null);
            }
            catch (Exception)
            {
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Walks entries in index order and returns the one just before the first entry dated at or
        /// after dt. This is null when that first match is the very first entry. If no entry
        /// reaches dt, null is returned.
        /// </summary>
        public static SensorLogEntry getNearestEntryBefore(SortedDictionary<int, SensorLogEntry> list, DateTime dt)
        {
            SensorLogEntry prev = null;
            foreach (KeyValuePair<int, SensorLogEntry> entry in list)
            {
                if (entry.Value.logDate >= dt)
                    return prev;

                prev = entry.Value;

            }
            return null;

        }

        /// <summary>
        /// Walks in date order and returns the first entry strictly later than dt.
        /// </summary>
        private static SensorLogEntry getNearestEntryAfter(
            SortedDictionary<DateTime, SensorLogEntry> list, DateTime dt)
        {
            foreach (KeyValuePair<DateTime, SensorLogEntry> entry in list)
            {
                if (entry.Key > dt)
                    return entry.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the lowest-index cached entry dated at or after dt whose valueA equals avalue
        /// exactly, under the cache lock.
        /// </summary>
        public static SensorLogEntry GetNearestEntryAfter(PWModule mod, DateTime dt, double avalue)
        {
            SortedDictionary<int, SensorLogEntry> cache = _getSensorLogCache(mod.Id);
            lock (cache)
            {
                foreach (KeyValuePair<int, SensorLogEntry> entry in cache)
                {
                    if (entry.Value.logDate >= dt && entry.Value.valueA == avalue)
                        return entry.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Walks backwards from index-1 over consecutive indices. It returns null at the first
        /// missing index or at an earlier switch-off (valueA 0). It returns the first switch-on
        /// (valueA 1) and skips other values. For example, for index 42 with 41=2.5 and 40=1, it
        /// skips 41 and returns 40.
        /// </summary>
        public static SensorLogEntry getSwitchedOnEntry(
            SortedDictionary<int, SensorLogEntry> list, int index)
        {
            int i = index - 1;
            for (; i >= 0; i--)
            {
                SensorLogEntry prev;
                if (!list.TryGetValue(i, out prev))
                    return null;

                if ((int)prev.valueA == 0)
                    return null;

                if ((int)prev.valueA == 1)
                    return prev;

            }
            return null;
        }

        /// <summary>
        /// Takes a snapshot of the pending list and clears it under its lock. It then reprocesses
        /// without holding that lock, so entries that still have no switch-on are added back by
        /// ProcessEntries. The log address is taken from the first entry's index, for example 43
        /// &gt;&gt; 2 = 10.
        /// </summary>
        public static void ProcessIncompleteEntries(PWModule mod)
        {
            List<SensorLogEntry> incomplete = _getSensorIncompleteLog(mod.Id);
            List<LogEntry> ies = null;
            lock (incomplete)
            {
                if (incomplete.Count > 0)
                {
                    ies = new List<LogEntry>(incomplete.Count);
                    foreach (LogEntry le in incomplete)
                        ies.Add(le);

                    incomplete.Clear();
                }
            }
            if (ies != null)
                ProcessEntries(mod, ies, false, ies[0].index >> 2);
        }

        /// <summary>
        /// Holds the module's cache lock for the whole batch. The incomplete-list lock is taken
        /// inside it, never the other way round. Invalid entries and module types other than 0x5
        /// and 0x6 are skipped. Any exception ends the batch with null, leaving the entries
        /// processed so far in place.
        /// </summary>
        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> les, bool store, int logaddress)
        {


            try
            {
                SortedDictionary<int, SensorLogEntry> cache = _getSensorLogCache(mod.Id);
                lock (cache)
                {
                    SensorLogEntry lastswitchoff = null;
                    foreach (SensorLogEntry sle in les)
                    {
                        if (sle.valid)
                        {
                            switch (mod.Type)
                            {
                                // Type 0x5 entries are not cached. Each one becomes a sense log
                                // built from its local time and both values, and it is stored only
                                // when GetFromInterval returns one.
                                case 0x5:
                                    //this one is different
                                    PWSenseLog sl = PWSenseLog.GetFromInterval(mod, sle.logDate.ToLocalTime(), sle.valueA, sle.valueB);
                                    if (sl == null)
                                        continue;
                                    sl.Store(mod);
                                    continue;
                                case 0x6:

                                    //we only care for switching events
                                    switch ((int)sle.valueA)
                                    {
                                        case 1:
                                            // A switch-on is cached so that a later switch-off, in
                                            // this batch or another, can find it.
                                            cache[sle.index] = sle;
                                            lastswitchoff = sle;
                                            continue;
                                        case 0:
                                            // The switch-off is cached before the search. The
                                            // search starts at index-1, so this does not affect
                                            // the result.
                                            cache[sle.index] = sle;
                                            SensorLogEntry prev = getSwitchedOnEntry(cache, sle.index);
                                            if (prev == null)
                                            {
                                                //move it to incomplete log and continue;
                                                List<SensorLogEntry> incomplete = _getSensorIncompleteLog(mod.Id);
                                                lock (incomplete)
                                                {
                                                    incomplete.Add(sle);
                                                }
                                                continue;
                                            }
                                            // The scan log spans from the switch-on time to the
                                            // switch-off time, both converted to local time.
                                            PWScanLog scanLog = new PWScanLog(mod, prev.logDate.ToLocalTime(), sle.logDate.ToLocalTime());
                                            scanLog.Store(mod);
                                            if (sle == lastswitchoff)
                                                lastswitchoff = null;
                                            break;
                                        default:
                                            continue;
                                    }
                                    break;
                            }
                        }
                    }
                }
                return store ? new PWSensorModuleLog(mod.Id, logaddress) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Recalculates the sensor scans using the saved log results in DB.
        /// </summary>
        public static int ReprocessModule(PWModule mod, DateTime fromdate)
        {
            // Every path returns 0, including a null module and a caught error.
            if (mod == null)
                return 0;
            try
            {
                // First pass: rows from the processed table after the module's first seen address
                // whose Processed date is on or after fromdate, in address order.
                string psql = "SELECT * FROM [{0}_processed] WHERE [ModuleID]={1} AND [LogAddress]>{2} AND [Processed]>={3} ORDER BY [LogAddress]";
                PWDBObject.ProcessRows(String.Format(psql, _tablename, mod.Id, mod.FirstSeenLogAddress, PWDBObject.ToSQLDate(fromdate)),
                    LogRowReprocessingHandler);
                // Second pass: every raw row after the first seen address, in address order, with
                // the same handler.
                string sql = "SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogAddress]>{2} ORDER BY [LogAddress]";
                PWDBObject.ProcessRows(String.Format(sql, _tablename, mod.Id, mod.FirstSeenLogAddress, PWDBObject.ToSQLDate(fromdate)),
                    LogRowReprocessingHandler);
                return 0;
            }
            catch
            {
                //just ignore error
            }
            return 0;
        }

        /// <summary>
        /// Together with the history list, this gives a FIFO cache: the list records insertion
        /// order, and the oldest keys are evicted first.
        /// </summary>
        private static Dictionary<ulong, PWSensorModuleLog> _modlogcache = new Dictionary<ulong, PWSensorModuleLog>();
        private static List<ulong> _modlogcachehistory = new List<ulong>();

        public static PWSensorModuleLog Get(int modid, int logaddress)
        {
            // Packs the module id into the upper 32 bits and the address into the lower 32 bits.
            // For example, modid 3 with logaddress 10 gives 0x000000030000000A. The uint cast
            // keeps a negative address from spilling into the upper half.
            ulong id = ((ulong)modid << 32) | (uint)logaddress;
            PWSensorModuleLog result;
            lock (_modlogcache)
            {
                if (!_modlogcache.TryGetValue(id, out result))
                {
                    // trim cache history
                    while (_modlogcachehistory.Count > MaxCacheSize)
                    {
                        ulong oldkey = _modlogcachehistory[0];
                        _modlogcachehistory.RemoveAt(0);
                        _modlogcache.Remove(oldkey);
                    }

                    result = new PWSensorModuleLog(modid, logaddress);
                    _modlogcache[id] = result;
                    _modlogcachehistory.Add(id);
                }
            }
            return result;
        }
        /// <summary>
        /// Lookup only: returns null on a miss and never creates an object.
        /// </summary>
        private static PWModuleLog Get(ulong id)
        {
            PWSensorModuleLog result;
            lock (_modlogcache)
            {
                if (!_modlogcache.TryGetValue(id, out result))
                    return null;
            }
            return result;
        }

        #region Contruction & Initialization

        public PWSensorModuleLog()
        {
        }

        public PWSensorModuleLog(Hashtable row)
            : base(row)
        {

        }

        public PWSensorModuleLog(int modid, int logaddress)
            : base(modid, logaddress)
        {

        }

        /// <summary>
        /// Runs once. After the shared instance exists, later calls leave the table name and the
        /// instance unchanged.
        /// </summary>
        public override void Init()
        {
            if (_instance != null)
                return;
            _tablename = GetTableName(GetType());
            _instance = new PWSensorModuleLog();
        }

        #endregion
        public override string TableName
        {
            get
            {
                return _tablename;
            }
        }

        public override List<LogEntry> LogData
        {
            get
            {
                // Always builds four entries from the current row, valid or not.
                List<LogEntry> les = new List<LogEntry>(4);
                for (int ix = 0; ix < 4; ix++)
                {
                    SensorLogEntry je = new SensorLogEntry(Row, ix);
                    les.Add(je);
                }
                return les;
            }
            set
            {
                // Writes one set of columns per entry given, so fewer than four entries leave the
                // remaining slots unchanged.
                int i = value.Count;
                for (int ix = 0; ix < i; ix++)
                {
                    SensorLogEntry je = value[ix] as SensorLogEntry;
                    this["LogDate" + ix] = je.logDate;
                    this["SensorValueA" + ix] = je.valueA;
                    this["SensorValueB" + ix] = je.valueB;
                }
            }
        }

        #region Inner Classes

        public class SensorLogEntry : LogEntry
        {
            public double valueA;
            public double valueB;

            public SensorLogEntry()
            {
            }

            public SensorLogEntry(Hashtable row, int ix)
                : base(row, ix)
            {
                // Index = LogAddress * 4 + slot, so a row's four slots map to consecutive,
                // non-overlapping indices.
                index = ((Int32)row["LogAddress"] << 2) + ix;
                valueA = (Double)row["SensorValueA" + ix];
                valueB = (Double)row["SensorValueB" + ix];
                // Positive values below 0.001 make the entry invalid. This includes the marker
                // values set below, while zero and negatives stay valid. For example, 0.0005 is
                // invalid and 0 is valid.
                if (valid)
                    valid = (valueA <= 0 || valueA >= 0.001);
            }

            public override void SetNonexisting()
            {
                // Log entry position not present, intentionally different from ignore value
                valid = false;
                logDate = Constant.NULLDATE;
                valueA = valueB = 0.000000002;
            }

            public override void SetIgnore()
            {
                // Implies log entry present but not used
                logDate = Constant.VALNELIX_IGNOREDATE;
                // This ignore marker is below 0.001 but differs from the non-existing marker, so
                // the two cases stay distinguishable.
                valueA = valueB = 0.000000001;
            }
        }

        #endregion
    }
}
