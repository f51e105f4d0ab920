/*
 * Holds one database row as a Hashtable of column values and records which columns were changed,
 * for subclasses that each map to one table. Static helpers map a C# type to a registered table
 * name, read column names from the connection's schema, and build and run select queries that
 * return rows as Hashtables, lists of rows, strings or ints. Instances keep current values in
 * data; Set copies each changed value into updatedData and drops the cached Row clone. Row-by-row
 * reading needs FetchListOpen, then FetchListRow until it returns null, then FetchListClose.
 * Static counters tally creations, disposals and finalizations.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public abstract class PWDataObject : PWDBObject, IDisposable
    {
        public delegate int ProgressCallBackHandler(int par1, int par2);
        /// <summary>
        /// Single process-wide handler shared by every subclass; each SetProgressHandler call
        /// replaces it, and it stays null until one is made.
        /// </summary>
        internal static ProgressCallBackHandler _propgressCallback = null;

        /// <summary>
        /// Plain static increments: constructors bump _creationCount, Dispose bumps _disposeCount
        /// only on its first call, and the finalizer bumps _finalizeCount.
        /// </summary>
        public static int _creationCount = 0;
        public static int _disposeCount = 0;
        public static int _finalizeCount = 0;

        /// <summary>
        /// Shared by all subclasses and keyed by exact Type; GetTableName also tries the immediate
        /// base type.
        /// </summary>
        static Dictionary<Type, String> tableNames = new Dictionary<Type, string>();

        protected string tableName;
        protected Hashtable data;
        /// <summary>
        /// Holds only the columns changed through Set; HasPendingUpdate reads its count.
        /// </summary>
        internal Hashtable updatedData = new Hashtable();

        /// <summary>
        /// Cached clone returned by Row, reset to null by every Set call.
        /// </summary>
        private Hashtable _row;

        /// <summary>
        /// Resolves the table name at once, so construction throws PWDataException when there is no
        /// connection or no name is registered for the type or its direct base.
        /// </summary>
        protected PWDataObject()
        {
            _creationCount++;
            data = new Hashtable();
            AssertTableName();
        }

        /// <summary>
        /// Keeps the given Hashtable reference as the row store, so later Set calls write into the
        /// caller's table; null becomes an empty table. It does not call AssertTableName, so
        /// tableName stays null here.
        /// </summary>
        public PWDataObject(Hashtable row)
        {
            _creationCount++;
            data = row == null ? new Hashtable() : row;
        }

        // (Typically inheriting) classes must specify table name
        public abstract string TableName
        {
            get;
        }

        public List<String> GetColumnNames()
        {
            return GetColumnNames(this.GetType());
        }

        public bool HasColumn(String name)
        {
            // Re-reads the schema on every call; a schema failure yields an empty list, so the
            // answer is false rather than an exception.
            List<string> names = GetColumnNames();
            foreach (string s in names)
                if (s.CompareTo(name) == 0) return true;
            return false;
        }

        // initialize table to starting contents
        public abstract void Init();

        public override string ToString()
        {
            return GetType().Name;
        }

        ~PWDataObject() 
        {
            _finalizeCount++;
        }

        /// <summary>
        /// The null check makes later calls no-ops counted once. After disposal Get throws unless
        /// shutting down, and Set and HasPendingUpdate must not be called because data and
        /// updatedData are null. The finalizer still runs later and is counted.
        /// </summary>
        public void Dispose()
        {
            if (data == null) return;
            _disposeCount++;
            data = null;
            updatedData = null;
            tableName = null;
        }

        // provide handler for lengthy table operations
        public static void SetProgressHandler(ProgressCallBackHandler handler) { _propgressCallback = handler; }

        // associate a C# type with a database table name
        public static void SetTableName(Type clss, String tablename)
        {
            // Overwrites any earlier mapping for the type and needs no open connection.
            tableNames[clss] = tablename;
        }

        public static String GetTableName(Type clss)
        {
            // Checked before the lookup, so even a registered type fails while there is no
            // connection.
            if (dbConnection == null)
                throw new PWDataException(clss, "No database connection.");
            string name;
            // Example: after SetTableName(typeof(Base), "T"), a class Derived : Base resolves to
            // "T"; a grandchild of Base resolves only if its own direct base is registered.
            if (tableNames.TryGetValue(clss, out name) || tableNames.TryGetValue(clss.BaseType, out name))
                return name;
            throw new PWDataException(clss, "No table name defined.");
        }

        public static List<String> GetColumnNames(String tablename)
        {
            List<String> names = new List< string>();
            try
            {
                // The third restriction filters by table name; the others are null, so every
                // catalog, schema and column is matched.
                DataTable schema = IsSqlite
                    ? ((DbConnection)dbConnection).GetSchema("Columns", new string[] {null, null, tablename, null})
                    : (dbConnection as OleDbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] {null, null, tablename, null});
                DataColumn nameColumn = schema.Columns["COLUMN_NAME"];
                foreach (DataRow row in schema.Rows)
                    names.Add(row[nameColumn].ToString());
            }
            catch { }
            // Every error above is swallowed, so callers get an empty or partially filled list
            // instead of an exception.
            return names;
        }

        public static List<String> GetColumnNames(Type clss)
        {
            return GetColumnNames(GetTableName(clss));
        }

        /* read operations */

        protected static Hashtable FetchRow(Type clss, string what, string whr, string ordr)
        {
            string query = BuildQuery(GetTableName(clss), what, whr, ordr, 0);
            return FetchRow(query);
        }

        protected static Hashtable FetchRow(Type clss, string whr)
        {
            return FetchRow(clss, whr, null);
        }

        protected static Hashtable FetchRow(Type clss, string whr, string ordr)
        {
            string query = BuildQuery(GetTableName(clss), null, whr, ordr, 0);
            return FetchRow(query);
        }

        protected static List< Hashtable> FetchList(Type clss, string what, string whr, string ordr, int limit)
        {
            string query = "";
            // Declared outside the try so the catch can dispose a reader that was opened before
            // the failure.
            IDataReader dr = null;
            try
            {
                query = BuildQuery(GetTableName(clss), what, whr, ordr, limit);
                dr = ReadQuery(query);
                List< Hashtable> res = new List< Hashtable>();
                Hashtable row;
                // Reads until FetchRow(dr) returns null, collecting one Hashtable per row.
                while ((row = FetchRow(dr)) != null)
                    res.Add(row);
                // On an exception the catch disposes the reader, traces and rethrows.
                dr.Close();
                dr.Dispose();
                return res;
            }
            catch(Exception x)
            {
                if (dr != null) dr.Dispose();
                PWException.Trace(clss, "FetchList: " + x.Message);
                PWException.Trace(clss, "On  query: " + query);
                throw x;
            }
        }

        protected static List< Hashtable> FetchList(Type clss, string whr, string ordr, int limit)
        {
            return FetchList(clss, null, whr, ordr, limit);
        }

        // perform a select query and return a list of single string values
        public static List<string> FetchStrings(Type clss, string what, string whr, string ordr, int limit)
        {
            try
            {
                // Built inside the try so a missing table name or connection is traced as well
                // before being rethrown.
                string query = BuildQuery(GetTableName(clss), what, whr, ordr, limit);
                return FetchStringList(query);
            }
            catch (Exception x)
            {
                PWException.Trace(clss, "FetchStrings: " + x.Message);
                throw x;
            }
        }

        // perform a select query and return a list of single integer values
        public static List<int> FetchInts(Type clss, string what, string whr, string ordr, int limit)
        {
            try
            {
                string query = BuildQuery(GetTableName(clss), what, whr, ordr, limit);
                return FetchIntList(query);
            }
            catch (Exception x)
            {
                PWException.Trace(clss, "FetchInts: " + x.Message);
                throw x;
            }
        }

        // return the number of rows in a table, with optional WHERE clause
        public static int Count(Type clss, string whr)
        {
            // Example: Count(t, "x=1") with table "T" runs SELECT COUNT(*) AS [c] FROM [T] WHERE
            // x=1; whr is appended verbatim.
            string query = string.Format("SELECT COUNT(*) AS [c] FROM [{0}]", GetTableName(clss));
            if (whr != null)
                query += " WHERE " + whr;
            Hashtable result = FetchRow(query);
            // Yields 0 when no row comes back; otherwise the value under "c" is unboxed as int.
            if (result != null)
                return (int)result["c"];
            return 0;
        }

        // make sure a tablename is available for this object
        protected void AssertTableName()
        {
            // The lookup runs only while tableName is null, so later calls reuse the cached name.
            if (tableName == null)
                tableName = GetTableName(GetType());
        }

        // retrieve field by name
        protected Object Get(String column)
        {
            // A missing store or column gives a fresh placeholder object during shutdown and a
            // PWDataException otherwise.
            if (data == null || !data.ContainsKey(column))
                if (PWDBObject.ShuttingDown)
                {
                    // dispose probably already called
                    return new Object();
                }
                else
                    throw new PWDataException(GetType(), "Get: No value for '" + column + "'.");
            return data[column];
        }

        // retrieve field by name
        public object this[String column] { get { return Get(column); } internal set { Set(column, value); } }

        /// <summary>
        /// Returns false when the column already holds an equal value, and true after storing the
        /// value in both data and updatedData. A column not yet present is always stored, and
        /// values of other types (bool, decimal, null) skip comparison and always count as changed.
        /// </summary>
        public virtual bool Set(string column, object value)
        {
            lock (data)
            {
                // The cache is dropped before the comparison, so even a call that returns false
                // rebuilds Row next time.
                _row = null;
                if (data.ContainsKey(column))
                {
                    if (value is float)
                        value = (double)(float)value;
                    else if (value is long)
                        value = (int)(long)value;

                    if (value is string)
                    {
                        // Compares text forms, so a stored int 5 and a new "5" count as equal and
                        // nothing is stored.
                        if (data[column].ToString() == value.ToString()) return false;
                    }
                    else if (value is double)
                    {
                        // Compares only with a stored double; a stored value of another type counts
                        // as changed. Floats were widened above so 1.5f
                        // compares equal to a stored 1.5.
                        if (data[column] is double && (double)data[column] == (double)value) return false;
                    }
                    else if (value is int)
                    {
                        if (data[column] is int && (int)data[column] == (int)value) return false;
                    }
                    else if (value is DateTime)
                    {
                        // The stored value must be a DateTime here, otherwise the cast throws
                        // InvalidCastException.
                        if ((DateTime)data[column] == (DateTime)value) return false;
                    }
                }

                // One chained assignment puts the same value into both tables.
                data[column] = updatedData[column] = value;

                return true; // new value
            }
        }

        public bool IsEmpty
        {
            // Also true after Dispose, since data is then null.
            get { return (data == null || data.Count == 0); }
        }

        public bool HasPendingUpdate
        {
            get { return updatedData.Count > 0; }
        }

        public Hashtable Row
        {
            get
            {
                // The same clone is returned until the next Set; Hashtable.Clone is shallow, and
                // edits to the clone never reach data.
                if (_row != null)
                    return _row;
                if (data != null)
                    return _row = (Hashtable) data.Clone();
                return null;
            }
        }

        public Hashtable FetchRow(String whr, String ordr)
        {
            // Instance wrappers pass GetType(), so the table is the one registered for the runtime
            // subclass.
            return FetchRow(GetType(), whr, ordr);
        }

        public Hashtable FetchRow(String what, String whr, String ordr)
        {
            return FetchRow(GetType(), what, whr, ordr);
        }

        public List< Hashtable> FetchList(String what, String whr, String ordr, int limit)
        {
            return FetchList(GetType(), what, whr, ordr, limit);
        }

        public List< Hashtable> FetchList(String whr, String ordr, int limit)
        {
            return FetchList(GetType(), whr, ordr, limit);
        }

        // perform select query and return opaque cursor for subsequent Fetch's
        public Object FetchListOpen(String whr, String ordr, int limit)
        {
            Type clss = GetType();
            string query = "";
            try
            {
                query = BuildQuery(GetTableName(clss), null, whr, ordr, limit);
                // The open reader is returned to the caller, who owns it and must pass it to
                // FetchListClose; it is disposed here only when opening fails.
                return ReadQuery(query);
            }
            catch (Exception x)
            {
                PWException.Trace(clss, "FetchListStart: " + x.Message);
                PWException.Trace(clss, "On  query: " + query);
                throw x;
            }
        }

        // fetch next row from opaque cursor
        public Hashtable FetchListRow(Object cursor)
        {
            try
            {
                // A cursor that is not an IDataReader becomes null before it is handed to
                // FetchRow.
                IDataReader dr = cursor as IDataReader;
                return FetchRow(dr);
            }
            catch (Exception x)
            {
                PWException.Trace(GetType(), "FetchListRow: " + x.Message);
                throw x;
            }
        }

        // close opaque cursor
        public void FetchListClose(Object cursor)
        {
            try
            {
                // A cursor that is not an IDataReader leaves dr null, so Close throws and the
                // catch only traces it; close errors never reach the caller.
                IDataReader dr = cursor as IDataReader;
                dr.Close();
                dr.Dispose();
            }
            catch (Exception x)
            {
                PWException.Trace(GetType(), "FetchListRow: " + x.Message);
            }
        }

        public List<string> FetchStrings(string what, string whr, string ordr, int limit)
        {
            // Passes the runtime type, so the query targets this subclass's table.
            return FetchStrings(GetType(), what, whr, ordr, limit);
        }
    }
}
