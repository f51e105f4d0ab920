/*
 * Keeps one row per appliance and day with 24 hourly usage values. It keeps that day's peak and
 * off-peak split and tariff columns in step with those values, and turns summed rows into
 * chart-ready period lists. Get loads or creates a day log through a static cache, SetData writes
 * hourly values into those logs, and Store recomputes the day totals before it inserts or updates.
 * The tariff routines rewrite the split columns in bulk with two UPDATE statements per tariff.
 * GetData returns per-date rows with aliased columns, which FormatData and its per-hour, day,
 * week, month and year helpers fold into entries through AddToData and AddToList. Init must run
 * first, because it sets the table name, the root instance and the hour column names that the row
 * constructor reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Valnelix.Util;
using static Valnelix.Util.PWEnum;

namespace Valnelix.Dal
    {
    /// <summary>
    /// Each instance is one appliance's day row. The static members act on the whole table through
    /// the root instance and the shared table name.
    /// </summary>
    public class PWApplianceLog : PWDataObject
        {
        /// <summary>
        /// Set once by Init and null until then. Static calls such as CalcApplianceTotal and
        /// GetTableName go through it.
        /// </summary>
        internal static PWApplianceLog    _instance  = null;
        /// <summary>
        /// Resolved by Init from this type and used by every static query below.
        /// </summary>
        internal static string            _tablename = null;

        /// <summary>
        /// Day of the log. Store writes nothing when it is earlier than VALNELIX_EPOCH.
        /// </summary>
        public DateTime logDate;
        public int applId;
        /// <summary>
        /// True while the log has no database row, so Store emits an INSERT and then clears it.
        /// RemoveDuplicates sets it again to reinsert a row after deleting the copies.
        /// </summary>
        public bool _newRow;

        /// <summary>
        /// Sum of Usage_peak and Usage_offpeak, refreshed by the row constructor and by
        /// CalcDayTotal.
        /// </summary>
        public double TotalUsageThisDay;

        /// <summary>
        /// Appliance last loaded by the Appliance property. It is reloaded when applId no longer
        /// matches its Id.
        /// </summary>
        private PWAppliance _appl;

        public override void Init()
            {
            // Any call after the first returns at once, so the root, the table name and the column
            // names are set only once.
            if ( _instance != null )
                    return;

            _tablename = GetTableName ( GetType () );

            // Built with the parameterless constructor, which does not read _usagecols, so it is
            // safe to create before the hour names are filled below.
            _instance = new PWApplianceLog ();

            if ( _usagecols == null )
                {
                // Names Usage_0 to Usage_23, one per hour of the day. The row constructor and
                // CalcDayTotal index into them by hour.
                _usagecols = new string[24];
                for ( int i = 0; i < 24; i++ )
                        _usagecols[i] = String.Format ( "Usage_{0}", i );
                }
            }

        public override string TableName
            { get { return _tablename; } }

        /// <summary>
        /// Returns the root instance's table name for either flag value, so Init must have run or
        /// Root is null.
        /// </summary>
        public static string GetTableName ( bool isproducing )
            {
            return Root.TableName;
            }

        /// <summary>
        /// Root (cached) instance for static methods access.
        /// </summary>
        public static PWApplianceLog Root
            {
            get { return _instance; }
            }

        /// <summary>
        /// Drops every cached day log, including any that are unsaved. Later Get calls read the
        /// database again and build fresh objects.
        /// </summary>
        public static void ClearCache ()
            {
            _applogcache.Clear ();
            }
        /// <summary>
        /// General method for cleaning up duplicates (as shouldn't exist)
        /// </summary>
        public static void CleanupDuplicates ( String srctable, String desttbl )
            {
            // Cleanup data with faulty appliance id
            ForceQuery ( String.Format ( "DELETE FROM [{0}] WHERE [ApplianceId]=0",
                                         srctable ) );

            // Lists each appliance and date pair with its row count, largest counts first. Pairs
            // with a count of 1 are skipped in the loop below.
            List<Hashtable> _dups = FetchList ( String.Format ( "SELECT [ApplianceID],[LogDate],COUNT(*) AS c FROM [{0}] GROUP BY [ApplianceID],[LogDate] ORDER BY COUNT(*) DESC,[ApplianceID],[LogDate]", srctable ) );
            // Selects the maximum of every column in a group, with hour values rounded to six
            // decimals. It uses the short aliases ld, ai and U_0 to U_23, which are mapped back to
            // the real column names further down.
            StringBuilder fragment = new StringBuilder ( "MAX([LogDate]) AS [ld],MAX([ApplianceID]) AS [ai]", 25 );
            for ( int hx = 0; hx < 24; hx++ )
                    fragment.Append ( String.Format ( ",MAX(ROUND([Usage_{0}],6)) AS [U_{0}]", hx ) );
            String fragmentStr = fragment.ToString ();

            int ilen = _dups.Count;
            int i = 0;

            foreach ( Hashtable dup in _dups )
                {
                int c = ( (int) dup["c"] );
                if ( c <= 1 )
                        continue;

                DateTime logdate = (DateTime) dup["LogDate"];
                int appid = (int) dup["ApplianceID"];

                // One row holding the column-wise maximum of all duplicates becomes the merged
                // day.
                Hashtable row = FetchRow ( String.Format ( "SELECT {0} FROM [{1}] WHERE [LogDate]={2} AND [ApplianceId]={3}",
                                                           fragmentStr,
                                                           srctable,
                                                           ToSQLDate ( logdate ),
                                                           appid ) );

                if ( row == null )
                    continue;

                // Renames the aliases to LogDate, ApplianceID and Usage_n, so BuildInsert writes
                // into the real columns.
                row["LogDate"] = row["ld"]; row.Remove ( "ld" );
                row["ApplianceID"] = row["ai"]; row.Remove ( "ai" );
                for ( int hour = 0; hour < 24; hour++ )
                    {
                    row[String.Format ( "Usage_{0}", hour )] = row[String.Format ( "U_{0}", hour )];
                    row.Remove ( String.Format ( "U_{0}", hour ) );
                    }

                // The callback receives the number of listed pairs, single-row pairs included, and
                // the number merged so far. Its second value can therefore stay below the first
                // when the loop ends.
                _propgressCallback ( ilen, i++ );

                // All rows of the pair are deleted from srctable before the merged row goes into
                // desttbl. When both names are the same table, exactly one row remains for the
                // pair.
                ForceQuery ( String.Format ( "DELETE FROM [{0}] WHERE [LogDate]={1} AND [ApplianceId]={2}",
                                             srctable,
                                             ToSQLDate ( logdate ),
                                             appid ) );

                ExecuteQuery ( BuildInsert ( desttbl, row ) );
                }

            // Set after the loop even when no pair needed merging.
            PWValnelix.RecalculateApplianceLogs = true;
            }

        /// <summary>
        /// Number of day logs currently held in the cache.
        /// </summary>
        public static int AppLoggCacheCount
            {
            get { return _applogcache.Count; }
            }

        /// <summary>
        /// Hour column names filled by Init. The field is null before Init runs, and the row
        /// constructor indexes into it.
        /// </summary>
        private static string[] _usagecols = null;
        /// <summary>
        /// Day logs keyed by appliance, tariff type and day. Entries stay until ClearCache, and new
        /// logs that were never stored are cached too.
        /// </summary>
        private static Dictionary<ulong, PWApplianceLog> _applogcache = new Dictionary<ulong, PWApplianceLog> ();

        public static PWApplianceLog Get ( DateTime logdate, int appid, int tarifftype )
            {
            // Dates before VALNELIX_EPOCH return null instead of a log.
            if( logdate < Constant.VALNELIX_EPOCH )
                return null;

            // Keeps the low 8 bits, so a value of 257 becomes 1.
            tarifftype &= 255; // old power values could appears here

            // The appliance id fills the upper 32 bits and the tariff type starts at bit 16. For
            // example, appid 5 with tariff type 1 gives 0x0000000500010000, and the day count
            // since DateTime.MinValue is then OR-ed into the low bits.
            ulong cacheKey = ( ( (ulong) appid ) << 32 | ( (ulong) tarifftype ) << 16 );
            ulong cacheDayKey = cacheKey | (UInt32) logdate.Subtract ( DateTime.MinValue ).TotalDays;
            PWApplianceLog ret = null;

            // A cache hit skips the database entirely and returns the same object every time.
            if ( !_applogcache.TryGetValue ( cacheDayKey, out ret ) )
                {
                // The row is looked up by date and appliance only; the tariff type is part of the
                // cache key, not the query. On SQLite both sides go through Date(), so a stored
                // time of day does not prevent the match.
                String where = IsSqlite ? "Date([LogDate]) = Date({0}) AND [ApplianceID]={1}" :
                                          "[LogDate] = {0} AND [ApplianceID]={1}";

                Hashtable row = FetchRow ( typeof ( PWApplianceLog ), String.Format ( where,
                                                                                      ToSQLDate ( logdate ),
                                                                                      appid ) );

                if ( row != null )
                    {
                    // found
                    ret = new PWApplianceLog ( row );
                    _applogcache[cacheDayKey] = ret;
                    }
                }

            // When nothing is cached or stored, an empty log for that day is created and cached.
            // Later Get calls for the same key return this object, so values collect there until
            // Store.
            if ( ret == null )
                {
                // create
                ret = new PWApplianceLog ( null );
                ret.logDate = logdate;
                ret.applId = appid;

                // Marks the log so the first Store inserts it.
                ret._newRow = true;
                _applogcache[cacheDayKey] = ret;
                }

            return ret;
            }

        public PWApplianceLog ()
            : base ()
                {
                }

        /// <summary>
        /// Maps a fetched row. Passing null gives an empty log whose date and appliance the caller
        /// sets.
        /// </summary>
        public PWApplianceLog ( Hashtable row )
            : base ( row )
                {
                if ( row != null )
                    {
                    logDate = (DateTime) row["LogDate"];
                    applId = (int) row["ApplianceID"];

                    // Both columns must be present in the row as doubles, or the casts throw.
                    TotalUsageThisDay = (double) this["Usage_peak"] + (double) this["Usage_offpeak"];
                    }

                // Any hour column missing from the data is set to EMPTY_LOG_VALUE, so CalcDayTotal
                // can read all 24 hours. This relies on Init having filled _usagecols.
                for ( int i = 0; i < 24; i++ )
                    {
                    if ( !data.ContainsKey ( _usagecols[i] ) )
                            this[_usagecols[i]] = Constant.EMPTY_LOG_VALUE;
                    }
                }

        public PWAppliance Appliance
            {
            get
                {
                // Reloads when nothing is cached yet or when applId changed after the last load.
                if ( _appl == null ||
                     _appl.Id != applId )
                    return _appl = PWAppliance.Get ( applId );

                return _appl;
                }
            }

        public void Store ()
            {
            AssertTableName ();

            // An existing row whose only pending change is ChangedDate has nothing new to write,
            // so no query is sent.
            if ( !_newRow && updatedData.Count == 1 && updatedData.ContainsKey ( "ChangedDate" ) )
                return;

            // prevents wrong formats being saved ...
            if ( logDate < Constant.VALNELIX_EPOCH )
                return;

            // The key columns and the change stamp are set before CalcDayTotal and before the SQL
            // is built, so they end up in updatedData. An INSERT needs the key columns.
            Set ( "LogDate", logDate );
            Set ( "ApplianceID", applId );

            Set ( "ChangedDate", DateTime.Now );

            // Recomputes the peak and off-peak sums and the tariff columns from the hour values,
            // so the stored totals match the hours being written.
            CalcDayTotal ();

            String sql;
            String tbl = _tablename;
            if ( _newRow )
                {
                sql = BuildInsert ( tbl, updatedData );
                // Later Store calls on the same object update the row instead of inserting it
                // again.
                _newRow = false;
                }
            else {
                // The update targets the row matching Row's LogDate and ApplianceID. On SQLite
                // only the date parts are compared.
                String where = IsSqlite ? "Date([LogDate])=Date({0}) AND [ApplianceID]={1}" :
                                          "[LogDate]={0} AND [ApplianceID]={1}";

                where = String.Format ( where,
                                        ToSQLDate ( (DateTime) Row["LogDate"] ),
                                        Row["ApplianceID"] );

                sql = BuildUpdate ( tbl, updatedData, where );
                }

            ExecuteQuery ( sql );
            }

        /// <summary>
        /// Rebuilds each date, appliance and tariff group that has more than one row as a single
        /// row, holding the values of the log that Get returns for it.
        /// </summary>
        public static void RemoveDuplicates ()
            {
            ForceQuery ( String.Format ( "DROP TABLE {0}_tmp", _tablename ) );

            // Rows come sorted by ApplianceId, so the busy callback below advances once for each
            // appliance.
            String sql = String.Format ( "SELECT LogDate, ApplianceId, TariffType, COUNT([ApplianceId]) AS c FROM {0} GROUP BY Logdate,ApplianceId,TariffType HAVING COUNT(*)>1 ORDER BY ApplianceId", _tablename );
            List<Hashtable> l = FetchList ( sql );

            if ( l.Count == 0 )
                return;

            int lastAppID = -1;

            foreach ( Hashtable row in l )
                {
                DateTime logdate = (DateTime) row["LogDate"];
                int applId = (int) row["ApplianceId"];

                if ( lastAppID != applId )
                    {
                    PWValnelix._busyCallback ( PWValnelix._step++, null );
                    lastAppID = applId;
                    }

                int tarifftype = (int) row["TariffType"];
                int count = (int) row["c"];

                // The log is loaded before the delete; after the delete, Get would find no row and
                // return an empty new log. If a cached log exists for the key, it is used as it
                // is.
                PWApplianceLog log = Get ( logdate.Date, applId, tarifftype );

                sql = IsSqlite ? "DELETE FROM {0} WHERE Date(Logdate)=Date({1}) AND ApplianceId={2} AND TariffType={3}"
                               : "DELETE FROM {0} WHERE Logdate={1} AND ApplianceId={2} AND TariffType={3}";
                sql = String.Format ( sql, _tablename, ToSQLDate ( logdate ), applId, tarifftype );
                ExecuteQuery ( sql );

                // Marking the log as new and copying all its data into updatedData makes Store
                // write a full INSERT of every column, not just the changed ones.
                log._newRow = true;
                log.updatedData = new Hashtable ( log.data );
                log.Store ();
                }
            }

        public void CalcDayTotal ()
            {
            // The tariff is chosen by the log date and the appliance's tariff type. An Id of 0
            // means no tariff was found, and the stored split and totals are left unchanged.
            PWTariff tar = PWTariff.GetByDate ( logDate, (LogDataType) Appliance.TariffType );

            if ( tar.Id == 0 )
                    return;

            int start = tar.FirstPeakHour;
            int end = tar.LastPeakHour;

            // On a day that is not a peak day both bounds become -1, so the end > 0 test fails and
            // every hour counts as off-peak.
            if ( !tar.IsPeakDate ( logDate ) )
                    start = end = -1;

            double vpeak = 0, voffpeak = 0;
            for ( int i = 0; i < 24; i++ )
                {
                // Peak hours are inclusive at both ends. With peak hours 7 to 22, Usage_7 to
                // Usage_22 (16 hours) go to the peak sum and the other 8 hours to off-peak. A last
                // peak hour of 0 also sends every hour to off-peak.
                if ( end > 0 && ( i >= start && i <= end ) )
                    vpeak += (double) Row[_usagecols[i]];
                else
                    voffpeak += (double) Row[_usagecols[i]];
                }

            // TariffType keeps the low 8 bits and TariffIndex keeps the full type, so a type of
            // 257 is stored as 1 and 257.
            Set ( "TariffType", tar.Type & 255 ); // ensure that the expensive and cheap values are correctly handled
            Set ( "TariffIndex", tar.Type );

            Set ( "Peak_startHour", tar.FirstPeakHour );
            Set ( "Peak_endHour", tar.LastPeakHour );
            Set ( "Usage_peak", vpeak );
            Set ( "Usage_offpeak", voffpeak );

            TotalUsageThisDay = (double) this["Usage_peak"] + (double) this["Usage_offpeak"];

            // Only today's log updates the appliance, and only when today's sum differs from its
            // TotalUsageToday. The appliance total is then recalculated from the table before
            // TotalUsageToday is set.
            if ( ( logDate == DateTime.Now.Date ) && ( TotalUsageThisDay != Appliance.TotalUsageToday ) )
                {
                CalcApplianceTotal ( Appliance );
                Appliance.TotalUsageToday = TotalUsageThisDay;
                }
            }

        /// <summary>
        /// For each date outside the given range, returns the highest peak start and end hours and
        /// the average off-peak and peak prices. Each price is summed costs divided by summed
        /// usage, rounded to three decimals.
        /// </summary>
        public static List<Hashtable> GetOtherOldTariffs ( DateTime exstartdate,
                                                       DateTime exenddate )
        {
            String sql;
            sql = String.Format ( "SELECT [LogDate],MAX([Peak_startHour]) AS peakstart,MAX([Peak_endHour]) AS peakend,ROUND(SUM([Costs_offpeak])/SUM([Usage_offpeak]),3) AS offtar, ROUND(SUM([Costs_peak])/SUM([Usage_peak]),3) AS peaktar FROM {0} WHERE NOT {1} GROUP BY [LogDate] ORDER BY [LogDate]", _tablename, 
                                  SQLBetweenDates ( "LogDate", exstartdate, exenddate ) );
            return FetchList ( sql );
        }

        public static void ResetTariff ( PWTariff tar )
        {
            SetPeriodTariffAndTotal ( tar, tar.StartDate, tar.EndDate );
        }

        /// <summary>
        /// Rewrites the split columns for every tariff, each over its own start and end date.
        /// </summary>
        public static void ResetAllTariffs ()
        {
            foreach ( PWTariff tar in PWTariff.List )
            {
                ResetTariff ( tar );
            }
        }

        public static void SetPeriodTariffAndTotal ( PWTariff tar, DateTime startdate, DateTime enddate )
            {
            foreach ( PWAppliance appl in PWAppliance.List )
                {
                // An appliance matches when its tariff type equals the tariff's type, or when it
                // is a producer and its type with the ForceProduction flag added equals it.
                if ( appl.TariffType == tar.Type ||
                     ( appl.IsProducer && ( appl.TariffType | (int) LogDataType.ForceProduction ) == tar.Type ) )
                    SetPeriodTariffAndTotal ( tar, startdate, enddate, appl );
                }
            }

        public static void SetPeriodTariffAndTotal ( PWTariff tar, DateTime startdate, DateTime enddate, PWAppliance appl )
            {
            // A null tariff, or one with Id 0, leaves the table untouched.
            if ( tar == null ||
                 tar.Id == 0 )
                return;

            try
                {
                String tablename = _tablename;

                int start = tar.FirstPeakHour;
                int end = tar.LastPeakHour;

                // Builds a comma list of 1-based DayOfWeekIndex values for the tariff's peak days,
                // which the WHERE clauses compare with SQLWeekDay. With no peak days the list
                // becomes -1, so the IN list is never empty.
                StringBuilder days = new StringBuilder ( 14 );
                foreach ( DayOfWeek day in tar.PeakDaysOfWeek )
                    {
                    days.Append ( ',' );
                    days.Append ( ( PWTariff.DayOfWeekIndex ( day ) + 1 ).ToString ( NFI ) );
                    }
                // Remove(0, 1) drops the leading comma, so ",2,3,4" becomes "2,3,4".
                String daylist = ( days.Length > 0 ) ? days.Remove ( 0, 1 ).ToString () : "-1";

                StringBuilder offpeakrule = new StringBuilder ( 24 );
                StringBuilder peakrule = new StringBuilder ( 24 );
                // Hours from FirstPeakHour to LastPeakHour, when the last hour is above 0, are
                // collected in offpeakrule and the remaining hours in peakrule. Each hour is added
                // as a "+ROUND([Usage_n],6)" term.
                for ( int hx = 0; hx < 24; hx++ )
                    {
                    if ( end > 0 && ( hx >= start && hx <= end ) )
                        offpeakrule.AppendFormat ( "+ROUND([Usage_{0}],6)", hx );
                    else
                        peakrule.AppendFormat ( "+ROUND([Usage_{0}],6)", hx );
                    }
                // When every hour falls in the range, peakrule is empty. "+0" keeps the SQL valid
                // once the leading '+' is stripped.
                if ( peakrule.Length < 2 )
                    peakrule = new StringBuilder ( "+0" );

                String where;
                // A range of days uses SQLBetweenDates. A single day compares the date directly,
                // on SQLite through Date() on both sides.
                if ( startdate != enddate )
                    where = SQLBetweenDates ( "LogDate", startdate, enddate );
                else
                    where = String.Format ( IsSqlite ? "Date([LogDate]) = Date({0})" :
                                                       "[LogDate] = {0}",
                                            ToSQLDate ( startdate ) );
                where += String.Format ( " AND [ApplianceID]={0}", appl.Id );

                String replacestr;
                // replacestr is the rewrite for non-peak weekdays: Usage_peak becomes 0 and
                // Usage_offpeak the sum of all 24 hours. Substring(1) drops each leading '+'.
                if ( offpeakrule.Length <= 0 )
                    replacestr = String.Format ( "[TariffType]={1},[TariffIndex]={2}, [Usage_peak]=0, [Usage_offpeak]=({0})"
                                               , peakrule.ToString ().Substring ( 1 )
                                               , ( tar.Type & 255 )
                                               , tar.Type );
                else
                    replacestr = String.Format ( "[TariffType]={2},[TariffIndex]={3},[Usage_peak]=0, [Usage_offpeak]=({0}+{1})"
                                                , offpeakrule.ToString ().Substring ( 1 )
                                                , peakrule.ToString ().Substring ( 1 )
                                                , ( tar.Type & 255 )
                                                , tar.Type );

                String insert_or_peak;
                // insert_or_peak is the rewrite for peak weekdays: the in-range hour sum goes to
                // Usage_peak and the rest to Usage_offpeak. With peak hours 7 to 22, hours 7 to 22
                // feed Usage_peak and hours 0 to 6 and 23 feed Usage_offpeak. With no in-range
                // hours it equals replacestr.
                if ( offpeakrule.Length <= 0 )
                    insert_or_peak = replacestr;
                else
                    insert_or_peak = String.Format ( "[TariffType]={2},[TariffIndex]={3},[Usage_peak]=({0}), [Usage_offpeak]=({1})"
                                                        , offpeakrule.ToString ().Substring ( 1 )
                                                        , peakrule.ToString ().Substring ( 1 )
                                                        , ( tar.Type & 255 )
                                                        , tar.Type );

                // The first update sets rows whose weekday is in daylist to the tariff's peak
                // hours and the peak split.
                String peakStr = "UPDATE [{0}] SET [Peak_StartHour]={3},[Peak_EndHour]={4},{6},[ChangedDate]={8} WHERE {5} AND {9} IN ({7})";

                peakStr = String.Format ( peakStr
                                          , tablename
                                          , tar.Tariff.ToString ( NFI )
                                          , tar.PeakTariff.ToString ( NFI )
                                          , tar.FirstPeakHour
                                          , tar.LastPeakHour
                                          , where
                                          , insert_or_peak
                                          , daylist
                                          , SQLNow
                                          , SQLWeekDay ( "[LogDate]" ) );
                ExecuteQuery ( peakStr );

                // The second update sets rows on all other weekdays to peak hours 0 and the whole
                // day as off-peak. Together the two WHERE clauses cover every row of the appliance
                // in the range.
                String offpeakStr = "UPDATE [{0}] SET [Peak_StartHour]=0,[Peak_EndHour]=0,{2},[ChangedDate]={5} WHERE {3} AND {6} NOT IN ({4})";

                offpeakStr = String.Format ( offpeakStr
                                             , tablename
                                             , tar.Tariff.ToString ( NFI )
                                             , replacestr
                                             , where
                                             , daylist
                                             , SQLNow
                                             , SQLWeekDay ( "[LogDate]" ) );
                ExecuteQuery ( offpeakStr );
                }
            catch ( Exception _e )
                {
                throw _e;
                }
            }

        public static void ResetApplianceTariff ( PWAppliance appl, LogDataType dtype )
        {
            // Cached logs would still hold the old tariff columns and could overwrite the rewrite
            // on their next Store, so the cache is cleared first.
            ClearCache ();

            DateTime enddate = DateTime.Now.Date;
            appl.TariffType = (int) dtype;

            DateTime resetdate = appl.TotalResetDate;
            // A reset date before the first-seen day is moved up to that day. The appliance is
            // stored before its tariffs are looked up from that date.
            if ( resetdate.Date < appl.FirstSeenDate.Date )
                appl.TotalResetDate = appl.FirstSeenDate.Date;
            appl.Store ();

            List<PWTariff> tars = PWTariff.GetByPeriod ( appl.TotalResetDate, enddate, dtype );

            foreach ( PWTariff tar in tars )
            {
                // Each tariff period is clipped to the span from the reset date to today. For
                // example, with a reset on day 60, a tariff covering days 1 to 180 and today being
                // day 100, only days 60 to 100 are rewritten.
                DateTime s = ( appl.TotalResetDate > tar.StartDate ) ? appl.TotalResetDate : tar.StartDate;
                DateTime e = ( enddate < tar.EndDate ) ? enddate : tar.EndDate;

                SetPeriodTariffAndTotal ( tar, s, e, appl );
            }
        }

        public static double CalcApplianceTotal ( PWAppliance appl )
        {
            // Appliances whose module type is above 1000 take the module's own total instead of
            // summing logs.
            if ( appl.Module != null && appl.Module.Type > 1000 )
            {
                return appl.TotalUsage = appl.Module.TotalUsage;
            }

            DateTime resetday = appl.TotalResetDate;
            // Applies the same first-seen clamp as ResetApplianceTariff; the appliance is stored
            // after the sum.
            if ( resetday.Date < appl.FirstSeenDate.Date )
                appl.TotalResetDate = appl.FirstSeenDate.Date;

            // The sum covers the appliance's rows from the reset day onward, each row's peak plus
            // off-peak rounded to six decimals.
            String where = String.Format ( "[ApplianceID]={0} AND [LogDate] >= {1}", appl.Id, ToSQLDate ( appl.TotalResetDate.Date ) );

            Hashtable row = _instance.FetchRow ( "SUM(ROUND([Usage_offpeak]+[Usage_peak],6)) AS s", where, null );

            // With no matching rows the sum comes back as null or as no row. FetchRow turns the null
            // into 0.0 or, where the column is not typed double (SQLite), an int 0.
            appl.TotalUsage = ( row == null ) ? 0 : Convert.ToDouble ( row["s"] );

            appl.Store ();

            return appl.TotalUsage;
            }

        /// <summary>
        /// Returns one row per date and tariff index with usage summed over the chosen appliances,
        /// which is the input for FormatData.
        /// </summary>
        public static List<Hashtable> GetData ( IList<PWAppliance> appls, DateTime startdate, DateTime enddate, int tarifftype )
            {
            // Only positive filters are masked to the low 8 bits. Zero or a negative value means
            // no tariff filter.
            if ( tarifftype > 0 )
            	tarifftype &= 255;

            List<Hashtable> ret = new List<Hashtable> ( 0 );

            // No appliances, or a start after the end, give an empty list without running a query.
            if ( appls == null || appls.Count == 0 || startdate.CompareTo ( enddate ) > 0 )
                return ret;

            StringBuilder applstring = new StringBuilder ( appls.Count * 2 );
            // A single appliance is queried as given, without the tariff and skip checks below.
            if ( appls.Count == 1 )
                {
                applstring.Append ( appls[0].Id );
                }
            else
                {
                bool all_skip = true;
                bool all_pw = true;

                // This first pass runs over the appliances that pass the tariff filter. It works
                // out whether all of them are skipped in totals and whether all have a type
                // starting with "pwcentral", and stops once both are known to be false.
                foreach ( PWAppliance appl in appls )
                    {
                        if(tarifftype > 0 && appl.TariffType != tarifftype)
                            continue;

                    // determine if we need to skip appliances to avoid double counting
                    if ( all_skip && !( appl.SkipInTotals ) )
                        {
                        all_skip = false;
                        }

                    if ( all_pw && !( appl.Type.StartsWith ( "pwcentral" ) ) )
                        {
                        all_pw = false;
                        }

                    if ( !all_skip && !all_pw )
                        break;

                    }

                // An appliance whose type is exactly "pwcentral" is kept only when all types start
                // with "pwcentral". One marked SkipInTotals is kept only when all are marked. For
                // example, with a pwcentral node, a skipped plug and an ordinary plug, only the
                // ordinary plug is queried.
                foreach ( PWAppliance appl in appls )
                    {
                        if(tarifftype > 0 && appl.TariffType != tarifftype)
                            continue;

                        if ( all_pw ||
                             appl.Type != "pwcentral" )
                        {
                        if ( all_skip ||
                            !( appl.SkipInTotals ) )
                            {
                            // We have no power node to skip or we've the power node and it's not to skip 
                            // OR all our appliances are then dealing on a powernode.
                            applstring.Append ( ',' ).Append ( appl.Id );
                            }
                        }
                }
                // Each id was written with a leading comma, and removing the first one leaves for
                // example "3,7,9". When nothing was written, an empty list is returned.
                if ( applstring.Length > 1 )
                        applstring.Remove ( 0, 1 );
                else
                        return ret;
                }


            String where;

            where = String.Format ( "{0} AND [ApplianceID] IN ({1})",
                                         SQLBetweenDates ( "LogDate", startdate, enddate ),
                                         applstring.ToString () );

            if ( tarifftype > 0 )
                {
                where += String.Format ( " AND ([TariffType]={0})", tarifftype );
                }

            // For each hour n, hu{n} sums that hour's non-negative values and hp{n} its negative
            // ones, with EMPTY_LOG_VALUE standing in for rows of the other sign. The hourly
            // formatter passes both sums to AddToData, which sorts them by sign.
            StringBuilder fragment = new StringBuilder ( 96 );
            for ( int hx = 0; hx < 24; hx++ )
                {
                String usage = String.Format ( "[USAGE_{0}]", hx );

                fragment.Append ( ',' ).AppendFormat ( "SUM(IIF({0}>=0,{0},{2})) AS hu", usage, 1.0000000000000002e-06, Constant.EMPTY_LOG_VALUE ).Append ( hx ).ToString ();
                fragment.Append ( ',' ).AppendFormat ( "SUM(IIF({0}<0,{0},{2})) AS hp", usage, 1.0000000000000002e-06, Constant.EMPTY_LOG_VALUE ).Append ( hx ).ToString ();
                }

            String fragmentstr = fragment.ToString ();

            // Peak and off-peak totals are split by sign. Consumption must exceed about 1e-06 and
            // production must be below -0.002 kWh (the 2 W noted below), which keeps tiny reverse
            // readings from being counted as production.
            // The 0.0 keeps each sum a real number: SQLite sums a column of whole 0s to an integer.
            String sql = "SELECT [LogDate] AS ld, [TariffIndex] AS ti, SUM(IIF([Usage_offpeak]>{3},[Usage_offpeak],0.0)) AS u,SUM(IIF([Usage_peak]>{3},[Usage_peak],0.0)) AS up,SUM(IIF([Usage_offpeak]<-{4},[Usage_offpeak],0.0)) AS p,SUM(IIF([Usage_peak]<-{4},[Usage_peak],0.0)) AS pp {0} FROM {1} WHERE {2} GROUP BY [LogDate],[TariffIndex] ORDER BY [LogDate], [TariffIndex]";

            sql = String.Format ( sql
                , fragmentstr
                , _tablename
                , where
                , 1.0000000000000002e-06
                , "0.002" // 2W
                );

            // The result columns ld, ti, u, up, p, pp, hu0 to hu23 and hp0 to hp23 are read by the
            // FormatDataPer methods.
            return FetchList ( sql );
            }

        public static PWFormattedLogDataList FormatData ( List<Hashtable> list, LogPeriodType resolution, LogViewType vtype, LogDataType dtype )
            {
            // Uses allign = true.
            return FormatData ( list, resolution, vtype, dtype, true );
            }

        public static PWFormattedLogDataList FormatData ( List<Hashtable> list, LogPeriodType resolution, LogViewType vtype, LogDataType dtype, bool allign )
            {
            PWFormattedLogDataList data;

            // Minute resolutions go to PWMinuteLog with the interval length in minutes. An unknown
            // resolution gives an empty electricity list.
            switch ( resolution )
                {
                case LogPeriodType.Minute: data = PWMinuteLog.FormatDataPerInterval ( list, vtype, dtype, 1, allign ); break;

                case LogPeriodType.TwoMinutes: data = PWMinuteLog.FormatDataPerInterval ( list, vtype, dtype, 2, allign ); break;
                case LogPeriodType.ThreeMinutes: data = PWMinuteLog.FormatDataPerInterval ( list, vtype, dtype, 3, allign ); break;
                case LogPeriodType.FiveMinutes: data = PWMinuteLog.FormatDataPerInterval ( list, vtype, dtype, 5, allign ); break;
                case LogPeriodType.QuarterHour: data = PWMinuteLog.FormatDataPerInterval ( list, vtype, dtype, 15, allign ); break;

                case LogPeriodType.Hour: data = FormatDataPerHour ( list, vtype, dtype ); break;
                case LogPeriodType.Day: data = FormatDataPerDay ( list, vtype, dtype ); break;
                case LogPeriodType.Week: data = FormatDataPerWeek ( list, vtype, dtype ); break;
                case LogPeriodType.Month: data = FormatDataPerMonth ( list, vtype, dtype ); break;
                case LogPeriodType.Year: data = FormatDataPerYear ( list, vtype, dtype ); break;

                default:
                    data = new PWFormattedLogDataList ( resolution, LogDataType.ElectricityUsage, 0 );
                    break;
                }

            // Casting to object makes this a reference comparison, bypassing any == overload of
            // the list type.
            if ( (object) data == null )
                return null;

            // A unit already set by the formatter is kept. Otherwise water and gas get a
            // cubic-metre unit string and everything else kWh.
            if ( String.IsNullOrEmpty ( data.unit ) )
                {
                switch ( ( dtype & LogDataType.ValuesMask ) )
                    {
                    case LogDataType.WaterUsage:
                    case LogDataType.GasUsage:
                        data.unit = "{m<*super*>3<*/*>}";
                        break;
                    default:
                        data.unit = "{kWh}";
                        break;
                    }
                }
            data.resolution = resolution;
            // The list counts as production when peak plus off-peak production exceed peak plus
            // off-peak usage.
            data.isproduction = ( data.totalpeakproduction + data.totalproduction > data.totalpeakusage + data.totalusage );

            return data;
            }

        public static void AddToData ( PWFormattedLogDataList info, PWTariff tarc, PWTariff tarp, PWFormattedLogData data, double usage, double peakusage )
            {
            // Positive values are consumption priced with tarc. Values below -minimalprodvalue are
            // production priced with tarp, and anything between that and zero is dropped. For
            // example, with a minimal value of 0.01, -0.005 adds nothing and -0.3 adds 0.3 of
            // production.
            if ( usage != 0 )
                {
                if ( usage > 0 )
                    {
                    // normal
                    data.usage += usage;
                    data.costs += usage * tarc.Tariff; // costs during offpeak hours
                    }
                else if ( usage < -info.minimalprodvalue )
                    {
                    // production
                    data.production += -usage;
                    data.revenue += -usage * tarp.Tariff; // revenue during offpeak hours
                    }
                }

            if ( peakusage != 0 )
                {
                if ( peakusage > 0 )
                    {
                    // normal
                    data.peakusage += peakusage;
                    data.peakcosts += peakusage * tarc.PeakTariff;
                    }
                else if ( peakusage < -info.minimalprodvalue )
                    {
                    // production
                    data.peakproduction += -peakusage;
                    data.peakrevenue += -peakusage * tarp.PeakTariff;
                    }
                }

            // Emission is recomputed from the entry's running totals on each call, not added up.
            // With usage 3 and production 1 it is 2 times tarc.CO2PerkWh. When production is
            // larger, the production tariff's factor applies and the entry type gets the
            // ForceProduction flag.
            if ( ( data.usage + data.peakusage ) >= ( data.production + data.peakproduction ) )
                {
                data.co2emission = ( data.usage - data.production ) * tarc.CO2PerkWh;
                data.peakco2emission = ( data.peakusage - data.peakproduction ) * tarc.CO2PerkWh;

                data.datatype = (LogDataType) ( tarc.Type & 255 );
                return;
                }

            data.co2emission = ( data.usage - data.production ) * tarp.CO2PerkWh;
            data.peakco2emission = ( data.peakusage - data.peakproduction ) * tarp.CO2PerkWh;

            data.datatype = (LogDataType) ( tarc.Type | (int) LogDataType.ForceProduction );
            }

        /// <summary>
        /// Adds an entry to info.list and info.indexes by date, keeping at most one entry per date.
        /// </summary>
        public static void AddToList ( PWFormattedLogDataList info, PWFormattedLogData data )
            {
            if ( data == null )
                return;

            PWFormattedLogData olddata;

            if ( info.indexes.TryGetValue ( data.date, out olddata ) )
                {
                // data per date already exists

                if ( ( olddata.usage + olddata.production + olddata.peakusage + olddata.peakproduction ) >= info.minimalconsvalue )
                    {
                    return;
                    }
                }
            else
                olddata = null;

            // precalculated values
            if ( ( data.usage + data.production + data.peakusage + data.peakproduction ) >= info.minimalconsvalue )
                {
                switch ( info.viewtype )
                    {
                    // In the cost view, costs and revenue are compared separately, so maxvalue is
                    // the larger of the two sums.
                    case LogViewType.Costs:
                        info.maxvalue = Math.Max ( info.maxvalue, data.costs + data.peakcosts );
                        info.maxvalue = Math.Max ( info.maxvalue, data.revenue + data.peakrevenue );

                        info.minvalue = Math.Min ( info.minvalue, data.costs + data.peakcosts );
                        info.minvalue = Math.Min ( info.minvalue, data.revenue + data.peakrevenue );
                        break;

                    case LogViewType.Emission:
                        info.maxvalue = Math.Max ( info.maxvalue, data.co2emission + data.peakco2emission );
                        info.minvalue = Math.Min ( info.minvalue, data.co2emission + data.peakco2emission );
                        break;

                    default:
                        info.maxvalue = Math.Max ( info.maxvalue, data.usage + data.peakusage );
                        info.maxvalue = Math.Max ( info.maxvalue, data.production + data.peakproduction );

                        info.minvalue = Math.Min ( info.minvalue, data.usage + data.peakusage );
                        info.minvalue = Math.Min ( info.minvalue, data.production + data.peakproduction );
                        break;
                    }

                info.totalusage += data.usage;
                info.totalproduction += data.production;
                info.totalpeakusage += data.peakusage;
                info.totalpeakproduction += data.peakproduction;

                info.totalcosts += data.costs;
                info.totalrevenue += data.revenue;
                info.totalpeakcosts += data.peakcosts;
                info.totalpeakrevenue += data.peakrevenue;

                info.totalemission += data.co2emission;
                info.totalpeakemission += data.peakco2emission;
                }

            // A weaker entry for the same date is replaced at its own list position, so the list
            // keeps its order.
            if ( (object) olddata != null )
                {
                // update index (for minute resolution
                int idx = info.list.IndexOf ( olddata );
                info.list[idx] = data;
                }
            else
                {
                info.list.Add ( data );
                }

            info.indexes[data.date] = data;
            }

        /// <summary>
        /// Spreads each daily row's hu and hp hour sums over 24 hourly entries, split into peak and
        /// off-peak by that day's tariff. It also adds empty placeholder hours for days missing
        /// between rows.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerHour ( List<Hashtable> list, LogViewType vtype, LogDataType dtype )
            {
            PWFormattedLogDataList ret = new PWFormattedLogDataList ( LogPeriodType.Hour, dtype, list.Count );
            ret.viewtype = vtype;

            DateTime firstdate = DateTime.MaxValue;
            DateTime lastdate = DateTime.MinValue;

            Dictionary<LogDataType, DateTime> lastdates = new Dictionary<LogDataType, DateTime> ();

            List<LogDataType> dtypes = new List<LogDataType> ( 5 );
            // The first pass collects the distinct raw tariff indexes and the first and last row
            // dates, without time.
            foreach ( Hashtable row in list )
                {
                LogDataType rtype = (LogDataType) (int) row["ti"];
                if ( !dtypes.Contains ( rtype ) )
                        dtypes.Add ( rtype );

                DateTime dt = (DateTime) row["ld"]; // DATETIME
                if ( dt < firstdate )
                        firstdate = dt.Date;
                if ( dt > lastdate )
                        lastdate = dt.Date;
                }

            ret.firstdate = firstdate;
            ret.lastdate = lastdate;

            Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> datacache = new Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> ( dtypes.Count );

            // Gap tracking runs per raw tariff index, but hour entries are kept per masked type.
            // Indexes that differ only outside ValuesMask therefore share one bucket.
            foreach ( LogDataType tarifftype in dtypes )
                {
                lastdates[tarifftype] = firstdate;
                datacache[tarifftype & LogDataType.ValuesMask] = new Dictionary<int, PWFormattedLogData> ( list.Count );
                }

            foreach ( Hashtable row in list )
                {
                DateTime dt = (DateTime) row["ld"]; // DATETIME
                // The slot key is the number of hours since VALNELIX_VALIDDATE, and a row fills
                // slots i to i+23.
                int i = (int) dt.Subtract ( Constant.VALNELIX_VALIDDATE ).TotalHours;

                LogDataType rawtarifftype = (LogDataType) (int) row["ti"];
                LogDataType tarifftype = rawtarifftype & LogDataType.ValuesMask;
                PWTariff tarc = PWTariff.GetByDate ( dt, tarifftype );
                PWTariff tarp = PWTariff.GetByDate ( dt, rawtarifftype | LogDataType.ForceProduction );

                int s, p;
                // Bounds come from the consumption tariff. They are -1 when there is no tariff, no
                // peak hours or the day is not a peak day, which sends every hour to off-peak in
                // the test below.
                if ( tarc.Id > 0 && tarc.LastPeakHour >= 0 && tarc.IsPeakDate ( dt ) )
                    {
                    s = tarc.FirstPeakHour;
                    p = tarc.LastPeakHour;
                    }
                else
                    s = p = -1;

                int s2, p2;
                // The same bounds from the production tariff, used for rows whose index carries
                // the ForceProduction flag.
                if ( tarp.Id > 0 && tarp.LastPeakHour >= 0 && tarp.IsPeakDate ( dt ) )
                    {
                    s2 = tarp.FirstPeakHour;
                    p2 = tarp.LastPeakHour;
                    }
                else
                    s2 = p2 = -1;

                lastdate = lastdates[rawtarifftype];

                int ldi = (int) lastdate.Subtract ( Constant.VALNELIX_VALIDDATE ).TotalHours;
                // Fills the days between this tariff index's previous row and this row with
                // placeholder hours valued NONE_LOG_VALUE, keeping slots that already exist. With
                // rows on days 1 and 4, the loop visits days 1, 2 and 3 and creates hours only for
                // days 2 and 3.
                while ( lastdate.AddDays ( 1 ) <= dt )
                    {
                    PWTariff tar = PWTariff.GetByDate ( lastdate, rawtarifftype );

                    for ( int x = 0; x < 24; x++ )
                        {
                        PWFormattedLogData data;
                        if ( !datacache[tarifftype].TryGetValue ( ldi + x, out data ) )
                            {
                            data = new PWFormattedLogData ( rawtarifftype, Constant.NONE_LOG_VALUE );
                            data.date = lastdate.AddHours ( x );
                            data.index = x;

                            datacache[tarifftype].Add ( ldi + x, data );
                            }
                        }

                    lastdate = lastdate.AddDays ( 1 );
                    ldi += 24;
                    }
                lastdates[rawtarifftype] = dt;

                for ( int x = 0; x < 24; x++ )
                    {
                    PWFormattedLogData data;

                    if ( !datacache[tarifftype].TryGetValue ( i + x, out data ) )
                        {
                        data = new PWFormattedLogData ( rawtarifftype, 0 );
                        data.date = dt.AddHours ( x );
                        data.index = x;

                        datacache[tarifftype].Add ( i + x, data );
                        }

                    // Hours outside the bounds are added as off-peak and the rest as peak, with
                    // production rows tested against the production bounds. With bounds 7 to 22,
                    // hours 7 to 22 are peak. With -1 and -1 every hour is off-peak, since every x
                    // exceeds -1.
                    if ( ( ( ( rawtarifftype & LogDataType.ForceProduction ) != 0 ) && ( x < s2 || x > p2 ) ) ||
                         ( ( ( rawtarifftype & LogDataType.ForceProduction ) == 0 ) && ( x < s || x > p ) ) )
                        {
                        // The hu and hp sums both go in, and AddToData routes each one by its
                        // sign.
                        AddToData ( ret, tarc, tarp, data, (double) row["hu" + x.ToString ()], 0 );
                        AddToData ( ret, tarc, tarp, data, (double) row["hp" + x.ToString ()], 0 );
                        }
                    else
                        {
                        AddToData ( ret, tarc, tarp, data, 0, (double) row["hu" + x.ToString ()] );
                        AddToData ( ret, tarc, tarp, data, 0, (double) row["hp" + x.ToString ()] );
                        }
                    }
                }

            // Every bucketed entry, placeholders included, goes through AddToList, which totals it
            // and builds the list.
            foreach ( var ta in datacache )
                {
                foreach ( var data in ta.Value )
                    {
                    AddToList ( ret, data.Value );
                    }
                }

            return ret;
            }

        /// <summary>
        /// Builds one entry per day, keyed by days since VALNELIX_VALIDDATE, with placeholders for
        /// missing days. The u/up and p/pp sums are added as consumption and production.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerDay ( List<Hashtable> list, LogViewType vtype, LogDataType dtype )
            {
            PWFormattedLogDataList ret = new PWFormattedLogDataList ( LogPeriodType.Day, dtype, list.Count );
            ret.viewtype = vtype;

            DateTime firstdate = DateTime.MaxValue;
            DateTime lastdate = DateTime.MinValue;

            Dictionary<LogDataType, DateTime> lastdates = new Dictionary<LogDataType, DateTime> ();

            List<LogDataType> dtypes = new List<LogDataType> ( 5 );
            foreach ( Hashtable row in list )
                {
                LogDataType rtype = (LogDataType) (int) row["ti"];
                if ( !dtypes.Contains ( rtype ) )
                        dtypes.Add ( rtype );

                DateTime dt = (DateTime) row["ld"]; // DATETIME
                if ( dt < firstdate )
                        firstdate = dt.Date;
                if ( dt > lastdate )
                        lastdate = dt.Date;
                }

            ret.firstdate = firstdate;
            ret.lastdate = lastdate;

            Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> datacache = new Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> ( dtypes.Count );

            foreach ( LogDataType tarifftype in dtypes )
                {
                lastdates[tarifftype] = firstdate;
                datacache[tarifftype & LogDataType.ValuesMask] = new Dictionary<int, PWFormattedLogData> ( list.Count );
                }

            foreach ( Hashtable row in list )
                {
                DateTime dt = (DateTime) row["ld"]; // DATETIME
                int i = (int) dt.Subtract ( Constant.VALNELIX_VALIDDATE ).TotalDays;

                LogDataType rawtarifftype = (LogDataType) (int) row["ti"];
                LogDataType tarifftype = rawtarifftype & LogDataType.ValuesMask;
                PWFormattedLogData data;

                lastdate = lastdates[rawtarifftype];

                int ldi = (int) lastdate.Subtract ( Constant.VALNELIX_VALIDDATE ).TotalDays;
                // Adds placeholder days from the previous row's day onward while the following day
                // is still before this row's day. Each placeholder gets UNEXISTING_LOG_VALUE
                // through AddToData, with that day's tariff in both roles.
                while ( lastdate.AddDays ( 1 ) < dt )
                    {
                    if ( !datacache[tarifftype].TryGetValue ( ldi, out data ) )
                        {
                        data = new PWFormattedLogData ( rawtarifftype, Constant.NONE_LOG_VALUE );
                        data.date = lastdate;

                        PWTariff tar = PWTariff.GetByDate ( data.date, rawtarifftype );
                        // The index packs the day count and the weekday, so day 100 on a Wednesday
                        // (3) gives 1003.
                        data.index = ldi * 10 + (int) lastdate.DayOfWeek;

                        AddToData ( ret, tar, tar, data, Constant.UNEXISTING_LOG_VALUE, 0 );

                        datacache[tarifftype].Add ( ldi, data );
                        }

                    lastdate = lastdate.AddDays ( 1 );
                    ldi++;
                    }
                lastdates[rawtarifftype] = dt;

                PWTariff tarc = PWTariff.GetByDate ( dt, tarifftype );
                PWTariff tarp = PWTariff.GetByDate ( dt, rawtarifftype | LogDataType.ForceProduction );

                if ( !datacache[tarifftype].TryGetValue ( i, out data ) )
                    {
                    data = new PWFormattedLogData ( rawtarifftype );
                    data.date = dt;
                    data.index = i * 10 + (int) dt.DayOfWeek;

                    datacache[tarifftype].Add ( i, data );
                    }

                // Consumption sums go in first, then production sums. AddToData sorts them by
                // sign, and its emission and type come from the final totals.
                AddToData ( ret, tarc, tarp, data, (double) row["u"], (double) row["up"] );
                AddToData ( ret, tarc, tarp, data, (double) row["p"], (double) row["pp"] );
                }

            foreach ( var ta in datacache )
                {
                foreach ( var data in ta.Value )
                    {
                    AddToList ( ret, data.Value );
                    }
                }

            return ret;
            }

        /// <summary>
        /// Builds one entry per week number, with placeholders for missing weeks.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerWeek ( List<Hashtable> list, LogViewType vtype, LogDataType dtype )
            {
            PWFormattedLogDataList ret = new PWFormattedLogDataList ( LogPeriodType.Week, dtype, list.Count );
            ret.viewtype = vtype;

            DateTime firstdate = DateTime.MaxValue;
            DateTime lastdate = DateTime.MinValue;

            Dictionary<LogDataType, DateTime> lastdates = new Dictionary<LogDataType, DateTime> ();

            List<LogDataType> dtypes = new List<LogDataType> ( 5 );
            foreach ( Hashtable row in list )
                {
                LogDataType rtype = (LogDataType) (int) row["ti"];
                if ( !dtypes.Contains ( rtype ) )
                        dtypes.Add ( rtype );

                DateTime dt = (DateTime) row["ld"]; // DATETIME
                if ( dt < firstdate )
                        firstdate = dt.Date;
                if ( dt > lastdate )
                        lastdate = dt.Date;
                }

            ret.firstdate = firstdate;
            ret.lastdate = lastdate;

            Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> datacache = new Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> ( dtypes.Count );

            foreach ( LogDataType tarifftype in dtypes )
                {
                lastdates[tarifftype] = firstdate;
                datacache[tarifftype & LogDataType.ValuesMask] = new Dictionary<int, PWFormattedLogData> ( list.Count );
                }

            foreach ( Hashtable row in list )
                {
                DateTime dt = (DateTime) row["ld"]; // DATETIME
                // Entries are keyed by PWFormat.WeekNumber of the row date.
                int i = PWFormat.WeekNumber ( dt );

                LogDataType rawtarifftype = (LogDataType) (int) row["ti"];
                LogDataType tarifftype = rawtarifftype & LogDataType.ValuesMask;
                PWFormattedLogData data;

                lastdate = lastdates[rawtarifftype];

                int ldi = PWFormat.WeekNumber ( lastdate );
                // Steps the previous date forward seven days at a time while its week number is
                // below this row's. Each week not yet present gets a placeholder.
                while ( ldi < i )
                    {
                    if ( !datacache[tarifftype].TryGetValue ( ldi, out data ) )
                        {
                        data = new PWFormattedLogData ( rawtarifftype, Constant.NONE_LOG_VALUE );
                        data.date = lastdate;

                        PWTariff tar = PWTariff.GetByDate ( data.date, rawtarifftype );
                        data.index = ldi;

                        AddToData ( ret, tar, tar, data, Constant.UNEXISTING_LOG_VALUE, 0 );

                        datacache[tarifftype].Add ( ldi, data );
                        }

                    lastdate = lastdate.AddDays ( 7 );
                    ldi = PWFormat.WeekNumber ( lastdate );
                    }
                lastdates[rawtarifftype] = dt;

                PWTariff tarc = PWTariff.GetByDate ( dt, tarifftype );
                PWTariff tarp = PWTariff.GetByDate ( dt, rawtarifftype | LogDataType.ForceProduction );

                if ( !datacache[tarifftype].TryGetValue ( i, out data ) )
                    {
                    data = new PWFormattedLogData ( rawtarifftype );
                    data.date = dt;
                    data.index = i;

                    datacache[tarifftype].Add ( i, data );
                    }

                // Consumption sums are priced with the consumption tariff in both roles here.
                // Production sums use the production tariff.
                AddToData ( ret, tarc, tarc, data, (double) row["u"], (double) row["up"] );
                AddToData ( ret, tarc, tarp, data, (double) row["p"], (double) row["pp"] );
                }

            foreach ( var ta in datacache )
                {
                foreach ( var data in ta.Value )
                    {
                    AddToList ( ret, data.Value );
                    }
                }

            return ret;
            }

        /// <summary>
        /// Builds one entry per calendar month, with placeholders for missing months.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerMonth ( List<Hashtable> list, LogViewType vtype, LogDataType dtype )
            {
            PWFormattedLogDataList ret = new PWFormattedLogDataList ( LogPeriodType.Month, dtype, list.Count );
            ret.viewtype = vtype;

            DateTime firstdate = DateTime.MaxValue;

            Dictionary<LogDataType, DateTime> lastdates = new Dictionary<LogDataType, DateTime> ();

            List<LogDataType> dtypes = new List<LogDataType> ( 5 );
            foreach ( Hashtable row in list )
                {
                LogDataType rtype = (LogDataType) (int) row["ti"];
                if ( !dtypes.Contains ( rtype ) )
                        dtypes.Add ( rtype );

                DateTime dt = (DateTime) row["ld"]; // DATETIME
                if ( dt < firstdate )
                        firstdate = dt.Date;
                }

            Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> datacache = new Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> ( dtypes.Count );

            foreach ( LogDataType tarifftype in dtypes )
                {
                lastdates[tarifftype] = firstdate;
                datacache[tarifftype & LogDataType.ValuesMask] = new Dictionary<int, PWFormattedLogData> ( list.Count );
                }

            foreach ( Hashtable row in list )
                {
                DateTime dt = (DateTime) row["ld"]; // DATETIME
                // Month m of year y gives the key y*100+m, so keys sort in calendar order and the
                // gap loop can compare them directly.
                int i = dt.Year * 100 + dt.Month;

                LogDataType rawtarifftype = (LogDataType) (int) row["ti"];
                LogDataType tarifftype = rawtarifftype & LogDataType.ValuesMask;
                PWFormattedLogData data;

                DateTime lastdate = lastdates[rawtarifftype];

                int ldi = lastdate.Year * 100 + lastdate.Month;
                // Steps month by month from the previous row's month. Each month not yet present
                // gets an UNEXISTING_LOG_VALUE placeholder.
                while ( ldi < i )
                    {
                    if ( !datacache[tarifftype].TryGetValue ( ldi, out data ) )
                        {
                        data = new PWFormattedLogData ( rawtarifftype, Constant.NONE_LOG_VALUE );
                        data.date = lastdate;

                        PWTariff tar = PWTariff.GetByDate ( data.date, rawtarifftype );
                        data.index = ldi;

                        AddToData ( ret, tar, tar, data, Constant.UNEXISTING_LOG_VALUE, 0 );

                        datacache[tarifftype].Add ( ldi, data );
                        }

                    lastdate = lastdate.AddMonths ( 1 );
                    ldi = lastdate.Year * 100 + lastdate.Month;
                    }
                lastdates[rawtarifftype] = dt;

                PWTariff tarc = PWTariff.GetByDate ( dt, tarifftype );
                PWTariff tarp = PWTariff.GetByDate ( dt, rawtarifftype | LogDataType.ForceProduction );

                if ( !datacache[tarifftype].TryGetValue ( i, out data ) )
                    {
                    data = new PWFormattedLogData ( rawtarifftype );
                    data.date = dt;
                    data.index = i;

                    datacache[tarifftype].Add ( i, data );
                    }

                AddToData ( ret, tarc, tarp, data, (double) row["u"], (double) row["up"] );
                AddToData ( ret, tarc, tarp, data, (double) row["p"], (double) row["pp"] );
                }

            foreach ( var ta in datacache )
                {
                foreach ( var data in ta.Value )
                    {
                    AddToList ( ret, data.Value );
                    }
                }

            return ret;
            }

        /// <summary>
        /// Builds one entry per calendar year, with placeholders for missing years.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerYear ( List<Hashtable> list, LogViewType vtype, LogDataType dtype )
            {
            PWFormattedLogDataList ret = new PWFormattedLogDataList ( LogPeriodType.Year, dtype, list.Count );
            ret.viewtype = vtype;

            DateTime firstdate = DateTime.MaxValue;

            Dictionary<LogDataType, DateTime> lastdates = new Dictionary<LogDataType, DateTime> ();

            List<LogDataType> dtypes = new List<LogDataType> ( 5 );
            foreach ( Hashtable row in list )
                {
                LogDataType rtype = (LogDataType) (int) row["ti"];
                if ( !dtypes.Contains ( rtype ) )
                        dtypes.Add ( rtype );

                DateTime dt = (DateTime) row["ld"]; // DATETIME
                if ( dt < firstdate )
                        firstdate = dt.Date;
                }

            Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> datacache = new Dictionary<LogDataType, Dictionary<int, PWFormattedLogData>> ( dtypes.Count );

            foreach ( LogDataType tarifftype in dtypes )
                {
                lastdates[tarifftype] = firstdate;
                datacache[tarifftype & LogDataType.ValuesMask] = new Dictionary<int, PWFormattedLogData> ( list.Count );
                }

            foreach ( Hashtable row in list )
                {
                DateTime dt = (DateTime) row["ld"]; // DATETIME
                int i = dt.Year;

                LogDataType rawtarifftype = (LogDataType) (int) row["ti"];
                LogDataType tarifftype = rawtarifftype & LogDataType.ValuesMask;
                PWFormattedLogData data;

                DateTime lastdate = lastdates[rawtarifftype];

                int ldi = lastdate.Year;
                // Steps year by year from the previous row's year, adding placeholders in the same
                // way as the month version.
                while ( ldi < i )
                    {
                    if ( !datacache[tarifftype].TryGetValue ( ldi, out data ) )
                        {
                        data = new PWFormattedLogData ( rawtarifftype, Constant.NONE_LOG_VALUE );
                        data.date = lastdate;

                        PWTariff tar = PWTariff.GetByDate ( data.date, rawtarifftype );
                        data.index = ldi;

                        AddToData ( ret, tar, tar, data, Constant.UNEXISTING_LOG_VALUE, 0 );

                        datacache[tarifftype].Add ( ldi, data );
                        }

                    lastdate = lastdate.AddYears ( 1 );
                    ldi = lastdate.Year;
                    }
                lastdates[rawtarifftype] = dt;

                PWTariff tarc = PWTariff.GetByDate ( dt, tarifftype );
                PWTariff tarp = PWTariff.GetByDate ( dt, rawtarifftype | LogDataType.ForceProduction );
                if ( !datacache[tarifftype].TryGetValue ( i, out data ) )
                    {
                    data = new PWFormattedLogData ( rawtarifftype );
                    data.date = dt;
                    data.index = i;

                    datacache[tarifftype].Add ( i, data );
                    }

                AddToData ( ret, tarc, tarp, data, (double) row["u"], (double) row["up"] );
                AddToData ( ret, tarc, tarp, data, (double) row["p"], (double) row["pp"] );
                }

            foreach ( var ta in datacache )
                {
                foreach ( var data in ta.Value )
                    {
                    AddToList ( ret, data.Value );
                    }
                }

            return ret;
            }

        /// <summary>
        /// Returns seven arrays of 24 averages, one per weekday index E. Each value is the mean,
        /// per logged date, of that hour's sum over the given appliances, using electricity usage
        /// rows only.
        /// </summary>
        public static List<double[]> GetDayOfWeekHourAverages ( DateTime first, DateTime last, List<int> appids )
            {
            String fields;

            // Each dialect derives E as a 0-based weekday number, which is used directly as the
            // index into the seven arrays.
            if ( IsSqlite )
                fields = "SELECT 0+strftime('%w',[LogDate]) AS [E],";
            else if ( IsSql )
                fields = "SELECT DATEPART(WEEKDAY,[LogDate])-1 AS [E],";
            else
                fields = "SELECT WEEKDAY([LogDate]) AS [D],[D]-1 AS [E],";

            for ( int hx = 0; hx < 24; hx++ )
                    fields += String.Format ( "SUM(ROUND([Usage_{0}],6)) AS [A{0}],", hx );

            // Drops the comma after the last hour column.
            fields = fields.Substring ( 0, fields.Length - 1 );

            String sql = fields + String.Format ( " FROM [{0}] WHERE [TariffType]={2} AND {1} AND [ApplianceID] in (", _tablename, SQLBetweenDates ( "LogDate", first, last ), (int) LogDataType.ElectricityUsage );
            int max = appids.Count;
            for ( int i = 0; i < max; i++ )
                    sql += appids[i] + ",";

            // Replaces the last comma of the id list with ")", so appids must hold at least one
            // id.
            sql = sql.Substring ( 0, sql.Length - 1 ) + ")";
            sql += " GROUP BY [LogDate]";

            List<Hashtable> data = FetchList ( sql );

            List<double[]> ret = new List<double[]> ( 7 );
            List<int> count = new List<int> ( 7 );
            for ( int i = 0; i < 7; i++ )
                {
                ret.Add ( new double[24] );
                count.Add ( 0 );
                }

            foreach ( Hashtable row in data )
                {
                // E must lie between 0 and 6, or ret[i] throws.
                int i = (int) row["E"];

                for ( int j = 0; j < 24; j++ )
                    {
                    double avg = (double) row["A" + j.ToString ()];

                    // Hour sums below MINIMAL_LOG_VALUE are left out of the sum, but the date
                    // still counts in the divisor. Two Mondays with 1.2 and 0.8 at hour 8 give
                    // 1.0, while 1.2 and a skipped value give 0.6.
                    if ( avg >= Constant.MINIMAL_LOG_VALUE )
                        ret[i][j] += avg;
                    }

                count[i]++;
                }

            // Weekdays with no dates keep all zeros instead of dividing by zero.
            for ( int i = 0; i < 7; i++ )
                {
                if ( count[i] > 0 )
                    {
                    for ( int j = 0; j < 24; j++ )
                        {
                        ret[i][j] /= count[i];
                        }
                    }
                }

            return ret;
            }

        /// <summary>
        /// Returns the first and last log dates that are after VALNELIX_VALIDDATE and not later
        /// than now.
        /// </summary>
        public static DateTime[] GetLogPeriod ()
        {
            String sql;

            if ( IsSqlite )
                sql = String.Format ( "TYPES DATETIME,DATETIME;SELECT Date(MIN([LogDate])) AS [min], Date(MAX([LogDate])) AS [max] FROM [{0}] WHERE [LogDate] > {1} AND [LogDate]<={2}", _tablename, ToSQLDate ( Constant.VALNELIX_VALIDDATE ), SQLNow );
            else
                sql = String.Format ( "SELECT MIN([LogDate]) AS [min], MAX([LogDate]) AS [max] FROM [{0}] WHERE [LogDate] > {1} AND [LogDate]<={2}", _tablename, ToSQLDate ( Constant.VALNELIX_VALIDDATE ), SQLNow );

            Hashtable row = FetchRow ( sql );
            // Without a result row, the bounds are the current time and today.
            if ( row == null )
            {
                return new DateTime[] { DateTime.Now, DateTime.Today };
            }

            // Each bound that is not after VALNELIX_VALIDDATE is replaced by today.
            return new DateTime[]
        		{
            		( (DateTime) row["min"] > Constant.VALNELIX_VALIDDATE ) ? (DateTime) row["min"] : DateTime.Today,
            		( (DateTime) row["max"] > Constant.VALNELIX_VALIDDATE ) ? (DateTime) row["max"] : DateTime.Today
        		};
        }

        /// <summary>
        /// Writes consecutive hourly values starting at logdate into the appliance's day logs and
        /// returns the hour after the last value.
        /// </summary>
        public static DateTime SetData ( PWAppliance appl,
                                         DateTime logdate,
                                         List<double> values )
            {
            List<PWApplianceLog> affectedlogs = new List<PWApplianceLog> ();
            foreach ( double val in values )
                {
                double d = (double) val;

                // Get returns the cached object for a day, so values for the same day land in one
                // log; once the hours pass midnight, the next day's log is used. Starting at 22:00
                // with three values fills hours 22 and 23 of the first day and hour 0 of the next,
                // stores two logs and returns 01:00 of that next day.
                PWApplianceLog theLog = PWApplianceLog.Get ( logdate.Date, appl.Id, appl.TariffType );
                theLog["Usage_" + logdate.Hour.ToString ()] = d;

                if ( !affectedlogs.Contains ( theLog ) )
                    affectedlogs.Add ( theLog );

                logdate = logdate.AddHours ( 1 );
                }

            // Each affected log is stored once, after all its hours are set, so its day totals are
            // computed from the complete set.
            foreach ( PWApplianceLog theLog in affectedlogs )
                {
                theLog.Store ();
                }
            return logdate;
            }
    }
}
