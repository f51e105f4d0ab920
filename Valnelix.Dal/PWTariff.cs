/*
 * Wraps tariff records stored through PWClassObject and answers which tariff applies on a date or
 * across a period. Init must run once to set the table name and the root instance that List
 * queries through. Three static caches, the active tariff list, the filtered type items and a
 * per-type, per-day lookup map, are filled on first use and emptied together by ClearList. Lookups
 * that find nothing fall back to ZeroTariff. Peak pricing is described per record by an hour range
 * and a stored comma list of two-letter day names.
 */
#region USING

using System;

using System.Collections;
using System.Collections.Generic;
using System.Text;

using Valnelix.Util;

#endregion

namespace Valnelix.Dal
{
    public class PWTariff : PWClassObject
    {
        internal static PWTariff _instance = null;
        internal static string _tablename = null;
        internal static Dictionary<string, PWType> _typeList = null;

        internal static PWTariff _lastUsed = null;

        static List<PWTariff> _tariffs;
        static List<PWItem> _tarifflist = new List<PWItem>();

        static PWTariff _zeroTariff;

        /// <summary>
        /// Per data type, the tariff found for each calendar day; cleared by ClearList.
        /// </summary>
        static Dictionary<PWEnum.LogDataType, Dictionary<DateTime, PWTariff>> _tarcache
            = new Dictionary<PWEnum.LogDataType, Dictionary<DateTime, PWTariff>>(5);

        /// <summary>
        /// Resolves each id and keeps only those that loaded with a positive Id, so unknown ids are
        /// dropped.
        /// </summary>
        static public List<PWTariff> ToList( List<int> ids )
        {
            List<PWTariff> l = new List<PWTariff>(ids.Count);
            PWTariff t;
            foreach (int id in ids)
            {
                t = PWTariff.Get(id);
                if (t.Id>0)
                {
                    l.Add(t);
                }
            }
            return l;
        }

		static public PWClassObject Root
		{
			get { return _instance; }
		}

		public override string TableName
		{
			get { return _tablename; }
		}

		public override void Init()
		{
			if (_instance != null) return;
			_tablename = GetTableName(this.GetType());
			_instance = new PWTariff(0);
		}

        static public PWTariff Get(int id)
        {
            return (PWTariff)PWClassObject.Get(typeof(PWTariff), id);
        }

        /// <summary>
        /// Like Get, but returns null when the result's Id is not positive.
        /// </summary>
        static public PWTariff Find( int id )
        {
            PWClassObject t = PWTariff.Get( id );
            if (t.Id <= 0)
            {
                return null;
            }
            return (PWTariff)t;
        }

        static public PWTariff GetByName( string name )
        {
            return (PWTariff)PWClassObject.GetByName( typeof(PWTariff), name );
        }

        /// <summary>
        /// Loaded once and kept until ClearList: tariffs with no DeletedDate, or one earlier than
        /// CreatedDate, and Status at least 0, newest StartDate first. That order makes date
        /// lookups pick the latest-starting match.
        /// </summary>
        static public IList<PWTariff> List
        {
            get
            {
                if (_tariffs == null)
                {
                    return _tariffs = ToList(_instance.FetchIds(
                        "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])" +
                        " AND [Status]>=0","[StartDate] DESC", 0));
                }
                return _tariffs;
            }
        }

        static public Dictionary<string, PWType> TypeList
        {
            get
            {
                if (_typeList == null)
                {
                    _typeList = Root.GetTypeList();
                }
                return _typeList;
            }
        }

        static public IList<PWItem> TypeIList
        {
            get { return GetTypeIList(Root, TypeList); }
        }

        /// <summary>
        /// Built once under lock and kept until ClearList: the type items whose key parses as an
        /// integer below 4096 (1 &lt;&lt; 12); other keys are left out.
        /// </summary>
        static public IList<PWItem> TariffTypeIList
        {
            get
            {
                int typeCode;
                lock (_tarifflist)
                {
                    if (_tarifflist.Count == 0)
                    {
                        foreach (PWItem item in GetTypeIList(Root, TypeList))
                        {
                            if (int.TryParse(item.Key.ToString(), out typeCode) && typeCode < 1 << 12)
                            {
                                _tarifflist.Add(item);
                            }
                        }
                    }
                }
                return _tarifflist;
            }
        }

        static public int Count
        {
            get { return List.Count;}
        }

        static public IList<string> CompanyNames
        {
            get
            {
                List<string> l = new List<string>(List.Count);
                // Reading List first makes sure _tariffs is loaded before it is locked and walked;
                // each name appears once, in first-seen order.
                lock (_tariffs)
                {
                    foreach (PWTariff tariff in _tariffs)
                    {
                        if (!l.Contains(tariff.CompanyName)) l.Add(tariff.CompanyName);
                    }
                }
                return l;
            }
        }

        static public List<string> ProductNames
        {
            get
            {
                List<string> l = new List<string>(List.Count);
                lock (_tariffs)
                {
                    foreach (PWTariff tariff in _tariffs)
                    {
                        if (!l.Contains(tariff.ProductName)) l.Add(tariff.ProductName);
                    }
                }
                return l;
            }
        }

        public PWTariff()
        {

        }
        public PWTariff(int id)
            : base(id)
        {

        }
        public PWTariff(Hashtable row)
            : base(row)
        {

        }

        static public PWTariff ZeroTariff
        {
            get
            {
                // Rebuilt whenever the cached one has gained a positive Id or a non-zero Type; it
                // charges nothing, has no CO2 factor and, with FirstPeakHour -1, no peak hours.
                if (_zeroTariff == null || _zeroTariff.Id > 0 || _zeroTariff.Type != 0)
                {
                    _zeroTariff = new PWTariff(0);
                    _zeroTariff.Type = 0;
                    _zeroTariff.FirstPeakHour = _zeroTariff.LastPeakHour = -1;
                    _zeroTariff.Tariff = 0.0;
                    _zeroTariff.PeakTariff = 0.0;
                    _zeroTariff.CO2PerkWh = 0.0;
                }
                return _zeroTariff;
            }
        }

        /// <summary>
        /// Drops all three caches so the next List, TariffTypeIList or date lookup reads afresh;
        /// always returns true.
        /// </summary>
        public override bool ClearList()
        {
            _tariffs = null;
            lock (_tarifflist)
            {
                _tarifflist.Clear();
            }
            lock (_tarcache)
            {
                _tarcache.Clear();
            }
            return true;
        }

        static public PWTariff GetByDate(DateTime date)
        {
            return GetByDate(date,PWEnum.LogDataType.ElectricityUsage);
        }

        /// <summary>
        /// Finds the tariff of the given type with positive Status whose StartDate to EndDate
        /// includes date, caching hits by calendar day. The cache key is date.Date while the match
        /// uses the full date, so the result found for the first time asked on a day serves every
        /// other time that day. Misses are not cached and return Get(0).
        /// </summary>
        static public PWTariff _GetByDate(DateTime date, PWEnum.LogDataType dtype)
        {
            Dictionary<DateTime,PWTariff> _tariffsmap;
            PWTariff _tariff;
            lock (_tarcache)
            {
                if (!_tarcache.TryGetValue(dtype, out _tariffsmap))
                {
                    _tariffsmap = _tarcache[dtype] = new Dictionary<DateTime, PWTariff>(1000);
                }
                if (!_tariffsmap.TryGetValue(date.Date, out _tariff))
                {
                    // Locking List also loads _tariffs when it is still null, before the loop
                    // reads it.
                    lock (List)
                    {
                        foreach (PWTariff tar in _tariffs)
                        {
                            if (tar.Type == (int)dtype && tar.Status > 0
                                && tar.StartDate <= date && date <= tar.EndDate)
                            {
                                _tariff = _tariffsmap[date.Date] = tar;
                                break;
                            }
                        }
                    }
                }
                return _tariff == null ? PWTariff.Get(0) : _tariff;
            }
        }

        /// <summary>
        /// An Id of 0 is replaced by ZeroTariff, so callers get zero prices instead of the empty
        /// record.
        /// </summary>
        static public PWTariff GetByDate(DateTime date, PWEnum.LogDataType dtype)
        {
            PWTariff pwt = _GetByDate(date,dtype);
            if (pwt.Id != 0)
            {
                return pwt;
            }
            return PWTariff.ZeroTariff;
        }

        static public List<PWTariff> GetByPeriod(DateTime startdate, DateTime enddate, PWEnum.LogDataType dtype)
        {
            List<PWTariff> res = new List<PWTariff>(1);
            // Locks and loads List as _GetByDate does; results keep List order, newest StartDate
            // first.
            lock (List)
            {
                foreach (PWTariff tar in _tariffs)
                {
                    if (tar.Type == (int)dtype && tar.Status > 0)
                    {
                        // A tariff is included when it covers the start or the end of the period,
                        // or lies wholly within it. Example: a tariff from 3 to 5 March is returned
                        // for a period from 1 to 10 March.
                        if ((tar.StartDate <= startdate && startdate <= tar.EndDate)
                            || (tar.StartDate <= enddate && enddate <= tar.EndDate)
                            || (startdate <= tar.StartDate && tar.EndDate <= enddate))
                        {
                            res.Add(tar);
                        }
                    }
                }
            }
            return res;
        }

        public override int Store()
        {
            return base.Store();
        }

        public int Type
        {
            // A record with ID 0 or less reports ElectricityUsage instead of its stored value.
            get { return ID>0 ? (int)this["Type"] : (int)PWEnum.LogDataType.ElectricityUsage; }
            set { this["Type"] = value; }
        }

        public bool IsProducing
        {
            // Relies on the numeric order of LogDataType: every value from ForceProduction upward
            // counts as producing.
            get { return Type >= (int)PWEnum.LogDataType.ForceProduction; }
        }

        public string CompanyName
        {
            get { return this["CompanyName"].ToString(); }
            set { this["CompanyName"] = value; }
        }

        public string ProductName
        {
            get { return this["ProductName"].ToString(); }
            set { this["ProductName"] = value; }
        }

        public DateTime StartDate
        {
            get { return (DateTime)this["StartDate"]; }
            set { this["StartDate"] = value; }
        }

        public DateTime EndDate
        {
            get { return (DateTime)this["EndDate"]; }
            set { this["EndDate"] = value; }
        }

        public int FirstPeakHour
        {
            get { return (int)this["FirstPeakHour"]; }
            set { this["FirstPeakHour"] = value; }
        }

        public int LastPeakHour
        {
            get { return (int)this["LastPeakHour"]; }
            set { this["LastPeakHour"] = value; }
        }

        public double Tariff
        {
            get { return (double)this["Tariff"]; }
            set { this["Tariff"] = value; }
        }

        public double PeakTariff
        {
            get { return (double)this["PeakTariff"]; }
            set { this["PeakTariff"] = value; }
        }

        public double CO2PerkWh
        {
            get { return (double)this["CO2PerkWh"]; }
            set { this["CO2PerkWh"] = value; }
        }

        static DayOfWeek[] _dowenums = new DayOfWeek[] // 13, to count for shortened and EU offset
        {
            DayOfWeek.Sunday,    DayOfWeek.Monday,   DayOfWeek.Tuesday,  DayOfWeek.Wednesday, DayOfWeek.Thursday,
            DayOfWeek.Friday,    DayOfWeek.Saturday, DayOfWeek.Sunday,   DayOfWeek.Monday,    DayOfWeek.Tuesday,
            DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
        };

        /// <summary>
        /// Parallel to _dowenums entry for entry, Sunday at 0; the lookups in this class search
        /// only indices 0 to 6.
        /// </summary>
        static List<string> _downames = new List<string>(
            new string[] { "su","mo","tu","we","th","fr","sa","su","mo","tu","we","th","fr" });

        static public DayOfWeek[] DaysOfWeek
        {
            get { return _dowenums; }
        }

        static public IList<string> DayNamesOfWeek
        {
            get { return _downames; }
        }

        /// <summary>
        /// Returns Sunday = 0 through Saturday = 6 from the first seven entries; -1 only for a
        /// value outside DayOfWeek.
        /// </summary>
        static public int DayOfWeekIndex(DayOfWeek day)
        {
            for (int i = 0 ; i < 7 ; i++)
            {
                if (day == _dowenums[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public List<DayOfWeek> _peakdaysofweek;

        /// <summary>
        /// The getter parses the stored comma list once, lower-casing it and mapping each known
        /// two-letter name to its day while skipping anything else; "Mo,SA,x" gives Monday and
        /// Saturday. The setter writes the names back comma-separated and clears the cached list so
        /// the next read reparses.
        /// </summary>
        public IList<DayOfWeek> PeakDaysOfWeek
        {
            get
            {
                if (_peakdaysofweek == null)
                {
                    string [] lst = this["PeakDaysOfWeek"].ToString().ToLower().Split(',');
                    _peakdaysofweek = new List<DayOfWeek>(lst.Length);
                    int idx;
                    foreach (string d in lst)
                    {
                        for (idx = 0 ; idx < 7 ; idx++)
                        {
                            if (d == _downames[idx])
                            {
                                _peakdaysofweek.Add(_dowenums[idx]);
                                break;
                            }
                        }
                    }
                }
                return _peakdaysofweek;
            }
            set
            {
                StringBuilder days = new StringBuilder(value.Count*2);
                int idx;
                foreach (DayOfWeek day in value)
                {
                    for (idx = 0 ; idx < 7 ; idx++)
                    {
                        if (day == _dowenums[idx])
                        {
                            days.Append(',').Append(_downames[idx]);
                            break;
                        }
                    }
                }
                if (days.Length > 0) days.Remove(0, 1);
                this["PeakDaysOfWeek"] = days.ToString();
                _peakdaysofweek = null;
            }
        }

        /// <summary>
        /// The getter returns the stored names lower-cased without checking them; the setter keeps
        /// only exact matches with the lower-case names, so "Mo" is dropped, and clears the parsed
        /// day cache.
        /// </summary>
        public IList<string> PeakDayNamesOfWeek
        {
            get
            {
                return new List<string>(this["PeakDaysOfWeek"].ToString().ToLower().Split(','));
            }
            set
            {
                StringBuilder days = new StringBuilder(value.Count * 2);
                foreach (string day in value)
                {
                    if (_downames.Contains(day))
                    {
                        days.Append(',').Append(day);
                    }
                }
                if (days.Length > 0) days.Remove(0, 1);
                this["PeakDaysOfWeek"] = days.ToString();
                _peakdaysofweek = null;
            }
        }

        public bool IsPeakDate(DateTime date)
        {
            return this.PeakDaysOfWeek.Contains(date.DayOfWeek);
        }

        /// <summary>
        /// True when the hour lies in FirstPeakHour to LastPeakHour inclusive and the weekday is
        /// not in PeakDaysOfWeek; with 7 and 20, 20:45 qualifies because only the hour is compared.
        /// </summary>
        public bool IsPeakTime(DateTime time)
        {
            return time.Hour >= this.FirstPeakHour && time.Hour <= this.LastPeakHour && !this.IsPeakDate(time);
        }

        /// <summary>
        /// A negative FirstPeakHour, as ZeroTariff uses, means no peak tariff.
        /// </summary>
        public bool HasPeakTariff
        {
            get { return this.FirstPeakHour >= 0; }
        }
    }
}
