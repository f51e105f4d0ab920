/*
 * PWClassObject is an abstract base for database-backed objects. It keeps two caches per type, one
 * for live and one for deleted instances, each keyed by ID. Rows are loaded through the inherited
 * query helpers and written through the static Store, which inserts new rows or updates existing
 * ones and can hold updates back in a lazy-write cache until FlushStorageCache runs. Relations
 * between types are registered in pairs by SetRelation and backed by link tables whose rows are
 * soft-deleted; a row counts as live when DeletedDate is null or earlier than CreatedDate. Change
 * notices go through CallUpdateHandler to a shared handler list, guarded against re-entry and
 * throttled by IsUpdated, and per-object settings live in a pipe-separated Parameters column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Valnelix.Util;
using System.Text;
using System.Threading;
using System.Timers;
using System.Reflection;

namespace Valnelix.Dal {
    /// <summary>
    /// Class for storing objects in a database in a  context-free way.
    /// </summary>
    public abstract class PWClassObject : PWDataObject {

#region public static members

        /// <summary>        
        /// Update Delegate. Set this handler if you want to be informed of object changes.
        /// </summary>
        public delegate void ObjectUpdateHandler(PWClassObject obj);

        /// <summary>
        /// Raised through OnRelationUpdate with both ends looked up by Get, so an unknown ID
        /// arrives as an empty object with ID 0.
        /// </summary>
        public delegate void RelationUpdateHandler(PWClassObject obj1, PWClassObject obj2);

        public delegate void ClassUpdateHandler(int id);

        /// <summary>
        /// Assigned by Init together with the language.
        /// </summary>
        public static ITranslate Translator;

        public delegate bool BeforeStoreHandler(PWClassObject obj);

        /// <summary>
        /// Consulted only for objects that already have an ID; a handler returning false makes
        /// Store(Hashtable, bool) return the current ID without writing anything.
        /// </summary>
        public static event BeforeStoreHandler OnBeforeStore;

        public delegate bool AfterStoreHandler(PWClassObject obj);

        /// <summary>
        /// Invoked after every store of a non-empty row, including inserts and deletes; the
        /// handler's return value is ignored.
        /// </summary>
        public static event AfterStoreHandler OnAfterStore;

        public delegate bool BeforeDeleteHandler(PWClassObject obj);

        /// <summary>
        /// Checked first by Delete(bool); returning false cancels the delete before any relation is
        /// touched. HardDelete does not consult it.
        /// </summary>
        public static event BeforeDeleteHandler OnBeforeDelete;

        public delegate bool BeforeRelateHandler(PWClassObject obj);

        public static event BeforeRelateHandler OnBeforeRelate;

        public delegate bool BeforeUnrelateHandler(PWClassObject obj);

        public static event BeforeUnrelateHandler OnBeforeUnrelate;

        public delegate PWClassObject GetHandler(Type clss, int id);

        public delegate void CacheClearedHandler();

        /// <summary>
        /// Raised at the end of ClearAllCache. Instances built with the parameterless constructor
        /// subscribe their ClearList to it.
        /// </summary>
        public static event CacheClearedHandler OnCacheCleared;

        public static event RelationUpdateHandler OnRelationUpdate;

        public delegate void ObjectEventHandler(PWClassObject obj, string evnt, params object[] args);

        /// <summary>
        /// Raised by DoEvent only, and only after the object's event parameters pass its checks.
        /// </summary>
        public static event ObjectEventHandler OnObjectEvent;

        /// <summary>
        /// Handlers registered through SetUpdatehandler for typeof(PWClassObject). The list is
        /// locked while handlers are added, removed or invoked.
        /// </summary>
        private static List<ObjectUpdateHandler> _generalobjecthandlers = new List<ObjectUpdateHandler>();
        /// <summary>
        /// Nested table: class type, then related type, then link table name. Only
        /// GetRelationTableName reads it and ClearAll resets it.
        /// </summary>
        private static Hashtable _relationNames = new Hashtable();
        /// <summary>
        /// Outer key is the owning type, inner key the related type. SetRelation fills both
        /// directions at once, so every entry has a mirror entry holding its ReverseRelation.
        /// </summary>
        private static Dictionary<Type, Dictionary<Type, Relation>> _relations = new Dictionary<Type, Dictionary<Type, Relation>>();
        /// <summary>
        /// Display name per type, set by SetTableName; GetTypeName falls back to "object" when a
        /// type is missing.
        /// </summary>
        private static Dictionary<Type, string> _typeNames = new Dictionary<Type, string>();

        /// <summary>
        /// Live instances per type, keyed by ID. The inner dictionary doubles as the lock for Get
        /// and the lookup helpers. It is created by SetTableName, and indexing a type that was
        /// never registered throws KeyNotFoundException.
        /// </summary>
        protected static Dictionary<Type, Dictionary<int, PWClassObject>> _objectCacheLists
                = new Dictionary<Type, Dictionary<int, PWClassObject>>();
        /// <summary>
        /// Deleted instances per type. Store moves an object here when it becomes deleted, and
        /// Prefetch puts rows it reads as deleted here. History lookups and FindByUuid consult it.
        /// </summary>
        protected static Dictionary<Type, Dictionary<int, PWClassObject>> _deletedObjectCacheLists
                = new Dictionary<Type, Dictionary<int, PWClassObject>>();
        
        /// <summary>
        /// Types registered by DoNotUsetAutoId; Store gives their new rows MAX(ID)+1 instead of a
        /// database-generated ID.
        /// </summary>
        private static List<Type> _noAutoIdList = new List<Type>();
        /// <summary>
        /// Lazy-write bookkeeping: per type, object ID mapped to the time after which the next
        /// Store for that ID really writes. An entry means updates for that ID are being held back.
        /// </summary>
        private static Dictionary<Type, Dictionary<int, DateTime>> _storeCache = new Dictionary<Type, Dictionary<int, DateTime>>();
        /// <summary>
        /// Starts as true, so Store writes every update at once until lazy writing is switched on.
        /// </summary>
        private static bool _disableLazyWrite = true;

        protected static string _language = "en";
        /// <summary>
        /// Order matters: at each position Split uses the first separator in this array that
        /// matches. For example, "_[" consumes both characters before "_" alone could.
        /// SplitName("Floor_[Kitchen] Lamp") gives "Floor", "Kitchen", "Lamp".
        /// </summary>
        private static string[] _nameSeperators = new string[] { "- [", "_[", "[", "]_", "]", "_" };

        /// <summary>
        /// 0 marks an object that has no stored row, either because it was never saved or because
        /// its row was not found.
        /// </summary>
        protected int ID;
        protected bool _expired;

        public static bool DisableLazyWrite
        {
            get { return _disableLazyWrite; }
            set
            {
                // Every assignment, in either direction, flushes the lazy-write cache so no
                // held-back updates remain under the old setting.
                _disableLazyWrite = value;
                FlushStorageCache(string.Format("DisableLazyWrite={0}", value));
            }
        }
#endregion

#region internal static members

        internal static void Init(string language, ITranslate translator)
        {
            Translator = translator;
            _language = language;
        }

        /// <summary>
        /// Looks both objects up through Get before raising OnRelationUpdate; nothing happens when
        /// there is no subscriber.
        /// </summary>
        internal static void CallRelationUpdateHandler(Type rel1, int id1, Type rel2, int id2)
        {
            if (OnRelationUpdate != null)
                OnRelationUpdate(Get(rel1, id1), Get(rel2, id2));
        }

        internal static string Language
        {
            get { return _language; }
        }
#endregion

#region public static functions

        /// <summary>
        /// Returns null when either the owning type or the related type is unregistered;
        /// AssertRelation turns that null into an exception.
        /// </summary>
        private static Relation GetRelation(Type clss, Type related)
        {
            if (!_relations.ContainsKey(clss))
                return null;
            if (!_relations[clss].ContainsKey(related))
                return null;

            return _relations[clss][related];
        }

        /// <summary>
        /// Returns -1 when no relation is registered; otherwise it sums the list lengths across the
        /// loaded Relations dictionary. For example, {1:[a,b], 2:[c]} gives 3. Relations stays null
        /// until LoadRelations has run, so the relation must be loaded first.
        /// </summary>
        public static int GetRelationsCount(Type clss, Type related)
        {
            if (!_relations.ContainsKey(clss))
                return -1;
            if (!_relations[clss].ContainsKey(related))
                return -1;

            Dictionary<int, List<Related>> reldict = _relations[clss][related].Relations;
            int count = 0;
            foreach (KeyValuePair<int, List<Related>> kvp in reldict)
            {
                count += kvp.Value.Count;
            }
            return count;
        }

        private static string GetRelationTableName(Type clss, Type related)
        {
            if (!_relationNames.ContainsKey(clss))
                return null;
            if (!((Hashtable)_relationNames[clss]).ContainsKey(related))
                return null;

            return (String)((Hashtable)_relationNames[clss])[related];
        }

        /// <summary>
        /// Returns null for a type that has no registered relations; UnrelateAll and Delete check
        /// for that.
        /// </summary>
        private static Dictionary<Type, Relation> GetRelationList(Type clss)
        {
            if (!_relations.ContainsKey(clss))
                return null;
            else
                return _relations[clss];
        }

#endregion
#region protected static functions

        /// <summary>
        /// Marks a class whose new IDs are not generated by the database
        /// </summary>
        /// <param name="clss">The class to mark</param>
        protected static void DoNotUsetAutoId(Type clss)
        {
            // Registering the same type twice has no further effect; the mark changes how Store
            // creates IDs for new rows.
            if (!_noAutoIdList.Contains(clss))
                _noAutoIdList.Add(clss);
        }
#endregion

#region protected static helper functions
        /// <summary>
        /// Makes sure the selected columns include the ID: [ID] is prepended unless the list starts
        /// with "ID" or contains "[ID]". A positive id becomes the first condition. For example, id
        /// 5, what "[Name]" and whr "[Status]=1" become " [ID],[Name]" and "[ID]=5 AND
        /// ([Status]=1)". A null what is passed through unchanged.
        /// </summary>
        protected static string BuildQuery(string tablename, int id, string what, string whr, string ordr, int limit)
        {
            if (what != null && what.Substring(0, 2) != "ID" && what.IndexOf("[ID]") < 0)
                what = " [ID]," + what;
            if (id > 0)
                whr = "[ID]=" + id.ToString() + (whr != null ? " AND (" + whr + ")" : "");

            return BuildQuery(tablename, what, whr, ordr, limit);
        }

        /// <summary>
        /// Sends a notice for a cached or freshly loaded object. It skips unsaved, invalidated and
        /// recently notified objects (the IsUpdated window), and swallows every exception.
        /// </summary>
        internal static void CallUpdateHandler(Type clss, int id)
        {
            try
            {
                PWClassObject obj = Get(clss, id);
                if (obj == null || obj.ID == 0 || obj.IsUpdated || obj.Invalidated)
                    return;

                obj.CallUpdateHandler(false);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Trims the end, splits on the separators while dropping empty pieces, then trims each
        /// piece. A name with no separators yields a one-element list, and an empty or
        /// all-separator name yields an empty list.
        /// </summary>
        public static List<string> SplitName(string name)
        {
            List<string> path = new List<string>(3);
            string[] dirs = name.TrimEnd().Split(_nameSeperators, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in dirs)
                path.Add(s.Trim());

            return path;
        }

        /// <summary>
        /// Prefixes every segment with "_" and then drops the first character. For example, [Floor,
        /// Kitchen, Lamp] gives "_Floor_Kitchen_Lamp", then "Floor_Kitchen_Lamp". An empty list
        /// gives "".
        /// </summary>
        public static string JoinName(List<string> path)
        {
            StringBuilder sb = new StringBuilder(path.Count * 2);
            foreach (string s in path)
                sb.Append("_").Append(s);

            if (sb.Length <= 0)
                return "";

            return sb.Remove(0, 1).ToString();
        }

        /// <summary>
        /// Replaces only the last segment and keeps the original prefix text, separators included.
        /// For example, "Floor_[Kitchen] Lamp" with "Desk" finds "Lamp" at index 16 and gives
        /// "Floor_[Kitchen] Desk". With one segment or none, mainname is returned alone.
        /// </summary>
        public static string SetMainName(string fullname, string mainname)
        {
            List<string> path = SplitName(fullname);

            if (path.Count <= 1)
                return mainname;

            int pos = fullname.LastIndexOf(path[path.Count - 1]);

            fullname = fullname.Substring(0, pos) + mainname;

            return fullname;
        }

        /// <summary>
        /// Moves the last segment of fullname under the segments of newpath and rejoins everything
        /// with "_". For example, "A_B_Lamp" with "X[Y]" gives "X_Y_Lamp". fullname must contain at
        /// least one segment, because the last one is indexed directly.
        /// </summary>
        public static string SetPathName(string fullname, string newpath)
        {
            List<string> path = SplitName(fullname);

            string mainname = path[path.Count - 1];

            path = SplitName(newpath);

            path.Add(mainname);

            return JoinName(path);
        }

        /// <summary>
        /// Wrapping the name in underscores makes only whole segments match. For example,
        /// ("Floor_Kitchen_Lamp", "Kitchen", "Hall") gives "_Floor_Hall_Lamp_", which is trimmed to
        /// "Floor_Hall_Lamp". A segment such as "KitchenX" is left alone.
        /// </summary>
        public static string RenamePartialName(string name, string from, string to)
        {
            string newname = "_" + name + "_";

            newname = newname.Replace("_" + from + "_", "_" + to + "_");

            return newname.Substring(1, newname.Length - 2);
        }

        /// <summary>
        /// Hook for subclasses holding derived lists; it runs after a cache clear and after Store
        /// inserts or deletes. The base version does nothing.
        /// </summary>
        public virtual bool ClearList()
        {
            return true;
        }

        /// <summary>
        /// Writes pending changes immediately through Flush, then sends a full (non-status) notice
        /// unless a notice for this object is already running.
        /// </summary>
        public virtual bool Refresh()
        {
            Flush();

            if (!_isInCall)
                CallUpdateHandler(false);

            return true;
        }

        /// <summary>
        /// Re-entry guard: set while this object's handlers run, so a handler that changes the
        /// object cannot start another round of notices.
        /// </summary>
        private bool _isInCall;

        /// <summary>
        /// Calls the update handlers for this object unless it is already in such a call, to prevent recursion
        /// </summary>
        /// <param name="isstatusupdate">Indication if the update is a status update</param>
        public void CallUpdateHandler(bool isstatusupdate)
        {
            if (!_isInCall)
                CallUpdateHandler(this, isstatusupdate);
        }

        /// <summary>
        /// Raises OnObjectEvent only if four things hold: there is a subscriber, the "even"
        /// parameter is on, eventtype appears in the EventTypes text, and a script file is set.
        /// EventTypes is a plain string, so the check is a substring match.
        /// </summary>
        public void DoEvent(string eventtype, params object[] args)
        {
            if (OnObjectEvent == null)
                return;
            if (EventEnabled && EventTypes.Contains(eventtype) && !string.IsNullOrEmpty(EventScriptFile))
                OnObjectEvent(this, eventtype, args);
        }

        /// <summary>
        /// Shared notice path. A non-status call clears IsStatusUpdate even when the notice is then
        /// suppressed. If the object was notified within the last four seconds (IsUpdated),
        /// handlers are skipped entirely. Exceptions from handlers are swallowed, so _isInCall is
        /// always reset afterwards.
        /// </summary>
        public static void CallUpdateHandler(PWClassObject obj, bool isstatusupdate)
        {
            try {
                if (obj == null || obj.ID == 0)
                    return;

                if (!isstatusupdate)
                    obj.IsStatusUpdate = false;

                if (obj._isInCall)
                    return;

                obj._isInCall = true;

                // IsUpdated is set before each handler runs, so any notice a handler triggers for
                // this object inside the four-second window is dropped. Handlers can read
                // IsStatusUpdate to tell a status change from a full change.
                if (!obj.IsUpdated) {
                    obj.IsStatusUpdate = isstatusupdate;
                    lock (_generalobjecthandlers)
                        foreach( ObjectUpdateHandler oh in _generalobjecthandlers ) {
                            obj.IsUpdated = true;
                            oh(obj);
                        }
                }
            } catch(Exception) { // ignore
            }
            obj._isInCall = false;
        }

        /// <summary>
        /// Guards against a nested flush, for example one started by a DisableLazyWrite change or a
        /// Store reached while a flush is running.
        /// </summary>
        static bool _flushingCache = false;
        /// <summary>
        /// Seeded from the current millisecond and used only to spread lazy-write deadlines by 0 to
        /// 119 extra seconds.
        /// </summary>
        static Random _ramdomDeverter = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Writes held-back updates in two passes under the _storeCache lock. The first pass builds
        /// an UPDATE for every cached ID from the object's updatedData, with a fresh ChangedDate.
        /// The second pass runs one query per type that matches no rows. The cache is cleared only
        /// after both passes; caller is used only in trace text.
        /// </summary>
        public static void FlushStorageCache(string caller)
        {
            if (_flushingCache)
                return;

            _flushingCache = true;

            DateTime ts = DateTime.Now;

            try
            {
                lock (_storeCache)
                {
                    // Returning here still runs the finally block, so _flushingCache is reset even
                    // when there is nothing to flush.
                    if (_storeCache.Count == 0)
                        return;

                    if (TraceSql)
                        Trace(ts, string.Format("{0}: Flushing lazy-write cache...", caller));

                    // first update
                    foreach (KeyValuePair<Type, Dictionary<int, DateTime>> kvp in _storeCache)
                    {
                        List<int> idlist = new List<int>(kvp.Value.Keys);

                        foreach (int key in idlist)
                        {
                            try
                            {
                                // The lock is re-entrant for this thread, so a Store for this ID
                                // reached during Get now finds its deadline passed and writes
                                // instead of deferring.
                                kvp.Value[key] = DateTime.Now.AddHours(-1); // to create an update
                                PWClassObject clss = Get(kvp.Key, key);
                                // make sure the data-object is in "changed" mode
                                clss.updatedData["ChangedDate"] = DateTime.Now;
                                string s = BuildUpdate(clss.TableName, "ID", key, clss.updatedData);
                                // The code treats -234 as fatal. Returning here skips the Clear
                                // call, so the remaining entries stay cached for the next flush;
                                // the finally block still resets the guard.
                                if (ExecuteQuery(s) == -234)
                                {
                                    if (TraceSql)
                                        Trace(ts, "FlushStorageCache: Fatal error, aborting...");
                                    return;
                                }
                            }
                            catch (Exception ex) { } // just try to flush as much as possible
                        }
                    }
                    // then finish storage
                    foreach (KeyValuePair<Type, Dictionary<int, DateTime>> kvp in _storeCache)
                    {
                        List<int> idlist = new List<int>(kvp.Value.Keys);

                        foreach (int key in idlist)
                        {
                            try
                            {
                                PWClassObject clss = Get(kvp.Key, key);
                                // The break ends the inner loop after the first ID, so this query
                                // runs once per type rather than once per object.
                                string s = String.Format("SELECT [ID] FROM [{0}] WHERE [ID]<0", clss.TableName);
                                if (ExecuteQuery(s) == -234 && TraceSql)
                                    Trace(ts, "FlushStorageCache: Fatal error, aborting...");
                                break;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }

                        }
                    }

                    _storeCache.Clear();

                    if (TraceSql)
                        Trace(ts, string.Format("{0}: Flushing lazy-write cache done!", caller));
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-object handlers land here; they are traced but not
                // rethrown.
                Trace(ts, string.Format("FlushStorageCache: Error {0}", ex.Message));
            }
            finally { _flushingCache = false; }
        }


        /// <summary>
        /// Central writer. It returns 0 while shutting down, and returns id unchanged for an empty
        /// row. An ID of 0 inserts a new row and returns the new ID. Any other ID updates the row,
        /// possibly deferred by the lazy-write cache. Failures are traced with the SQL text and
        /// rethrown.
        /// </summary>
        internal static int Store(Type clss, int id, Hashtable row, bool flush)
        {
            if (ShuttingDown)
                return 0;

            String s = "";

            try
            {
                if (row == null || row.Count == 0)
                    return id;

                string tablename = GetTableName(clss);

                if (id == 0)
                {
                    // A new row keeps its CreatedDate only if that date is later than
                    // VALNELIX_MINDATE, and keeps its DeletedDate only if that date is not before
                    // it. Both values must be DateTime, since they are cast directly.
                    if (!row.ContainsKey("CreatedDate") || ((DateTime)row["CreatedDate"]) <= Constant.VALNELIX_MINDATE)
                        row["CreatedDate"] = DateTime.Now;
                    if (!row.ContainsKey("DeletedDate") || ((DateTime)row["DeletedDate"]) < Constant.VALNELIX_MINDATE)
                        row["DeletedDate"] = Constant.VALNELIX_MINDATE;
                    row["ChangedDate"] = DateTime.Now;
                    if (!row.ContainsKey("Status"))
                        row["Status"] = 1;
                    if (!row.ContainsKey("UUID"))
                        row["UUID"] = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

                    if (_noAutoIdList.Contains(clss))
                    {
                        // stupid MS Access wants insert of 0 ID's
                        lock (_noAutoIdList)
                        {
                            // Reading MAX(ID) and inserting happen under one lock, so two inserts
                            // in this process cannot pick the same ID. For example, MAX 41 gives
                            // 42, and an empty table gives 1.
                            List<int> ids = FetchInts(clss, "MAX(ID)", null, null, 0);
                            id = ids.Count > 0 ? ids[0] + 1 : 1;
                            row["ID"] = id;
                            s = BuildInsert(tablename, row, null);
                            ExecuteQuery(s);
                        }
                    }
                    else
                    {
                        // The database assigns the ID here, and GetLastRowId reads it back.
                        s = BuildInsert(tablename, row, "ID");
                        ExecuteQuery(s);
                        id = GetLastRowId(tablename);
                    }
                }
                else
                {
                    // check if existing or deleted; 
                    bool expired = row.ContainsKey("DeletedDate") && (DateTime)row["DeletedDate"] > Constant.VALNELIX_VALIDDATE;

                    // Lazy write: the first update of an ID records a deadline and returns without
                    // writing, and later updates before the deadline also return. The first update
                    // after the deadline, a delete or flush=true removes the entry and writes. For
                    // example, a store at minute 0 with random 30 s sets minute 8:30; a store at
                    // 5:00 is held back and one at 9:00 writes.
                    if (!_disableLazyWrite)
                    {
                        Dictionary<int, DateTime> dict;
                        lock (_storeCache)
                        {
                            // setup cache
                            if (!_storeCache.TryGetValue(clss, out dict))
                            {
                                dict = new Dictionary<int, DateTime>(500);
                                _storeCache[clss] = dict;
                            }

                            // The only values kept for deferred rows are in the object's
                            // updatedData; FlushStorageCache writes them later from there.
                            if (expired || flush)
                                dict.Remove(id); // must be first actual store
                            else if (dict.TryGetValue(id, out DateTime time))
                            {
                                if (flush || DateTime.Now > time)
                                    dict.Remove(id); // must be first actual store
                                else
                                    return id; // cached update
                            }
                            else
                            {
                                // wait at least 8 minutes to make sure the device update has been processed.
                                dict[id] = DateTime.Now.AddMinutes(8).AddSeconds(_ramdomDeverter.Next(120));
                                return id; // cached first-time update
                            }
                        }
                    }

                    // Every update that really reaches the database gets a new ChangedDate,
                    // including one released from the lazy cache.
                    row["ChangedDate"] = DateTime.Now;
                    s = BuildUpdate(tablename, "ID", id, row);
                    ExecuteQuery(s);
                }
                return id;
            }
            catch (Exception ex)
            {
                // s is still empty when the failure happens before any SQL is built.
                PWException.Trace(clss, "Store: " + ex.Message + ": " + s);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first matching ID in ordr order (limit 1), or 0 when there is no reader or
        /// no positive ID. Failures are traced and rethrown.
        /// </summary>
        protected static int FetchId( Type clss, string whr, string ordr) {

            try {

                string s = BuildQuery(GetTableName(clss), 0, "[ID]",
                            whr, ordr, 1);

                IDataReader reader = ReadQuery(s);

                List<int> retVal = new List<int>();
                if( reader == null)
                    return 0;

                int id = FetchInt(reader);

                reader.Close();
                reader.Dispose();

                return (id > 0 ? id : 0);

            } catch (Exception ex) {
                PWException.Trace(clss, "FetchId: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Reading stops at the first non-positive value FetchInt returns. Unlike its neighbours,
        /// this method traces a failure and returns an empty list instead of rethrowing.
        /// </summary>
        protected static List<int> FetchIds( Type clss, string whr, string ordr, int limit) {
            try {

                string s = BuildQuery(GetTableName(clss), 0, "[ID]",
                            whr, ordr, limit);

                IDataReader reader = ReadQuery(s);

                List<int> retVal = new List<int>();

                int id;
                while((id = FetchInt(reader)) > 0)
                        retVal.Add(id);

                reader.Close(); reader.Dispose();

                return retVal;

            } catch (Exception ex) {
                PWException.Trace(clss, "FetchIds: " + ex.Message);
                return new List<int>();
            }
        }

        /// <summary>
        /// Passes a null column list, so BuildQuery adds no [ID]. Each row is keyed by its own "ID"
        /// value, and a repeated ID makes Hashtable.Add throw.
        /// </summary>
        protected static Hashtable FetchIndexedList( Type clss, string whr, string ordr, int limit) {
            try {

                string s = BuildQuery(GetTableName(clss), 0, null,
                            whr, ordr, limit);

                IDataReader reader = ReadQuery(s);
                Hashtable retVal = new Hashtable();
                Hashtable ht;

                while( (ht = FetchRow(reader)) != null)
                    retVal.Add(ht["ID"], ht);

                reader.Close(); reader.Dispose();

                return retVal;

            } catch (Exception ex) {
                PWException.Trace(clss, "FetchIndexedList: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Makes sure the id is valid and truly greater then zero
        /// </summary>
        /// <param name="clss">The class to use for revealing the caller exception</param>
        /// <param name="id">The id found</param>
        /// <param name="caller">The caller-function name for an exception</param>
        internal static void AssertId(Type clss, int id, String caller)
        {
            if (id <= 0)
                throw new PWDataException(clss, caller + ": ID of " + clss.Name + " == 0");
        }

        /// <summary>
        /// Makes sure the relation is initialized and valid
        /// </summary>
        /// <param name="clss">The class that contains the relations</param>
        /// <param name="related">The class to relate to</param>
        /// <param name="caller">The caller-function name for an exception</param>
        /// <returns>The relation itself (is returned)</returns>
        internal static Relation AssertRelation(Type clss, Type related, String caller)
        {
            Relation rel = GetRelation(clss, related);
            if (rel == null)
                throw new PWDataException(clss, caller + ": No relation defined with class " + related.Name);

            return rel;
        }

        /// <summary>
        /// Makes sure the relation is initialized and is defined as parent-child relation
        /// </summary>
        /// <param name="clss">The class that contains the relations</param>
        /// <param name="related">The class to relate to</param>
        /// <param name="caller">The caller-function name for an exception</param>
        /// <returns>The relation itself (is returned)</returns>
        internal static Relation AssertParentChildRelation(Type clss, Type related, String caller)
        {
            Relation rel = AssertRelation(clss, related, caller);
            if (!rel.IsParentChildRelation)
                throw new PWDataException(clss, caller + ": n:m relation defined with class " + related.Name);
            return rel;
        }

        /// <summary>
        /// Fills rel and its reverse from the link table once; a non-null Relations means the work
        /// is already done. Only live link rows are read. If the lock is not obtained within 5
        /// seconds, the method returns without loading, and callers continue with whatever the
        /// relation holds.
        /// </summary>
        static void LoadRelations(Relation rel)
        {
            if (Monitor.TryEnter(rel, 5000))
            {
                try
                {
                    if (rel.Relations != null)
                        return;
                    rel.Loading = rel.ReverseRelation.Loading = true;
                    string s = string.Format("SELECT * FROM [{0}] WHERE [DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]",
                                        rel.RelationTableName);
                    List<Hashtable> rows = FetchList(s);
                    // Monitor locks are re-entrant, so this second TryEnter on rel succeeds for
                    // the thread already holding it; its Exit balances that extra entry, not the
                    // outer one.
                    if (Monitor.TryEnter(rel, 50000))
                    {
                        try
                        {
                            rel.Relations = new Dictionary<int, List<Related>>(rows.Count);
                            // The reverse relation is locked only while its empty dictionary is
                            // created; the Relate calls below go through rel alone.
                            if (Monitor.TryEnter(rel.ReverseRelation, 5000))
                            {
                                try
                                {
                                    rel.ReverseRelation.Relations = new Dictionary<int, List<Related>>(rows.Count);
                                }
                                finally
                                {
                                    Monitor.Exit(rel.ReverseRelation);
                                }
                            }
                            foreach (Hashtable row in rows)
                                rel.Relate((int)row[rel.ColName],
                                           (int)row[rel.RelatedColName],
                                           (DateTime)row["CreatedDate"],
                                           (DateTime)row["DeletedDate"]);
                        }
                        finally
                        {
                            Monitor.Exit(rel);
                        }
                    }
                    rel.Loading = rel.ReverseRelation.Loading = false;
                }
                finally
                {
                    Monitor.Exit(rel);
                }
            }
        }

        /// <summary>
        /// Drops both loaded dictionaries under both locks, then loads them again. Both sides must
        /// be loaded already, because Clear is called on them directly. If either lock times out
        /// nothing is cleared, and LoadRelations then finds the data present and returns.
        /// </summary>
        static void ReloadRelations(Relation rel)
        {
            if (Monitor.TryEnter(rel, 5000))
            {
                try
                {
                    if (Monitor.TryEnter(rel.ReverseRelation, 5000))
                    {
                        try
                        {
                            rel.Relations.Clear();
                            rel.Relations = null;
                            rel.ReverseRelation.Relations.Clear();
                            rel.ReverseRelation.Relations = null;
                        }
                        finally
                        {
                            Monitor.Exit(rel.ReverseRelation);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(rel);
                }
            }
            LoadRelations(rel);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        internal static void Relate(Type clss, int id, Type related, int relatedid, Hashtable extra)
        {
            Relation rel = AssertRelation(clss, related, "Relate");

            // The owner ID is checked only when no extra columns are passed or the relation is
            // n:m; Relate(PWClassObject) always passes extra columns.
            if (extra == null || !rel.IsParentChildRelation)
                AssertId(clss, id, "Relate");

            AssertId(related, relatedid, "Relate");

            // flush all changes before changing the relations
            PWClassObject obj = Get(clss, id);
            obj.Flush();
            obj = Get(related, relatedid);
            obj.Flush();

            LoadRelations(rel);
            if (rel.AreRelated(id, relatedid))
                return;

            // Add a entry for the relation
            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            // Link columns are the table names plus "ID", for example RoomID and ModuleID. A type
            // related to itself would clash, so the related side gets a "Child_" prefix: RoomID
            // and Child_RoomID.
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            string relquery;

            // A child has at most one live parent link: every live row naming relatedid in the
            // child column is closed first, then dropped from the cache by UnrelateRelated.
            if (rel.IsParentChildRelation)
            {
                // Delete earlier parent ref
                relquery = string.Format("UPDATE [{0}] SET [DeletedDate]={3},[ChangedDate]={3} WHERE [{1}ID]={2} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])",
                        rel.RelationTableName, relatedColName, relatedid, PWDBObject.SQLNow);
                ExecuteQuery(relquery);

                // remove from cache; will be retried when used the next time
                rel.UnrelateRelated(relatedid);
            }

            if (extra == null)
                extra = new Hashtable(5);

            // These keys overwrite any of the same name in extra; the UUID columns added by
            // Relate(PWClassObject) are kept alongside them.
            extra[string.Format("{0}ID", colName)] = id;
            extra[string.Format("{0}ID", relatedColName)] = relatedid;
            extra["CreatedDate"] = DateTime.Now;
            // New link rows get VALNELIX_EPOCH as DeletedDate. This must stay earlier than
            // CreatedDate, or the link would read as deleted at once.
            extra["DeletedDate"] = Constant.VALNELIX_EPOCH;
            extra["CreatedDate"] = DateTime.Now;
            relquery = BuildInsert(rel.RelationTableName, extra, null);
            ExecuteQuery(relquery);

            rel.Relate(id, relatedid, DateTime.Now, Constant.VALNELIX_EPOCH);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        protected static void Unrelate(Type clss, int id, Type related, int relatedid)
        {
            // An unsaved owner is silently ignored, while an unsaved related object fails
            // AssertId. The database is touched only when the cache shows the pair related. For
            // parent-child relations every live parent link of relatedid is closed whatever its
            // owner; for n:m relations only this pair's row is closed.
            if (id <= 0)
                return;

            AssertId(clss, id, "Unrelate");
            AssertId(related, relatedid, "Unrelate");

            // flush all changes before changing the relations
            PWClassObject obj = Get(clss, id);
            obj.Flush();
            obj = Get(related, relatedid);
            obj.Flush();

            Relation rel = AssertRelation(clss, related, "Unrelate");

            LoadRelations(rel);
            if (!rel.AreRelated(id, relatedid))
                return;

            // Clear existing relation
            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            string relquery;
            if (rel.IsParentChildRelation)
            {
                relquery = string.Format("UPDATE [{0}] SET [DeletedDate]={3},[ChangedDate]={3} WHERE [{1}ID]={2} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])",
                                         rel.RelationTableName, relatedColName, relatedid, PWDBObject.SQLNow);
            }
            else
            {
                relquery = string.Format("UPDATE [{0}] SET [DeletedDate]={5},[ChangedDate]={5} WHERE [{1}ID]={2} AND [{3}ID]={4} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])" ,
                                         rel.RelationTableName, colName, id, relatedColName, relatedid, PWDBObject.SQLNow);
            }

            ExecuteQuery(relquery);

            rel.Unrelate(id, relatedid);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        protected static void UnrelateAll(Type clss, int id, Type related)
        {
            // Soft-deletes every live link row with this object in the owner column, then clears
            // it in the cache. Unlike Relate and Unrelate, it does not call LoadRelations first.
            if (id <= 0)
                return;
            AssertId(clss, id, "UnrelateAll");

            // flush all changes before changing the relations
            PWClassObject obj = Get(clss, id);
            obj.Flush();

            Relation rel = AssertRelation(clss, related, "UnrelateAll");

            // Clear existing relation
            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            string relquery = string.Format("UPDATE [{0}] SET [DeletedDate]={3},[ChangedDate]={3} WHERE [{1}ID]={2} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])",
                        rel.RelationTableName, colName, id, PWDBObject.SQLNow);
            ExecuteQuery(relquery);

            rel.UnrelateAll(id);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        protected static void UnrelateAllHard(Type clss, int id, Type related)
        {
            // Physically deletes every link row with this object in the owner column, already
            // soft-deleted rows included, so their history is gone as well.
            if (id <= 0)
                return;

            AssertId(clss, id, "UnrelateAll");

            // flush all changes before changing the relations
            PWClassObject obj = Get(clss, id);
            obj.Flush();

            // Clear existing relation
            Relation rel = AssertRelation(clss, related, "UnrelateAll");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            string relquery = String.Format("DELETE FROM [{0}] WHERE [{1}ID]={2}",
                        rel.RelationTableName, colName, id);
            ExecuteQuery(relquery);

            rel.UnrelateAll(id);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        internal static void UnrelateAll(Type clss, int id)
        {
            // Runs the soft unrelate for each type registered against clss; nothing happens when
            // clss has no relations.
            if (id <= 0)
                return;

            AssertId(clss, id, "UnrelateAll");

            // flush all changes before changing the relations
            PWClassObject obj = Get(clss, id);
            obj.Flush();

            Dictionary<Type, Relation> list = GetRelationList(clss);
            if( list != null)
                foreach( KeyValuePair<Type, Relation> kvp in list ) {
                    UnrelateAll(clss, id, kvp.Key);
                }
        }   

        /// <summary>
        /// {2} is left in the filter on purpose: the general overload puts the filter into its
        /// format string, where {2} becomes the link table name.
        /// </summary>
        protected static List<Hashtable> GetRelated(Type clss, int id, Type related, string what, string whr, string ordr)
        {
            string filter = "([{2}].[DeletedDate] IS NULL OR [{2}].[DeletedDate]<[{2}].[CreatedDate])";
            return GetRelated(clss, id, related, what, whr, ordr, filter);
        }

        protected static List<Hashtable> GetRelatedByDate(Type clss, int id, Type related, string what, string whr, string ordr, DateTime when)
        {
            // Keeps links that existed at when: created at or before it, and still live or deleted
            // after it. For example, a link created on day 1 and deleted on day 60 is kept for
            // when = day 30 and dropped for day 90. "{2}" is passed as text so the later format
            // fills in the link table.
            string filter = string.Format("{0}>=[{1}].[CreatedDate] AND ([{1}].[DeletedDate] IS NULL OR [{1}].[DeletedDate]<[{1}].[CreatedDate] OR {0}<[{1}].[DeletedDate])"
                                           , PWDBObject.ToSQLDateTime(when), "{2}");
            return GetRelated(clss, id, related, what, whr, ordr, filter);
        }

        protected static List<int> GetRelatedIdsByDate(Type clss, int id, Type related, string whr, string ordr, DateTime when)
        {
            string filter = string.Format("{0}>=[{1}].[CreatedDate] AND ([{1}].[DeletedDate] IS NULL OR [{1}].[DeletedDate]<[{1}].[CreatedDate] OR {0}<[{1}].[DeletedDate])"
                                           , PWDBObject.ToSQLDateTime(when), "{2}");
            return GetRelatedIds(clss, id, related, whr, ordr, filter);
        }

        /// <summary>
        /// Joins the related table with the link table for one owner ID and returns whole rows, all
        /// related columns when what is null. The filter text becomes part of the format string, so
        /// any literal brace in it must be doubled. Example: SELECT [Module].* FROM
        /// [Module],[RoomModule] WHERE [RoomModule].[RoomID]=5 AND
        /// [Module].[ID]=[RoomModule].[ModuleID] AND (filter).
        /// </summary>
        protected static List<Hashtable> GetRelated(Type clss, int id,
                                                Type related,
                                                string what, string whr, string ordr,
                                                string filter)
        {
            AssertId(clss, id, "GetRelated");
            Relation rel = AssertRelation(clss, related, "GetRelated");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            if (what == null) {
                what = "[" + relatedTableName + "].*";
            }
            whr = whr == null ? "" : " AND (" + whr + ")";
            ordr = ordr == null ? "" : " ORDER BY " + ordr;

            string query = String.Format("SELECT {0} FROM [{1}],[{2}] WHERE [{2}].[{3}ID]={4} AND [{5}].[ID]=[{2}].[{6}ID] AND " + filter + "{7}{8}",
                                         what, relatedTableName, rel.RelationTableName,
                                         colName, id,
                                         relatedTableName, relatedColName,
                                         whr, ordr);
            try
            {
                IDataReader reader = ReadQuery(query);
                List<Hashtable> retVal = new List<Hashtable>();

                Hashtable ht;
                while ((ht = FetchRow(reader)) != null)
                    retVal.Add(ht);

                reader.Close(); 
                reader.Dispose();
                return retVal;
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetRelated: " + ex.Message); ;
                throw ex;
            }
        }

        protected static List<int> GetRelatedIds(Type clss, int id, Type related,
                                              string whr, string ordr)
        {
            string filter = "([{2}].[DeletedDate] IS NULL OR [{2}].[DeletedDate]<[{2}].[CreatedDate])";
            return GetRelatedIds(clss, id, related, whr, ordr, filter);
        }

        /// <summary>
        /// Answers from the loaded relation cache, loading it first if needed.
        /// </summary>
        internal static bool WereAllreadyRelated(Type clss, int id, Type related, int relatedid, DateTime date)
        {
            Relation rel = AssertRelation(clss, related, "WereAllreadyRelated");
            LoadRelations(rel);
            return rel.WereAllreadyRelated(id, relatedid, date);
        }

        /// <summary>
        /// Reads the live link row for this pair through the relation's own column names. The Link
        /// is built from whatever FetchRow returns, including when no live row exists.
        /// </summary>
        internal static Relation.Link GetRelationLink(PWClassObject clss, PWClassObject related)
        {
            Relation rel = AssertRelation(clss.GetType(), related.GetType(), "GetRelationLink");

            string query = "SELECT DISTINCT * FROM [{0}] WHERE [{1}]={2} AND [{3}]={4} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])";

            string relquery = string.Format(query, rel.RelationTableName, rel.ColName, clss.Id, rel.RelatedColName, related.Id);

            Hashtable row = FetchRow(relquery);

            Relation.Link rl = new Relation.Link(rel, row);

            return rl;
        }

        /// <summary>
        /// Rewrites the dates of the pair's live link row, patches the cached Related entry, and
        /// reads the link back. The pair must be in the cache, since r is used directly. If ddate
        /// is not earlier than cdate, the row no longer passes the live filter, so the reread finds
        /// no live row.
        /// </summary>
        internal static Relation.Link UpdateRelation(PWClassObject clss, PWClassObject related, DateTime cdate, DateTime ddate)
        {
            Relation rel = AssertRelation(clss.GetType(), related.GetType(), "SetRelationLink");
            Related r = rel.GetRelated(clss.ID, related.ID);

            string updquery = "UPDATE [{0}] SET [CreatedDate]={5},[DeletedDate]={6},[ChangedDate]={7} WHERE [{1}]={2} AND [{3}]={4} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])";

            string s = string.Format(updquery, rel.RelationTableName, rel.ColName, clss.Id, rel.RelatedColName, related.Id,
                                     PWDBObject.ToSQLDateTime(cdate), PWDBObject.ToSQLDateTime(ddate), PWDBObject.SQLNow);

            PWDBObject.ExecuteQuery(s);

            r.createddate = cdate;
            r.deleteddate = ddate;

            return PWClassObject.GetRelationLink(clss, related);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        protected static List<int> GetRelatedIds(Type clss, int id, Type related,
                                                 string whr, string ordr,
                                                 string filter)
        {
            // Returns an empty list for ID 0. With neither whr nor ordr the result comes straight
            // from the cache and filter is ignored. Otherwise SQL is used: the order columns, with
            // ASC and DESC stripped, are added to the DISTINCT select list, as ORDER BY needs.
            // Only the first column, the related ID, is read.
            List<int> retVal = new List<int>();
            Relation rel = AssertRelation(clss, related, "GetRelatedIds");

            if( id == 0)
                return retVal;

            LoadRelations(rel);

            if (whr == null && ordr == null) {
                return new List<int>(rel.GetRelatedIds(id));
            }

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }
            string relatedIdName = String.Format("[{0}ID]", relatedColName);

            string query; 
            
            if (whr == null && ordr == null) {
                query = "SELECT DISTINCT [{0}ID] FROM [{2}] WHERE [{3}ID]={4} AND " + filter + "{7}{8}" ;
            } else {
                whr = whr == null ? "" : " AND (" + whr + ")";
                // For example, ordr "[Name] DESC" gives the select list "[ModuleID],[Name],[Name]"
                // and the tail " ORDER BY [Name] DESC".
                query =         "SELECT DISTINCT [{0}ID],[Name]" +
                                (ordr != null ? "," + ordr.Replace(" DESC", "").Replace(" ASC", "") : "") +
                                " FROM [{1}],[{2}] WHERE [{2}].[{3}ID]={4} AND [{5}].[ID]=[{2}].[{6}ID] AND " + 
                                filter + "{7}{8}";
                ordr = ordr == null ? "" : " ORDER BY " + ordr;
            }
            query = String.Format(query,
                                  relatedColName, relatedTableName, rel.RelationTableName,
                                  colName, id,
                                  relatedTableName, relatedColName, 
                                  whr, ordr);

            try
            {            
                IDataReader reader = ReadQuery(query);

                if( reader == null)
                    return retVal;

                int relid;
                // A value of 0 or less ends the read, just as in FetchIds.
                while ((relid = FetchInt(reader)) > 0) {
                        retVal.Add(relid);
                }
                reader.Close(); 
                reader.Dispose();

                return retVal;
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetRelatedIds: " + ex.Message);
                throw ex;
            }
        }

        protected static List<int> GetChildIds(Type clss, int id, Type related,
                                               string whr, string ordr)
        {
            AssertParentChildRelation(clss, related, "GetChildIds");
            return GetRelatedIds(clss, id, related, whr, ordr);
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        protected static int CountRelated(Type clss, int id, Type related, string whr)
        {
            AssertId(clss, id, "CountRelated");
            Relation rel = AssertRelation(clss, related, "CountRelated");

            LoadRelations(rel);

            if (whr != null)
                return GetRelatedIds(clss, id, related, whr, null).Count;

            return rel.GetRelated(id).Count;
        }

        protected static List<int> GetUnrelatedIds(Type clss, Type related,
                                                   string whr, string ordr)
        {
            return GetUnrelatedIds(clss, related, whr, (string)null, ordr);
        }

        /// <summary>
        /// Lists live rows of the related table whose ID appears in no live link row of any owner.
        /// relwhr filters the related table and whr filters the link rows in the subquery.
        /// </summary>
        protected static List<int> GetUnrelatedIds(Type clss, Type related,
                                                 string whr, string relwhr, string ordr)
        {
            List<int> retVal = new List<int>();
            Relation rel = AssertRelation(clss, related, "GetUnrelatedIds");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }
            whr = whr == null ? "" : " AND (" + whr + ")";
            relwhr = relwhr == null ? "" : " AND (" + relwhr + ")";
            ordr = ordr == null ? "" : " ORDER BY " + ordr;

            string query =
                    "SELECT [ID] FROM [{0}] WHERE ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]){1} AND [ID] NOT IN (SELECT [{2}ID] FROM [{3}] WHERE ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]){4}){5}";

            string relquery = string.Format( query, relatedTableName, relwhr,
                        relatedColName, rel.RelationTableName, whr, ordr);

            try
            {
                IDataReader reader = ReadQuery(relquery);

                List<int> result = new List<int>();
                int ord;
                while ((ord = FetchInt(reader)) > 0)
                    result.Add(ord);

                reader.Close(); 
                reader.Dispose();
                return result;                
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetUnrelatedIds: " + ex.Message);
                throw ex;
            }
        }

        protected static List<int> GetRelatedIds(Type clss, Type related,
                                                 string whr, string ordr)
        {
            return GetRelatedIds(clss, related, whr, (string)null, ordr);
        }

        /// <summary>
        /// Lists live rows of the related table whose ID appears in at least one live link row of
        /// any owner. whr and relwhr go to the same places as in GetUnrelatedIds.
        /// </summary>
        protected static List<int> GetRelatedIds(Type clss, Type related,
                                                 string whr, string relwhr, string ordr)
        {
            List<int> retVal = new List<int>();
            Relation rel = AssertRelation(clss, related, "GetRelatedIds");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }
            whr = whr == null ? "" : " AND (" + whr + ")";
            relwhr = relwhr == null ? "" : " AND (" + relwhr + ")";
            ordr = ordr == null ? "" : " ORDER BY " + ordr;

            // IN is request because Access/JET don't do well on sub-joins
            string query =
                    "SELECT [ID] FROM [{0}] WHERE ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]){1} AND [ID] IN (SELECT [{2}ID] FROM [{3}] WHERE ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]){4}){5}";

            string relquery = string.Format(query, relatedTableName, relwhr,
                        relatedColName, rel.RelationTableName, whr, ordr);

            try
            {
                IDataReader reader = ReadQuery(relquery);

                List<int> result = new List<int>();
                int ord;
                while ((ord = FetchInt(reader)) > 0)
                    result.Add(ord);

                reader.Close(); reader.Dispose();
                return result;                
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetRelatedIds: " + ex.Message);
                throw ex;
            }
        }
#endregion


#region  public Static Functions
        /// <exception cref="PWDataException">Throws data exceptions</exception>
        public static void RemoveFromParent(Type clss, int id, Type parent)
        {
            // The check uses parent as owner, but UnrelateAll then runs with clss as owner. That
            // reverse direction closes the link rows whose child column holds id.
            AssertParentChildRelation(parent, clss, "RemoveFromParent");
            UnrelateAll(clss, id, parent);
        }

        /// <summary>
        /// Only handlers registered for typeof(PWClassObject) are kept, and any other type is
        /// ignored. Removing before adding keeps each handler once and moves it to the end of the
        /// call order.
        /// </summary>
        public static void SetUpdatehandler(Type clss, ObjectUpdateHandler hndlr)
        {
            if (clss == typeof(PWClassObject))
                lock (_generalobjecthandlers) {
                    _generalobjecthandlers.Remove(hndlr);
                    _generalobjecthandlers.Add(hndlr);
                }
        }

        public static void UnsetUpdatehandler(Type clss, ObjectUpdateHandler hndlr)
        {
            if (clss == typeof(PWClassObject))
            {
                lock (_generalobjecthandlers)
                    _generalobjecthandlers.Remove(hndlr);
            }
        }

        /// <exception cref="PWDataException">Throws data exceptions</exception>
        public static Hashtable GetRelationRow(Type clss, int id, Type related, int rid )
        {
            AssertId(clss, id, "GetRelationRow");
            Relation rel = AssertRelation(clss, related, "GetRelationRow");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            string query;
            if (!PWDBObject.IsSqlite)
            {
                query = "SELECT TOP 1 * FROM [{0}] WHERE [{1}ID]={2} AND [{3}ID]={4}";
            }
            else
            {
                query = "SELECT * FROM [{0}] WHERE [{1}ID]={2} AND [{3}ID]={4} LIMIT 1";
            }
            string s = string.Format(query,
                         rel.RelationTableName,
                         colName, id,
                         relatedColName, rid);
            try
            {
                IDataReader reader = ReadQuery(s);

                Hashtable row = FetchRow(reader);

                reader.Close(); reader.Dispose();

                return row;
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetRelationRow: " + ex.Message); ;
                throw ex;
            }
        }


        /// <summary>
        /// Returns every link row, soft-deleted ones included, unless whr filters them.
        /// </summary>
        public static List<Hashtable> GetAllRelationRows(Type clss, Type related, string whr)
        {
            Relation rel = AssertRelation(clss, related, "GetAllRelationRows");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }

            if (whr == null) {
                whr = "";
            }

            string query = String.Format("SELECT * FROM [{0}]{1}",
                         rel.RelationTableName, whr.Length > 0 ? " WHERE " + whr : "");
            try
            {
                IDataReader reader = ReadQuery(query);
                List<Hashtable> retVal = new List<Hashtable>();

                Hashtable row;
                while ((row = FetchRow(reader)) != null)
                    retVal.Add(row);

                reader.Close(); reader.Dispose();

                return retVal;
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetAllRelationRows: " + ex.Message); ;
                throw ex;
            }
        }

        public static int GetAllRelationRowCount(Type clss, Type related)
        {
            // The default filter counts only live link rows.
            return GetAllRelationRowCount(clss, related, "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])");
        }

        public static int GetAllRelationRowCount(Type clss, Type related, string whr )
        {
            Relation rel = AssertRelation(clss, related, "GetAllRelationRowCount");

            string tableName = GetTableName(clss);
            string relatedTableName = GetTableName(related);
            string colName, relatedColName;
            if (tableName == relatedTableName)
            {
                colName = tableName;
                relatedColName = "Child_" + tableName;
            }
            else
            {
                colName = tableName;
                relatedColName = relatedTableName;
            }
            if (whr == null) {
                whr = "";
            }
            // COUNT over CreatedDate skips rows where that column is null.
            string query = String.Format("SELECT Count(CreatedDate) FROM [{0}]{2}",
                                         rel.RelationTableName, tableName, whr.Length > 0 ? " WHERE " + whr : "");
            try
            {
                IDataReader reader = ReadQuery(query);

                int count = FetchInt(reader);

                reader.Close(); reader.Dispose();

                return count;
            }
            catch (Exception ex)
            {
                PWException.Trace(clss, "GetAllRelationRowCount: " + ex.Message); ;
                throw ex;
            }
        }

        public static void CloseDataSource() {
            PWDBObject.CloseDataSource();
        }

        /// <summary>
        /// Clear the entire object cache
        /// </summary>
        public static void ClearAllCache()
        {
            // Deferred updates are written before the cache-cleared handlers run, so they are not
            // lost.
            FlushStorageCache("PWClassObject.ClearAllCache()");

            lock (_objectCacheLists)
                foreach (KeyValuePair<Type, Dictionary<int, PWClassObject>> kvp in _objectCacheLists)
                {
                }

            lock (_deletedObjectCacheLists)
                foreach (KeyValuePair<Type, Dictionary<int, PWClassObject>> kvp in _deletedObjectCacheLists)
                {
                }

            PWModule._macToModule.Clear();
            // Day logs are cached by appliance id and day: another database reuses those keys.
            PWApplianceLog.ClearCache();

            if (OnCacheCleared != null)
                OnCacheCleared();
        }

        public static void ClearAll()
        {
            // Registries are replaced, so SetTableName and SetRelation must run again before Get
            // is used. _typeNames and the lazy-write cache are kept.
            ClearAllCache();

            // prepare to clear
            _relationNames = new Hashtable();
            _relations = new Dictionary<Type, Dictionary<Type, Relation>>();
            _objectCacheLists = new Dictionary<Type, Dictionary<int, PWClassObject>>();
            _deletedObjectCacheLists = new Dictionary<Type, Dictionary<int, PWClassObject>>();
            _noAutoIdList = new List<Type>();
        }

        public static void SetLanguage(string lang)
        {
            _language = lang;
        }

        /// <summary>
        /// The forward Relation carries the parent-child flag, and the reverse one is always n:m.
        /// For example, SetParentChildRelation(Room, Module, ...) makes Room→Module parent-child
        /// and Module→Room plain. Registering again replaces both objects and drops their loaded
        /// link data.
        /// </summary>
        public static void SetRelation(Type clss, Type relatedclss, string tablename, bool parentchild)
        {
            if (!_relations.ContainsKey(clss))
                _relations[clss] = new Dictionary<Type, Relation>(1);
            _relations[clss][relatedclss] = new Relation(clss,
                                                          relatedclss,
                                                          tablename,
                                                          parentchild);
            if (!_relations.ContainsKey(relatedclss))
                _relations[relatedclss] = new Dictionary<Type, Relation>(1);
            _relations[relatedclss][clss] = new Relation(relatedclss,
                                                          clss,
                                                          tablename,
                                                          false);
            _relations[clss][relatedclss].ReverseRelation = _relations[relatedclss][clss];
            _relations[relatedclss][clss].ReverseRelation = _relations[clss][relatedclss];
        }

        public static void SetRelation(Type clss, Type relatedclss, string tablename)
        {
            SetRelation(clss, relatedclss, tablename, false);
        }

        public static void SetParentChildRelation(Type clss, Type relatedclss, string tablename)
        {
            SetRelation(clss, relatedclss, tablename, true);
        }

        public static void SetTableName(Type clss, string tablename, string tpname)
        {
            PWDataObject.SetTableName(clss, tablename);
            _typeNames[clss] = tpname;
            _objectCacheLists[clss] = new Dictionary<int, PWClassObject>();
            // Registering a table also resets both caches for the class. Rows created before
            // VALNELIX_VALIDDATE have their CreatedDate moved to that date.
            _deletedObjectCacheLists[clss] = new Dictionary<int, PWClassObject>();

            // prepare for merging written X00 data with correct historic data
            // all records *before* 2007 get same date
            PWDBObject.ForceQuery(string.Format("UPDATE [{0}] SET [CreatedDate]={1},[ChangedDate]={2} WHERE [CreatedDate]<{1}",
                                        tablename,
                                        PWDBObject.ToSQLDate(Constant.VALNELIX_VALIDDATE),
                                        PWDBObject.SQLNow));
        }

        public static string GetTypeName(Type clss)
        {
            string retval;
            if (!_typeNames.TryGetValue(clss, out retval))
                return "object";
            return retval;
        }

        public static Dictionary<string, PWType> GetTypeList(Type clss)
        {
            // Preloaded lists for these five types are used when present; every other type is read
            // from the translation table.
            if (clss == typeof(PWModule) && PWValnelix.ModuleTypes != null)
                return PWValnelix.ModuleTypes;
            if (clss == typeof(PWAppliance) && PWValnelix.ApplianceTypes != null)
                return PWValnelix.ApplianceTypes;
            if (clss == typeof(PWRoom) && PWValnelix.RoomTypes != null)
                return PWValnelix.RoomTypes;
            if (clss == typeof(PWGroup) && PWValnelix.GroupTypes != null)
                return PWValnelix.GroupTypes;
            if (clss == typeof(PWTariff) && PWValnelix.TariffTypes != null)
                return PWValnelix.TariffTypes;

            // Entries come from rows whose Form is the table name plus "Types", for example
            // 'RoomTypes'. Codes are lowercased, Image repeats the code, and the English titles
            // are read first.
            string objid = GetTableName(clss);

            string code = PWDBObject.IsSqlite ? "lower([Code])" : "LCASE([Code])";

            string s = String.Format("SELECT DISTINCT {1} AS [Code], {1} AS [Image], [{0}] AS [Title] FROM [{2}] WHERE [Form]='{3}Types' ORDER BY [{0}]",
                                     "en", code, PWTranslation._tablename, objid);

            IDataReader reader = ReadQuery(s);
            Dictionary<string, PWType> retVal = new Dictionary<string, PWType>();

            Hashtable row;
            while ((row = FetchRow(reader)) != null)
                retVal.Add(row["Code"].ToString(), new PWType(row));
            reader.Close(); reader.Dispose();

            // A second pass overlays titles in the current language where they are non-empty, so
            // missing translations keep the English title.
            if (_language != "en")
            {
                s = String.Format("SELECT DISTINCT {1} AS [Code], {1} AS [Image], [{0}] AS [Title] FROM [{2}] WHERE [Form]='{3}Types' ORDER BY [{0}]",
                                     _language, code, PWTranslation._tablename, objid);
                reader = ReadQuery(s);

                while ((row = FetchRow(reader)) != null)
                    if (row["Title"].ToString().Length > 0)
                        retVal[row["Code"].ToString()] = new PWType(row);
                reader.Close(); reader.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Sorts the types by PWType's own ordering and keeps one entry for values that compare as
        /// equal.
        /// </summary>
        public static IList<PWItem> GetTypeIList(PWClassObject root, Dictionary<string, PWType> list) {
            SortedDictionary<PWType, string> data = new SortedDictionary<PWType, string>();
            foreach( KeyValuePair<string, PWType> kvp in list ) {
                if( !data.ContainsKey(kvp.Value))
                    data.Add(kvp.Value, kvp.Key);
            }

            List<PWItem> retVal = new List<PWItem>(list.Count);
            foreach( KeyValuePair<PWType, string> kvp in data ) {
                retVal.Add(kvp.Key);
            }
            return retVal;
        }
#endregion

#region public functions
        public Hashtable FullRow
        {
            get
            {
                Hashtable ht = Row;

                if (ht == null)
                    return null;

                return ht;
            }
        }

        /// <summary>
        /// Every element must be a PWClassObject, since the foreach casts each one.
        /// </summary>
        public static List<Hashtable> ToRows(IList list)
        {
            List<Hashtable> rows = new List<Hashtable>();
            foreach (PWClassObject row in list)
                rows.Add(row.FullRow);

            return rows;
        }

        /// <summary>
        /// Queries the table until no live row has the name, bumping a trailing number each time.
        /// For example, "Lamp" becomes "Lamp 2", then "Lamp 3". The parsed text keeps its leading
        /// space, which int.TryParse accepts; "Lamp x" becomes "Lamp x 2".
        /// </summary>
        public static String FindNextName(Type clss, String name)
        {
            while (FetchRow(BuildQuery(GetTableName(clss), 0, "[ID]", "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Name]='"
                                                                        + PWDBObject.Escape(name) + "'", null, 1)) != null)
            {
                int id = 0;
                int pos = name.LastIndexOf(' ');
                if (pos < 0 || !int.TryParse(name.Substring(pos), out id))
                    name += " 2";
                else
                    name = name.Substring(0, pos + 1) + (id + 1).ToString();
            }
            return name;
        }

        /// <summary>
        /// Nulls and unsaved objects are skipped.
        /// </summary>
        public static List<int> ToIds(List<PWClassObject> objs) {

            List<int> retval = new List<int>(objs.Count);
            foreach( PWClassObject clss in objs) {
                if( clss != null && clss.Id > 0)
                    retval.Add(clss.Id);
            }
            return retval;
        }

#endregion

#region private helper functions


        private string GetRelationTableName(Type related)
        {
            return GetRelationTableName(this.GetType(), related);
        }

        private Dictionary<Type, Relation> GetRelationList()
        {
            return GetRelationList(this.GetType());
        }

#endregion
#region public constructors
        public PWClassObject()
        {
            ID = 0;
            // Only this constructor subscribes; the Hashtable and Int32 constructors do not chain
            // to it.
            OnCacheCleared += new CacheClearedHandler(PWClassObject_OnCacheCleared);
        }

        protected void PWClassObject_OnCacheCleared() {
            ClearList();
        }

#endregion
#region protected constructors

        /// <summary>
        /// Loads the non-deleted data-row with the given id; removes the id from the cache when it is not found
        /// </summary>
        /// <param name="id">the data-id</param>
        /// <param name="ordr">not used</param>
        protected virtual int Load(Int32 id, string ordr)
        {
            lock (this)
            {
                Load(id, "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])", null);
                if (this.ID != id)
                    RemoveFromCache(this.GetType(), id);

                return this.ID;
            }
        }

        /// <summary>
        /// Discards any pending updatedData, then loads at most one row by id plus whr. When
        /// nothing matches, ID becomes 0 and data is set to an empty table; a found row also primes
        /// the cached UUID.
        /// </summary>
        protected virtual int Load(Int32 id, String whr, String ordr)
        {
            lock (this)
            {
                AssertTableName();
                updatedData.Clear();
                if (id > 0)
                {
                    String query = BuildQuery(this.tableName, id, null, whr, ordr, 1);
                    this.data = FetchRow(query);
                }
                else
                {
                    this.data = null;
                }

                if (this.data == null)
                {
                    ID = 0;
                    this.data = new Hashtable();
                }
                else
                {
                    ID = (Int32)this["ID"];
                    _uuid = this["UUID"].ToString();
                }
                return ID;
            }
        }
#endregion
#region public static constructors

        /// <summary>
        /// Runs only while the type's live cache is empty. It reads every row newest first, so the
        /// newest copy of a repeated ID is the one kept, and deleted rows are sorted into the
        /// deleted cache. Subclasses need a public Hashtable constructor; errors are ignored.
        /// </summary>
        protected static void Prefetch(Type clss)
        {
            try
            {
                PWDBObject.dbgWrite("Prefetch class {0}.", clss.Name);

                Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];
                Dictionary<int, PWClassObject> delcache = _deletedObjectCacheLists[clss];

                if (cache.Count == 0)
                    lock (cache) {
                        List<Hashtable> rows = FetchList("SELECT * FROM [" + GetTableName(clss) + "] ORDER BY [CreatedDate] DESC");
                        foreach (Hashtable row in rows)
                        {
                            PWClassObject obj = (PWClassObject)clss.GetConstructor(new Type[] { typeof(Hashtable) }).Invoke(new object[] { row });
                            obj._uuid = obj["UUID"].ToString();

                            if (obj.IsDeleted)
                            {
                                if (!delcache.ContainsKey((int)row["ID"]))
                                    delcache[obj.ID] = obj;
                            }
                            else if (!cache.ContainsKey((int)row["ID"]))
                                cache[obj.ID] = obj;
                            else
                                PWDBObject.dbgWrite("Potential duplicate cache entry.");
                        }
                    }
            } catch( Exception ex) { // ignore
            }
        }

        /// <summary>
        /// Triggers Prefetch on an empty cache and returns null for IDs of 0 or less and for IDs
        /// not in the live cache.
        /// </summary>
        protected static PWClassObject GetFromCache(Type clss, int id)
        {
            if (id <= 0)
                return null;

            try
            {
                if (_objectCacheLists[clss].Count == 0)
                    Prefetch(clss);
            }
            catch (Exception ex) { } // ignore

            PWClassObject retVal;
            if (!_objectCacheLists[clss].TryGetValue(id, out retVal))
                return null;

            return retVal;
        }

        protected static PWClassObject GetFromHistoryCache(Type clss, int id, DateTime date)
        {
            if (id <= 0)
                return null;

            PWClassObject retVal = GetFromCache( clss, id);
            if (retVal != null) {
                // A date before VALNELIX_VALIDDATE means "any time". A date with no time part
                // matches by calendar day, so an object created later that same day still counts.
                if ( date < Constant.VALNELIX_VALIDDATE || retVal.CreatedDate <= date)
                    return retVal;
                // For example, with date set to day D at 00:00, an object created on D at 14:00
                // fails the first test but passes this one.
                if( date.Date == date ) {
                    // for a date;  search for a matching day
                    if (retVal.CreatedDate.Date <= date.Date)
                        return retVal;
                }

            }
            
            // Only the creation date is compared for deleted objects; DeletedDate plays no part in
            // this overload.
            if( _deletedObjectCacheLists[clss].TryGetValue(id, out retVal)) {
                if (date < Constant.VALNELIX_VALIDDATE || retVal.CreatedDate <= date)
                    return retVal;
            }
            return null;
        }

        /// <summary>
        /// A live object counts if it was created by lastdate. A deleted object counts if its
        /// lifetime overlaps the range: created by lastdate and deleted after firstdate.
        /// </summary>
        protected static PWClassObject GetFromHistoryCache(Type clss, int id, DateTime firstdate, DateTime lastdate) {
            if (id <= 0)
                return null;

            PWClassObject retVal = GetFromCache( clss, id);
            if (retVal != null && retVal.CreatedDate <= lastdate)
                    return retVal;

            if( _deletedObjectCacheLists[clss].TryGetValue(id, out retVal))
                if( retVal.CreatedDate <= lastdate && retVal.DeletedDate > firstdate )
                    return retVal;

            return null;
        }

        /// <summary>
        /// Linear scan that returns the first match in dictionary order. Strings are compared
        /// trimmed and case-insensitively; other values compare the stored value's BuildValue text
        /// with val.ToString().
        /// </summary>
        protected static PWClassObject GetFromCache(Type clss, String col, Object val)
        {

            if (val == null)
                return null;

            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];
            if (cache.Count == 0)
                Prefetch(clss);

            lock (cache) {
                foreach (KeyValuePair<int, PWClassObject> kvp in cache) {
                    if (val is string)
                    {
                        string retVal = val.ToString();
                        if (String.Compare(kvp.Value.data[col].ToString().Trim(), retVal, true) == 0)
                            return kvp.Value;
                    }
                    else
                    {
                        PWDBObject.BuildValue(val);
                        if (PWDBObject.BuildValue(kvp.Value.data[col]) == val.ToString())
                            return kvp.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches Name trimmed and case-insensitively, so "lamp " finds "Lamp".
        /// </summary>
        protected static PWClassObject GetFromCache(Type clss, String name)
        {
            if (name == null)
                return null;

            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];
            if (cache.Count == 0)
                Prefetch(clss);

            string retVal = name.Trim();

            lock (cache)
                foreach (KeyValuePair<int, PWClassObject> kvp in cache)
                {
                    if (String.Compare(kvp.Value.data["Name"].ToString().Trim(), retVal, true) == 0)
                        return kvp.Value;
                }

            return null;
        }

        protected static PWClassObject GetByUuidFromCache(Type clss, string uuid)
        {
            // Anything but a 32-character UUID is rejected. The input is uppercased for an exact
            // comparison, which matches the uppercase form Store generates.
            if (uuid == null || uuid.Length != 32)
                return null;

            uuid = uuid.ToUpper();

            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];
            if (cache.Count == 0)
                Prefetch(clss);

            lock (cache)
                foreach (KeyValuePair<int, PWClassObject> kvp in cache)
                {
                    if (kvp.Value.data["UUID"].ToString() == uuid)
                        return kvp.Value;
                }

            return null;
        }

        /// <summary>
        /// Pending changes of a live cached instance are flushed before it is dropped. The result
        /// is true when the ID was removed from either cache.
        /// </summary>
        internal static bool RemoveFromCache(Type clss, int id)
        {
            if (id <= 0)
                return false;

            if (_objectCacheLists[clss].TryGetValue(id, out PWClassObject cached))
                cached.Flush();

            return _objectCacheLists[clss].Remove(id) || _deletedObjectCacheLists[clss].Remove(id);
        }

        /// <summary>
        /// Performs basic caching of previously and newly constructed Valnelix objects such as PWModule, PWAppliance, etc.
        /// Objects that are not cached, deleted or invalidated are (re)loaded; an empty object is returned when none is found.
        /// </summary>
        /// <param name="clss">The data type for buffering</param>
        /// <param name="id">The data-id of the object</param>
        /// <returns></returns>
        public static PWClassObject Get(Type clss, int id)
        {

            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];
            lock (cache) {

                if (id > 0) {
                    lock (cache) {
                        PWClassObject retval = GetFromCache(clss, id);
                        // A deleted object in the live cache counts as missing and is rebuilt from
                        // the database.
                        if (retval != null && retval.IsDeleted)
                            retval = null;

                        try {
                            if (retval == null || retval.Invalidated) {
                                // The Int32 constructor loads only live rows. When the loaded ID
                                // differs from the requested one, an empty object takes its place.
                                // Only saved, live results are added to the cache, and subclasses
                                // need a public Int32 constructor.
                                retval = (PWClassObject)clss.GetConstructor(new Type[] { typeof(Int32) }).Invoke(new object[] { id });
                                if (retval.Id != id) {
                                    retval = (PWClassObject)clss.GetConstructor(new Type[] { typeof(Int32) }).Invoke(new object[] { 0 });
                                    id = retval.Id;
                                }
                                if (retval.Id > 0 && !retval.IsDeleted)
                                    cache.Add(retval.Id, retval);
                            } else if (retval.data.Count == 0)
                                retval.Load(id);
                            return retval;
                        } catch( Exception ex ) {
                            // don't bother
                        }
                    }
                }
                // Reached for IDs of 0 or less and after any exception: a fresh unsaved object of
                // the requested type.
                return (PWClassObject)clss.GetConstructor(new Type[] { typeof(Int32) }).Invoke(new object[] { 0 });
            }
        }

        /// <summary>
        /// With no cached match, the result is an unsaved object with col already set, ready to be
        /// stored.
        /// </summary>
        protected static PWClassObject Get(Type clss, string col, object val)
        {
            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];

            lock (cache)
            {
                PWClassObject retVal = GetFromCache(clss, col, val);
                if (retVal != null && retVal.IsDeleted)
                    retVal = null;

                if (retVal == null)
                {
                    retVal = Get(clss, 0);
                    retVal[col] = val;
                    return retVal;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Never returns null: when no live object has the name, the result is unsaved with Name
        /// preset, which is why callers test Id &gt; 0.
        /// </summary>
        public static PWClassObject GetByName(Type clss, string name)
        {
            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];

            lock (cache)
            {
                if (cache.Count == 0)
                    Prefetch(clss);

                PWClassObject retVal = GetFromCache(clss, name);
                if (retVal != null && retVal.IsDeleted)
                    retVal = null;

                if (retVal == null)
                {
                    retVal = Get(clss, 0);
                    retVal.Name = name;
                    return retVal;
                }

                return retVal;
            }
        }

        public static PWClassObject GetByUuid(Type clss, string uuid)
        {
            return GetByUuid(clss, uuid, false);
        }

        public static PWClassObject GetByUuid(Type clss, string uuid, bool undelete)
        {
            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];

            lock (cache)
            {
                PWClassObject retVal = GetByUuidFromCache(clss, uuid);
                if (retVal != null && retVal.IsDeleted)
                    retVal = null;

                if (retVal == null) {
                    // Reads the row by UUID whether deleted or not, undeletes it, and reloads it
                    // through Get so the live cache holds the restored object. With no such row
                    // the Hashtable constructor yields an ID-0 object, Flush writes nothing, and
                    // an empty object marked WasDeleted is returned.
                    if (undelete) {
                        Hashtable ht = FetchRow(clss, string.Format("[UUID]='{0}'", PWDBObject.Escape(uuid)), null);
                        retVal = (PWClassObject)clss.GetConstructor(new Type[] { typeof(Hashtable) }).Invoke(new object[] { ht });
                        if (retVal != null) {
                            retVal.Undelete();
                            retVal = Get(clss, retVal.Id);
                            retVal.WasDeleted = true;
                        }
                    }
                    if (retVal == null)
                        retVal = Get(clss, 0);
                    retVal.UUId = uuid.ToUpper();

                    return retVal;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Looks in the live cache first (32 characters, uppercased), then in the deleted cache by
        /// exact UUId comparison with no case change. It returns null when neither has the UUID.
        /// </summary>
        public static PWClassObject FindByUuid(Type clss, string uuid)
        {
            Dictionary<int, PWClassObject> cache = _objectCacheLists[clss];

            lock (cache)
            {
                PWClassObject retVal = GetByUuidFromCache(clss, uuid);

                if (retVal != null)
                    return retVal;
            }

            cache = _deletedObjectCacheLists[clss];

            lock (cache)
            {
                foreach (KeyValuePair<int, PWClassObject> kvp in cache)
                    if (kvp.Value.UUId == uuid)
                        return kvp.Value;

                return (PWClassObject) null;
            }
        }
        
        public static PWClassObject GetFromHistory(Type clss, int id, DateTime date)
        {
            // Returns an empty unsaved object instead of null when no version fits.
            PWClassObject retVal = GetFromHistoryCache(clss, id, date);
            if (retVal == null)
                return Get(clss, 0);

            return retVal;
        }

        public static PWClassObject GetFromHistory(Type clss, int id, DateTime firstdate, DateTime lastdate)
        {
            PWClassObject retVal = GetFromHistoryCache(clss, id, firstdate, lastdate);
            if (retVal == null)
                return Get(clss, 0);

            return retVal;
        }
#endregion
#region public Methods

        /// <summary>
        /// Setting "ID" also moves the object's ID field. After a successful set, a saved object
        /// sends a status notice, subject to the four-second IsUpdated window.
        /// </summary>
        public override bool Set(string column, object value)
        {
            if (column == "ID")
                this.ID = (int)value;
            if (!base.Set(column, value))
                return false;
            if( ID > 0)
                CallUpdateHandler(this, true);
            return true;
        }
#endregion
#region constructors
        public PWClassObject(System.Collections.Hashtable row)
            :base(row)
        {
            // A row with an ID must carry a positive ID for a registered table, otherwise
            // PWDataException is thrown. A null row, or one without an ID, gives an unsaved
            // object.
            if (row != null && row.ContainsKey("ID"))
            {
                ID = (int)row["ID"];
                AssertId(GetType(), ID, "PWDataObject");
                AssertTableName();
            }
            else
                ID = 0;
        }

        /// <summary>
        /// Goes through the virtual Load, so only live rows load. An unsaved result starts with
        /// Status 1, the same default Store gives new rows.
        /// </summary>
        public PWClassObject(Int32 id) 
        {
            this.Load( id);
            if (Id == 0)
                Status = 1;
        }

#endregion
#region public methods
        /// <summary>
        /// 
        /// </summary>
        /// <returns>Helpful conversion text</returns>
        public override string ToString()
        {
            // Produces "Type(type-column)[ID]:Name"; an unsaved object shows "-1" for the type, ID
            // 0 and the name "<0>".
            return String.Format("{0}({1})[{2}]:{3}",
                                GetType().Name,
                                ((ID > 0) ? data["Type"].ToString() : "-1").ToString(),
                                ID.ToString(),
                                Name);
        }

        public virtual PWClassObject Clone()
        {
            return Clone((string[])null);
        }

        public PWClassObject Clone(string excludecol)
        {
            return Clone(new string[] { excludecol });
        }

        /// <summary>
        /// Stores this object first, then copies its Row without identity and lifecycle dates and
        /// gives the copy a free name via FindNextName. The excluded columns are dropped before the
        /// copy is inserted as a new object.
        /// </summary>
        public virtual PWClassObject Clone(string[] excludecols)
        {
            Store();
            PWClassObject obj = Get(base.GetType(), 0);
            Hashtable ht = Row;
            ht.Remove("ID");
            ht.Remove("UUID");
            ht.Remove("CreatedDate");
            ht.Remove("DeletedDate");
            ht.Remove("ChangedDate");
            ht.Remove("FirstSeenDate");
            ht.Remove("LastSeenDate");
            ht["Name"] = FindNextName(this.Name);
            
            if (excludecols != null)
                foreach (string s in excludecols)
                    ht.Remove(s);

            obj.Store(ht, true);
            return obj;
        }

        /// <summary>
        /// Set by HardDelete. Get rebuilds invalidated cached objects, and the type-and-ID
        /// CallUpdateHandler skips them.
        /// </summary>
        public bool Invalidated
        {
            get; protected set;
        }

        public int Id
        {
            get { return ID; }
            set { ID = value; }
        }

        public string UUId
        {
            // Caches the value in _uuid on first read; an unsaved object without a set UUID gives
            // "".
            get 
            {
                if (!string.IsNullOrEmpty(_uuid))
                    return _uuid;

                if (Id <= 0)
                    return "";

                return _uuid = Row["UUID"].ToString();
            }
            internal set 
            {
                Set("UUID", _uuid = value.ToUpper());
            }
        }

        public void SetUUId(string uuid)
        {
            Set("UUID", _uuid = uuid.ToUpper());
        }

        string _uuid;

        public DateTime CreatedDate
        {
            // Unsaved objects report VALNELIX_MINDATE instead of reading the empty row.
            get 
            {
                // An unsaved object reports VALNELIX_MINDATE instead of reading its empty row.
                if (ID > 0)
                    return (DateTime)this["CreatedDate"];
                else
                    return Constant.VALNELIX_MINDATE;
            }
            set { this["CreatedDate"] = value; }
        }

        public DateTime DeletedDate
        {
            get
            {
                if (ID > 0)
                    return (DateTime)this["DeletedDate"];
                else
                    return Constant.VALNELIX_MINDATE;
            }
            internal set { this["DeletedDate"] = value; }
        }

        public virtual string Name
        {
            get
            {
                // Trimmed on read; unsaved objects report "<0>".
                if (ID > 0)
                    return ((string)this["Name"]).Trim();
                else return "<0>";
            }
            set { this["Name"] = value; }
        }

        public Int32 Status
        {
            get
            {
                if (ID > 0)
                    return (Int32)this["Status"];
                else
                    return 0;
            }
            set { this["Status"] = value; }
        }

        public bool IsDeleted
        {
            get
            {
                try
                {
                    // Deleted means a DeletedDate in a year after 2007 that is not earlier than
                    // CreatedDate, the opposite of the live filter used in SQL. Missing or
                    // non-DateTime values count as not deleted.
                    return (((DateTime)data["DeletedDate"]).Year > 2007 && ((DateTime)data["DeletedDate"]) >= ((DateTime)data["CreatedDate"]));
                }
                catch {}
                    return false;
            }
        }

        /// <summary>
        /// Discards pending changes. An ID of 0 or less resets the object to empty; otherwise the
        /// live-only virtual Load runs.
        /// </summary>
        public Int32 Load(Int32 id)
        {
            if (updatedData.Count > 0)
                updatedData.Clear();

            if (id <= 0)
            {
                AssertTableName();
                data = new Hashtable();
                ID = 0;
                return 0;
            }

            return Load(id, null);
        }

        public String FindNextName(String name)
        {
            // Same numbering as the static FindNextName, but it checks names through the
            // case-insensitive cache lookup instead of SQL.
            while (GetByName(this.GetType(), name).Id > 0 )
            {
                int id = 0;
                int pos = name.LastIndexOf(' ');
                if (pos < 0 || !int.TryParse(name.Substring(pos), out id))
                    name += " 2";
                else
                    name = name.Substring(0, pos + 1) + (id + 1).ToString();
            }
            return name;
        }

        public List<Int32> FetchIds(String whr, String ordr, Int32 limit)
        {
            return FetchIds(this.GetType(), whr, ordr, limit);
        }

        public List<Int32> FetchIds(String whr, String ordr)
        {
            return FetchIds(whr, ordr, 0);
        }

        public virtual int Store()
        {
            // Goes through the lazy-write path, so an update to a saved object may be held back.
            return Store(updatedData);
        }

        public virtual int Flush() {
            // flush=true bypasses the lazy-write delay. Unsaved objects are never inserted by
            // Flush.
            if (ID <= 0)
                return 0;
            return Store(updatedData, true);
        }

        public virtual int Store(System.Collections.Hashtable row)
        {
            return Store(row, false);
        }

        public virtual int Store(Hashtable row, bool flush)
        {
            lock (this) {
                // An empty change set writes nothing and only sends a status notice.
                if (row.Count == 0)
                {
                    CallUpdateHandler(this, true);
                    return ID;
                }

                if (ID > 0 && OnBeforeStore != null && !OnBeforeStore(this))
                    return ID;

                int oldId = ID;
                int retid = Store(GetType(), ID, row, flush);

                // After an insert, the row is read back so the database defaults appear in data,
                // and the object goes into the live cache under its new ID, replacing any entry
                // there.
                if (oldId == 0)
                {
                    Load(retid, null);

                    Dictionary<int, PWClassObject> dict = _objectCacheLists[GetType()];
                    lock (dict)
                        dict[ID] = this;

                    // make sure deleted data is reloaded

                    Refresh();
                    ClearList();
                }

                // A store that leaves the row deleted sends a full notice, drops the pending
                // changes so a later Flush does not write them again, and moves the object from
                // the live cache to the deleted one.
                if (IsDeleted)
                {
                    CallUpdateHandler(this, false);

                    updatedData.Clear();

                    Dictionary<int, PWClassObject> cache, delcache;

                    cache = _objectCacheLists[GetType()];
                    lock (cache) {
                        cache.Remove(ID);
                        delcache = _deletedObjectCacheLists[GetType()];
                        delcache[ID] = this;
                    }

                    Refresh();
                    ClearList();
                }
                else
                    CallUpdateHandler(this, true);

                if (OnAfterStore != null)
                    OnAfterStore(this);

                return ID;

            }
        }

        /// <summary>
        /// The relation parent-type→this-type must be parent-child. Links to other parents of that
        /// type are removed first, because Relate(parent) runs the reverse, n:m relation, which
        /// does not close earlier parent links itself.
        /// </summary>
        public void AddToParent(PWClassObject parent)/* throws PWDataExceptions */
        {
            AssertParentChildRelation(parent.GetType(), this.GetType(), "AddToParent");

            Flush();

            // Remove old earlier parents that were not the same
            List<int> ids = GetRelatedIds(parent.GetType());
            foreach (int oldid in ids)
                if (oldid != parent.ID)
                    Unrelate(Get(parent.GetType(), oldid));

            Relate(parent);
        }

        public void AddChild(PWClassObject child)/* throws PWDataExceptions */
        {
            child.AddToParent(this);
        }

        public void Relate(PWClassObject related)/* throws PWDataExceptions */
        {
            Flush();

            Hashtable extraCols = new Hashtable(7);

            // The link row also records both objects' UUIDs, in columns named after each table.
            extraCols[string.Format("{0}UUID", tableName)] = UUId;
            extraCols[string.Format("{0}UUID", related.TableName)] = related.UUId;

            Relate(this.GetType(), ID, related.GetType(), related.ID, extraCols);
        }

        public void Unrelate(PWClassObject related)/* throws PWDataExceptions */
        {
            Flush();
            Unrelate(GetType(), ID, related.GetType(), related.ID);
            // Subclasses are told through Unrelated after the link is closed.
            Unrelated(related.GetType(), related.ID);
        }

        public virtual void Unrelated(Type related, Int32 relatedid)
        {
        }

        public void RemoveFromParent(Type parent)/*throws PWDataException*/
        {
            RemoveFromParent(GetType(), ID, parent);
            // The RemovedFromParent hook runs after the parent links are closed.
            RemovedFromParent(parent);
        }

        public virtual void RemovedFromParent(Type parent)/*throws PWDataException*/
        {
        }

        public void RemoveChild(PWClassObject related) /*throws PWDataException*/
        {
            AssertParentChildRelation(GetType(), related.GetType(), "RemoveChild");
            related.RemoveFromParent(this.GetType());
        }

        public void UnrelateAll(Type related)/*throws PWDataException*/
        {
            Flush();
            UnrelateAll(GetType(), ID, related);
        }

        public void UnrelateAllHard(Type related)/*throws PWDataException*/
        {
            Flush();
            UnrelateAllHard(GetType(), ID, related);
        }

        public List<Hashtable> GetRelated(Type related)
        {
            // Ordering by [Name] assumes the related table has that column.
            return GetRelated(GetType(), ID, related, null, null, "[Name]");
        }

        public List<Hashtable> GetRelated(Type related, string what, string whr, string ordr)
        {
            return GetRelated(GetType(), ID, related, what, whr, ordr);
        }

        public List<Hashtable> GetRelated(Type related, DateTime when) {
            return GetRelatedByDate(GetType(), ID, related, null, null, "[Name]", when);
        }

        public List<Hashtable> GetRelatedByDate(Type related, string what, string whr, string ordr, DateTime when)
        {
            return GetRelatedByDate(GetType(), ID, related, what, whr, ordr, when);
        }

        public List<int> GetRelatedIds(Type related)
        {
            // No filter and no ordering, so the IDs come straight from the relation cache.
            return GetRelatedIds(GetType(), ID, related, null, null);
        }
        public List<int> GetRelatedIds(Type related, DateTime when) {
            // Passing "[Name]" as ordering sends this through SQL, which is the path that applies
            // the date filter.
            return GetRelatedIdsByDate(GetType(), ID, related, null, "[Name]", when);
        }


        public List<int> GetRelatedIds(Type related, string whr, string ordr)
        {
            return GetRelatedIds(GetType(), ID, related, whr, ordr);
        }

        public int CountRelated(Type related)
        {
            return CountRelated(GetType(), ID, related, null);
        }

        public int CountRelated(Type related, string whr)
        {
            return CountRelated(GetType(), ID, related, whr);
        }

        public bool WereAllreadyRelated(PWClassObject rel, DateTime date)
        {
            return WereAllreadyRelated(GetType(), ID, rel.GetType(), rel.ID, date);
        }

        public List<Hashtable> GetChilds(Type child)
        {
            return GetChilds(child, null, null, "[Name]");
        }

        public List<Hashtable> GetChilds(Type child, string what, string whr, string ordr)
        {
            AssertParentChildRelation(GetType(), child, "GetChilds");
            return GetRelated(child, what, whr, ordr);
        }

        public List<int> GetChildIds(Type related)
        {
            return GetChildIds(related, null, null);
        }

        public List<int> GetChildIds(Type related, string whr, string ordr)
        {
            AssertParentChildRelation(GetType(), related, "GetChildIds");
            return GetRelatedIds(related, whr, ordr);
        }

        public int CountChilds(Type related, string whr)
        {
            AssertParentChildRelation(GetType(), related, "CountChilds");
            return CountRelated(related, whr);
        }

        public int GetParentId(Type related)
        {
            // Checks that the relation related→this is parent-child, then returns the first
            // related ID of that type. It returns 0 for unsaved objects or when there is no
            // parent.
            AssertParentChildRelation(related, GetType(), "GetParentId");

            if (ID <= 0)
                return 0;

            List<int> retVal = GetRelatedIds(related);

            if (retVal.Count <= 0)
                return 0;

            return retVal[0];
        }

        public Hashtable GetParent(Type related)
        {
            int id = GetParentId(related);
            if (id <= 0)
                return null;

            // Reads the parent row straight from its table by ID, with no deletion filter.
            string tablename = PWDataObject.GetTableName(related);
            string s = BuildQuery(tablename, id, null, null, null, 1);

            return FetchRow(s);
        }

        public void UnrelateChilds(Type related)/*throws PWDataException*/
        {
            AssertParentChildRelation(GetType(), related, "UnrelateChilds");
            UnrelateAll(related);
        }

        /// <summary>
        /// delete child objects, not necessary when delete-all option is added the relation
        /// </summary>
        /// <param name="related"></param>
        public void DeleteChilds(Type related)
        {
            // Children are soft-deleted with Delete(false), so grandchildren keep their rows but
            // lose their links.
            List<int> ids = GetChildIds(related);
            foreach (int id in ids)
                Get(related, id).Delete();

        }

        public void UnrelateAll() /*throws PWDataException*/
        {
            UnrelateAll(GetType(), ID);
        }

        /// <summary>
        /// Deleting children removes their links back to this object as part of their own delete;
        /// every other relation is soft-unrelated. Flush then sends the delete past the lazy-write
        /// cache, and Store moves the object to the deleted cache.
        /// </summary>
        public virtual void Delete(bool deleteChilds) /*throws PWDataException*/
        {
            lock (this)
            {
                if (ID == 0)
                    return;

                if( OnBeforeDelete != null && !OnBeforeDelete(this))
                        return;

                Dictionary<Type, Relation> list = GetRelationList();
                if (list != null)
                {
                    foreach (KeyValuePair<Type, Relation> kvp in list)
                    {
                        if (kvp.Value.IsParentChildRelation && deleteChilds != false)
                        {
                            DeleteChilds(kvp.Key);
                        }
                        else
                            UnrelateAll(kvp.Key);
                    }
                }
                Status = -1;
                this["DeletedDate"] = DateTime.Now;
                Flush();
            }
        }

        /// <summary>
        /// Marks the row deleted and flushes it, which also moves the object to the deleted cache,
        /// then deletes the row physically. Children are optionally soft-deleted, every link row is
        /// physically removed, and the object leaves the caches. OnBeforeDelete is not consulted.
        /// </summary>
        public virtual void HardDelete(bool deleteChilds) {

            Status = -1;
            this["DeletedDate"] = DateTime.Now;

            Invalidated = true;
            Flush();

            PWDBObject.ExecuteQuery("DELETE FROM [" + tableName + "] WHERE [ID]=" + Id);

            Dictionary<Type, Relation> list = GetRelationList();
            if (list != null) {
                foreach (KeyValuePair<Type, Relation> kvp in list) {
                    if (kvp.Value.IsParentChildRelation ) {
                        if (deleteChilds)
                            DeleteChilds(kvp.Key);
                     }
                    UnrelateAllHard(kvp.Key);
                }
            }

            RemoveFromCache(GetType(), Id);
        }

        public virtual void Delete() /*throws PWDataException*/
        {
            Delete(false);
        }

        public Dictionary<string, PWType> GetTypeList()
        {
            return GetTypeList(GetType());
        }

        public virtual string ImageName
        {
            get { return TypeName; }
        }

        public virtual string TypeName
        {
            get { return GetTypeName(GetType()); }
        }
            
        public virtual string Export(Hashtable row)
        {
            // Only builds the INSERT text and does not run it; the object's own Row is used when
            // row is null.
            return BuildInsert(GetTableName(GetType()), row == null ? Row : row, "ID");
        }

        public static string Export(string table, Hashtable row)
        {
            return BuildInsert(table, row, "ID");
        }

        public virtual bool NameExists(string name)
        {
            PWClassObject cls = GetByName(GetType(), name);
            // True only for another saved object with the same name, matched case-insensitively
            // through the cache.
            return cls.ID > 0 && cls.ID != ID;
        }

        /// <summary>
        /// The object stays in the deleted cache; GetByUuid follows this with Get, which loads a
        /// fresh live instance.
        /// </summary>
        public virtual void Undelete() {
            DeletedDate = Constant.NULLDATE;
            Status = 0;
            WasDeleted = true;
            Flush();
        }
#endregion
#region Parameter test-code


        private DateTime _isUpdatedExpired = DateTime.MinValue;

        /// <summary>
        /// True for four seconds after being set; setting false ends the window at once.
        /// </summary>
        public bool IsUpdated
        {
            get { return DateTime.Now < _isUpdatedExpired; }
            set { _isUpdatedExpired = value ? DateTime.Now.AddSeconds(4) : DateTime.MinValue; }
        }

        public bool IsStatusUpdate { get; set; }
        public bool WasDeleted { get; set; }

        private Dictionary<string, string> _parameters;

        /// <summary>
        /// Parsed once from the Parameters column: entries separated by '|', each key=value, keys
        /// and values trimmed, with \x01 and \x02 in values standing for '=' and '|'. For example,
        /// "a=1|b=x\x01y|" gives a="1" and b="x=y". A repeated key makes Add throw. The setter
        /// stores a copy of the given dictionary.
        /// </summary>
        public Dictionary<string, string> Parameters {
            get {

                if( _parameters == null) {

                    string[] data = (ID > 0 ? Row["Parameters"].ToString() : "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    _parameters = new Dictionary<string,string>(data.Length);

                    lock (_parameters)
                        foreach( string s in data) {
                            string[] ss = s.Split('=');
                            string id = ss[0].Trim();
                            string v = ss.Length > 0 ? ss[1].Trim().Replace('\x01', '=').Replace('\x02', '|') : "";
                            _parameters.Add(id, v);
                        }

                }
                return _parameters;
            }
            set {
                _parameters = new Dictionary<string,string>( value );
            }
        }

        /// <summary>
        /// The reverse of the parser: each entry becomes key=value| with '=' and '|' in values
        /// encoded. For example, b="x=y" becomes "b=x\x01y|".
        /// </summary>
        public string ParameterString {
            get {
                StringBuilder sb;

                lock (_parameters)
                {
                    sb = new StringBuilder(Parameters.Count);
                    foreach (KeyValuePair<string, string> kvp in _parameters)
                    {
                        sb.AppendFormat("{0}={1}|", kvp.Key, kvp.Value.Replace('=', '\x01').Replace('|', '\x02'));
                    }
                }

                return sb.ToString();
            }
        }

        public string GetParameter(string name, string dflt) {
            string retVal;
            lock( Parameters)
                return Parameters.TryGetValue(name, out retVal) ? retVal: dflt;
        }
        /// <summary>
        /// Parsing goes through PWDBObject.TryParse; a missing or unparsable value gives dflt.
        /// </summary>
        public int GetParameter(string name, int dflt) {
            string sv;
            int d;
            lock (Parameters)
                return (Parameters.TryGetValue(name, out sv) && PWDBObject.TryParse(sv, out d)) 
                        ? d : dflt;
        }
        public double GetParameter(string name, double dflt) {
            string sv;
            double d;
            lock (Parameters)
                return (Parameters.TryGetValue(name, out sv) && PWDBObject.TryParse(sv, out d))
                       ? d : dflt;
        }
        /// <summary>
        /// Stored as an integer: any value above 0 is true. A missing key gives dflt, since dflt is
        /// passed as 1 or 0.
        /// </summary>
        public bool GetParameter(string name, bool dflt) {
            return GetParameter(name, (dflt) ? 1 : 0) > 0;
        }
        public DateTime GetParameter(string name, DateTime dflt) {
            string sv;
            DateTime d;
            lock (Parameters)
                return (Parameters.TryGetValue(name, out sv) && PWDBObject.TryParse(sv, out d))
                        ? d : dflt;            
        }

        public T GetParameter<T>(string name, T dflt) {
            // Hands on to the typed overload of the default's type; other types read as text.
            object d = dflt;
            if (d is DateTime) return (T)(object)GetParameter(name, (DateTime)d);
            if (d is double) return (T)(object)GetParameter(name, (double)d);
            if (d is int) return (T)(object)GetParameter(name, (int)d);
            if (d is bool) return (T)(object)GetParameter(name, (bool)d);
            return (T)(object)GetParameter(name, d == null ? null : d.ToString());
        }

        public void SetParameter(string name, DateTime value) {
            SetParameterIf(name, value, true);
        }

        public void SetParameterIf(string name, DateTime value, bool set) {
            if( !set) { // bool setting to false or zero should clear the bit; 
                ClearParameter(name);
                return;
            }

            // Dates are stored as ISO text, which the DateTime overload of GetParameter parses
            // back.
            Parameters[name] = Valnelix.Util.PWFormat.ISODateTimeString(value);
            Set("Parameters", ParameterString);
        }

        public void SetParameterIf(string name, string value, bool set) {
            if( !set) { // bool setting to false or zero should clear the bit; 
                ClearParameter(name);
                return;
            }

            Parameters[name] = value;
            Set("Parameters", ParameterString);
        }
        
        /// <summary>
        /// Null or empty text removes the key instead of storing an empty value.
        /// </summary>
        public void SetParameter(string name, string value) {
            if( value == null || value.Length == 0 ) {
                ClearParameter( name );
                return;
            }
                
            Parameters[name] = value;
            Set("Parameters", ParameterString);
        }
        
        public void SetParameter(string name, Int32 value) {
            SetParameterIf(name, value, true);
        }

        public void SetParameterIf(string name, Int32 value, bool set) {
            lock( Parameters) {
                if( !set) { // bool setting to false or zero should clear the bit; 
                    ClearParameter(name);
                    return;
                }
                Parameters[name] = value.ToString(PWDBObject.NFI);
                Set("Parameters", ParameterString);
            }
        }
        public void SetParameter(string name, double value) {
            lock( Parameters) {
                Parameters[name] = value.ToString(PWDBObject.NFI);
                Set("Parameters", ParameterString);
            }
        }
        public void SetParameter(string name, bool value) {
            // True stores "1" and false removes the key, so an absent key reads as false when the
            // default is false.
            SetParameterIf(name, value ? 1 : 0, value);
        }

        /// <summary>
        /// The column text is rewritten even when the key was absent, which still goes through Set
        /// and its notice.
        /// </summary>
        public void ClearParameter(string name) {
            lock( Parameters) {
                Parameters.Remove(name);
                Set("Parameters", ParameterString);
            }
        }
        #endregion

        #region CustomInfo
        public string CustomInfo {
            get {
                return GetParameter("cuin", "");
            }
            set {
                SetParameter("cuin", value);
            }
        }
        #endregion

        #region EventTypes
        string _eventtypes ;
        /// <summary>
        /// Read by DoEvent as plain text, so a match there is a substring match against this value.
        /// </summary>
        public string EventTypes {
            get {
                return GetParameter("evev", "");
            }
            set {
                SetParameter("evev", _eventtypes = value);
            }
        }
        #endregion

        #region EventScriptFile
        public string EventScriptFile {
            get {
                return GetParameter("evsc", "");
            }
            set {
                SetParameter("evsc", value);
            }
        }
        #endregion

        #region EventEnabled
        public bool EventEnabled {
            get {
                return GetParameter("even", false);
            }
            set {
                SetParameter("even", value);
            }
        }
        #endregion

        #region IsReadOnly
        public virtual bool IsReadOnly {
            get {
                // True when the object hangs under a gateway whose Type is not "modbus", or when
                // the "isro" parameter is on; reading it may trigger the gateway lookup.
                return (Gateway != null && Gateway.Type != "modbus" ) || GetParameter("isro", false);
            }
            set {
                SetParameter("isro", value);
            }
        }
        #endregion

        #region Event Scripting
        public DateTime EventScriptDate { get; set; }
        
        public string LastEventScriptResult { get; set; }
        
        public DateTime LastEventScriptResultDate { get; set; }
        
        public object ScriptParser { get; set; }

        public object RunTimeObject { get; set; }

        bool _eventLock;
        public bool EventLock {
            get { return _eventLock; }
            set { _eventLock = value; }
        }

        #endregion

        #region Refresh Timer

        private void _refreshTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // Stopping first makes the timer one-shot; the status notice is sent on the timer's
            // thread.
            _refreshTimer.Stop();
            CallUpdateHandler(true);
        }

        System.Timers.Timer _refreshTimer;
        /// <summary>
        /// Each call restarts the countdown. For example, SetTimer(500) followed by another call
        /// after 300 ms fires 500 ms after the second call.
        /// </summary>
        public void SetTimer(int msec) {
            if( _refreshTimer == null ) {
                _refreshTimer = new System.Timers.Timer();
                _refreshTimer.Elapsed += new ElapsedEventHandler(_refreshTimer_Elapsed);
            }

            _refreshTimer.Stop();
            _refreshTimer.Interval = msec;
            _refreshTimer.Start();
        }
        #endregion

        #region GatewayId
        public static int _updateGatewayCounter = 0;

        /// <summary>
        /// A gateway never looks itself up. For other objects the parent gateway ID comes from the
        /// parent-child relation gateway→this, and the gateway object from PWGateway.Find; 0 means
        /// no gateway.
        /// </summary>
        internal void _updateGateway() {
            if (this is PWGateway)
                return;

            _updateGatewayCounter++;

            _gatewayId = GetParentId(typeof(PWGateway));
            _gateway = _gatewayId == 0 ? null : PWGateway.Find(_gatewayId);
        }

        /// <summary>
        /// -1 means not looked up yet. The first read of GatewayId or Gateway runs the lookup, and
        /// the result is kept until _gatewayId is reset.
        /// </summary>
        internal int _gatewayId = -1;
        public int GatewayId {
            get {
                if (_gatewayId < 0)
                    _updateGateway();
                return _gatewayId;
            }
        }
        internal PWGateway _gateway;
        public PWGateway Gateway {
            get {
                if (_gatewayId < 0)
                    _updateGateway();
                return _gateway;
            }
        }
        #endregion

        #region ReadOnly
        public bool ViewOnly {
            get;
            set;
        }
#endregion

    }
}
