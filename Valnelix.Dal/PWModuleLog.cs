/*
 * Caches, stores and scans per-module log rows, where each row is keyed by a module id and a log
 * address. Constructing by module and address looks the row up in a shared static cache under a
 * lock. On a miss it fetches the row from the database and evicts the oldest ids first. Store then
 * writes an INSERT or UPDATE and puts the row back in the cache. Static helpers send each module
 * type to a derived class: types 1 and 2 go to the power log and types 5 and 6 to the sensor log,
 * for table names, reprocessing and row processing. Other helpers find addresses whose four log
 * slots are incomplete, merge or prune buffer tables, and clear a module's rows together with its
 * cached state.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public abstract class PWModuleLog:PWDataObject
    {
        /// <summary>
        /// Eviction runs before the new id is added and stops once the history length is no longer
        /// above this value, so up to MaxCacheSize + 1 ids can remain afterwards.
        /// </summary>
        public static int MaxCacheSize = 1000;
        /// <summary>
        /// Keyed by CalcId. A null value is cached too, recording that no database row exists, so
        /// TryGetValue succeeds for that id and the row is not fetched again.
        /// </summary>
        private static Dictionary<ulong, Hashtable> _modlogrowcache = new Dictionary<ulong, Hashtable>();
        /// <summary>
        /// Ids in the order they were added, oldest at index 0, which is evicted first. Store also
        /// appends, so an id can appear more than once.
        /// </summary>
        private static List<ulong> _modlogrowcachehistory = new List<ulong>();
        /// <summary>
        /// Set to the history length only when the constructor adds to the cache.
        /// </summary>
        public static int _modLogRowCacheCount = 0;
        /// <summary>
        /// True when no stored row exists, which makes Store issue an INSERT rather than an UPDATE.
        /// </summary>
        protected bool _newrow;

        public class LogDateEntry
        {
            public DateTime LogDate;
            public SortedDictionary<int, PWModuleLog.LogEntry> NewEntries;

            public LogDateEntry(DateTime logdate)
            {
                LogDate = logdate;
                NewEntries = new SortedDictionary<int, LogEntry>();
            }
        }

        /// <summary>
        /// One of the four slots (suffix 0 to 3) of a log row.
        /// </summary>
        public abstract class LogEntry
        {
            public int index;
            public DateTime logDate;
            public bool valid;
            public bool Proccessed;
        
            public LogEntry()
            {
                logDate = DateTime.MinValue;
                valid = false;
            }

            public LogEntry(Hashtable row, int ix)
            {
                logDate = (DateTime)row["LogDate" + ix];
                DateTime ldusdt = (DateTime)row["LogDate" + ix];
                // Valid only if the slot date is on or after VALNELIX_VALIDDATE and less than two
                // days before now. For example, a reading from 36 hours ago is valid and one from
                // 50 hours ago is not. PowerLogEntry overwrites this flag.
                valid = ldusdt >= Constant.VALNELIX_VALIDDATE && DateTime.Now.Subtract(ldusdt).TotalDays < 2;
            }

            /// <summary>
            /// No-ops here; PowerLogEntry overrides both to write marker values into the slot.
            /// </summary>
            public virtual void SetNonexisting() { }
            public virtual void SetIgnore() { }
        }

        public static int TotalMissingEntriesCount = 0;
        public static int MaxMissingEntriesCount = 10000;
        public ulong Id;
        public static ulong CalcId(int modid, int logaddress)
        {
            // Module id goes in the upper 32 bits and the address, as uint, in the lower 32, so a
            // negative address cannot spill into the module bits. For example, module 5 and
            // address 300 give 5·2³² + 300 = 21474836780. Clear recovers the module id by shifting
            // right 32.
            return (((ulong)modid << 32) | (uint)logaddress);
        }

        public PWModuleLog() : base() { }

        public PWModuleLog(Hashtable row)
            : base(row)
        {
            _newrow = (row == null);
        }

        public PWModuleLog(int modid, int logaddress)
        {
            // The lock covers the database fetch, so concurrent constructors wait for each other
            // even on different ids.
            Id = CalcId(modid, logaddress);
            Hashtable row;
            lock (_modlogrowcache)
            {
                if (!_modlogrowcache.TryGetValue(Id, out row))
                {
                    row = FetchRow(GetType(), String.Format("[ModuleID]={0} AND [LogAddress]={1}", modid, logaddress));
                    while (_modlogrowcachehistory.Count > MaxCacheSize)
                    {
                        ulong oldestId = _modlogrowcachehistory[0];
                        _modlogrowcachehistory.RemoveAt(0);
                        _modlogrowcache.Remove(oldestId);
                    }
                    _modlogrowcache[Id] = row;
                    _modlogrowcachehistory.Add(Id);
                    _modLogRowCacheCount = _modlogrowcachehistory.Count;
                }
            }
            // data is replaced only when a row exists. ModuleId and LogAddress are set in both
            // cases, so a new row still carries its key columns.
            if (row != null)
            {
                data = row;
            }
            _newrow = (row == null);
            ModuleId = modid;
            LogAddress = logaddress;
        }

        public bool IsNewRow
        {
            get { return (_newrow); }
        }

        public void Store(string tablename)
        {
            string sql = null;
            // The key is recomputed from the current Module and LogAddress. If it no longer
            // matches the Id taken at construction, nothing is written and the cache is left as it
            // is.
            ulong newid = CalcId(Module.Id, LogAddress);
            if (newid != Id)
            {
                if (!PWProcess.IsTerminating)
                {
                }
                return;
            }
            // Gives Processed a value (NULLDATE) whenever the pending changes don't already set
            // it.
            if (!updatedData.ContainsKey("Processed"))
            {
                this["Processed"] = Constant.NULLDATE;
            }
            if (_newrow)
            {
                // A new row starts with zero retries and is inserted with all pending values. The
                // flag is then cleared so later calls update instead.
                Retries = 0;
                sql = BuildInsert(tablename, updatedData, null);
                _newrow = false;
            }
            else
            {
                // An existing row with no pending changes causes no query and no cache refresh.
                if (updatedData.Count == 0)
                {
                    return;
                }
                // The WHERE clause takes its key values from Row, not from the Id.
                sql = BuildUpdate(tablename, updatedData, String.Format("[ModuleID]={0} AND [LogAddress]={1}", Row["ModuleID"], Row["LogAddress"]));
            }
            ExecuteQuery(sql);
            updatedData.Clear();
            // Refreshes the cached row so later constructors for this id see what was just
            // written.
            lock (_modlogrowcache)
            {
                _modlogrowcache[Id] = Row;
                _modlogrowcachehistory.Add(Id);
            }
        }

        public void Store()
        {
            // Checks that a table name is set before storing; StoreProcessed skips this check and
            // can be overridden to store elsewhere.
            AssertTableName();
            Store(tableName);
        }

        public virtual void StoreProcessed()
        {
            Store(tableName);
        }

        public virtual List<LogEntry> LogData { get; set; }

        public PWModule Module
        {
            // Looks the module up by ModuleID on every access; the setter stores only the id.
            get { return (PWModule.Get((int)this["ModuleID"])); }
            set { this["ModuleID"] = value.Id; }
        }

        public int ModuleId
        {
            get { return ((int)this["ModuleID"]); }
            set { this["ModuleID"] = value; }
        }
        public int LogAddress
        {
            get { return ((int)this["LogAddress"]); }
            set { this["LogAddress"] = value; }
        }
        public DateTime Processed
        {
            get { return ((DateTime)this["Processed"]); }
            set { this["Processed"] = value; }
        }

        public int Retries
        {
            get { return ((int)this["Retries"]); }
            set { this["Retries"] = value; }
        }

        /// <summary>
        /// Held in memory only, not read from or written to a column.
        /// </summary>
        public bool Ignore { get; set; }

        public static string GetTableName(PWModule mod)
        {
            // Other module types get null, which the static helpers below put straight into SQL.
            switch (mod.Type)
            {
                case 1:
                case 2:
                    return (PWPowerModuleLog._tablename);
                case 5:
                case 6:
                    return (PWSensorModuleLog._tablename);
                default:
                    return (null);
            }
        }
        /// <summary>
        /// Calculates the missing log addresses of the given module and stores them in the module's list of
        /// missing log addresses, in reversed order.
        /// </summary>
        /// <param name="mod">The module for which the missing log entries need to be calculated</param>
        /// <returns>The number of log addresses that are missing for the given module</returns>
        public static int GetMissingHistoryEntries(PWModule mod, DateTime fromdate)
        {
            // Modules that aren't logging return 0 and leave their missing list and addresses
            // unchanged.
            if (!mod.IsLogging)
            {
                return(0);
            }
            string tablename = GetTableName(mod);

            // A LastCompleteAddress above the current LogAddress is reset to FirstSeenLogAddress,
            // and all of the module's stored rows are deleted.
            if (mod.LastCompleteAddress > mod.LogAddress)
            {
                mod.LastCompleteAddress = mod.FirstSeenLogAddress;
                Clear(mod);                
            }
            Hashtable row = PWDBObject.FetchRow(
                String.Format("SELECT MIN([LogAddress]) AS [lc] FROM [{0}] WHERE [ModuleID]={1} AND [LogDate0]>={2}",
                    tablename, mod.Id, ToSQLDate(fromdate)));
            // Moves LastCompleteAddress down to the lowest address logged since fromdate. The int
            // check skips the case of no matching rows, where MIN yields no integer.
            if ((row != null) && (row["lc"] is int) && ((int)row["lc"] < mod.LastCompleteAddress))
            {
                mod.LastCompleteAddress = (int)row["lc"];
            }
            string sql;
            // Both branches compute C, the number of slots (0 to 4) dated at or after
            // VALNELIX_EPOCH. The IIF form is used when neither IsSql nor IsSqlite is set, and the
            // CASE form otherwise. Only the CASE form also requires LogDate0 >= fromdate.
            if (!IsSql && !IsSqlite)
            {
                sql = String.Format("SELECT [LogAddress],[Retries],(IIF([LogDate0]>={3},1,0)+IIF([LogDate1]>={3},1,0)+IIF([LogDate2]>={3},1,0)+IIF([LogDate3]>={3},1,0)) AS [C],* FROM [{0}] WHERE [ModuleID]={1} AND [LogAddress]>={2} ORDER BY [LogAddress]", tablename, mod.Id, mod.FirstSeenLogAddress, ToSQLDate(Constant.VALNELIX_EPOCH));
            }
            else
            {
                sql = String.Format("SELECT [LogAddress],[Retries],((CASE WHEN [LogDate0]>={3} THEN 1 ELSE 0 END)+(CASE WHEN [LogDate1]>={3} THEN 1 ELSE 0 END)+(CASE WHEN [LogDate2]>={3} THEN 1 ELSE 0 END)+(CASE WHEN [LogDate3]>={3} THEN 1 ELSE 0 END)) AS [C],* FROM [{0}] WHERE [ModuleID]={1} AND [LogDate0]>={4} AND [LogAddress]>={2} ORDER BY [{0}].[LogAddress]", tablename, mod.Id, mod.FirstSeenLogAddress, ToSQLDate(Constant.VALNELIX_EPOCH), ToSQLDate(fromdate));
            }
            
            // Starts with every address from FirstSeenLogAddress (or 0 if negative) up to
            // LogAddress, excluding LogAddress. For example, first seen 100 and LogAddress 105
            // give 100 to 104.
            List<ushort> allentries = new List<ushort>(mod.LogAddress - mod.FirstSeenLogAddress);
            for (int i = (mod.FirstSeenLogAddress>0)?mod.FirstSeenLogAddress:0; i < mod.LogAddress; i++)
            {
                allentries.Add((ushort)i);
            }
            List<Hashtable> rows = PWDBObject.FetchList(sql);
            foreach (Hashtable lrow in rows)
            {
                ushort logadr = (ushort)(int)lrow["LogAddress"];
                // Rows at address 65535 are ignored.
                if (logadr != 65535)
                {
                    // A stored address above the module's current address clears the module's rows
                    // and stops the scan. The candidates left at that point are still used.
                    if (logadr > mod.LogAddress)
                    {
                        Clear(mod);
                        break;
                    }
                    // Only rows with all four slots dated count as complete; an address with fewer
                    // stays missing.
                    if (((int)lrow["C"]) == 4)
                    {
                        allentries.Remove(logadr);
                    }
                }
            }
            // Drops address 0 when the module is more than 10 addresses past it. With LogAddress
            // 50 it is dropped; with LogAddress 8 it is kept.
            if ((allentries.Count > 0) && (allentries[0] == 0) && (mod.LogAddress - allentries[0] > 10))
            {
                allentries.RemoveAt(0);
            }
            // Other code reads this list under the same lock (Clear locks it too), so it is
            // replaced as a whole inside one lock.
            lock (mod.MissingLogAddresses)
            {
                mod.MissingLogAddresses.Clear();
                mod.MissingLogAddresses.AddRange(allentries);
                if (allentries.Count > 0)
                {
                    // LastCompleteAddress becomes one below the first gap when that is higher. For
                    // example, gaps [103, 104] with LastCompleteAddress 90 give 102. With no gaps
                    // it becomes LogAddress − 1.
                    if (allentries[0] > mod.LastCompleteAddress)
                    {
                        mod.LastCompleteAddress = allentries[0] - 1;
                    }
                }
                else
                {
                    mod.LastCompleteAddress = mod.LogAddress - 1;
                }
                // After reversing, the highest missing address comes first.
                mod.MissingLogAddresses.Reverse();
            }
            // Stores the date part of fromdate, dropping its time of day.
            mod.LogRenewStartDate = fromdate.Date;
            return (allentries.Count);

        }

        public static void MergeTables(string srctbl, string dsttbl)
        {
            // Any exception ends the merge silently, so a failure part way through leaves some
            // rows copied and the source not emptied.
            try
            {
                // First delete rubbish
                if (!PWDBObject.ForceQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleId]=0", srctbl)))
                {
                    // If the first delete fails, the merge stops before copying anything.
                    return;
                }

                List<int> modids = PWDBObject.FetchIntList(String.Format("SELECT DISTINCT [ModuleID] FROM [{0}] ORDER BY [ModuleID]", srctbl));

                int busyc = 0;
                foreach (int modid in modids)
                {
                    Hashtable row = PWDBObject.FetchRow(String.Format("SELECT * FROM [Module] WHERE [ID]={0}", modid));
                    // For a module id with no Module row, this deletes the rows of that id in
                    // both tables.
                    if (row == null)
                    {
                        PWDBObject.ExecuteQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", srctbl, modid));
                        PWDBObject.ExecuteQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", dsttbl, modid));
                        continue;
                    }
                    // Copies only from seven addresses below the module's LastCompleteAddress
                    // upward. For example, 500 gives 493 and above.
                    int modfetchadr = ((int)row["LastCompleteAddress"] - 7);
                    List<int> doneaddrs = new List<int>();
                    // The ORDER BY puts the row with the latest LogDate3 (then LogDate1, 2, 0)
                    // first for each address. doneaddrs keeps only that first row, so each address
                    // is inserted once.
                    List<Hashtable> rows = PWDBObject.FetchList(String.Format("SELECT * FROM [{0}] WHERE [ModuleId]={1} AND [LogAddress]>={2} ORDER BY [LogAddress], [LogDate3] DESC, [LogDate1] DESC, [LogDate2] DESC, [LogDate0] DESC", srctbl, modid, modfetchadr));
                    busyc++;
                    if (PWDataObject._propgressCallback != null)
                    {
                        // busyc counts modules and inserted rows together and is passed as both
                        // arguments; inside the row loop it is reported only when it passes a
                        // multiple of 100.
                        PWDataObject._propgressCallback(busyc, busyc);
                    }
                    foreach (Hashtable lrow in rows)
                    {
                        if (!doneaddrs.Contains((int)lrow["LogAddress"]))
                        {
                            if (((busyc++ % 100) == 0) && (PWDataObject._propgressCallback != null))
                            {
                                PWDataObject._propgressCallback(busyc, busyc);
                            }
                            doneaddrs.Add((int)lrow["LogAddress"]);
                            PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(dsttbl, lrow));
                        }
                    }
                }
                // now let's clean the source table to save space
                PWDBObject.ExecuteQuery(String.Format("DELETE FROM [{0}]", srctbl));
            }
            catch (Exception)
            {
            }
        }

        public static void ShrinkProcessed()
        {
            // Each module id found in the buffer table is pruned separately, and a failure on one
            // module only skips that module.
            List<int> modids = PWDBObject.FetchIntList("SELECT DISTINCT [ModuleID] FROM [Module_data_buffer] GROUP BY [ModuleID]");
            int busyc = 0;
            foreach (int modid in modids)
            {
                try
                {
                    // Module state is taken as of VALNELIX_EPOCH. An Id of 0 means no module was
                    // found, and then all of that id's rows go from both buffer tables.
                    PWModule mod = PWModule.GetFromHistory(modid, Constant.VALNELIX_EPOCH);
                    PWValnelix._busyCallback(busyc++,null);
                    if (mod.Id == 0)
                    {
                        PWDBObject.ForceQuery(String.Format("DELETE FROM [Module_data_buffer] WHERE [ModuleID]={0}", modid));
                        PWDBObject.ForceQuery(String.Format("DELETE FROM [Module_data_buffer_processed] WHERE [ModuleID]={0}", modid));
                        continue;
                    }
                    // Keeps the last seven complete addresses. For example, LastCompleteAddress
                    // 500 deletes addresses 493 and below in both tables.
                    PWDBObject.ForceQuery(String.Format("DELETE FROM [Module_data_buffer] WHERE [ModuleID]={0} AND [LogAddress]<={1}", modid, mod.LastCompleteAddress - 7));
                    PWDBObject.ForceQuery(String.Format("DELETE FROM [Module_data_buffer_processed] WHERE [ModuleID]={0} AND [LogAddress]<={1}", modid, mod.LastCompleteAddress-7));
                }
                catch (Exception)
                {
                }
            }
        }

        public static int ProcessedEntryCount { get; set; }
        
        public static int ReprocessModule(PWModule mod, DateTime fromdate)
        {
            // Uses the same type mapping as GetTableName; other types reprocess nothing and return
            // 0.
            switch (mod.Type)
            {
                case 1:
                case 2:
                    return (PWPowerModuleLog.ReprocessModule(mod, fromdate));
                case 5:
                case 6:
                    return (PWSensorModuleLog.ReprocessModule(mod, fromdate));
                default:
                    return (0);
            }
        }

        public static bool ProcessRow(PWModule mod, Hashtable row)
        {
            switch (mod.Type)
            {
                case 1:
                case 2:
                    return (PWPowerModuleLog.ProcessRow(mod, row));
                case 5:
                case 6:
                    return (PWSensorModuleLog.ProcessRow(mod, row));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Module of the previous row, kept between calls of the handler without locking.
        /// </summary>
        static PWModule _rphMod = null;
        public static bool LogRowReprocessingHandler(int index, int cnt, Hashtable row)
        {
            // Progress is reported every 100th row.
            if (((index % 100) == 0) && (PWDataObject._propgressCallback != null))
            {
                PWDataObject._propgressCallback(cnt, index);
            }
            try
            {
                int modid = (int)row["ModuleID"];
                // The rows arrive ordered by module, so only the last module
                // needs to be kept.
                if ((_rphMod == null) || (modid != _rphMod.Id))
                {
                    PWValnelix._busyCallback(cnt, null);
                    // The date used to load the module is LogDate0 if present, then LogDate1, 2,
                    // 3, then SwitchOnDate. LogDate only counts when none of these exist. A row
                    // with no date column returns false and leaves _rphMod unchanged.
                    DateTime logdate = Constant.VALNELIX_MINDATE;
                    if (row.ContainsKey("LogDate"))
                    {
                        logdate = (DateTime)row["LogDate"];
                    }
                    if (row.ContainsKey("LogDate0"))
                    {
                        logdate = (DateTime)row["LogDate0"];
                    }
                    else if (row.ContainsKey("LogDate1"))
                    {
                        logdate = (DateTime)row["LogDate1"];
                    }
                    else if (row.ContainsKey("LogDate2"))
                    {
                        logdate = (DateTime)row["LogDate2"];
                    }
                    else if (row.ContainsKey("LogDate3"))
                    {
                        logdate = (DateTime)row["LogDate3"];
                    }
                    else if (row.ContainsKey("SwitchOnDate"))
                    {
                        logdate = (DateTime)row["SwitchOnDate"];
                    }
                    else if (!row.ContainsKey("LogDate"))
                    {
                        return (false);
                    }

                    // The module is resolved as of the first row's date. Later rows of the same
                    // module reuse it even if their dates differ.
                    _rphMod = PWModule.GetFromHistory(modid, logdate);
                }
                else if ((cnt % 10) == 0)
                {
                    PWValnelix._busyCallback(cnt, null);
                }
                // Any exception, including a bad cast of ModuleID or a date, makes the handler
                // return false.
                switch (_rphMod.Type)
                {
                    case 1:
                    case 2:
                        return (PWPowerModuleLog.ProcessRow(_rphMod, row));
                    case 5:
                    case 6:
                        return (PWSensorModuleLog.ProcessRow(_rphMod, row));
                    default:
                        return false;
                }

            }
            catch (Exception)
            {
            }
            return (false);
        }

        public static void Clear(PWModule mod)
        {
            try
            {
                string tablename = GetTableName(mod);
                PWDBObject.ForceQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", tablename, mod.Id));
                PWDBObject.ForceQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", tablename, mod.Id));
                lock (_modlogrowcache)
                {
                    // Keys are copied first because removing from a Dictionary while enumerating
                    // it throws.
                    List<ulong> cachedids = new List<ulong>(_modlogrowcache.Keys);
                    foreach (ulong cachedid in cachedids)
                    {
                        // Compares the upper 32 bits of each key with the module id, reversing
                        // CalcId.
                        if ((cachedid >> 32) == (ulong)mod.Id)
                        {
                            _modlogrowcache.Remove(cachedid);
                        }
                    }
                }
                lock (mod.MissingLogAddresses)
                {
                    mod.MissingLogAddresses.Clear();
                }
            }
            catch { }
        }
    }
}
