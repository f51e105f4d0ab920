/*
 * A static data-access layer over three back ends: an Access/Jet file or SQL Server through OleDb,
 * or a SQLite file through Mono.Data.Sqlite. One of SetDataSource, SetSqlDataSource or
 * SetSqliteDataSource must run before any query, because it sets the IsSql/IsSqlite flags and the
 * connection string that every later step reads. SQL is plain text. BuildQuery, BuildInsert,
 * BuildUpdate and the SQL* helpers write dialect-specific literals, and ReadQuery, FetchRow,
 * ExecuteQuery and ForceQuery run that text on the connection returned by dbConnection. For SQL
 * Server each thread gets its own connection, held in a shared dictionary and closed when the
 * thread exits or is found dead; Jet and SQLite share one static connection across all threads.
 * Rows come back as case-insensitive Hashtables, with NULLs optionally replaced by type defaults,
 * and ExportRow/MakeRow turn rows into backspace-separated text and back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// This is a class that encapsulates several properties and methods to
    /// access the OLE database. A class inheriting from this class can directly perform
    /// database actions using this class without having to initialise an instance of 
    /// this class.
    /// 
    /// Note on column naming conventions: name ending in 'id' are numeric values and must
    /// be generated as numbers (floats/doubles) i.e. don't generate values as strings. Any
    /// other values can be generated as its appropriate type i.e. string values directly
    /// written as string values, etc...
    /// 
    /// </summary>
    /// 
    public class PWDBObject
    {
        /// <summary>
        /// Maps each thread to the connection it uses. Every reader and writer except the
        /// dbConnection setter, isOpen and one branch of CloseDataSource locks on this dictionary
        /// itself. For Jet and SQLite, all entries point to the same _dbStaticConnection, so
        /// removing an entry closes nothing.
        /// </summary>
        private static Dictionary<Thread, IDbConnection> _dbThreadConnections = new Dictionary<Thread, IDbConnection>(10);
        /// <summary>
        /// An en-US number format built with useUserOverride false, so changes to the user's
        /// regional settings cannot swap the decimal dot. BuildValue, BuildValues, BuildInsert,
        /// BuildUpdateValues, MakeRow and the TryParse overloads use it so float literals always
        /// read like 2.5, never 2,5.
        /// </summary>
        private static NumberFormatInfo _NFI = new CultureInfo("en-US", false).NumberFormat;


        /// <summary>
        /// if set the null values are converted into appropriate default values
        /// </summary>
        protected static bool ConvertNulls = true;
        /// <summary>
        /// Plain statistics, incremented without locking. _fetchRowQCount counts FetchRow(string)
        /// calls, _fetchRowCount counts rows converted by FetchRow(IDataReader), _buildQueryCount
        /// counts BuildQuery calls, _readQueryCount counts ReadQuery calls and _forceQueryCount
        /// counts ForceQuery calls.
        /// </summary>
        public static int _fetchRowQCount = 0;
        public static int _fetchRowCount = 0;
        public static int _buildQueryCount = 0;
        public static int _readQueryCount = 0;
        public static int _executeQueryCount = 0;
        public static int _forceQueryCount = 0;

        /// <summary>
        /// The per-row callback of ProcessList. It receives the caller's obj unchanged, the table
        /// name, the converted row and the zero-based row count; returning false stops the read
        /// loop.
        /// </summary>
        internal delegate bool FetchedRowHandler(object obj, string table, Hashtable row, int cnt);


        // need bool return value to terminate list processing
        public delegate bool RowProcessingHandler(int index, int cnt, Hashtable row);

        /// <summary>
        /// Lets code outside this class answer named flag lookups without this class depending on
        /// it.
        /// </summary>
        public delegate bool GetFlagHandler(string name);
        public static event GetFlagHandler GetFlagEvent;
        /// <summary>
        /// Returns false when no handler is subscribed. With several subscribers, invoking the
        /// multicast delegate returns only the last handler's result.
        /// </summary>
        public static bool GetFlag(string name)
        {
            if (GetFlagEvent != null)
                return GetFlagEvent(name);
            return false;
        }


        /// <summary>
        /// The single connection shared by all threads when the source is Jet or SQLite. While it
        /// is non-null, ThreadExitHandler and CleanUpConnections return at once, because closing it
        /// for one thread would break every other thread. Only CloseDataSource closes it and sets
        /// it back to null.
        /// </summary>
        private static IDbConnection _dbStaticConnection;

        public static bool DebugMode { get; set; }

        /// <summary>
        /// Writes a trace-only message.
        /// </summary>
        /// <param name="message"></param>
        public static void dbgWrite(string message)
        {
        }

        /// <summary>
        /// The message goes to Trace under the log name PWDBObject, so it is appended to
        /// PWDBObject.log in TracingFolder. The message text is written as given.
        /// </summary>
        public static void dbgWrite(string message, params object[] list)
        {
            PWDBObject.Trace("PWDBObject", message);
        }

        /// <summary>
        /// The SQL timing log. There is one file per hour, named sqltrace_ plus yyyyMMddHH, and
        /// each line holds the time of day, the milliseconds since start formatted as 0000.0, and
        /// the query text. For example, a query that began 12.34 ms earlier is logged with 0012.3.
        /// Both Trace methods lock on the TracingFolder string, so appends are serialized as long
        /// as the folder is not reassigned. A null TracingFolder makes the lock throw; that
        /// exception, like any file error, is swallowed, so tracing never fails a query.
        /// </summary>
        internal static void Trace(DateTime start, string msg)
        {
            try
            {
                lock (TracingFolder)
                {
                    DateTime now = DateTime.Now;
                    double ms = now.Subtract(start).TotalMilliseconds;
                    File.AppendAllText($"{TracingFolder}\\sqltrace_{DateTime.Now.ToString("yyyyMMddHH")}.log", $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}:{ms:0000.0} - {msg}\r\n");
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Write a named text to a trace file to the folder as specified in TracingFolder
        /// </summary>
        /// <param name="name">name of the log (no extension needed)</param>
        /// <param name="msg">the string format</param>
        /// <param name="pars">string formatting args</param>
        public static void Trace(string name, string msg, params object[] pars)
        {
            // Formatting happens outside the guarded write, so a msg whose placeholders do not
            // match pars throws FormatException to the caller instead of being swallowed.
            Trace(name, string.Format(msg, pars));
        }
        /// <summary>
        /// Write a named text to a trace file to the folder as specified in TracingFolder
        /// </summary>
        /// <param name="name">name of the log (no extension needed)</param>
        /// <param name="msg">the text to log</param>
        public static void Trace(string name, string msg)
        {
            // Appends one timestamped line to name.log in TracingFolder, joined with a backslash.
            // A null folder, a missing directory or a locked file all end in the empty catch, so
            // the call never throws.
            try
            {
                lock (TracingFolder)
                {
                    File.AppendAllText($"{TracingFolder}\\{name}.log", $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: {msg}\r\n");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Culture independent number format - uses .0 for decimal rather
        /// than the Dutch format e.g. ,0
        /// </summary>
        public static NumberFormatInfo NFI => _NFI;     // uses a dot for decimal rather than ,

        /// <summary>
        /// Serves as both the log directory and the lock object of both Trace methods. Leaving it
        /// null turns tracing off, because the lock then throws inside the try.
        /// </summary>
        public static string TracingFolder { get; set; }

        /// <summary>
        /// When true, FetchRow(string), ReadQuery, ExecuteQuery, ForceQuery and GetLastRowId log
        /// their query and duration through Trace(DateTime, string) after it succeeds.
        /// </summary>
        public static bool TraceSql { get; set; }

        /// <summary>
        /// WriteQueryCount grows once per execution attempt in ExecuteQuery, so each lock retry
        /// counts again, and once per ForceQuery. SelectQueryCount grows in FetchRow(string),
        /// ReadQuery and GetLastRowId. Neither counter is locked.
        /// </summary>
        public static int WriteQueryCount { get; protected set; }
        public static int SelectQueryCount { get; protected set; }

        /// <summary>
        /// Set the SQL flag when using a SQL database as data source
        /// </summary>
        public static bool IsSql { get; set; }

        /// <summary>
        /// Set the SQLite flag when using a SQLite database as data source
        /// </summary>
        public static bool IsSqlite { get; set; }

        /// <summary>
        /// Returns the number of active data connections (only one for the whole application environment)
        /// The OleDB does NOT support connection sharing nor connection pooling as the Devart provider does
        /// </summary>
        public static int DbConnectionCount
        {
            // Counts dictionary entries, which means threads that have touched the data layer. For
            // Jet and SQLite these entries all share one physical connection, so the number is not
            // a count of distinct open connections.
            get { lock (_dbThreadConnections) return _dbThreadConnections.Count; }
        }

        /// <summary>
        /// 
        /// Creates a database connection for the database.
        /// 
        /// If the database file is password-protected, then pass the password in the 
        /// path, e.g. pwcentral.mdb;pwd=drowssap
        /// 
        /// Creating a new connection should be done only once per application session,
        /// when the application starts. Then the connection should remain open until the 
        /// application is shut down again. Opening and closing OLE DB connections is a very
        /// time-consuming operation.
        /// 
        /// </summary>
        /// <returns>A database connection object of type System.Data.OleDb.OleDbConnection</returns>

        protected static IDbConnection CreateDbConnection()
        {
            // Dead threads are swept before a new connection is opened, so the dictionary does not
            // grow with every short-lived worker thread.
            CleanUpConnections();

            dbgWrite("Opening data source connection for thread {0:X}", Thread.CurrentThread.GetHashCode());

            IDbConnection conn;
            // SQL Server gets a fresh OleDb connection for each calling thread. Jet and SQLite
            // open the shared static connection once, lazily, and every later call returns that
            // same object without opening it again.
            if (IsSql)
            {
                conn = new OleDbConnection(_dbSourceString);
            }
            else
            {
                if (_dbStaticConnection == null)
                {
                    // IsSqlite decides the provider class. With both flags false, a Jet connection
                    // is opened through OleDb.
                    _dbStaticConnection = IsSqlite ? (IDbConnection)new SqliteConnection(_dbSourceString) : new OleDbConnection(_dbSourceString);
                    _dbStaticConnection.Open();
                }
                return _dbStaticConnection;
            }

            // Only the SQL Server branch reaches this point; the static branch has already
            // returned.
            conn.Open();
            return conn;
        }

        /// <summary>
        /// The connection string written by the SetXxxDataSource methods and read only by
        /// CreateDbConnection. It must be set before the first dbConnection access, or the provider
        /// is handed a null string.
        /// </summary>
        protected static string _dbSourceString;

        /// <summary>
        /// Builds a command for the query on the current thread's connection (OleDb or SQLite).
        /// </summary>
        protected static IDbCommand CreateCommand(string q)
        {
            // Reading dbConnection creates and registers a connection for the current thread on
            // first use, so any query method can be called from a new thread without setup.
            IDbCommand cmd = dbConnection.CreateCommand();
            cmd.CommandText = q;
            return cmd;
        }

        /// <summary>
        /// Registered through PWThread.SetExitHandler the first time a thread reads dbConnection,
        /// and called with the exiting thread as systhrd. With a shared static connection it
        /// returns at once and leaves the thread's entry in place; CloseDataSource clears those
        /// entries later. Otherwise it closes the thread's connection if it is still open and
        /// removes the entry even if Close throws.
        /// </summary>
        public static void ThreadExitHandler(PWThread pwtrd, Thread systhrd)
        {
            if (_dbStaticConnection != null)
            {
                return;
            }
            try
            {
                lock (_dbThreadConnections)
                {
                    IDbConnection conn;
                    if (!_dbThreadConnections.TryGetValue(systhrd, out conn))
                        return;

                    try
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            dbgWrite("Closing data source for thread {0:X}", systhrd.GetHashCode());
                            conn.Close();
                        }
                    }
                    catch
                    {
                    }
                    _dbThreadConnections.Remove(systhrd);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks up the current thread's connection without creating one; the result is null when
        /// this thread has not queried yet.
        /// </summary>
        protected static IDbConnection CheckDbConnection()
        {
            IDbConnection conn;
            lock (_dbThreadConnections)
            {
                return _dbThreadConnections.TryGetValue(Thread.CurrentThread, out conn) ? conn : null;
            }
        }
        /// <summary>
        /// Pro-active clean up connection objects that are connected to no more
        /// active threads. This is needed since the garbage collector will not
        /// close the connection.
        /// </summary>
        protected static void CleanUpConnections()
        {
            // A shared static connection is never closed per thread, so there is nothing to sweep.
            if (_dbStaticConnection != null)
            {
                return;
            }
            lock (_dbThreadConnections)
            {
                if (_dbThreadConnections.Count < 0)
                    return;
                // Dead threads are collected first and removed in a second pass, because removing
                // from a Dictionary while enumerating it throws InvalidOperationException.
                List<Thread> lstRemove = new List<Thread>();
                foreach (KeyValuePair<Thread, IDbConnection> kv in _dbThreadConnections)
                {
                    try
                    {
                        if (!kv.Key.IsAlive)
                        {
                            lstRemove.Add(kv.Key);
                        }
                    }
                    catch
                    {
                    }
                }
                if (lstRemove.Count > 0)
                {
                    foreach (Thread t in lstRemove)
                    {
                        try
                        {
                            // A close failure is ignored, and the entry is removed either way, so
                            // one broken connection cannot block the cleanup of the others.
                            if (_dbThreadConnections[t].State != ConnectionState.Closed)
                            {
                                dbgWrite("Clean up: Closing data source for thread {0:X}", t.GetHashCode());
                                _dbThreadConnections[t].Close();
                            }
                        }
                        catch
                        {
                        }
                        _dbThreadConnections.Remove(t);
                    }
                }
            }
        }
        /// <summary>
        /// The getter holds the dictionary lock while CreateDbConnection runs, and
        /// CreateDbConnection locks the same dictionary again inside CleanUpConnections. That
        /// nesting works because a C# lock can be re-entered by the thread that already holds it.
        /// </summary>
        protected static IDbConnection dbConnection
        {
            get
            {
                lock (_dbThreadConnections)
                {
                    IDbConnection conn;
                    if (!_dbThreadConnections.TryGetValue(Thread.CurrentThread, out conn))
                    {
                        conn = CreateDbConnection();
                        _dbThreadConnections[Thread.CurrentThread] = conn;
                        // The exit handler ensures the new connection is closed and its entry
                        // removed when this thread ends.
                        PWThread.SetExitHandler(Thread.CurrentThread, ThreadExitHandler);
                    }
                    return conn;
                }
            }
            // Used by the SetXxxDataSource methods to store a freshly created connection for the
            // calling thread. Assigning null removes the entry, so the next getter call creates a
            // new connection.
            set
            {
                // Only the GUI can override a connection
                if (value == null)
                    _dbThreadConnections.Remove(Thread.CurrentThread);
                else
                    _dbThreadConnections[Thread.CurrentThread] = value;
            }
        }


        /// <summary>
        /// Sets the OLE source and creates a database connection.
        /// 
        /// Input is a valid OLE database file, such as pwcentral.mdb
        /// 
        /// </summary>
        /// <param name="source">Valid OLE database file name and path</param>
        public static void SetDataSource(string source)
        {
            // PWClassObject.ClearAll runs before anything else. ShuttingDown is then reset, so
            // queries are accepted again after an earlier CloseDataSource.
            PWClassObject.ClearAll();
            ShuttingDown = false;
            // A null or empty source changes nothing: the previous connection string and
            // connections stay in use.
            if (source != null && source.Length > 0)
            {
                _dbSourceString = source + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                // For Jet, CreateDbConnection returns the static connection if one is already
                // open, so a new file only takes effect after CloseDataSource has cleared that
                // connection.
                dbConnection = CreateDbConnection();
            }
        }

        public static void SetSqlDataSource(string source)
        {
            PWClassObject.ClearAll();
            IsSql = true;
            ShuttingDown = false;
            // Only the first call builds the string. Once _dbSourceString is set by any source,
            // later calls change only the flags. The source has the form server:catalog, so
            // srv01:Central gives Data Source=srv01 and Initial Catalog=Central. A source with no
            // colon throws IndexOutOfRangeException on the second element.
            if (_dbSourceString == null)
            {
                string[] server_initial_catalog = source.Split(new[] { ":" }, StringSplitOptions.None);
                _dbSourceString = $"Provider=SQLOLEDB;Persist Security Info=True;User ID=sa;Password=YOUR_DB_PASSWORD;Data Source={server_initial_catalog[0]};Initial Catalog={server_initial_catalog[1]}";
                // Opens a new OleDb connection and registers it for the calling thread; other
                // threads open their own on first use.
                dbConnection = CreateDbConnection();
            }

        }

        public static void SetSqliteDataSource(string source)
        {
            PWClassObject.ClearAll();
            IsSqlite = true;
            ShuttingDown = false;

            // Another file (or a source opened before as Jet) gets its own connection string; the
            // same file keeps the connection it has.
            string sourceString = $"Data Source={source};Version=3;UseUTF16Encoding=True;FailIfMissing=True;";
            if (_dbSourceString != sourceString)
            {
                dbgWrite("Opening data source '{0}'", source);
                _dbSourceString = sourceString;
                // CreateDbConnection still returns _dbStaticConnection if one is open, so the new
                // file is opened only when no static connection exists, for example after
                // CloseDataSource.
                dbConnection = CreateDbConnection();
                // set some pragma commands to make querying faster
                ForceQuery("PRAGMA temp_store=MEMORY");
                ForceQuery("PRAGMA cache_size=10000");
            }
        }

        /// <summary>
        /// Years below 10 mean "no date": only the time part is produced. The default DateTime,
        /// year 1, at 09:05:07 gives 09:05:07. Any other year gives the full year-month-day
        /// hour:minute:second text without quotes or # markers.
        /// </summary>
        protected static string ToDateString(DateTime dt)
        {
            if (dt.Year >= 10)
                return string.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            else
                return string.Format("{0:00}:{1:00}:{2:00}", dt.Hour, dt.Minute, dt.Second);
        }

        /// <summary>
        /// Switches the NULL handling of both FetchRow(IDataReader) and FetchValue, which read the
        /// same ConvertNulls flag.
        /// </summary>
        public static bool NullConversion
        {
            get { return ConvertNulls; }
            set { ConvertNulls = value; }
        }

        /// <summary>
        /// Builds an SQL query with the following syntax:
        /// 
        /// SELECT what FROM tablename WHERE whr [ORDER BY ordr][LIMIT limit]
        /// 
        /// </summary>
        /// <param name="tablename">Name of the database table of file</param>
        /// <param name="what">What is to be selected, e.g. names and phone</param>
        /// <param name="whr">The WHERE condition, e.g. PersonID='3'</param>
        /// <param name="ordr">Ordering, e.g. 'ORDER BY Name DESC'</param>
        /// <param name="limit">Number of records to limit the fetch to, e.g. 5</param>
        /// <returns>An SQL query string ready to fetch</returns>
        protected static string BuildQuery(string tablename, string what, string whr, string ordr, int limit)
        {
            // Jet and SQL Server take TOP right after SELECT, while SQLite takes LIMIT at the end.
            // For example, ("PersonTBL","Name","Age>3","Name",5) gives SELECT TOP 5 Name FROM
            // [PersonTBL] WHERE Age>3 ORDER BY Name, and on SQLite it gives SELECT Name FROM
            // [PersonTBL] WHERE Age>3 ORDER BY Name LIMIT 5. A limit of zero or less adds neither
            // clause. whr and ordr are pasted in verbatim, and ordr follows the ORDER BY added
            // here, so it must not repeat those words.
            _buildQueryCount++;
            string q = "SELECT";
            // MDB and SQL
            if (!IsSqlite && limit > 0)
            {
                q += " TOP " + limit;
            }

            if (what == null)
            {
                q += " *";
            }
            else
            {
                q += " " + what;
            }
            q += " FROM [" + tablename + "]";
            if (whr != null)
            {
                q = q + " WHERE " + whr;
            }
            if (ordr != null)
            {
                q = q + " ORDER BY " + ordr;
            }

            // SQLITE
            if (IsSqlite && limit > 0)
            {
                q = q + " LIMIT " + limit;
            }

            return q;
        }

        /// <summary>
        /// Fetches the first column of the next row from the reader as an integer.
        /// </summary>
        /// <param name="reader">The data reader from which the value is fetched</param>
        /// <returns>The integer value, or 0 if there is no row or no value</returns>
        /// 
        protected static int FetchInt(IDataReader reader)
        {
            // Advances the reader one row and reads column 0 only. No row, NULL and unlisted types
            // such as decimal or string all give 0, so 0 cannot be told apart from "no result".
            // Floats are truncated toward zero, so 3.9 gives 3. Int64 is cast unchecked, so values
            // above int.MaxValue wrap. Exceptions are logged through PWException.Trace and also
            // give 0.
            if (!reader.Read())
                return 0;
            try
            {
                if (reader.IsDBNull(0))
                    return 0;
                Type t = reader.GetFieldType(0);
                if (t == typeof(Int64))
                    return (int)reader.GetInt64(0);
                if (t == typeof(Int32))
                    return reader.GetInt32(0);
                if (t == typeof(Int16))
                    return reader.GetInt16(0);
                if (t == typeof(Single))
                    return (int)reader.GetFloat(0);
                if (t == typeof(double))
                    return (int)reader.GetDouble(0);
                return 0;
            }
            catch (Exception e)
            {
                PWException.Trace("FetchInt: " + e.Message);
                return 0;
            }
        }
        /// <summary>
        /// Set by CloseDataSource and cleared by the SetXxxDataSource methods. While it is true,
        /// FetchRow(string) and ReadQuery return null and ForceQuery returns false without touching
        /// the database; ExecuteQuery does not check it.
        /// </summary>
        public static bool ShuttingDown { get; set; }

        /// <summary>
        /// int.Parse with the en-US format accepts only an optional sign and surrounding
        /// whitespace, so " 42 " parses and "1,000" fails. On any failure, a null val included, num
        /// is 0 and the result is false.
        /// </summary>
        public static bool TryParse(string val, out int num)
        {
            try
            {
                num = int.Parse(val, NFI);
                return true;
            }
            catch
            {
            }
            num = 0;
            return false;
        }

        /// <summary>
        /// On any parse failure, a null val included, dt is DateTime.MinValue and the result is
        /// false.
        /// </summary>
        public static bool TryParse(string val, out DateTime dt)
        {
            try
            {
                dt = DateTime.Parse(val, NFI);
                return true;
            }
            catch
            {
            }
            dt = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// double.Parse allows thousands separators here, and in en-US the comma is that separator,
        /// so "1,234.5" gives 1234.5 and "1,5" gives 15. On failure num is 0.0 and the result is
        /// false.
        /// </summary>
        public static bool TryParse(string val, out double num)
        {
            try
            {
                num = double.Parse(val, NFI);
                return true;
            }
            catch
            {
            }
            num = 0.0;
            return false;
        }

        /// <summary>
        /// Converts the reader's next row into a Hashtable keyed by column name, and returns null
        /// when no rows remain. Int64 is narrowed to int, float is widened to double, and Int16
        /// stays a short. A type outside the handled list, such as decimal or byte[], throws
        /// PWDBException.
        /// </summary>
        public static Hashtable FetchRow(IDataReader reader)
        {
            if (!reader.Read())
                return null;

            try
            {
                _fetchRowCount++;
                // for efficiency we build a list with known size; column names are case-insensitive
                // as in SQL (SQLite names a plain column as the table declares it, not as the query
                // writes it)
                Hashtable row = new Hashtable(reader.FieldCount, StringComparer.OrdinalIgnoreCase);
                // Columns are written from last to first, so when two columns share a name the
                // leftmost one is written last and its value is the one kept.
                for (int idx = reader.FieldCount - 1; idx >= 0; --idx)
                {
                    string column = reader.GetName(idx);
                    Type dt = reader.GetFieldType(idx);
                    if (reader.IsDBNull(idx))
                    {
                        if (ConvertNulls)
                        {
                            // With conversion on, NULL becomes 0 for Int32 and Int64,
                            // default(DateTime) for dates, an empty string for text and 0.0 for
                            // floats. Every other type, bool and Int16 included, becomes int 0.
                            // With conversion off, the key is present with a null value.
                            if (dt == typeof(Int32) || dt == typeof(Int64))
                                row[column] = 0;
                            else
                                if (dt == typeof(DateTime))
                                row[column] = default(DateTime);
                            else
                                    if (dt == typeof(string))
                                row[column] = "";
                            else
                                        if (dt == typeof(double) || dt == typeof(float))
                                row[column] = 0.0;
                            else
                                row[column] = 0;
                        }
                        else
                        {
                            row[column] = null;
                        }
                    }
                    else
                    {
                        // Each typed getter has its own try, so a value the provider cannot
                        // convert becomes that type's default instead of aborting the whole row.
                        if (dt == typeof(double))
                        {
                            try
                            {
                                row[column] = reader.GetDouble(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = 0.0;
                                continue;
                            }
                        }
                        if (dt == typeof(Int32))
                        {
                            try
                            {
                                row[column] = reader.GetInt32(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = 0;
                                continue;
                            }
                        }
                        if (dt == typeof(DateTime))
                        {
                            try
                            {
                                row[column] = reader.GetDateTime(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = default(DateTime);
                                continue;
                            }
                        }
                        if (dt == typeof(string))
                        {
                            try
                            {
                                row[column] = reader.GetString(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = "";
                                continue;
                            }
                        }
                        if (dt == typeof(float))
                        {
                            try
                            {
                                row[column] = (double)reader.GetFloat(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = 0.0;
                                continue;
                            }
                        }
                        if (dt == typeof(Int64))
                        {
                            try
                            {
                                // The cast is unchecked, so a 64-bit value above int.MaxValue
                                // wraps; 4294967297 is stored as 1.
                                row[column] = (int)reader.GetInt64(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = 0;
                                continue;
                            }
                        }
                        if (dt == typeof(bool))
                        {
                            try
                            {
                                row[column] = reader.GetBoolean(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = false;
                                continue;
                            }
                        }
                        if (dt == typeof(Int16))
                        {
                            try
                            {
                                row[column] = reader.GetInt16(idx);
                                continue;
                            }
                            catch
                            {
                                row[column] = 0;
                                continue;
                            }
                        }
                        // Reached only when the column type matched none of the branches above,
                        // all of which end in continue.
                        throw new PWDBException(string.Format("Unhandled data type: {0}=({1})", column, dt.ToString()));
                    }
                }
                return row;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Fetch the first value from a DataReader - combined functions of open+fetch+close
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static object FetchValue(IDataReader reader)
        {
            // Reads the next row but converts only the first column. It returns null when no rows
            // remain, and also for a NULL value while NullConversion is off, so loops that stop at
            // null end early at such a value.
            if (!reader.Read())
                return null;

            try
            {
                Hashtable row = new Hashtable(reader.FieldCount);
                object[] objects = new object[reader.FieldCount];
                // Copies all columns of the row at once; only objects[0] is used afterwards.
                reader.GetValues(objects);

                if (reader.FieldCount > 0)
                {
                    Type fieldtype = reader.GetFieldType(0);
                    object val = objects[0];
                    // With conversion on, NULL maps as in FetchRow except that bool becomes false
                    // here, where FetchRow gives 0.
                    if (val == System.DBNull.Value)
                    {
                        if (ConvertNulls)
                        {
                            if (fieldtype == typeof(Int32) || fieldtype == typeof(Int64))
                                val = 0;
                            else if (fieldtype == typeof(DateTime))
                                val = default(DateTime);
                            else if (fieldtype == typeof(string))
                                val = "";
                            else if (fieldtype == typeof(double) || fieldtype == typeof(float))
                                val = 0.0;
                            else if (fieldtype == typeof(bool))
                                val = false;
                            else
                                val = 0;
                        }
                        else
                        {
                            val = null;
                        }
                    }
                    else if (fieldtype == typeof(Int64))
                    {
                        // Unboxing needs the exact boxed type, so the value is unboxed to Int64
                        // first and then narrowed unchecked to int.
                        val = (int)((Int64)val);
                    }
                    else if (fieldtype == typeof(Int32))
                    {
                        val = (int)val;
                    }
                    else if (fieldtype == typeof(double) || fieldtype == typeof(float))
                    {
                        // Both float and double come back as double, so callers only ever see one
                        // floating type.
                        val = Convert.ToDouble(val);
                    }
                    else
                    {
                        // Dates and strings are returned as they are. Every other non-null type,
                        // such as bool, Int16 or decimal, comes back as an empty string.
                        if (fieldtype == typeof(DateTime) || fieldtype == typeof(string))
                        {
                            return val;
                        }
                        else
                        {
                            val = "";
                        }
                    }
                    return val;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Fetches a row from the database and make a hashtable of it.
        /// 
        /// This method performs two actions at once. It makes a query and fetches the result
        /// of the query, which is a hashtable of the row under condition.
        /// 
        /// Usage of this method is mostly recommended because it is relatively simple to use.
        /// 
        /// </summary>
        /// <param name="q">An SQL query</param>
        /// <returns>Hashtable of the row</returns>
        /// 
        public static Hashtable FetchRow(string q)
        {
            // Returns null while shutting down or when the query yields no row. SingleRow tells
            // the provider only one row is wanted, and only the first row is converted. Any
            // exception, a PWDBException from an unsupported column type included, is rethrown as
            // PWDBException with the query text appended.
            try
            {
                if (ShuttingDown)
                    return null;

                _fetchRowQCount++;
                DateTime start = DateTime.Now;

                IDbCommand cmd = CreateCommand(q);
                SelectQueryCount++;
                IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                Hashtable values = FetchRow(reader);
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
                if (TraceSql) Trace(start, q);
                return values;
            }
            catch (Exception e)
            {
                throw new PWDBException(e.Message + ": " + q, e);
            }
        }

        /// <summary>
        /// True once any thread has a registered connection. It reads the dictionary without taking
        /// its lock.
        /// </summary>
        public static bool isOpen
        {
            get { return _dbThreadConnections.Count > 0; }
        }

        /// <summary>
        /// Returns a read query. This method makes a database query but leaves the query open
        /// so that the DataReader can be used to fetch multiple rows form the result.
        /// 
        /// VERY IMPORTANT: Be sure to close reaqd queries using the Close() command.
        /// 
        /// Usage of this method is simple:
        /// 
        /// reader = PWDBObject.ReadQuery(query);		// put query inside
        /// Hashtable ht = PWDBObject.FetchRow(reader);		// repeat for each row fetched
        /// reader.Close();				// close the reader and cleanup
        /// 
        /// </summary>
        /// <param name="q">The SQL query string</param>
        public static IDataReader ReadQuery(string q)
        {
            // Returns an open reader, or null while shutting down. The caller owns the reader and
            // must Close and Dispose it, as FetchList and ProcessRows do. While it stays open on a
            // shared Jet or SQLite connection, other commands run on that same connection.
            if (ShuttingDown)
                return null;
            try
            {
                _readQueryCount++;
                DateTime start = DateTime.Now;
                IDbCommand cmd = CreateCommand(q);
                SelectQueryCount++;
                IDataReader r = cmd.ExecuteReader();

                if (TraceSql) Trace(start, q);
                return r;
            }
            catch (Exception e)
            {
                throw new PWDBException(e.Message + " " + q, e);
            }
        }


        /// <summary>
        /// Executes an query.
        /// 
        /// Returns the number of affected rows.
        /// 
        /// If a SQL error occurs, throws a PWDBException. Returns -234 when the database
        /// stays locked for longer than the retry period.
        /// 
        /// </summary>
        public static int ExecuteQuery(string q)
        {
            // An empty query returns 0 without touching the database. Errors other than lock
            // contention become PWDBException with the query text appended.
            if (q.Length == 0)
                return 0;
            DateTime start = DateTime.Now;
            IDbCommand cmd = CreateCommand(q);
            // A lock retry sleeps 50 ms and continues until 200 ms have passed since the first
            // attempt. That allows about five attempts: at roughly 0, 50, 100, 150 and 200 ms.
            DateTime timeToRetry = DateTime.Now.AddMilliseconds(200);
            do
            {
                try
                {
                    WriteQueryCount++;
                    int result = cmd.ExecuteNonQuery();
                    if (TraceSql) Trace(start, q);
                    return result;
                }
                catch (OleDbException e)
                {
                    if (e.ErrorCode == -2147467259)
                    {
                        // this error indicates that ISAM driver wasn't able to lock the db fast enough
                        Thread.Sleep(50);
                        // In a do-while, continue jumps to the while condition, so a lock error
                        // retries only while the 200 ms window is still open.
                        continue;
                    }
                    throw new PWDBException(e.Message + ": " + q, e);
                }
                catch (SqliteException e)
                {
                    // SQLite reports a write blocked by another connection as Busy or Locked; only
                    // these two codes are retried.
                    if (e.ErrorCode == SQLiteErrorCode.Busy || e.ErrorCode == SQLiteErrorCode.Locked)
                    {
                        // the database file is locked by another connection; retry as for the ISAM driver
                        Thread.Sleep(50);
                        continue;
                    }
                    throw new PWDBException(e.Message + ": " + q, e);
                }
                catch (Exception e)
                {
                    throw new PWDBException(e.Message + ": " + q, e);
                }
            } while (timeToRetry > DateTime.Now);
            // Reached only when every attempt failed on a lock error, so the caller must check for
            // -234 itself; no exception is thrown in this case.
            return -234;
        }

        /// <summary>
        /// Forces the query.
        /// 
        /// Returns true if successful, otherwise returns false.
        /// 
        /// </summary>
        public static bool ForceQuery(string q)
        {
            if (ShuttingDown)
                return false;
            try
            {
                _forceQueryCount++;
                DateTime start = DateTime.Now;
                if (q.Length > 0)
                {
                    IDbCommand cmd = CreateCommand(q);
                    WriteQueryCount++;
                    cmd.ExecuteNonQuery();
                    if (TraceSql) Trace(start, q);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the last inserted row id - works for both SQL and MDB
        /// </summary>
        /// <returns>id</returns>
        public static int GetLastRowId(string tablename)
        {
            // SQLite reads last_insert_rowid(), and Jet and SQL Server read @@IDENTITY. Both
            // values belong to the connection, so this must run on the same connection as the
            // INSERT. For SQL Server that means the same thread; on a shared static connection, an
            // insert from another thread in between changes the result. A null scalar gives an
            // empty string and makes int.Parse throw FormatException, and ids beyond int range
            // throw OverflowException.
            DateTime start = DateTime.Now;

            string sql = "";
            String cmdtext;
            if (IsSqlite)
            {
                cmdtext = "SELECT last_insert_rowid()";
            }
            else if (!IsSql)
            {
                cmdtext = "SELECT @@IDENTITY";
            }
            else
            {
                string q = "SELECT @@IDENTITY";
                sql = q;
                cmdtext = q;
            }
            IDbCommand cmd = CreateCommand(cmdtext);
            SelectQueryCount++;
            object id = cmd.ExecuteScalar();

            if (TraceSql) Trace(start, sql);

            return int.Parse(id.ToString());
        }

        public static bool ExecuteMultiple(string qs, string delimiter)
        {
            // Pieces that are empty after the split are dropped, so with delimiter ";" the text
            // "A;;B;" runs A and then B. A whitespace-only piece trims to an empty string, and
            // ForceQuery returns true for it without executing.
            string[] commands = qs.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
            bool result = true;
            foreach (string q in commands)
            {
                // The &= operator does not short-circuit, so every statement runs even after one
                // fails, and the result is false if any one of them failed.
                result &= ForceQuery(q.Trim());
            }
            return result;
        }

        /// <summary>
        /// Converts a single value into its SQL literal representation for the
        /// current data source (SQL/SQLite or ACCESS-OLEDB).
        /// </summary>
        /// <param name="val">the value to convert</param>
        /// <returns>the SQL literal text of the value</returns>

        public static string BuildValue(object val)
        {
            // A null val throws NullReferenceException here. PWSqlString text is inserted raw,
            // with no quotes, so it can carry expressions such as SQLNow.
            Type tp = val.GetType();
            if (tp == typeof(PWSqlString))
            {
                return val.ToString();
            }

            if (tp == typeof(int))
                return ((int)val).ToString();
            if (tp == typeof(Int64))
                return ((Int64)val).ToString();
            if (tp == typeof(float))
                return ((float)val).ToString(NFI);
            if (tp == typeof(double))
                return ((double)val).ToString(NFI);
            // SQL Server and SQLite take 1 and 0, while Jet takes the TRUE and FALSE keywords.
            if (tp == typeof(bool))
                return ((bool)val == false) ?
                    ((IsSqlite || IsSql) ? "0" : "FALSE") :
                    ((IsSqlite || IsSql) ? "1" : "TRUE");
            // Dates in years below 10 are written as NULL. Otherwise SQL Server and SQLite get a
            // quoted text such as '2000-01-31 09:05:07', and Jet gets the same text between #
            // markers.
            if (tp == typeof(DateTime))
            {
                DateTime dt = (DateTime)val;
                if (IsSqlite || IsSql)
                {
                    return dt.Year >= 10 ? string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL";
                }
                else
                {
                    return dt.Year >= 10 ? string.Format("#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL";
                }
            }
            // Every other type, Int16 and decimal included, is written as a quoted string through
            // Escape, so a short 5 becomes '5'.
            return "'" + Escape(val.ToString()) + "'";
        }

        /// <summary>
        /// Returns the row's keys in the Hashtable's enumeration order, minus those in skip. skip
        /// is compared case-sensitively even when the row's own keys compare case-insensitively; a
        /// null skip keeps every key.
        /// </summary>
        public static List<string> ColumnNamens(Hashtable row, string[] skip)
        {
            List<string> skiplst = (skip != null) ? new List<string>(skip) : null;
            List<string> cols = new List<string>(row.Count);
            foreach (DictionaryEntry i in row)
            {
                string k = i.Key.ToString();
                if (skiplst == null || !skiplst.Contains(k))
                {
                    cols.Add(k);
                }
            }
            return cols;
        }

        public static string BuildValues(Hashtable row, string[] skip)
        {
            // skip must not be null, because the List constructor throws ArgumentNullException for
            // it. Values follow the Hashtable's enumeration order, so they line up with names only
            // when both lists are taken from the same unchanged row with the same skip. If every
            // key is skipped, the empty text makes Substring(1) throw.
            List<string> skiplst = new List<string>(skip);
            string values = "";
            // Locking on the row only keeps out other code that also locks the row, such as
            // BuildInsert and BuildUpdateValues.
            lock (row)
            {
                foreach (DictionaryEntry i in row)
                {
                    string k = i.Key.ToString();
                    if (skiplst.Contains(k))
                        continue;
                    if (i.Value == null)
                    {
                        values += ",NULL";
                        continue;
                    }
                    Type tp = i.Value.GetType();
                    if (tp == typeof(PWSqlString))
                    {
                        values += "," + i.Value.ToString();
                    }
                    else if (tp == typeof(int))
                    {
                        values += "," + ((int)i.Value).ToString();
                    }
                    else if (tp == typeof(Int64))
                    {
                        values += "," + ((Int64)i.Value).ToString();
                    }
                    else if (tp == typeof(float))
                    {
                        values += "," + ((float)i.Value).ToString(NFI);
                    }
                    else if (tp == typeof(double))
                    {
                        values += "," + ((double)i.Value).ToString(NFI);
                    }
                    else if (tp == typeof(bool))
                    {
                        values += "," + (((bool)i.Value == true) ? ((IsSqlite || IsSql) ? "1" : "TRUE") : ((IsSqlite || IsSql) ? "0" : "FALSE"));
                    }
                    else if (tp == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)i.Value;
                        if (IsSqlite || IsSql)
                        {
                            values += (dt.Year >= 10 ? string.Format(",'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                        }
                        else
                        {
                            values += (dt.Year >= 10 ? string.Format(",#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                        }
                    }
                    else
                    {
                        values += ",'" + Escape(i.Value.ToString()) + "'";
                    }
                }
            }
            return values.Substring(1);
        }

        /// <summary>
        /// Builds an SQL query string insert statement for the SQL sources. This function only works for
        /// writing QUERY commands with one row to insert.
        /// 
        /// Note: when using Access (OLE) sources the proper syntax for a query on an int or float type is
        /// 
        /// "UPDATE ObjectRoleTBL SET	PersonID = 12, ObjectID = 42, RoleID = 5, ...";
        /// 
        /// BUT when using an SQL source, the correct query syntax for the update is: 
        /// 
        /// "UPDATE ObjectRoleTBL SET	PersonID = '12', ObjectID = '42', RoleID = '5', ..."
        /// 
        /// when using a 'string != int' test to determine whether to put the value in quotes for PersonID,
        /// ObjectID and RoleID the Access Driver generates an SqlException (syntax error) where the SQL
        /// driver does not.
        /// 
        /// 
        /// This is valid for for both an UPDATE as an INSERT.
        /// 
        /// </summary>
        /// <param name="tablename">the name of the sql table</param>
        /// <param name="row">the hash table containing the fields to be inserted</param>
        /// <param name="key">the unique id name in the table (skipped in the insert)</param>
        /// <returns>returns a query with the correct syntax for an SQL driver</returns>

        public static string BuildInsert(string tablename, Hashtable row)
        {
            // Without a key column, every entry of the row is inserted.
            return BuildInsert(tablename, row, null);
        }

        /// <summary>
        /// Names and values are appended in the same loop, so they always line up. The key column,
        /// compared case-sensitively, is left out so the database can generate it. For example,
        /// {Name="O'Hara", Age=3} gives INSERT INTO [T] ([Name],[Age]) VALUES ('O''Hara',3), with
        /// the columns in hash order. Any exception, including an empty row reaching Substring(1),
        /// is swallowed and null is returned.
        /// </summary>
        public static string BuildInsert(string tablename, Hashtable row, string key)
        {
            string names = "";
            string values = "";
            try
            {
                lock (row)
                {
                    foreach (DictionaryEntry i in row)
                    {
                        string k = i.Key.ToString();
                        if (key != null && k == key)
                            continue;
                        names += ",[" + k + "]";
                        if (i.Value == null)
                        {
                            values += ",NULL";
                            continue;
                        }
                        Type tp = i.Value.GetType();
                        if (tp == typeof(PWSqlString))
                        {
                            values += "," + i.Value.ToString();
                            continue;
                        }
                        if (tp == typeof(int))
                        {
                            values += "," + ((int)i.Value).ToString();
                            continue;
                        }
                        if (tp == typeof(Int64))
                        {
                            values += "," + ((Int64)i.Value).ToString();
                            continue;
                        }
                        if (tp == typeof(float))
                        {
                            values += "," + ((float)i.Value).ToString(NFI);
                            continue;
                        }
                        if (tp == typeof(double))
                        {
                            values += "," + ((double)i.Value).ToString(NFI);
                            continue;
                        }
                        if (tp == typeof(bool))
                        {
                            values += "," + (((bool)i.Value == true) ? ((IsSqlite || IsSql) ? "1" : "TRUE") : ((IsSqlite || IsSql) ? "0" : "FALSE"));
                            continue;
                        }
                        if (tp == typeof(DateTime))
                        {
                            DateTime dt = (DateTime)i.Value;
                            if (IsSqlite || IsSql)
                            {
                                values += (dt.Year >= 10 ? string.Format(",'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                            }
                            else
                            {
                                values += (dt.Year >= 10 ? string.Format(",#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                            }
                            continue;
                        }
                        values += ",'" + Escape(i.Value.ToString()) + "'";
                    }
                }
                return string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tablename, names.Substring(1), values.Substring(1));
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Columns follow the given order instead of hash order. A name in order that is missing
        /// from the row reads as null from the Hashtable indexer and is inserted as NULL. A null
        /// order throws inside the try, so the result is null.
        /// </summary>
        public static string BuildInsert(string tablename, Hashtable row, string key, List<string> order)
        {
            string names = "";
            string values = "";
            try
            {
                lock (row)
                {
                    foreach (string k in order)
                    {
                        if (key != null && k == key)
                            continue;
                        names += ",[" + k + "]";
                        object v = row[k];
                        if (v == null)
                        {
                            values += ",NULL";
                            continue;
                        }
                        Type tp = v.GetType();
                        if (tp == typeof(PWSqlString))
                        {
                            values += "," + v.ToString();
                            continue;
                        }
                        if (tp == typeof(int))
                        {
                            values += "," + ((int)v).ToString();
                            continue;
                        }
                        if (tp == typeof(Int64))
                        {
                            values += "," + ((Int64)v).ToString();
                            continue;
                        }
                        if (tp == typeof(float))
                        {
                            values += "," + ((float)v).ToString(NFI);
                            continue;
                        }
                        if (tp == typeof(double))
                        {
                            values += "," + ((double)v).ToString(NFI);
                            continue;
                        }
                        if (tp == typeof(bool))
                        {
                            values += "," + (((bool)v == true) ? ((IsSqlite || IsSql) ? "1" : "TRUE") : ((IsSqlite || IsSql) ? "0" : "FALSE"));
                            continue;
                        }
                        if (tp == typeof(DateTime))
                        {
                            DateTime dt = (DateTime)v;
                            if (IsSqlite || IsSql)
                            {
                                values += (dt.Year >= 10 ? string.Format(",'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                            }
                            else
                            {
                                values += (dt.Year >= 10 ? string.Format(",#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : ",NULL");
                            }
                            continue;
                        }
                        values += ",'" + Escape(v.ToString()) + "'";
                    }
                }
                return string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tablename, names.Substring(1), values.Substring(1));
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// Builds an SQL query string update statement for the SQL sources. This function only works for
        /// writing QUERY commands with one row to update.
        /// 
        /// Note: when using Access (OLE) sources the proper syntax for a query on an int or float type is
        /// 
        /// "UPDATE ObjectRoleTBL SET	PersonID = 12, ObjectID = 42, RoleID = 5, ...";
        /// 
        /// BUT when using an SQL source, the correct query syntax for the update is: 
        /// 
        /// "UPDATE ObjectRoleTBL SET	PersonID = '12', ObjectID = '42', RoleID = '5', ..."
        /// 
        /// when using a 'string != int' test to determine whether to put the value in quotes for PersonID,
        /// ObjectID and RoleID the Access Driver generates an SqlException (syntax error) where the SQL
        /// driver does not.
        /// 
        /// This is valid for for both an UPDATE as an INSERT.
        /// 
        /// </summary>
        /// <param name="tablename">the name of the sql table</param>
        /// <param name="key">the unique id name in the table</param>
        /// <param name="id">the unique id for the row to update</param>
        /// <param name="row">the hash table containing the fields to be updated</param>
        /// <returns>returns a query with the correct syntax for an SQL driver</returns>

        public static string BuildUpdate(string tablename, string key, int id, Hashtable row)
        {
            // The key column is left out of SET, and id is written unquoted. For example,
            // ("PersonTBL","PersonID",7,{Name="A"}) gives UPDATE [PersonTBL] SET [Name]='A' WHERE
            // [PersonID]=7. An empty row throws in BuildUpdateValues; unlike the where-clause
            // overload, there is no empty-row check here.
            string query = "UPDATE [{0}] SET {1} WHERE [{2}]={3}";
            string values = BuildUpdateValues(row, key);
            return string.Format(query, tablename, values, key, id);
        }

        //
        // Builds an update query for 'where' condition whr. Query must not have unique id
        //
        public static string BuildUpdate(string tablename, Hashtable row, string whr)
        {
            // An empty row gives an empty string. ExecuteQuery returns 0 and ForceQuery returns
            // true for that, so an empty update passed straight on becomes a no-op.
            if (row.Count == 0)
                return "";
            string values = BuildUpdateValues(row, null);
            string q = string.Format("UPDATE [{0}] SET {1} WHERE {2}", tablename, values, whr);

            return q;
        }

        /// <summary>
        /// Each entry becomes [col]=literal, using the same literal rules as BuildValue, with NULL
        /// for null values. The key, if given, is skipped. The leading comma is cut off at the end,
        /// so a row whose entries are all skipped throws ArgumentOutOfRangeException.
        /// </summary>
        public static string BuildUpdateValues(Hashtable row, string key)
        {
            string values = "";
            lock (row)
            {
                foreach (DictionaryEntry i in row)
                {
                    string k = i.Key.ToString();
                    if (key != null && k == key)
                        continue;
                    if (i.Value == null)
                    {
                        values += ",[" + k + "]=NULL";
                        continue;
                    }
                    Type tp = i.Value.GetType();
                    if (tp == typeof(PWSqlString))
                    {
                        values += ",[" + k + "]=" + i.Value.ToString();
                        continue;
                    }
                    if (tp == typeof(int))
                    {
                        values += ",[" + k + "]=" + ((int)i.Value).ToString();
                        continue;
                    }
                    if (tp == typeof(Int64))
                    {
                        values += ",[" + k + "]=" + ((Int64)i.Value).ToString();
                        continue;
                    }
                    if (tp == typeof(float))
                    {
                        values += ",[" + k + "]=" + ((float)i.Value).ToString(NFI);
                        continue;
                    }
                    if (tp == typeof(double))
                    {
                        values += ",[" + k + "]=" + ((double)i.Value).ToString(NFI);
                        continue;
                    }
                    if (tp == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)i.Value;
                        if (IsSqlite || IsSql)
                        {
                            values += ",[" + k + "]=" + (dt.Year >= 10 ? string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL");
                        }
                        else
                        {
                            values += ",[" + k + "]=" + (dt.Year >= 10 ? string.Format("#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL");
                        }
                        continue;
                    }
                    if (tp == typeof(bool))
                    {
                        values += ",[" + k + "]=" + (((bool)i.Value == true) ? ((IsSqlite || IsSql) ? "1" : "TRUE") : ((IsSqlite || IsSql) ? "0" : "FALSE"));
                        continue;
                    }
                    values += ",[" + k + "]='" + Escape(i.Value.ToString()) + "'";
                }
            }
            return values.Substring(1);
        }

        public static string Escape(string s)
        {
            // Single quotes are doubled, and each double quote becomes two single quotes. Inside a
            // quoted SQL literal both read back as one apostrophe, so He said "x" is stored as He
            // said 'x'. A null string throws NullReferenceException.
            return s.Replace("'", "''").Replace("\"", "''");
        }

        /// <summary>
        /// Gives the same literal as BuildValue does for a DateTime, including NULL for years below
        /// 10.
        /// </summary>
        public static string ToSQLDateTime(DateTime dt)
        {
            if (IsSqlite || IsSql)
            {
                return (dt.Year >= 10 ? string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL");
            }
            else
            {
                return (dt.Year >= 10 ? string.Format("#{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) : "NULL");
            }
        }
        /// <summary>
        /// Date-only form, quoted for SQL Server and SQLite and between # markers for Jet, and NULL
        /// for years below 10.
        /// </summary>
        public static string ToSQLDate(DateTime dt)
        {
            if (IsSqlite || IsSql)
            {
                return (dt.Year >= 10 ? string.Format("'{0}-{1:00}-{2:00}'", dt.Year, dt.Month, dt.Day) : "NULL");
            }
            else
            {
                return (dt.Year >= 10 ? string.Format("#{0}-{1:00}-{2:00}#", dt.Year, dt.Month, dt.Day) : "NULL");
            }
        }
        /// <summary>
        /// The parts are not zero-padded and the year is not checked, so 09:05:07 becomes '9:5:7'
        /// or #9:5:7#.
        /// </summary>
        public static string ToSQLTime(DateTime dt)
        {
            if (IsSqlite || IsSql)
            {
                return string.Format("'{0}:{1}:{2}'", dt.Hour, dt.Minute, dt.Second);
            }
            else
            {
                return string.Format("#{0}:{1}:{2}#", dt.Hour, dt.Minute, dt.Second);
            }
        }

        /// <summary>
        /// Returns SQL/ISAM equivalent of NOW(): local time, as the dates the Dal writes itself
        /// </summary>
        public static string SQLNow
        {
            get { return IsSqlite ? "DATETIME('now','localtime')" : IsSql ? "GETDATE()" : "NOW"; }
        }

        /// <summary>
        /// Returns SQL/ISAM equivalent of WEEKDAY(),returning the weekday of argument <i>arg</i>
        /// </summary>
        public static string SQLWeekDay(string arg)
        {
            // strftime('%w') is text from 0 (Sunday); the number 1+ matches WEEKDAY's 1 (Sunday) to 7.
            return string.Format(IsSqlite ? "1+strftime('%w',{0})" : IsSql ? "DATEPART(WEEKDAY,{0})" : "WEEKDAY({0})", arg);
        }

        /// <summary>
        /// Returns SQL/ISAM equivalent of BETWEEN test
        /// </summary>
        public static string SQLBetweenDates(string col, DateTime sdt, DateTime edt)
        {
            // Compares dates only, with both bounds inclusive. SQLite applies Date() to the column
            // and to both bounds; the other sources apply DATEVALUE to the column and use
            // date-only bounds. A bound in a year below 10 becomes NULL, and BETWEEN with NULL is
            // never true.
            string format = IsSqlite ? "(Date([{0}]) BETWEEN Date({1}) AND Date({2}))" : "(DATEVALUE([{0}]) BETWEEN {1} AND {2})";
            return string.Format(format, col, ToSQLDate(sdt), ToSQLDate(edt));
        }

        public static string SQLBetweenDateTimes(string col, DateTime sdt, DateTime edt)
        {
            // Compares full timestamps, with both bounds inclusive. On SQLite this is a text
            // comparison, which orders correctly only because the stored dates use the zero-padded
            // year-first form that this class writes.
            string format = "([{0}] BETWEEN {1} AND {2})";
            return string.Format(format, col, ToSQLDateTime(sdt), ToSQLDateTime(edt));
        }
        public static string SQLCondition(string cnd, string thn, string els)
        {
            // CASE for SQL Server and SQLite, and Jet's IIF otherwise. The three parts are pasted
            // in verbatim, so they must already be valid SQL for the current source.
            string qs = (IsSql || IsSqlite) ?
                string.Format("(CASE WHEN {0} THEN {1} ELSE {2} END)", cnd, thn, els) :
                string.Format("(IIF({0},{1},{2}))", cnd, thn, els);
            return qs;
        }

        /// <summary>
        /// Close all database connections, and close the OLE data source.
        /// 
        /// Usually, this command is issued only when the application shuts down.
        /// 
        /// </summary>
        public static void CloseDataSource()
        {
            // The flag goes up first, so new FetchRow, ReadQuery and ForceQuery calls bail out.
            // The 500 ms pause before anything is closed leaves queries already running on other
            // threads time to finish; nothing waits for them explicitly.
            ShuttingDown = true;
            Thread.Sleep(500);
            dbgWrite("Closing data source '{0}' for all threads", _dbSourceString);

            // Flushing runs while the connections are still open.
            FlushDataSource();
            if (_dbStaticConnection != null)
            {
                // With a shared connection, closing it once is enough. Clearing the dictionary
                // drops every thread entry that pointed to it, so the next query after a new
                // SetXxxDataSource opens a fresh connection.
                _dbStaticConnection.Close();
                _dbStaticConnection = null;
                _dbThreadConnections.Clear();
            }
            else
            {
                // Each per-thread SQL Server connection is closed, and a failing Close is ignored
                // so the remaining connections still get closed.
                lock (_dbThreadConnections)
                {
                    foreach (IDbConnection conn in _dbThreadConnections.Values)
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                    _dbThreadConnections.Clear();
                }
            }
            return;
        }

        public static void FlushDataSource()
        {
            // The text passed to FlushStorageCache is only a label; this method adds nothing
            // beyond the trace line.
            dbgWrite("Flusing data source '{0}' for all threads", _dbSourceString);
            PWClassObject.FlushStorageCache("PWClassObject.ClearAllCache()");
        }
        public static List<Hashtable> ProcessRows(string q, RowProcessingHandler handler)
        {
            // A null handler gives null, not an empty list.
            if (handler == null)
                return null;
            IDataReader reader = ReadQuery(q);
            List<Hashtable> lst = new List<Hashtable>();
            // The handler's return value only filters rows; every row is read. i counts all rows
            // and cnt counts the rows kept so far. Keeping A and C out of A, B, C calls (0,0,A)
            // true, (1,1,B) false and (2,1,C) true.
            for (int i = 0; ; ++i)
            {
                Hashtable row = FetchRow(reader);
                if (row == null)
                    break;
                if (handler(i, lst.Count, row))
                {
                    lst.Add(row);
                }
            }
            reader.Close();
            reader.Dispose();
            return lst;
        }


        internal static int ProcessList(string table, string what, string whr, string ordr, string limit, FetchedRowHandler handler, object obj)
        {
            string query = "";
            int cnt = 0;
            int limitsize;
            try
            {
                // A limit that is not a number, or is null, becomes 0, so BuildQuery adds no TOP
                // or LIMIT.
                if (!int.TryParse(limit, out limitsize))
                {
                    limitsize = 0;
                }
                query = BuildQuery(table, what, whr, ordr, limitsize);
                IDataReader reader = ReadQuery(query);
                Hashtable row;
                // cnt is incremented before the handler's answer is checked, so the return value
                // includes the row whose handler returned false; stopping on the third row returns
                // 3.
                while ((row = FetchRow(reader)) != null)
                {
                    if (!handler(obj, table, row, cnt++))
                        break;
                }
                reader.Close();
                reader.Dispose();
                return cnt;
            }
            catch (Exception e)
            {
                // Table and query are written to the log before the exception is rethrown to the
                // caller.
                PWException.Trace(table, "FetchList: " + e.Message);
                PWException.Trace(table, "On  query: " + query);
                throw e;
            }
        }


        /// <summary>
        /// Exports a row from a table as a text string. Returns an atomic ascii table row text string
        /// </summary>
        /// <param name="row">A row from a table as a Hashtable</param>
        /// <returns>A text string with all values of the row seperated by #8 characters</returns>
        /// 
        public static string ExportRow(Hashtable row)
        {
            // Values are joined by backspace characters in the Hashtable's enumeration order, so
            // MakeRow needs the column names in that same order. Non-dates go through BuildValue,
            // so a null value throws NullReferenceException, while a date in a year below 10 is
            // written as NULL.
            StringBuilder strb = new StringBuilder(row.Count);
            foreach (DictionaryEntry kv in row)
            {
                // Dates are written with the '#' marker MakeRow reads them by (SQLite would quote them).
                DateTime? dt = kv.Value as DateTime?;
                strb.AppendFormat("\b{0}", dt != null && dt.Value.Year >= 10 ? dt.Value.ToString("#yyyy-MM-dd HH:mm:ss#", CultureInfo.InvariantCulture) : BuildValue(kv.Value));
            }
            // Drops the leading separator. An empty row leaves nothing to cut, and Substring(1)
            // throws.
            return strb.ToString().Substring(1);
        }
        /// <summary>
        /// Splits a line made by ExportRow on backspaces and decodes each field by its shape. NULL
        /// becomes null, #...# is parsed as a DateTime, and '...' keeps its inner text without
        /// undoubling quotes, so O''Hara stays O''Hara. A column name ending in ID, compared
        /// case-sensitively, is parsed as int. FALSE and TRUE become int 0 and 1. Everything else
        /// becomes a double, so an integer 3 in another column comes back as 3.0. Any parse error,
        /// or more fields than columns, returns null. Unlike FetchRow, the resulting row's keys are
        /// case-sensitive.
        /// </summary>
        public static Hashtable MakeRow(string[] cols, string ln)
        {
            try
            {
                string[] vals = ln.Split(new char[] { '\b' });
                // for efficiency we build a list with known size
                Hashtable row = new Hashtable(cols.Length);
                for (int i = 0; i < vals.Length; ++i)
                {
                    string v = vals[i];
                    if (v == "NULL")
                    {
                        row[cols[i]] = null;
                        continue;

                    }
                    if (v.StartsWith("#"))
                    {
                        row[cols[i]] = DateTime.Parse(v.Substring(1, v.Length - 2));
                        continue;

                    }
                    if (v.StartsWith("'"))
                    {
                        row[cols[i]] = v.Substring(1, v.Length - 2);
                        continue;
                    }
                    if (cols[i].EndsWith("ID"))
                    {
                        row[cols[i]] = int.Parse(v, NFI);
                        continue;
                    }
                    if (v == "FALSE")
                    {
                        row[cols[i]] = 0;
                        continue;
                    }
                    if (v == "TRUE")
                    {
                        row[cols[i]] = 1;
                        continue;
                    }
                    row[cols[i]] = double.Parse(v, NFI);
                }
                return row;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Fetches a list of hashtable rows as List object.
        /// 
        /// Use this function with a query by the database class, e.g. to query all receivers, use
        /// the following command:
        /// 
        /// query = "select * from ReceiverTBL";
        /// 
        /// List&lt;Hashtable&gt; lst = PWDBObject.FetchList(query);
        /// 
        /// This will return a List containing hashtable elements.
        /// 
        /// </summary>
        /// <param name="q">An SQL query command</param>
        /// <returns>List containing the rows as hashtable</returns>
        /// 
        public static List<Hashtable> FetchList(string q)
        {

            List<Hashtable> reslist = new List<Hashtable>();

            IDataReader reader = ReadQuery(q);
            // ReadQuery gives null only while shutting down; an empty list is returned then.
            if (reader == null)
                return reslist;
            for (Hashtable row; (row = FetchRow(reader)) != null; )
            {
                reslist.Add(row);
            }
            reader.Close();
            reader.Dispose();
            return reslist;
        }

        /// <summary>
        /// Fetches the first column of each row of the query result as a list of integers.
        /// </summary>
        /// <param name="q">An SQL query command</param>
        /// <returns>List containing the integer values</returns>
        /// 
        public static List<int> FetchIntList(string q)
        {
            // FetchValue narrows Int32 and Int64 to int. If the first column holds any other type,
            // the (int) unbox throws InvalidCastException. The list ends at the first null that
            // FetchValue returns.
            IDataReader reader = ReadQuery(q);
            List<int> reslist = new List<int>();
            object val;
            while ((val = FetchValue(reader)) != null)
            {
                reslist.Add((int)val);
            }
            reader.Close();
            reader.Dispose();
            return reslist;
        }
        public static List<object> FetchValueList(string q)
        {
            // Stops at the first null, which is either the end of the rows or a NULL first column
            // while NullConversion is off.
            IDataReader reader = ReadQuery(q);
            List<object> objlist = new List<object>();
            object val;
            while ((val = FetchValue(reader)) != null)
            {
                objlist.Add(val);
            }
            reader.Close();
            reader.Dispose();
            return objlist;
        }


        public static List<string> FetchStringList(string q)
        {
            // With NullConversion on, a NULL text column arrives as an empty string, and other
            // NULLs arrive as their defaults.
            IDataReader reader = ReadQuery(q);
            List<string> strlist = new List<string>();
            object val;
            while ((val = FetchValue(reader)) != null)
            {
                strlist.Add(val.ToString());
            }
            reader.Close();
            reader.Dispose();
            return strlist;
        }


        /// <summary>
        /// Fetches the rows of a query as a Dictionary&lt;int,object&gt; object.
        /// 
        /// Use this function with a query by the database class, e.g. to query all receivers, use
        /// the following command:
        /// 
        /// query = "Select ReceiverID,Name from ReceiverTBL";
        /// 
        /// Dictionary&lt;int,object&gt; dict = PWDBObject.FetchIndexedValues(query,"ReceiverID","Name");
        /// 
        /// This will return a dictionary of the value column indexed by the index column.
        /// 
        /// </summary>
        /// <param name="q">An SQL query command</param>
        /// <returns>Dictionary containing the values by index</returns>
        /// 
        public static Dictionary<int, object> FetchIndexedValues(string q, string indexcol, string valuecol)
        {
            // Column lookups are case-insensitive because FetchRow builds rows that way. The index
            // column must convert to int; Int64 does, while a double or a missing column makes the
            // unbox throw. A repeated index makes Dictionary.Add throw ArgumentException.
            IDataReader reader = ReadQuery(q);
            Dictionary<int, object> dict = new Dictionary<int, object>();
            Hashtable row;
            while ((row = FetchRow(reader)) != null)
            {
                dict.Add((int)row[indexcol], row[valuecol]);
            }
            reader.Close();
            reader.Dispose();
            return dict;
        }
        /// <summary>
        /// Works like FetchIndexedValues but stores the value's text form. With NullConversion off,
        /// a NULL value makes ToString throw.
        /// </summary>
        public static Dictionary<int, string> FetchIndexedStrings(string q, string indexcol, string valuecol)
        {
            IDataReader reader = ReadQuery(q);
            Dictionary<int, string> dict = new Dictionary<int, string>();
            Hashtable row;
            while ((row = FetchRow(reader)) != null)
            {
                dict.Add((int)row[indexcol], row[valuecol].ToString());
            }
            reader.Close();
            reader.Dispose();
            return dict;
        }
    }
}
