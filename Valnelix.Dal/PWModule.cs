/*
 * Holds one device record, with its type, addresses, timestamps, measurements and settings, on top
 * of the PWClassObject row store, and keeps static caches of the whole module set. Static lookups
 * (Get, GetByAddress, List and the per-type lists) fill a MAC index and cached lists, which
 * ClearList, Store and the Type setter invalidate. Instance properties read row columns or named
 * parameters, derive the type, network, appliance and room lazily, and drop those caches in
 * Refresh. Timestamp, relay and power setters pass values on to a parent combined meter, gateway,
 * network and appliance, and raise update handlers and events. Combined meters and ZE modules keep
 * their children as comma-separated lists in parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// Each instance wraps one row of the module table through the base indexer, addressed by
    /// column name. A row whose Id is 0 or below counts as absent, and most getters then return a
    /// neutral default instead of reading the row.
    /// </summary>
    public class PWModule : PWClassObject
    {
        /// <summary>
        /// Recomputed by GetOffLineTimeout, which Get and Store call. Until then it holds the
        /// static default as it was when the instance was created. Online and Alive compare
        /// LastSeenSeconds against it.
        /// </summary>
        public int OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds;

        /// <summary>
        /// Type codes as stored in the Type column. IsZigBee treats codes below 1000 as ZigBee
        /// devices, codes from 1000 up count as meters, and IsEnOcean takes 2000 to 2998.
        /// </summary>
        public const int TYPE_UNKNOWN   = -1;
        public const int TYPE_MC        = 0;
        public const int TYPE_NC        = 1;
        public const int TYPE_NR        = 2;
        public const int TYPE_SWITCH    = 3;
        public const int TYPE_SENSE     = 5;
        public const int TYPE_SCAN      = 6;
        /// <summary>
        /// Only RealType, and therefore IsZE, can show this code as it is stored. The Type getter
        /// reports it as TYPE_NR.
        /// </summary>
        public const int TYPE_STZE      = 9;
        public const int TYPE_LGZED     = 100;
        public const int TYPE_STRETCHMODULE = 500;
        public const int TYPE_EMETER    = 1001;
        public const int TYPE_WMETER    = 1002;
        public const int TYPE_GMETER    = 1003;
        public const int TYPE_SUBMETER  = 1004;
        public const int TYPE_PULSEMETER= 1005;
        /// <summary>
        /// The modbus codes reuse the meter codes. TYPE_MODBUSMETER equals TYPE_SUBMETER (1004),
        /// and the modbus e, w and g codes equal TYPE_EMETER, TYPE_WMETER and TYPE_GMETER, so a
        /// test against either name matches the same modules.
        /// </summary>
        public const int TYPE_MODBUSMETER   = 1004;
        public const int TYPE_MODBUSEMETER  = 1001;
        public const int TYPE_MODBUSWMETER  = 1002;
        public const int TYPE_MODBUSGMETER  = 1003;
        public const int TYPE_COMBIMETER    = 1009;
        public const int TYPE_ENOCEAN       = 2000;
        public const int TYPE_ENOCEAN_SWITCH    = 2001;
        public const int TYPE_ENOCEAN_CO2T      = 2002;
        public const int TYPE_ENOCEAN_CONTACT   = 2003;
        public const int TYPE_ENOCEAN_POSITION  = 2004;
        public const int TYPE_ENOCEAN_T         = 2005;
        public const int TYPE_ENOCEAN_LAST  = 2999;

        /// <summary>
        /// Offset added to a type code to mark a module read-only. IsReadOnly tests the raw stored
        /// value against it, and the Type getter strips it with a modulo.
        /// </summary>
        public const int TYPE_READONLY = 10000;

        public const string METERING_DATE = "meda";
        public const string METERING_VALUE = "meva";

        /// <summary>
        /// Filled in the static constructor together with _moduleTypes. GetModuleType looks a
        /// hardware code up here and returns the type found at the same index in the other list.
        /// </summary>
        private static List<string> _moduleHardwareTypes;

        private static List<int> _moduleTypes;

        /// <summary>
        /// Prototype instance with Id 0 created by Init. It serves as Root and runs table-wide
        /// queries such as the FetchIds calls behind List and ListAllIds, so Init must run before
        /// any of those are read.
        /// </summary>
        internal static PWModule _instance = null;

        /// <summary>
        /// Maps a numeric MAC to its module. Get and Store add ZigBee modules to it, and Store
        /// removes a module once it is deleted. It is a plain Dictionary, and this class takes no
        /// lock around it.
        /// </summary>
        internal static Dictionary<ulong, PWModule> _macToModule = new Dictionary<ulong, PWModule>();

        /// <summary>
        /// Cached result of List; null means not built yet. ClearList resets it together with the
        /// per-type caches below, which are all built from it.
        /// </summary>
        private static List<PWModule> _modules = null;
        private static List<PWModule> _unassignables = null;
        private static List<PWModule> _seds = null;
        private static List<PWModule> _scans = null;
        private static List<PWModule> _senses = null;
        private static List<PWModule> _sensors = null;

        /// <summary>
        /// Cached together with _networkId by _updateNetwork. A _networkId of -1 marks both as
        /// stale.
        /// </summary>
        internal PWNetwork _network = null;

        public PWFirmwareUpdate FirmwareUpdate;
        public int ProcessedEntriesCount;
        public double TotalUsage;

        /// <summary>
        /// Looks up every Id through Get, which also fills the MAC index and recomputes each
        /// module's offline timeout, and keeps the input order. Reading Name here can write the
        /// short MAC into the row of an unnamed module.
        /// </summary>
        public static List<PWModule> ToList(ICollection<int> ids)
        {
            List<PWModule> modules = new List<PWModule>(ids.Count);

            foreach (int id in ids)
            {
                PWModule mod = PWModule.Get(id);
                // Modules without a name, without an Id, or without a MAC are left out. Types of
                // 1000 and above are the exception: they may lack a MAC.
                if (!String.IsNullOrEmpty(mod.Name)
                    && ( (mod.Type >= 1000) || !String.IsNullOrEmpty(mod.MACAddress) )
                    && (mod.Id > 0))
                {
                    modules.Add(mod);
                }
            }
            return modules;
        }

        /// <summary>
        /// Loaded once from Root on the first read and kept in the static _typeList, so Init must
        /// already have created Root.
        /// </summary>
        public static Dictionary<string, PWType> TypeList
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

        /// <summary>
        /// Built anew on each read by the base-class helper from Root and TypeList.
        /// </summary>
        public static IList<PWItem> TypeIList
        {
            get
            {
                return PWClassObject.GetTypeIList(Root, TypeList);
            }
        }

        /// <summary>
        /// Returns one PWValnelix.ModuleTypes entry for each distinct non-negative Type among the
        /// given modules, sorted. The input is copied first, so the caller's list may change during
        /// the loop. For example, types 1, 2, 1 give the entries for "1" and "2".
        /// </summary>
        public static List<PWItem> GetTypeList(IList<PWModule> mods)
        {
            List<int> types = new List<int>();
            List<PWItem> result = new List<PWItem>();

            foreach (PWModule mod in new List<PWModule>(mods))
            {
                if ((mod.Type >= 0) && !types.Contains(mod.Type))
                {
                    types.Add(mod.Type);
                    result.Add((PWItem)PWValnelix.ModuleTypes[mod.Type.ToString()]);
                }
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Collects each distinct ImageName over List, in list order, while locking the shared list
        /// instance and iterating a copy. Reading ImageName computes and caches the name on each
        /// module.
        /// </summary>
        public static List<string> GetUsedImageNames()
        {
            List<string> result = new List<string>();
            IList<PWModule> list = List;

            lock (list)
            {
                foreach (PWModule mod in new List<PWModule>(List))
                {
                    string name = mod.ImageName;
                    if (!result.Contains(name))
                    {
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        public static PWClassObject Root
        {
            get
            {
                return _instance;
            }
        }

        internal ulong _macId = 0UL;

        public ulong MACId
        {
            get
            {
                if (_macId == 0UL)
                {
                    // 0 doubles as "not parsed yet", so a module whose MAC parses to 0 is parsed
                    // again on every read.
                    _macId = PWBin.HexStringToUInt64(MACAddress);
                }
                return _macId;
            }
        }

        /// <summary>
        /// Set once by Init from the class type. ClearAllStatus builds its UPDATE statement from
        /// it.
        /// </summary>
        static internal string _tablename = null;

        public override string TableName
        {
            get { 
                return _tablename;
            }
        }

        /// <summary>
        /// Only the first call does any work; later calls return at once because _instance is
        /// already set. Root, List, ListAllIds and TypeList all depend on the prototype it creates.
        /// </summary>
        public override void Init()
        {
            if (_instance != null)
            {
                return;
            }

            _tablename = PWDataObject.GetTableName(GetType());

            _instance = new PWModule(0); // need creation date from somewhere
        }

        /// <summary>
        /// Callers test the Id of the result rather than comparing it with null; Find turns a
        /// missing module into null. GetOffLineTimeout reads Type, which loads the cached _type, so
        /// modules fetched here already have RealType and IsCombi filled in.
        /// </summary>
        public static PWModule Get(int id)
        {
            PWModule m = (PWModule) PWModule.Get(typeof(PWModule), id);
            // Only ZigBee modules that are stored in the database are indexed by MAC, which lets
            // GetByAddress avoid a query.
            if ((m.Id > 0) && (m.IsZigBee))
            {
                _macToModule[m.MACId] = m;
            }
            // The offline timeout is refreshed on every fetch, because it depends on the type and
            // the log interval.
            m.GetOffLineTimeout();
            return m;
        }

        /// <summary>
        /// Thin typed wrapper. Unlike Get, it neither touches the MAC index nor recomputes the
        /// offline timeout.
        /// </summary>
        public static PWModule GetByUuid(string uuid, bool undelete)
        {
            return (PWModule)PWClassObject.GetByUuid(typeof(PWModule), uuid, undelete);
        }

        public static PWModule GetByUuid(string uuid)
        {
            return (PWModule)PWClassObject.GetByUuid(typeof(PWModule), uuid);
        }

        /// <summary>
        /// Typed wrapper over the base history lookup. This overload takes the state at one date;
        /// the next one takes a date range.
        /// </summary>
        public static PWModule GetFromHistory(int id, DateTime date)
        {
            return (PWModule)PWClassObject.GetFromHistory(typeof(PWModule), id, date);
        }

        public static PWModule GetFromHistory(int id, DateTime firstdate, DateTime lastdate)
        {
            return (PWModule)PWClassObject.GetFromHistory(typeof(PWModule), id, firstdate, lastdate);
        }

        /// <summary>
        /// Works like Get but maps a missing module (Id 0 or below) to null. It still goes through
        /// Get, so a module it finds is indexed by MAC if it is ZigBee.
        /// </summary>
        public static PWModule Find(int id)
        {
            PWClassObject obj = PWModule.Get(id);
            if (obj.Id <= 0)
            {
                return null;
            }

            return (PWModule)obj;
        }

        /// <summary>
        /// Checks the MAC index first and falls back to the database. This method itself does not
        /// add a database hit to the index; that happens later through Get or Store.
        /// </summary>
        public static PWModule GetByAddress(ulong macid)
        {
            PWModule mod;

            // A cached module that has since been deleted is skipped, and the database is queried
            // instead.
            if (_macToModule.TryGetValue(macid, out mod) && !mod.IsDeleted)
            {
                return mod;
            }

            // MACs are looked up as 16-digit upper-case hex, zero-padded.
            return (PWModule)PWModule.Get(typeof(PWModule), "MACAddress", macid.ToString("X16"));
        }

        /// <summary>
        /// A hex string longer than 16 digits overflows TryParse and is also matched literally.
        /// Strings that contain "EN", as the ZE child entries do, are not hex, because N is not a
        /// hex digit, so they always take the literal path.
        /// </summary>
        public static PWModule GetByAddress(string address)
        {
            ulong result;

            // A hex string is parsed and routed through the cached lookup. Any other string is
            // matched literally against the MACAddress column.
            if (UInt64.TryParse(address, System.Globalization.NumberStyles.HexNumber, null, out result))
            {
                return PWModule.GetByAddress(result);
            }

            return (PWModule)PWModule.Get(typeof(PWModule), "MACAddress", address);
        }

        /// <summary>
        /// -1 marks the network cache as stale. _updateNetwork sets it to the parent network's Id,
        /// or to 0 when there is none.
        /// </summary>
        internal int _networkId = -1;
        /// <summary>
        /// Cached ISO form of FirmwareVersion. FirmwareDate treats any value that is not exactly 10
        /// characters long as not yet computed, which includes the initial empty string.
        /// </summary>
        private string _fwdate = "";

        /// <summary>
        /// These in-memory timestamps are written together by the LastSeenDate, LastInfoDate and
        /// LastSessionInfoDate setters and moved back by ClearOnline. The age properties measure
        /// from them, not from the row columns.
        /// </summary>
        private DateTime _lastSeenDate    = Constant.VALNELIX_MINDATE;
        private DateTime _updateDate      = Constant.VALNELIX_MINDATE;
        private DateTime _lastInfoDate    = Constant.VALNELIX_MINDATE;
        private DateTime _lastSessionInfoDate= Constant.VALNELIX_MINDATE;
        private DateTime _lastAttemptDate = Constant.VALNELIX_MINDATE;

        /// <summary>
        /// -1 means the Type column has not been read yet. The Type getter fills it once, and the
        /// setter writes it together with the row.
        /// </summary>
        private int _type           = -1;
        /// <summary>
        /// Int32.MaxValue marks "no reading yet", and the Converted and Formatted properties test
        /// for it.
        /// </summary>
        private double _temperature = Int32.MaxValue;
        private double _humidity    = Int32.MaxValue;

        internal int _applianceId = -1;
        internal int _roomId = -1;

        /// <summary>
        /// The pattern is not anchored, so it matches three dash-separated groups of four digits
        /// anywhere in the text. HardwareType, ImageName and TypeName branch on it.
        /// </summary>
        Regex _amehwid = new Regex("\\d\\d\\d\\d-\\d\\d\\d\\d\\-\\d\\d\\d\\d", RegexOptions.Compiled);

        /// <summary>
        /// Plain fields behind ScheduleCRC and OnboardScheduleCRC. Both start at 1, and nothing in
        /// this class compares them.
        /// </summary>
        ushort _schedulecrc = 1;
        ushort _onboardschedulecrc = 1;
        /// <summary>
        /// Starts one minute in the past, so LogNeedsCleared is not held back after construction.
        /// DelayedLogNeedsCleared moves it one minute ahead.
        /// </summary>
        DateTime _logNeedsClearedDelay = DateTime.Now.AddMinutes(-1.0);

        DateTime _lastWakeUpDate = Constant.VALNELIX_MINDATE;

        DateTime _joinAllowedDate = Constant.VALNELIX_MINDATE;
        public List<UInt16> MissingLogAddresses = new List<UInt16>();

        /// <summary>
        /// DateTime.MinValue means not pending. The IsPending properties compare against
        /// VALNELIX_MINDATE, and the age properties count minutes since the stored moment.
        /// </summary>
        DateTime _pendingLeave = DateTime.MinValue;
        DateTime _pendingReset = DateTime.MinValue;

        DateTime _pendingDelete = DateTime.MinValue;

        public DateTime NextLogRequestDate = DateTime.MinValue;
        public DateTime LogRenewStartDate = DateTime.MinValue;

        public PWModule()
        {
        }

        /// <summary>
        /// For Id 0, as used for the Root prototype, a template row is filled in: empty strings for
        /// the text columns, -1 for Type and the log addresses, VALNELIX_MINDATE for the dates and
        /// integer 0 for the calibration numbers. A non-zero Id leaves the row as the base
        /// constructor set it.
        /// </summary>
        public PWModule(int id)
            : base(id)
        {
            if (Id == 0)
            {
                string m = "";

                this["MACAddress"]          = m;
                this["HWVersion"]           = m;
                this["ProtocolVersion"]     = m;

                this["Type"]                = -1;

                // FWVersion is a date column, which is why FirmwareVersion casts it to DateTime.
                this["FirstSeenDate"]   =
                    this["LastSeenDate"]    =
                    this["LastInfoDate"]    =
                    this["LogDate"]         =
                    this["FWVersion"]       = Constant.VALNELIX_MINDATE;

                this["Hz"]                  =
                    this["OffNoise"]        =
                    this["OffTotal"]        =
                    this["GainA"]           =
                    this["GainB"]           = 0;

                // -1 is the value for no log address. LastCompleteAddress also returns -1 for an
                // absent module.
                this["FirstSeenLogAddress"] =
                    this["LogAddress"] =
                    this["LastCompleteAddress"] = -1;
            }

            this.NotInNetWork = false;
        }

        public PWModule(Hashtable row)
            : base(row)
        {
            this.NotInNetWork = false;
        }

        /// <summary>
        /// The base result is passed through unchanged. A result of 0 or below skips the indexing.
        /// </summary>
        public override int Store(Hashtable row)
        {
            int rv = base.Store(row);
            // Newly stored ZigBee modules with a MAC are added to the MAC index, so GetByAddress
            // finds them without a query.
            if ((rv > 0) && (IsZigBee) && (MACId > 0UL))
            {
                _macToModule[MACId] = this;
            }
            return rv;
        } 

        /// <summary>
        /// For an unset name this getter has a side effect: it assigns the short MAC through the
        /// setter, which only changes the row value. Nothing here stores the row.
        /// </summary>
        override public string Name
        {
            get
            {
                if (ID <= 0)
                {
                    return "<0>";
                }

                string str = (string)this["Name"];
                if (str.Length == 0)
                { 
                    // An empty name is replaced with the short MAC, and the replacement is written
                    // back to the row.
                    this.Name = str = this.ShortMACAddress;
                }
                return str;
            }
            set
            {
                this["Name"] = value;
            }
        }

        /// <summary>
        /// Drops the lazily derived links (appliance, network, gateway, room, triggers, image and
        /// type names, act-like type) under the instance lock, so the next read of each one
        /// recomputes it. _updateGateway runs after the lock is released and before the base
        /// reload. The cached _type, _combinedModules and ZE child list are left as they are.
        /// </summary>
        public override bool  Refresh()
        {
            lock (this)
            {
                _applianceId = -1;
                _appliance = null;
                _networkId = -1;
                _network = null;
                _gatewayId = -1;
                _gateway = null;
                _roomId = -1;
                _room = null;

                _triggers = null;

                _imageName = null;
                _typeName = _typeNameTitle = null;
                _actLikeType = -1;

            }
            _updateGateway();
            return base.Refresh();
        }

        /// <summary>
        /// Writes the result into OffLineTimeoutSeconds as well as returning it. Get and Store call
        /// it, so a change of type or log interval takes effect on the next fetch or store.
        /// </summary>
        public int GetOffLineTimeout()
        {
            switch (Type)
            {
                case TYPE_SWITCH:
                case TYPE_SENSE:
                case TYPE_SCAN:
                    // Switch, Sense and Scan get twice the default timeout.
                    OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds * 2;
                    break;
                case TYPE_WMETER:
                case TYPE_GMETER:
                    // Water and gas meters are allowed one log interval plus two minutes before
                    // they count as offline. With a 60-minute interval that is 3720 seconds. When
                    // logging is disabled the interval is 0, so only the 120 seconds remain.
                    OffLineTimeoutSeconds = (LogInterval * 60) + 120;
                    break;
                default:
                    OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds;
                    break;
            }
            return OffLineTimeoutSeconds;
        }


        /// <summary>
        /// The capacity expression reads List, which builds _modules if needed, before the loop
        /// locks and walks _modules directly, so that order matters. The test uses the reported
        /// Type, so a stored TYPE_STZE shows up in a TYPE_NR query.
        /// </summary>
        public static List<PWModule> ListByType(int tp)
        {
            List<PWModule> result = new List<PWModule>(List.Count);

            lock (_modules)
            {
                foreach (PWModule mod in _modules)
                {
                    if (mod.Type == tp)
                    {
                        result.Add(mod);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// MCs, NCs and Switches scan the module list again on each read; unlike the lists further
        /// down, nothing is cached.
        /// </summary>
        public static List<PWModule> MCs
        {
            get
            {
                return ListByType(TYPE_MC);
            }
        }

        public static List<PWModule> NCs
        {
            get
            {
                return ListByType(TYPE_NC);
            }
        }

        public static List<PWModule> Switches
        {
            get
            {
                return ListByType(TYPE_SWITCH);
            }
        }

        /// <summary>
        /// Although this is an instance method, most of what it clears is static, so calling it on
        /// any module resets the shared lists for all modules, plus this module's own combined
        /// list. The MAC index and _typeList are kept.
        /// </summary>
        override public bool ClearList()
        {
            // Every cached type list is dropped so that it is rebuilt from the module list on next
            // access.
            _modules = null;
            _unassignables = null;
            _seds = null;
            _scans = null; _senses = null;
            _sensors = null;
            _combinedModules = null;

            return true;
        }

        /// <summary>
        /// The timeout is refreshed before the base store runs. ID is returned in place of the base
        /// result. The LastSeenDate setter calls this, so every accepted last-seen date writes the
        /// row.
        /// </summary>
        override public int Store()
        {
            GetOffLineTimeout();
            base.Store();
            // A deleted module is taken out of the MAC index; otherwise GetByAddress would keep
            // returning it.
            if (this.IsDeleted)
            {
                PWModule._macToModule.Remove(MACId);
            }

            return ID;
        }

        /// <summary>
        /// The same List instance is handed to every caller until ClearList. Readers such as
        /// GetUsedImageNames and RoomlessList lock that shared instance while they walk it.
        /// </summary>
        public static IList<PWModule> List
        {
            get
            {
                if (PWModule._modules == null)
                {
                    // Only modules that are not deleted (or were re-created after deletion) and
                    // have a non-negative status are loaded, ordered by name. The result is cached
                    // until ClearList.
                    return PWModule._modules = PWModule.ToList(PWModule._instance.FetchIds(
                        "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0",
                        "[Name]", 0));
                }
                return PWModule._modules;
            }
        }

        /// <summary>
        /// Resets every positive Status to 0 across the whole table in one statement. Negative
        /// statuses, which List leaves out, stay as they are. Only the database is changed.
        /// </summary>
        public static void ClearAllStatus()
        {
            ExecuteQuery(String.Format("UPDATE [{0}] SET [Status]=0 WHERE [Status]>0",_tablename));
        }

        /// <summary>
        /// Unlike List, this includes deleted modules and modules of any status. It only requires a
        /// positive Id, and it returns Ids, not objects.
        /// </summary>
        public static List<int> ListAllIds
        {
            get
            {
                return _instance.FetchIds("[Id]>0", "[Name]", 0);
            }
        }


        /// <summary>
        /// Builds List if needed, so the count covers only the modules that List keeps.
        /// </summary>
        static public int Count
        {
            get
            {
                return PWModule.List.Count;
            }
        }

        /// <summary>
        /// ParentModule is only set once a combined meter's CombinedModules has been read in this
        /// process, so a child whose parent was never loaded passes the parent test here. Reading
        /// Appliance can trigger the lazy appliance lookup, which may remove links to missing
        /// appliances.
        /// </summary>
        static public List<PWModule> AppliancelessList
        {
            get
            {
                List<PWModule> result;
                IList<PWModule> list = PWModule.List;
                lock (list)
                {
                    result = new List<PWModule>();

                    foreach (PWModule mod in PWModule.List)
                    {
                        // Types 1000 through 1010 count as meters for this list. A module inside a
                        // combined meter is excluded because it is linked through its parent.
                        if ((mod.Type == TYPE_NC) || (mod.Type == TYPE_NR) || ((mod.Type >= 1000) && (mod.Type <= 1010)))
                        {
                            if ((mod.Appliance == null) && (mod.ParentModule == null))
                            {
                                result.Add(mod);
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Reading Room resolves each module's room lazily on the first access.
        /// </summary>
        static public List<PWModule> RoomlessList
        {
            get
            {
                List<PWModule> result;
                IList<PWModule> list = PWModule.List;
                lock (list)
                {
                    result = new List<PWModule>();

                    foreach (PWModule mod in PWModule.List)
                    {
                        if (mod.IsRoomAssignable && (mod.Room == null))
                        {
                            result.Add(mod);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Unlike AppliancelessList, this considers only NC and NR modules, not meters, and walks
        /// the network's module list under that list's lock. The local variable shadows the static
        /// _unassignables cache, which is not touched.
        /// </summary>
        static public List<PWModule> AppliancelessListFromNetwork(PWNetwork netw)
        {
            List<PWModule> _unassignables = new List<PWModule>(netw.Modules.Count);

            lock (netw.Modules)
            {
                foreach (PWModule m in netw.Modules)
                {
                    switch (m.Type)
                    {
                        case PWModule.TYPE_NC:
                        case PWModule.TYPE_NR:
                            if ((m.Appliance == null) && (m.ParentModule == null))
                            {
                                _unassignables.Add(m);
                            }
                            break;
                    }
                }
                return _unassignables;
            }
        }

        /// <summary>
        /// Collects MC, Switch, Sense and Scan modules plus every EnOcean module. The capacity
        /// expression reads List first, which builds _modules before the loop locks it.
        /// </summary>
        static public IList<PWModule> Unassignables
        {
            get
            {
                if (_unassignables == null)
                {
                    // The cache field is assigned before it is filled. A concurrent reader can
                    // therefore see a list that is still incomplete.
                    _unassignables = new List<PWModule>(PWModule.List.Count);
                    lock (_unassignables)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule mod in _modules)
                            {
                                switch (mod.Type)
                                {
                                    case PWModule.TYPE_MC:
                                    case PWModule.TYPE_SWITCH:
                                    case PWModule.TYPE_SENSE:
                                    case PWModule.TYPE_SCAN:
                                        _unassignables.Add(mod);
                                        break;
                                    default:
                                        if (mod.IsEnOcean)
                                        {
                                            _unassignables.Add(mod);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                return _unassignables;
            }
        }

        #region SED
        /// <summary>
        /// Built the same way as Unassignables. It holds the modules whose Type is one of the four
        /// listed codes.
        /// </summary>
        static public IList<PWModule> SEDs
        {
            get
            {
                if (_seds == null)
                {
                    _seds = new List<PWModule>(PWModule.List.Count);
                    lock (_seds)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule mod in _modules)
                            {
                                switch (mod.Type)
                                {
                                    case PWModule.TYPE_SWITCH:
                                    case PWModule.TYPE_SENSE:
                                    case PWModule.TYPE_SCAN:
                                    case PWModule.TYPE_LGZED:
                                        _seds.Add(mod);
                                        break;
                                }
                            }
                        }
                    }
                }
                return _seds;
            }
        }

        /// <summary>
        /// Built like SEDs, but holds only TYPE_SCAN modules; Senses below does the same for
        /// TYPE_SENSE.
        /// </summary>
        static public IList<PWModule> Scans
        {
            get
            {
                if (_scans == null)
                {
                    _scans = new List<PWModule>(PWModule.List.Count);
                    lock (_scans)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule mod in _modules)
                            {
                                switch (mod.Type)
                                {
                                    case PWModule.TYPE_SCAN:
                                        _scans.Add(mod);
                                        break;
                                }
                            }
                        }
                    }
                }
                return _scans;
            }
        }

        static public IList<PWModule> Senses
        {
            get
            {
                if (_senses == null)
                {
                    _senses = new List<PWModule>(PWModule.List.Count);
                    lock (_senses)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule mod in _modules)
                            {
                                switch (mod.Type)
                                {
                                    case PWModule.TYPE_SENSE:
                                        _senses.Add(mod);
                                        break;
                                }
                            }
                        }
                    }
                }
                return _senses;
            }
        }

        /// <summary>
        /// Despite the general name, only TYPE_ENOCEAN_CO2T modules are collected.
        /// </summary>
        static public IList<PWModule> Sensors
        {
            get
            {
                if (_sensors == null)
                {
                    _sensors = new List<PWModule>(PWModule.List.Count);
                    lock (_sensors)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule mod in _modules)
                            {
                                switch (mod.Type)
                                {
                                    case PWModule.TYPE_ENOCEAN_CO2T:
                                        _sensors.Add(mod);
                                        break;
                                }
                            }
                        }
                    }
                }
                return _sensors;
            }
        }

        #endregion

        /// <summary>
        /// Walks PWClassObject's per-type object cache, so it can include loaded modules that List
        /// leaves out. Reading NetworkId may resolve each module's network lazily. A stored
        /// TYPE_STZE reports as NR and therefore passes the type test.
        /// </summary>
        static public List<PWModule> NetworklessList
        {
            get
            {
                List<PWModule> result = new List<PWModule>();
                var mods = PWClassObject._objectCacheLists[typeof(PWModule)];

                lock (mods)
                {
                    foreach (KeyValuePair<int, PWClassObject> kvmod in mods)
                    {
                        PWModule mod = kvmod.Value as PWModule;

                        // Types 2 up to 999 with no network are listed here, so NC and MC are
                        // excluded. This reads the object cache, not the filtered module list.
                        if ((mod != null) && (mod.NetworkId == 0) && (mod.Type > TYPE_NC) && (mod.Type < 1000)) // NR is ok.
                        {
                            result.Add(mod);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Triggers are deleted first, and the pending and leaving flags are cleared; their setters
        /// raise the update handler. Reading CombinedModules loads a combined meter's children if
        /// they are not loaded yet. Detaching from the parent rewrites and stores the parent's
        /// child list.
        /// </summary>
        override public void Delete(bool deleteChilds)
        {
            DeleteChilds(typeof(PWTrigger));
            IsPendingLeave = IsPendingDelete = IsLeaving = LogNeedsCleared = false;

            // Children are released from the combination, and this module is detached from its
            // parent, before the row is deleted, so no in-memory link points at a deleted module.
            foreach (PWModule mod in this.CombinedModules)
            {
                mod.ParentModule = null;
            }
            if (ParentModule != null)
                ParentModule.RemoveCombinedModule(this);

            base.Delete(deleteChilds);

        }

        /// <summary>
        /// Type is below 0 both for TYPE_UNKNOWN and for an absent row, because Type returns
        /// TYPE_UNKNOWN for Id 0 or below.
        /// </summary>
        override public void Delete()
        {
            // A module of unknown type is removed outright instead of being soft-deleted.
            if (Type < 0)
            {
                this.HardDelete(false);
                return;
            }
            Delete(false);
        }

        /// <summary>
        /// Does the same unlinking as Delete(bool), but leaves the pending flags as they are and
        /// calls the base HardDelete.
        /// </summary>
        override public void HardDelete(bool deleteChilds)
        {
            DeleteChilds(typeof(PWTrigger));

            foreach (PWModule mod in this.CombinedModules)
            {
                mod.ParentModule = null;
            }

            if (ParentModule != null)
                ParentModule.RemoveCombinedModule(this);

            base.HardDelete(deleteChilds);
        }

        /// <summary>
        /// The setter trims the value. ZEParentModule rewrites the MAC through this setter, which
        /// also renames the module.
        /// </summary>
        public string MACAddress
        {
            get
            {
                return this["MACAddress"].ToString();
            }
            set
            {
                this["MACAddress"] = value.Trim();
                // Setting the MAC always overwrites the name with the short MAC, discarding any
                // name given earlier.
                this.Name = ShortMACAddress;
            }
        }
        /// <summary>
        /// Recomputed from MACAddress on every read. Name falls back to it when the stored name is
        /// empty.
        /// </summary>
        public string ShortMACAddress
        {
            get
            {
                return PWFormat.ToShortMac(MACAddress);
            }
        }

        /// <summary>
        /// Always leaves _networkId at 0 or above, so NetworkId and Network do not call this again
        /// until Refresh, AddCombinedModule, RemoveCombinedModule or a ZE child change sets it back
        /// to -1. For a combined meter, the child's own network is resolved lazily through the
        /// child's properties.
        /// </summary>
        internal void _updateNetwork()
        {

            // A combined meter takes the network of its first child module. With no children it
            // has network 0.
            if (IsCombi)
            {
                foreach (PWModule m in CombinedModules)
                {
                    _networkId = m.NetworkId;
                    _network = m.Network;
                    return;
                }
                _networkId = 0;
                _network = null;
                return;
            }
            _networkId = GetParentId(typeof(PWNetwork));
            _network = PWNetwork.Find(_networkId);
        }

        /// <summary>
        /// 0 means no network, and NetworklessList selects on that value.
        /// </summary>
        public int NetworkId
        {
            get
            {
                if (_networkId < 0)
                {
                    _updateNetwork();
                }
                return _networkId;
            }
        }
        /// <summary>
        /// Null when the module has no network. Ignore and several setters test for that.
        /// </summary>
        public PWNetwork Network
        {
            get
            {
                if (_networkId < 0)
                {
                    _updateNetwork();
                }
                return _network;
            }
        }

        /// <summary>
        /// Uses the reported Type, so a module stored as 10002 reports 2 after the modulo and still
        /// counts as ZigBee. An absent module reports -1 and does not.
        /// </summary>
        public bool IsZigBee
        {
            get
            {
                return ((this.Type >= 0) && (this.Type < 1000));
            }
        }

        /// <summary>
        /// Covers codes 0 to 99, so every named ZigBee type except TYPE_LGZED (100).
        /// </summary>
        public bool IsValnelixZigBee
        {
            get
            {
                return ((this.Type >= 0) && (this.Type < TYPE_LGZED));
            }
        }

        public bool IsEnOcean
        {
            get
            {
                // The range runs from 2000 up to 2998; the last value, 2999, is itself excluded.
                return ((this.Type >= 0) && (this.Type >= TYPE_ENOCEAN) && (this.Type < TYPE_ENOCEAN_LAST));
            }
        }

        /// <summary>
        /// Uses RealType because the Type getter reports TYPE_STZE as TYPE_NR and cannot tell the
        /// two apart.
        /// </summary>
        public bool IsZE
        {
            get
            {
                return RealType == TYPE_STZE;
            }
        }
        /// <summary>
        /// TYPE_MODBUSMETER and TYPE_SUBMETER share code 1004, so that pair is a single test. Meter
        /// codes 1001 to 1003 are not included.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                return ((Type == TYPE_NC) || (Type == TYPE_NR) || (Type == TYPE_SENSE) || (Type == TYPE_SCAN)
                || (Type == TYPE_MODBUSMETER) || (Type == TYPE_SUBMETER) || (Type == TYPE_COMBIMETER) || (Type == TYPE_PULSEMETER));
            }
        }

        /// <summary>
        /// The modbus codes are tested on ActLikeType. A code-1004 module configured as an energy
        /// meter or a submeter therefore qualifies, and so does a plain TYPE_EMETER, whose
        /// ActLikeType is its own 1001, while gas or water settings do not.
        /// </summary>
        public bool HasPowerMeter
        {
            get
            {
                return ((Type == TYPE_NC) || (Type == TYPE_NR) || (ActLikeType == TYPE_MODBUSEMETER)
                        || (ActLikeType == TYPE_MODBUSMETER) || (ActLikeType == TYPE_MODBUSMETER) || (Type == TYPE_COMBIMETER) || (Type == TYPE_PULSEMETER));
            }
        }

        /// <summary>
        /// Also true for plain water and gas meters, because ActLikeType equals Type for every
        /// module that is not of code 1004.
        /// </summary>
        public bool HasVolumeMeter
        {
            get
            {
                return ((ActLikeType == TYPE_MODBUSGMETER) || (ActLikeType == TYPE_MODBUSWMETER));
            }
        }

        /// <summary>
        /// The test is Type above 1000, so EnOcean codes from 2000 up count too, while 1000 itself
        /// does not.
        /// </summary>
        public bool HasMeter
        {
            get
            {
                return ((Type == TYPE_NC) || (Type == TYPE_NR) || (Type > 1000));
            }
        }

        /// <summary>
        /// Single modules are judged by ActLikeType and HardwareType. A combined meter depends on
        /// its children, and reading CombinedModules loads them.
        /// </summary>
        public bool HasRelay
        {
            get
            {
                if (!IsCombi)
                {
                    switch (ActLikeType)
                    {
                        case TYPE_MC: return false;
                        case TYPE_NC: return true;
                        // An NR with hardware type "1200-48" has no relay.
                        case TYPE_NR: return (HardwareType != "1200-48");
                        default: return false;
                    }
                }
                // A combined meter has a relay when any of its children does.
                foreach (PWModule mod in CombinedModules)
                {
                        if (mod.HasRelay)
                        {
                            return true;
                        }
                }
                return false;
            }
        }

        /// <summary>
        /// Has the same shape as HasRelay, but tests Type and has no hardware exception.
        /// AddAppliance clears an appliance's schedule when this is false.
        /// </summary>
        public bool HasClock
        {
            get
            {
                if (!IsCombi)
                {
                    return ((Type == TYPE_NC) || (Type == TYPE_NR));
                }
                foreach (PWModule mod in CombinedModules)
                {
                        if (mod.HasClock)
                        {
                            return true;
                        }
                }
                return false;
            }
        }

        // used by scan
        public bool HasRTClock
        {
            get
            {
                return (Type == TYPE_NC);
            }
        }

        /// <summary>
        /// Takes the range 3 to 6 on Type plus the listed codes. The EnOcean CO2 and temperature
        /// sensors are left out.
        /// </summary>
        public bool SendsGroupBroadcast
        {
            get
            {
                return ((Type >= TYPE_SWITCH) && (Type <= TYPE_SCAN)) 
                    || (Type == TYPE_LGZED) || (Type == TYPE_ENOCEAN_SWITCH) || (Type == TYPE_ENOCEAN_CONTACT) || (Type == TYPE_ENOCEAN_POSITION);
            }
        }

        /// <summary>
        /// Range test from 3 to 6 plus TYPE_LGZED. Alive, Expired and SwitchStatus branch on it.
        /// </summary>
        public bool IsSED
        {
            get
            {
                return ((Type >= TYPE_SWITCH) && (Type <= TYPE_SCAN)) || (Type == TYPE_LGZED);
            }
        }

        public bool IsZed
        {
            get
            {
                return Type == TYPE_LGZED;
            }
        }

        public bool IsSwitch
        {
            get
            {
                return Type == TYPE_SWITCH;
            }
        }

        public bool IsSedSensor
        {
            get
            {
                return (Type == TYPE_SENSE) || (Type == TYPE_SCAN);
            }
        }

        public bool IsSense
        {
            get
            {
                return (Type == TYPE_SENSE);
            }
        }

        public bool IsScan
        {
            get
            {
                return (Type == TYPE_SCAN);
            }
        }

        /// <summary>
        /// The calibration getters cast the column to double. An absent module reads 0 without
        /// touching its row, which for Id 0 holds integer zeros from the constructor.
        /// </summary>
        public double OffsetNoise
        {
            get
            {
                return (ID <= 0) ? 0 : (double)this["OffNoise"];
            }
            set
            {
                this["OffNoise"] = value;
            }
        }

        public double OffsetTotal
        {
            get
            {
                return (ID <= 0) ? 0 : (double)this["OffTotal"];
            }
            set
            {
                this["OffTotal"] = value;
            }
        }

        public double GainA
        {
            get
            {
                return (ID <= 0) ? 0 : (double)this["GainA"];
            }
            set
            {
                this["GainA"] = value;
            }
        }

        public double GainB
        {
            get
            {
                return (ID <= 0) ? 0 : (double)this["GainB"];
            }
            set
            {
                this["GainB"] = value;
            }
        }

        /// <summary>
        /// Stored as Int32 and reinterpreted through casts, which C# leaves unchecked by default.
        /// For example, 4294967295 is stored as -1 and read back as 4294967295. A row without the
        /// column reads 0.
        /// </summary>
        public UInt32 AbsHour
        {
            get
            {
                return (ID <= 0 || !Row.ContainsKey("AbsHour")) ? 0 : (UInt32)(Int32)this["AbsHour"];
            }
            set
            {
                this["AbsHour"] = (Int32)value;
            }
        }

        /// <summary>
        /// NULLDATE, not VALNELIX_MINDATE, is what an absent module reads here.
        /// </summary>
        public DateTime LogDate
        {
            get
            {
                return (ID <= 0) ? Constant.NULLDATE : (DateTime)this["LogDate"];
            }
            set
            {
                this["LogDate"] = value;
            }
        }

        /// <summary>
        /// An absent module reads 0 here, while the template row written by the constructor holds
        /// -1.
        /// </summary>
        public int LogAddress
        {
            get
            {
                return (ID <= 0) ? 0 : (int)this["LogAddress"];
            }
            set
            {
                this["LogAddress"] = value;
            }
        }

        public int FirstSeenLogAddress
        {
            get
            {
                return (ID <= 0) ? 0 : (int)this["FirstSeenLogAddress"];
            }
            set
            {
                this["FirstSeenLogAddress"] = value;
            }
        }

        public int Hz
        {
            get
            {
                return (ID <= 0) ? 0 : (int)this["Hz"];
            }
            set
            {
                this["Hz"] = value;
            }
        }

        /// <summary>
        /// HardwareType caches what it derives from this value, and nothing in this class resets
        /// that cache.
        /// </summary>
        public string HardwareVersion
        {
            get
            {
                return (ID <= 0) ? "" : this["HWVersion"].ToString();
            }
            set
            {
                this["HWVersion"] = value;
            }
        }
        /// <summary>
        /// Last relay state set from outside; it starts open.
        /// </summary>
        bool _relayClosed = false;
        /// <summary>
        /// Each set raises the update handler and then recomputes the parent combined meter's
        /// state, which recurses once into the parent's setter. Only an appliance already cached in
        /// _appliance has its PoweredOn updated; this setter does not start the appliance lookup.
        /// </summary>
        public bool RelayClosed
        {
            get
            {
                // the next test is very specific, but justifiable: power modules are seen as being active
                // if the modules relay state is unknown.
                if (!HasRelay)
                {
                    // A module without a relay always reports closed. Its appliance is therefore
                    // treated as powered on.
                    return true;
                }
                return _relayClosed;
            }
            set
            {
                _relayClosed = value;
                CallUpdateHandler(true);
                if (ParentModule != null)
                {
                    bool b = true;
                    // The parent's relay counts as closed only when every combined child is
                    // closed. The flag is read from _relayClosed directly rather than from
                    // RelayClosed, so a child without a relay is counted by its stored flag, not
                    // as always closed.
                    foreach (PWModule m in ParentModule.CombinedModules)
                    {
                        b &= m._relayClosed;
                    }
                    ParentModule.RelayClosed = b;
                }
                if (_appliance != null)
                {
                    _appliance.PoweredOn = value;
                }
            }
        }

        /// <summary>
        /// Setting the version also refreshes the cached ISO string that FirmwareDate returns.
        /// </summary>
        public DateTime FirmwareVersion
        {
            get
            {
                return (ID <= 0) ? Constant.VALNELIX_MINDATE : (DateTime)this["FWVersion"];
            }
            set
            {
                this["FWVersion"] = value;
                 _fwdate = PWFormat.ISODateString(value);
            }
        }

        /// <summary>
        /// Recomputes and caches the string whenever the cached text is not exactly 10 characters,
        /// as on the first read, when it is still empty.
        /// </summary>
        public string FirmwareDate
        {
            get
            {
                if (_fwdate.Length == 10)
                {
                    return _fwdate;
                }
                _fwdate = PWFormat.ISODateString(FirmwareVersion);
                return _fwdate;
            }
        }

        /// <summary>
        /// The column text is cached in _protocolVersion after the first read. An absent module
        /// reports "0.0" without caching it.
        /// </summary>
        public string ProtocolVersion
        {
            get
            {
                if (ID <= 0)
                {
                    return "0.0";
                }
                if (_protocolVersion != null)
                { 
                    return _protocolVersion;
                }
                return _protocolVersion = this["ProtocolVersion"].ToString();
            }
            set
            {
                this["ProtocolVersion"] = _protocolVersion = value;
                // Resetting the cached number forces it to be recomputed from the new string.
                _protocolVersionNumber = 0;
            }
        }
        string _protocolVersion;

        int _protocolVersionNumber = 0;

        public int ProtocolVersionNumber
        {
            get
            {
                if (_protocolVersionNumber <= 0)
                {
                    int major = 0, minor = 0;
                    string[] versions = this.ProtocolVersion.Split('.');

                    // The version is encoded as major*100+minor, so "2.15" gives 215. A value with
                    // no dot gives major*100. When parsing fails the cached value stays 0 and the
                    // string is parsed again on the next read.
                    if (Int32.TryParse(versions[0], out major))
                    {
                        // Any third part, as in "2.15.3", is ignored. The minor part is not
                        // scaled, so "2.5" gives 205, not 250.
                        if (versions.Length == 1 || Int32.TryParse(versions[1], out minor))
                        {
                            _protocolVersionNumber = (major * 100) + minor;
                        }
                    }
                }
                return _protocolVersionNumber;
            }
        }

        /// <summary>
        /// Integer division of the encoded number, so 215 gives 2.
        /// </summary>
        public int ProtocolMajorVersionNumber
        {
            get
            {
                return this.ProtocolVersionNumber / 100;
            }
        }

        public string TraceFile
        {
            get;
            set;
        }
        public string SEDTraceFile
        {
            get;
            set;
        }
        public string ErrorTraceFile
        {
            get;
            set;
        }   
        public DateTime? LastSwitchCommand
        {
            get;
            set;
        }

        /// <summary>
        /// 1000 is reported when no command has been recorded. Otherwise the age is the elapsed
        /// time truncated to whole seconds.
        /// </summary>
        public int LastSwitchCommandAge
        {
            get
            {
                if (!LastSwitchCommand.HasValue)
                {
                    return 1000;
                }
                return (int)DateTime.Now.Subtract((DateTime)LastSwitchCommand).TotalSeconds;
            }
        }

        public int FailedCount
        {
            get;
            set;
        }
        /// <summary>
        /// Datetime when the module was first seen
        /// </summary>
        public DateTime FirstSeenDate
        {
            get
            {
                return (ID <= 0) ? Constant.VALNELIX_MINDATE : (DateTime)this["FirstSeenDate"];
            }
            set
            {
                this["FirstSeenDate"] = value;
                // Raises the update handler with false, unlike the last-seen setters, which pass
                // true.
                this.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// Datetime when the module was last seen
        /// </summary>
        public DateTime LastSeenDate
        {
            get
            {
                // The in-memory value takes precedence once it has been set in this process;
                // before that, the stored column is returned. LastSeenSeconds does not share this
                // fallback.
                if (_lastSeenDate > Constant.VALNELIX_MINDATE)
                {
                    return _lastSeenDate;
                }
                return (DateTime)this["LastSeenDate"];
            }
            set
            {
                // The last-seen date only ever moves forward; an older value is silently ignored.
                // Each accepted value is written to the database and then passed on to the parent,
                // the gateway, the network's SLP when this is an MC, and the appliance.
                if (value < _lastSeenDate)
                {
                    return;
                }
                this["LastSeenDate"] = _lastSeenDate = _updateDate = value;
                // Every accepted timestamp stores the whole module, which also reruns
                // GetOffLineTimeout.
                Store();
                // Each receiver is updated only when its own date is older, so a value it already
                // has is not passed on again.
                if ((this.ParentModule != null) && (this.ParentModule.LastSeenDate < value))
                {
                    this.ParentModule.LastSeenDate = value;
                }
                if ((this._gateway != null) && (this._gateway.LastSeenDate < value))
                {
                    this._gateway.LastSeenDate = value;
                }
                if ((Type == TYPE_MC) && (this.Network != null) && (this.Network.SLP != null)
                    && (this.Network.SLP.LastSeenDate < value))
                {
                    this.Network.SLP.LastSeenDate = value;
                }
                CallUpdateHandler(true);
                if ((this._appliance != null) && (this._appliance.LastSeenDate < value))
                {
                    this._appliance.LastSeenDate = value;
                }
            }
        }

        public int LastSeenSeconds
        {
            get
            {
                if (ID <= 0)
                {
                    return Int32.MaxValue;
                }
                // The age is measured from the in-memory _lastSeenDate, not from the stored
                // column. Until a value is set in this process, the age is counted from
                // VALNELIX_MINDATE, so the module reads as offline.
                return (int)DateTime.Now.Subtract(_lastSeenDate).TotalSeconds;
            }
        }

        /// <summary>
        /// Reading Online at the start can itself raise "onln" if the state changed since the last
        /// read. With OffLineTimeoutSeconds of 300, the timestamps move to 600 seconds ago, so
        /// LastSeenSeconds reads about 600 and Online turns false. The update handler runs in
        /// either case.
        /// </summary>
        public void ClearOnline()
        {
            // This makes the Gui go offline promptly on refused/timedout session
            if (Online)
            {
                // All timestamps are moved back to twice the timeout, so the next read of Online
                // goes false at once. A later fresh contact still makes it true again.
                _lastInfoDate = _lastSessionInfoDate = _lastSeenDate = _updateDate = DateTime.Now.AddSeconds(-OffLineTimeoutSeconds * 2); // So a second time it will be online again, but not now.
            }

            CallUpdateHandler(true);
        }

        // actual time since last seen... also while SED
        public int RealyLastSeenSeconds
        {
            get
            {
                if (ID <= 0)
                {
                    return -1;
                }
                // Measured from the stored LastInfoDate column rather than the in-memory fields.
                // An absent module reads -1.
                return (int)DateTime.Now.Subtract(LastInfoDate).TotalSeconds;
            }
        }

        // current time since last updated (previous session time or timeout)
        public DateTime LastInfoDate
        {
            get
            {
                return (ID <= 0) ? Constant.VALNELIX_MINDATE : (DateTime)this["LastInfoDate"];
            }
            set
            {
                // This setter also writes LastSeenDate in the row. It then passes the value to the
                // parent and appliance without the older-date check used in LastSeenDate.
                if (value < _lastInfoDate)
                {
                    return;
                }
                // Unlike the LastSeenDate setter, this one does not call Store, so the two row
                // values wait for the next Store.
                this["LastSeenDate"] = this["LastInfoDate"] = _lastInfoDate = _lastSessionInfoDate = _lastSeenDate = _updateDate = value;
                CallUpdateHandler(true);
                if (this.ParentModule != null)
                {
                    this.ParentModule.LastSeenDate = value;
                }
                if (this._appliance != null)
                {
                    this._appliance.LastSeenDate = value;
                }
            }
        }

        /// <summary>
        /// Measured from the in-memory _lastInfoDate. Expired uses it for modules that are neither
        /// SED nor EnOcean.
        /// </summary>
        public int LastInfoSeconds
        {
            get
            {
                if (ID <= 0)
                {
                    return Int32.MaxValue;
                }
                return (int)DateTime.Now.Subtract(_lastInfoDate).TotalSeconds;
            }
        }

        /// <summary>
        /// This setter moves all four in-memory dates without the forward-only check and without
        /// touching the row, so it can also move them backwards.
        /// </summary>
        public DateTime LastSessionInfoDate
        {
            get
            {
                return _lastSessionInfoDate;
            }
            set
            {
                _lastSessionInfoDate = _lastInfoDate = _lastSeenDate = _updateDate = value;
                CallUpdateHandler(true);
            }
        }

        /// <summary>
        /// Only the update date moves here, and LastUpdateSeconds measures from it.
        /// </summary>
        public DateTime LastSessionUpdateDate
        {
            get
            {
                return _updateDate;
            }
            set
            {
                _updateDate = value;
                CallUpdateHandler(true);
            }
        }

        public int LastUpdateSeconds
        {
            get
            {
                if (ID <= 0)
                {
                    return -1;
                }
                return (int)DateTime.Now.Subtract(_updateDate).TotalSeconds;
            }
        }

        public DateTime LastAttemptDate
        {
            get
            {
                return _lastAttemptDate;
            }
            set
            {
                _lastAttemptDate = value;
                CallUpdateHandler(true);
            }
        }

        public int LastAttemptSeconds
        {
            get
            {
                if (ID <= 0)
                {
                    return -1;
                }
                return (int)DateTime.Now.Subtract(_lastAttemptDate).TotalSeconds;
            }
        }


        public override bool IsReadOnly
        {
            get
            {
                // Types above 10000 are read-only, and so is any module behind a gateway whose
                // type is not "modbus".
                return (_type > TYPE_READONLY) || base.IsReadOnly || (Gateway != null && Gateway.Type != "modbus");
            }
        }

        /// <summary>
        /// Returns the cached field as it is, without loading it. The field is filled by the first
        /// read of Type, which Get triggers, and is -1 before that.
        /// </summary>
        public int RealType
        {
            get
            {
                return _type;
            }
        }
        public int Type
        {
            get
            {
                // An absent module reports TYPE_UNKNOWN without touching the row.
                if (ID <= 0)
                {
                    return TYPE_UNKNOWN;
                }
                if (_type < 0)
                {
                    _type = (int)this["Type"];
                }
                // The stored type is read once and cached in _type. A stored TYPE_STZE reports as
                // TYPE_NR, so it is counted and handled as an NR everywhere that tests Type. The
                // modulo strips the TYPE_READONLY offset, so a stored 10002 reports as 2. RealType
                // still returns the raw stored value.
                return ((_type == TYPE_STZE) ? TYPE_NR : _type) % TYPE_READONLY;
            }
            set
            {
                // A module whose type is already known and below 1000 may not change type. The
                // check runs before the new value is written, so an illegal change leaves the old
                // type in place.
                if ((value >= 0) && (this.RealType >= 0)
                    && (this.Type < 1000) && (this.RealType != value))
                {
                    throw new PWException(String.Format("Module: Unallowed type change: {0}->{1}", this.RealType, value));
                }

                // The cached type lists are only rebuilt when the type really changes and the old
                // or new value lies below 1000. A change between two meter types at 1000 or above
                // leaves the lists as they are.
                bool clearlist = ((_type != value) && ((_type < 1000) || (value < 1000)));

                // For example, changing -1 to 2 clears the lists, changing 1001 to 1004 does not,
                // and setting the same value again never does.
                this["Type"] = _type = value;
                if (clearlist)
                {    
                    this.ClearList();
                }

                // These caches are all derived from the type, so they are cleared here and rebuilt
                // lazily on the next read.
                _imageName = null;
                _typeName = null;
                _typeNameTitle = null;
                _actLikeType = -1;

                CallUpdateHandler(!clearlist);
            }
        }

        double _powerUsage = 0.0;
        public double PowerUsage
        {
            get
            {
                return _powerUsage;
            }
            set
            {
                // The old power value is rounded before the new value is stored, so events fire
                // only when the rounded whole-watt value changes. Going from 0.4 to 0.6, for
                // example, moves 0 to 1 and fires "pwru".
                int powerint = (int)Math.Round(_powerUsage);

                // When IgnoreMeasuringSign is set, the sign of the incoming value is dropped before
                // the two branches below use it.
                if (this.IgnoreMeasuringSign)
                {
                    value = Math.Abs(value);
                }
                if (LogsBidirectional)
                {
                    // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    _powerUsage = Math.Round(value);
                }
                else
                {
                    // A one-way meter stores a producer's power as negative and a consumer's as
                    // positive, whatever sign the device reports.
                    _powerUsage = Math.Round(IsProducer ? -Math.Abs(value) : Math.Abs(value));
                }
                CallUpdateHandler(true);
                if (powerint != (int)Math.Round(_powerUsage))
                {
                    if ((int)Math.Round(_powerUsage) == 0)
                    {
                        DoEvent("pwr0");
                    }
                    else
                    {
                        DoEvent("pwru",_powerUsage);
                    }

                }
                // Only an appliance already cached in _appliance receives the new usage.
                if (this._appliance != null)
                {
                    _appliance.CurrentUsage = _powerUsage;
                }
                // A child of a combined meter pushes the sum of all its siblings up to the parent.
                // The parent's own setter then raises the parent's events.
                if (this.ParentModule != null)
                {

                    double v=0;
                    foreach (PWModule m in ParentModule.CombinedModules)
                    {
                        v+=m.PowerUsage;
                    }
                    // The sum reads each sibling's rounded value as it stands now, including this
                    // module's new one.
                    ParentModule.PowerUsage = v;
                }
            }
        }

        public double Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                _temperature = value;
                CallUpdateHandler(true);
            }
        }

        public double ConvertedTemperature
        {
            get
            {
                if (_temperature != Int32.MaxValue)
                {
                    if (!PWDBObject.GetFlag("UseFahrenheit"))
                    {
                        return _temperature;
                    }
                    // The Fahrenheit value is rounded to whole degrees after scaling: 21.5 becomes
                    // round(38.7)+32 = 71. Int32.MaxValue marks an unknown reading.
                    return Math.Round(_temperature * 1.8) + 32;
                }
                return double.NaN;
            }
        }

        public string FormattedTemperature
        {
            get
            {
                if (_temperature != Int32.MaxValue)
                {
                    // One decimal is shown even after Fahrenheit rounding, so 71 shows as "71.0°".
                    // The decimal separator follows the current culture.
                    return String.Format("{0:0.0}°", this.ConvertedTemperature);
                }
                return "?°";
            }
        }

        public double Humidity
        {
            get
            {
                return _humidity;
            }
            set
            {
                _humidity = value;
                CallUpdateHandler(true);
            }
        }

        /// <summary>
        /// NaN stands for an unknown reading, as in ConvertedTemperature.
        /// </summary>
        public double ConvertedHumidity
        {
            get
            {
                if (_humidity != Int32.MaxValue)
                {
                    return _humidity;
                }
                return double.NaN;
            }
        }

        public string FormattedHumidity
        {
            get
            {
                if (_humidity != Int32.MaxValue)
                {
                    // The "0" format rounds to whole percent, so 45.6 shows as "46%".
                    return String.Format("{0:0}%", this.ConvertedHumidity);
                }
                return "?%";
            }
        }

        public double IntervalUsage
        {
            get;
            set;
        }
        public double IntervalProduction
        {
            get;
            set;
        }

        /// <summary>
        /// Last state seen by the Online getter, kept only to detect changes. It starts false, so
        /// the first read that finds the module online raises "onln" and increments the network
        /// count.
        /// </summary>
        bool _online = false;
        public bool Online
        {
            get
            {
                bool wason = _online;
                // Reading this property has side effects. Whenever the computed state differs from
                // the last read, it raises "onln" and adjusts the network's OnlineCount. That
                // count only stays correct if every change of state is seen through this getter.
                _online = LastSeenSeconds < OffLineTimeoutSeconds;
                // The comparison is strict: with a timeout of 300, an age of 299 seconds is online
                // and an age of 300 is offline.
                if (_online != wason)
                {
                    DoEvent("onln");
                    if (this.Network != null)
                    {
                        Network.OnlineCount += (_online) ? 1 : -1;
                        Network.DoEvent("onln", Network.OnlineCount, this);
                    }
                }
                return _online;
            }
        }

        /// <summary>
        /// SEDs and EnOcean devices use the static AliveSEDTimeoutSeconds instead of the per-module
        /// timeout. Unlike Online, this getter has no side effects.
        /// </summary>
        public bool Alive
        {
            get
            {
                if (IsSED || IsEnOcean)
                {
                    return LastSeenSeconds < AliveSEDTimeoutSeconds;
                }
                return LastSeenSeconds < OffLineTimeoutSeconds;
            }
        }
        /// <summary>
        /// These are static and public, so changing them affects every module. An instance picks up
        /// a new DefaultOffLineTimeoutSeconds the next time GetOffLineTimeout runs.
        /// </summary>
        public static int DefaultOffLineTimeoutSeconds = Constant.OFFLINE_TIMEOUT_SECONDS;

        public static int ExpirationTimeoutSeconds = Constant.INFO_EXPIRATION_SECONDS;

        public static int AliveSEDTimeoutSeconds = Constant.ALIVE_SED_TIMEOUT_SECONDS;


        public bool Expired
        {
            get
            {
                // For SEDs and EnOcean devices this returns Alive, so a live device counts as
                // expired. Other modules expire after ExpirationTimeoutSeconds without info.
                if (IsSED || IsEnOcean)
                {
                    return Alive;
                }
                return LastInfoSeconds > ExpirationTimeoutSeconds;
            }
        }

        /// <summary>
        /// True when there is no network, or when the appliance is flagged NotInNetwork. Reading
        /// Network and Appliance may resolve both lazily.
        /// </summary>
        public bool Ignore
        {
            get
            {
                if (((Appliance != null) && Appliance.NotInNetwork)
                    || (Network == null))
                    return true;

                return false;
            }
        }

        public bool NotInNetWork { get; set; }


        /// <summary>
        /// CleanupOldLogEntries measures its retention window from this value. An absent module
        /// reads -1.
        /// </summary>
        public int LastCompleteAddress
        {
            get
            {
                return (ID <= 0) ? -1 : (int)this["LastCompleteAddress"];
            }
            set
            {
                this["LastCompleteAddress"] = value;
            }
        }

        /// <summary>
        /// Reads DateTime.MinValue when nothing has been stored yet.
        /// </summary>
        public DateTime LastRecievedLogDate
        {
            get
            {
                return GetParameter("lrld", DateTime.MinValue);
            }
            set
            {
                // Dates at or before the FW2 epoch are not stored.
                SetParameterIf("lrld", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }

        public DateTime LastConsecutiveLogDate
        {
            get
            {
                return GetParameter("lcld", DateTime.MinValue);
            }
            set
            {
                SetParameterIf("lcld", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }

        public int InfoCount
        {
            get;
            set;
        }

        /// <summary>
        /// ZigBee mains modules report Offline, Off or On from Online and RelayClosed, and reading
        /// Online here can raise its change event. A module without a relay therefore shows On
        /// whenever it is online. SEDs and EnOcean devices report Awake only while Alive. Every
        /// other case, including MC and absent modules, reports None.
        /// </summary>
        public PWEnum.SwitchState SwitchStatus
        {
            get
            {
                if (IsZigBee)
                {
                    if (Type == TYPE_MC)
                    {
                        return PWEnum.SwitchState.None;
                    }
                    if (!IsSED)
                    {
                        if (!Online)
                        {
                            return PWEnum.SwitchState.Offline;
                        }
                        if (!RelayClosed)
                        {
                            return PWEnum.SwitchState.Off;
                        }
                        return PWEnum.SwitchState.On;
                    }

                    if (!Alive)
                    {
                        return PWEnum.SwitchState.None;
                    }
                    return PWEnum.SwitchState.Awake;
                }
                if (IsEnOcean)
                {
                    if (!Alive)
                    {
                        return PWEnum.SwitchState.None;
                    }
                    return PWEnum.SwitchState.Awake;
                }
                return PWEnum.SwitchState.None;
            }
        }

        #region appliance
        /// <summary>
        /// Cached appliance of this module itself. The public Appliance getter returns the parent's
        /// appliance for a combined child, while RelayClosed and PowerUsage use this field
        /// directly.
        /// </summary>
        internal PWAppliance _appliance = null;
        internal Relation.Link _applianceLink = null;

        internal void _updateAppliance()
        {
            List<int> appids = GetChildIds(typeof(PWAppliance));
            if (appids.Count > 0)
            {
                // Only the first linked appliance is used. A link that points at a missing
                // appliance is removed, and the lookup runs again.
                _applianceId = appids[0];
                _appliance = PWAppliance.Find(_applianceId);
                if (_appliance == null)
                {
                    Unrelate(GetType(), ID, typeof(PWAppliance), _applianceId);
                    // The retry reads the child list again after the dangling link has been passed
                    // to Unrelate, and it stops once a valid appliance is found or no Ids remain.
                    _updateAppliance();
                }
                else
                {
                    _applianceLink = GetRelationLink(this, _appliance);
                }
            }
            else
            {
                // 0 marks the lookup as done with no appliance, so it is not repeated until
                // Refresh sets the Id back to -1.
                _applianceId = 0;
                _appliance = null;
                _applianceLink = null;
            }
        }

        public int ApplianceId
        {
            get
            {
                // A child of a combined meter always reports its parent's appliance.
                if (ParentModule != null)
                    return ParentModule.ApplianceId;

                if (_applianceId < 0)
                {
                    _updateAppliance();
                }
                return _applianceId;
            }
        }

        /// <summary>
        /// Follows the same parent rule as ApplianceId: a combined child's own link is not
        /// consulted while it has a parent.
        /// </summary>
        public PWAppliance Appliance
        {
            get
            {
                if (ParentModule != null)
                    return ParentModule.Appliance;

                if (_applianceId < 0)
                {
                    _updateAppliance();
                }
                return _appliance;
            }
        }

        public DateTime ApplianceLinkDate
        {
            get
            {
                if (ParentModule != null)
                {
                    return ParentModule.ApplianceLinkDate;
                }

                // Reads the cached link without starting _updateAppliance, so before the appliance
                // has been resolved this also returns MaxValue.
                if ((_applianceLink == null) || (_applianceLink.RelatedId != _applianceId))
                {
                    // MaxValue means there is no current link, or the link points at a different
                    // appliance.
                    return DateTime.MaxValue;
                }
                return _applianceLink.CreatedDate;
            }
        }
        #endregion

        #region room
        internal PWRoom _room = null;
        internal Relation.Link _roomLink = null;

        /// <summary>
        /// The room is a parent relation, while the appliance is a child relation. An Id of 0 marks
        /// the lookup as done with no room.
        /// </summary>
        internal void _updateRoom()
        {
            _roomId = GetParentId(typeof(PWRoom));
            if (_roomId > 0)
            {
                _room = PWRoom.Find(_roomId);
                _roomLink = GetRelationLink(this, _room);
            }
            else
            {
                _roomId = 0;
                _room = null;
                _roomLink = null;
            }
        }

        public int RoomId
        {
            get
            {
                if (_roomId < 0)
                {
                    _updateRoom();
                }
                return this._roomId;
            }
        }

        public PWRoom Room
        {
            get
            {
                if (_roomId < 0)
                {
                    _updateRoom();
                }
                return _room;
            }
            // Membership changes go through the room objects' RemoveModule and AddModule; this
            // setter writes nothing to the module's own row.
            set
            {
                // Moving a module removes it from the old room before adding it to the new one.
                if (this.Room != value)
                {
                    if (this.Room != null)
                    {
                        this.Room.RemoveModule(this);
                    }
                    if (value != null)
                    {
                        value.AddModule(this);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the cache as it is, so before RoomId or Room has resolved the room, this returns
        /// MaxValue.
        /// </summary>
        public DateTime RoomLinkDate
        {
            get
            {
                if ((_roomLink == null) || (_roomLink.RelatedId != _roomId))
                {
                    return DateTime.MaxValue;
                }
                return _roomLink.CreatedDate;
            }
        }
        #endregion
        string _hardwareType;

        public string HardwareType
        {
            get
            {
                if (String.IsNullOrEmpty(_hardwareType))
                {
                    string res = this.HardwareVersion;
                    if (_amehwid.IsMatch(res))
                    {
                        // For a "dddd-dddd-dddd" version this takes the seven characters that
                        // start at index 5, the middle group plus the dash and the first three
                        // digits of the last group.
                        res = res.Substring(5,7);
                    }
                    else
                    {
                        // For example, a version "1234-1200-4856" matches the pattern and yields
                        // "1200-48", the form HasRelay compares against. A version such as
                        // "1200-48" that does not match just loses its dashes and becomes
                        // "120048".
                        res = res.Replace("-", "");
                    }
                    _hardwareType = res;
                }
                return _hardwareType;
            }
        }

        public static int GetModuleType(string hwtype)
        {
            hwtype = hwtype.Replace("-", "");
            // Dashes are removed, and the first six characters are re-grouped as "dddd-dd" to
            // match _moduleHardwareTypes. The input must have at least six characters after the
            // dashes are removed.
            string hw = hwtype.Substring(0, 4) + "-" + hwtype.Substring(4, 2);
            // For example, "120048" or "1200-48xx" becomes "1200-48", which sits at index 14 and
            // maps to TYPE_NR. A code that is not listed gives TYPE_UNKNOWN.
            int i = _moduleHardwareTypes.IndexOf(hw);
            if (i >= 0)
            {
                // _moduleTypes is a parallel list, so both lists must keep the same order and
                // length.
                return _moduleTypes[i];
            }
            return TYPE_UNKNOWN;
        }

        /// <summary>
        /// Returns the hardware code itself when TypeList has an entry for it. Otherwise it returns
        /// the numeric type as text, with anything below -1 clamped to -1, so type 2 with an
        /// unlisted code gives "2".
        /// </summary>
        public static string GetModuleTypeName(int type, string hwtype)
        {
            if (!TypeList.ContainsKey(hwtype))
            {
                return ((type < TYPE_UNKNOWN) ? TYPE_UNKNOWN : type).ToString();
            }
            return hwtype;
        }

        internal static Dictionary<string, PWType> _typeList = null;

        /// <summary>
        /// Lower-case name fragments set in the static constructor. ImageName first tests
        /// HardwareType for an exact match with one of them, then for containing one of them.
        /// </summary>
        private static List<string> _specializedHardwareNames;

        string _imageName = null;

        public override string ImageName
        {
            get
            {
                // Computed once and cached until the Type setter or Refresh clears it. The
                // branches are tried in order: the three-group version pattern, an exact
                // specialised name, a contained specialised name, then the numeric type.
                if (String.IsNullOrEmpty(_imageName))
                {
                    if (_amehwid.IsMatch(this.HardwareVersion))
                    {
                        _imageName = "type_" + GetModuleTypeName(RealType, this.HardwareType);
                    }
                    else if (_specializedHardwareNames.Contains(this.HardwareType))
                    {
                        // On an exact match, the full HardwareVersion becomes the image name, not
                        // the matched fragment.
                        _imageName = this.HardwareVersion;
                    }
                    else
                    {
                        // A hardware type that contains a specialised name gets that name as its
                        // image. Water and gas meters get "_w" or "_g" appended.
                        foreach (string name in _specializedHardwareNames)
                        {
                            if (this.HardwareType.Contains(name))
                            {
                                switch (ActLikeType)
                                {
                                    case PWModule.TYPE_WMETER:
                                        return _imageName = name + "_w";
                                    case PWModule.TYPE_GMETER: 
                                        return _imageName = name + "_g";
                                    default:
                                        return _imageName = name;
                                }
                            }
                        }
                        // For example, a module of Type 3 with no match gets "type_3", and an
                        // absent module gets "type_-1".
                        _imageName = "type_" + ((Type < TYPE_UNKNOWN) ? TYPE_UNKNOWN : Type).ToString();
                    }
                }
                return _imageName;
            }
        }
        string _typeName;
        /// <summary>
        /// When the version matches the pattern, the middle part is cut from HardwareVersion again,
        /// as HardwareType does. Otherwise the name is ActLikeType as text, so a code-1004 module
        /// set to "gmeter" reports "1003".
        /// </summary>
        public override string TypeName
        {
            get
            {
                if (_typeName == null)
                {
                    if (_amehwid.IsMatch(this.HardwareVersion))
                    {
                        _typeName = GetModuleTypeName(RealType, this.HardwareVersion.Substring(5,7));
                    }
                    else
                    {
                        _typeName = ((Type < TYPE_UNKNOWN) ? TYPE_UNKNOWN : ActLikeType).ToString();
                    }
                }
                return _typeName;
            }
        }
        string _typeNameTitle = null;
        /// <summary>
        /// Falls back to the "unknown" entry of TypeList. That entry must exist, or the dictionary
        /// indexer throws.
        /// </summary>
        public string TypeNameTitle
        {
            get
            {
                if (_typeNameTitle == null)
                {
                    PWType t;
                    _typeNameTitle = TypeList.TryGetValue(TypeName, out t) ? t.Title : TypeList["unknown"].Title;
                }
                return _typeNameTitle;
            }
        }

        /// <summary>
        /// Because the modbus codes equal the meter codes, the TYPE_MODBUSMETER case also covers
        /// TYPE_SUBMETER and gives "mbus". A plain stored TYPE_STZE reports as NR here and gives
        /// "nr". The EnOcean contact, position and temperature codes give "unknown".
        /// </summary>
        public string ModuleTypeName
        {
            get
            {
                switch (Type)
                {
                    case TYPE_MC: return "mc";
                    case TYPE_NC: return "nc";
                    case TYPE_NR: return "nr";
                    case TYPE_SWITCH: return "sw";
                    case TYPE_SENSE: return "sns";
                    case TYPE_SCAN: return "scn";
                    case TYPE_STZE: return "stze";
                    case TYPE_LGZED: return "zed";
                    case TYPE_EMETER: return "emtr";
                    case TYPE_WMETER: return "wmtr";
                    case TYPE_GMETER: return "gmtr";
                    case TYPE_MODBUSMETER: return "mbus";
                    case TYPE_PULSEMETER: return "plse";
                    case TYPE_COMBIMETER: return "comb";
                    case TYPE_ENOCEAN: return "enoc";
                    case TYPE_ENOCEAN_SWITCH: return "ensw";
                    case TYPE_ENOCEAN_CO2T: return "enco";
                    default: return "unknown";
                }
            }
        }

        public void AddAppliance(PWAppliance appl)
        {
            // The producer flag is copied from the appliance, and both objects are stored, before
            // they are linked.
            IsProducer = appl.IsProducer;
            Store();
            appl.Store();
            // appl.Module is read after both stores. An appliance owned by another module is
            // detached from it first, and RemoveAppliance stores both objects again.
            if (appl.Module != null)
            {
                // Re-adding the appliance this module already owns does nothing more.
                if (appl.ModuleId == Id)
                {
                    return;
                }
                appl.Module.RemoveAppliance(appl);
            }
            AddChild(appl);
            PWCustomMeter.CheckFixedApplianceTypes(this, appl);
            // Modules without a clock cannot run a schedule, so it is cleared. Modules without a
            // relay mark the appliance as never to be switched off.
            if (!HasClock && (appl.ScheduleItem.Id > 0))
            {
                PWScheduleItem.Clear(appl);
            }
            if (!HasRelay)
            {
                appl.DoNotSwitchOff = true;
            }
            // Assigned through the setter, so the flag only sticks when this module has a relay,
            // and a combined meter passes it to its children.
            SendBroadcastGroups = true;
        }

        /// <summary>
        /// Both objects are stored before the child link is removed, and SendBroadcastGroups is set
        /// just as in AddAppliance.
        /// </summary>
        public void RemoveAppliance(PWAppliance appl)
        {
            Store();
            appl.Store();
            RemoveChild(appl);
            SendBroadcastGroups = true;
        }

		/// <summary>
		/// Runs before any static member is used, so GetModuleType and ImageName can rely on the
		/// three lists being filled.
		/// </summary>
		static PWModule()
		{
            _specializedHardwareNames =
                new List<string>(
                    new string[] { "jnzumg604",
                                "jnzumg103",
                                "jnzrmu301",
                                "jnzumg96rm"
                             });

            _moduleHardwareTypes =
            new List<string>(
                new string[] {   "0701-40",
                                "0700-73",
                                "0900-88",
                                "0900-87",
                                "0900-93",
                                "0900-48",
                                "0900-79",
                                "0900-00",
                                "0800-07",
                                "0700-30",
                                "0800-29",
                                "0700-85",
                                "0901-88",
                                "0900-11",
                                "1200-48",
                                "1200-49",
                                "1200-40",
                                "1200-41",
                                "1200-29",
                                "1200-06",
                                "1200-01",
                                "1200-00"});

            // Entry i of this list is the type for entry i of _moduleHardwareTypes; both lists
            // hold 22 entries. Inserting into one list without the other shifts every later
            // mapping.
            _moduleTypes =
            new List<int>(
                new int[] {    TYPE_NR,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_NC,
                               TYPE_SCAN,
                               TYPE_SENSE,
                               TYPE_SWITCH,
                               TYPE_MC,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_NR,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_NC,
                               TYPE_NR,
                               TYPE_SENSE,
                               TYPE_NR,
                               TYPE_NC});
        }
        /// <summary>
        /// Deletes this module's rows from the buffer table that matches its kind. Any other type
        /// returns without running a query.
        /// </summary>
        public void ClearLog()
        {
            String table;
            switch (Type)
            {
                case PWModule.TYPE_NC:
                case PWModule.TYPE_NR:
                    table = "Module_Data_Buffer";
                    break;

                case PWModule.TYPE_SENSE:
                case PWModule.TYPE_SCAN:
                    table = "Sensor_Data_Buffer";
                    break;

                default:
                    return;
            }
            PWDBObject.ForceQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", table, Id));

        }

        #region triggers
        /// <summary>
        /// Loaded on the first read of Triggers under the instance lock; Refresh sets it back to
        /// null.
        /// </summary>
        internal List<PWTrigger> _triggers = null;
        public IList<PWTrigger> Triggers
        {
            get
            {
                lock (this)
                {
                    if (_triggers == null)
                    {
                        _triggers = PWTrigger.ToList(GetChildIds(typeof(PWTrigger)));
                    }
                    return _triggers;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first trigger whose PortMask, cast to int, equals the
        /// argument, or null if none does.
        /// </summary>
        public PWTrigger GetTrigger(int portmask)
        {
            foreach (PWTrigger t in Triggers)
            {
                if ((int)t.PortMask == portmask)
                {
                    return t;
                }
            }
            return null;
        }
        #endregion
        #region Schedule
        /// <summary>
        /// Without an appliance, each call returns a new empty PWScheduleItem, never null.
        /// </summary>
        public PWScheduleItem ActiveSchedule
        {
            get
            {
                PWAppliance appl = Appliance;
                if (appl == null)
                {
                    return new PWScheduleItem();
                }
                return appl.ActiveSchedule;
            }
        }
        
        public ushort OnboardScheduleCRC
        {
            get
            {
                return _onboardschedulecrc;
            }
            set
            {
                _onboardschedulecrc = value;
            }
        }

        public ushort ScheduleCRC
        {
            get
            {
                return _schedulecrc;
            }
            set
            {
                _schedulecrc = value;
            }
        }

        public bool ScheduleDisabledSent
        {
            get;
            set;
        }

        public bool ScheduleIsChanged
        {
            get;
            set;
        }

        public DateTime? ImageTimestamp
        {
            get;
            set;
        }

        /// <summary>
        /// The delay is restarted even when the flag is being cleared. A new request then stays
        /// hidden from LogNeedsCleared for one minute.
        /// </summary>
        public bool DelayedLogNeedsCleared
        {
            get
            {
                return LogNeedsCleared;
            }
            set
            {
                _logNeedsClearedDelay = DateTime.Now.AddMinutes(1);
                LogNeedsCleared = value;
            }
        }

        /// <summary>
        /// An absent module always reads false. The setter writes the ResetLog column at once,
        /// without any delay.
        /// </summary>
        public bool LogNeedsCleared
        {
            get
            {
                // A clear that was requested through DelayedLogNeedsCleared stays hidden for one
                // minute after the request.
                return (ID <= 0) ? false : (_logNeedsClearedDelay < DateTime.Now) && ((int)this["ResetLog"] > 0);
            }
            set
            {
                this["ResetLog"] = value ? 1 : 0;
            }
        }

        public string FeatureSet
        {
            get
            {
                return (ID <= 0) ? "" : this["FeatureSet"].ToString();
            }
        }

        /// <summary>
        /// The mask is stored as decimal text, not hex, so a mask of 5 is written as "5". Text that
        /// is not a valid unsigned decimal, including empty text, yields 0.
        /// </summary>
        public UInt64 FeatureSetMask
        {
            get
            {
                UInt64 flags = 0x0000000000000000;

                if (!UInt64.TryParse(FeatureSet, out flags))
                {
                    return 0x0000000000000000;
                }

                return flags;
            }
            set
            {
                this["FeatureSet"] = value.ToString();
            }
        }

        public bool LogsBidirectional
        {
            get
            {
				if (Type == TYPE_EMETER)
				{
                    return true;
				}

                if (IsValnelixZigBee)
                {
                    // Bit 0 of the feature set marks a Valnelix ZigBee module that logs in both
                    // directions. Energy meters always count as bidirectional.
                    return ((FeatureSetMask & 1) != 0x0000000000000000);
                }
                // For example, a mask of 5 has bit 0 set and gives true, while 4 gives false.
                // Other modules use the stored "bipm" flag. The setter always writes that flag, so
                // for energy meters and Valnelix ZigBee modules it does not change the result.
                return GetParameter("bipm",false);
            }
            set
            {
                SetParameter("bipm", value);
            }
        }
        #endregion

        #region JOIN
        public DateTime LastWakeUpDate
        {
            get
            {
                return _lastWakeUpDate;
            }
            set
            {
                _lastWakeUpDate = value;
            }
        }
        /// <summary>
        /// Counted from VALNELIX_MINDATE until a wake-up is recorded, so the age starts out very
        /// large.
        /// </summary>
        public int LastWakeUpAge
        {
            get
            {
                return (int)DateTime.Now.Subtract(LastWakeUpDate).TotalSeconds;
            }
        }

        public int WakeUpInterval
        {
            get;
            set;
        }

        public bool WakingUp
        {
            get;
            set;
        }

        public DateTime JoinAllowedDate
        {
            get
            {
                return _joinAllowedDate;
            }
            set
            {
                _joinAllowedDate = value;
                CallUpdateHandler(false);
            }
        }

        public int JoinAllowedAge
        {
            get
            {
                return (int)DateTime.Now.Subtract(JoinAllowedDate).TotalSeconds;
            }
        }

        /// <summary>
        /// Setting true stamps the current time, so IsPendingLeaveAge counts minutes from that
        /// moment. Setting false resets the stamp to MinValue. IsPendingReset and IsPendingDelete
        /// work the same way.
        /// </summary>
        public bool IsPendingLeave
        {
            get
            {
                return _pendingLeave > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value)
                {
                    _pendingLeave = DateTime.Now;
                }
                else
                {
                    _pendingLeave = DateTime.MinValue;
                }
                CallUpdateHandler(false);
            }
        }

        public bool IsPendingReset
        {
            get
            {
                return _pendingReset > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value)
                {
                    _pendingReset = DateTime.Now;
                }
                else
                {
                    _pendingReset = DateTime.MinValue;
                }
                CallUpdateHandler(false);
            }
        }

        public bool IsLeaving
        {
            get;
            set;
        }

        public bool HasLeft
        {
            get;
            set;
        }

        public bool IsReset
        {
            get;
            set;
        }

        public int IsPendingLeaveAge
        {
            get
            {
                return (int)DateTime.Now.Subtract(_pendingLeave).TotalMinutes;
            }
        }

        public bool IsPendingDelete
        {
            get
            {
                return _pendingDelete > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value)
                {
                    _pendingDelete = DateTime.Now;
                }
                else
                {
                    _pendingDelete = DateTime.MinValue;
                }
                CallUpdateHandler(false);
            }
        }

        public int IsPendingDeleteAge
        {
            get
            {
                return (int)DateTime.Now.Subtract(_pendingDelete).TotalMinutes;
            }
        }
        #endregion

        #region log
        /// <summary>
        /// Returns the entry class that matches the module kind, or null for every other type, so
        /// callers have to handle null.
        /// </summary>
        public PWModuleLog.LogEntry CreateLogEntry()
        {
            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                    return new PWPowerModuleLog.PowerLogEntry();
                case TYPE_SENSE:
                case TYPE_SCAN:
                    return new PWSensorModuleLog.SensorLogEntry();
            }
            return null;
        }


        /// <summary>
        /// Picks the processor by Type. NC and NR modules that currently have a ParentModule go
        /// through the combined path. Only when store is true is the returned log filled in,
        /// stored, disposed and counted. Other types return before any processing.
        /// </summary>
        public void ProcessEntries(List<PWModuleLog.LogEntry> ldata, UInt16 logaddress, bool store)
        {
            PWModuleLog log;

            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                    if (ParentModule != null)
                    {
                        log = PWPowerModuleLog.ProcessCombinedEntries(this, ldata, store, logaddress);
                    }
                    else
                    {
                        log = PWPowerModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    }
                    break;
                case TYPE_PULSEMETER:
                    log = PWPowerModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    break;
                case TYPE_SENSE:
                    log = PWSensorModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    break;
                case TYPE_SCAN:
                    log = PWSensorModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    PWSensorModuleLog.ProcessIncompleteEntries(this);
                    break;
                default:
                    return;
            }
            if (store)
            {
                log.Module = this;
                log.LogData = ldata;
                log.Processed = DateTime.Now;
                log.StoreProcessed();
                log.Dispose();
                // A static counter shared by all modules.
                PWModuleLog.ProcessedEntryCount++;
            }
        }
        #endregion

        #region SED settings

        public bool DoSendParameters
        {
            get
            {
                return GetParameter("sepa", false);
            }
            set
            {
                SetParameter("sepa", value);
            }
        }

        #region maintenance

        /// <summary>
        /// Read from settings on every access, with 480 passed to GetInt as the default.
        /// </summary>
        public static int SedDefaultMaintenanceInterval
        {
            get
            {
                return PWSetting.GetByName("SedDefaultMaintenanceInterval").GetInt(480);
            }
        }

        /// <summary>
        /// -1 means no module-specific value, and negative values are never stored.
        /// GetSedMaintenanceInterval returns the setting default instead when the parameter is
        /// missing.
        /// </summary>
        public int SedMaintenanceInterval
        {
            get
            {
                return GetParameter("main", -1);
            }
            set
            {
                SetParameterIf("main", value, (value>=0));
            }
        }

        public int GetSedMaintenanceInterval()
        {
            return GetParameter(
                "main", 
                SedDefaultMaintenanceInterval);
        }

        public static int SedDefaultMaintenanceDuration
        {
            get
            {
                return PWSetting.GetByName("SedDefaultMaintenanceDuration").GetInt(10);
            }
        }

        /// <summary>
        /// Follows the same pattern as the interval: -1 when unset, and GetSedMaintenanceDuration
        /// falls back to a default of 10.
        /// </summary>
        public int SedMaintenanceDuration
        {
            get
            {
                return GetParameter("madu", -1);
            }
            set
            {
                SetParameterIf("madu", value, (value >= 0));
            }
        }

        public int GetSedMaintenanceDuration()
        {
            return GetParameter(
                "madu", 
                SedDefaultMaintenanceDuration);
        }
        #endregion

        #region sense settings

        public bool SenseUseAdvancedBoundary
        {
            get
            {
                return GetParameter("adbo", false);
            }
            set
            {
                SetParameter("adbo", value);
            }
        }

        static public string SenseDefaultBoundaryType
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultBoundaryType").GetString("none");
            }
        }


        /// <summary>
        /// Empty text means unset here. GetSenseBoundaryType falls back to
        /// SenseDefaultBoundaryType, whose setting default is "none".
        /// </summary>
        public string SenseBoundaryType
        {
            get
            {
                return GetParameter("boty", "");
            }
            set
            {
                SetParameter("boty", value);
            }
        }
        public string GetSenseBoundaryType()
        {
            return GetParameter("boty", SenseDefaultBoundaryType);
        }

        /// <summary>
        /// Prefix tests on the effective boundary type: text starting with "hum" counts as humidity
        /// and text starting with "tem" as temperature, so "none" matches neither.
        /// </summary>
        public bool SenseBoundaryIsHumidity
        {
            get
            {
                return GetSenseBoundaryType().StartsWith("hum");
            }
        }

        public bool SenseBoundaryIsTemperature
        {
            get
            {
                return GetSenseBoundaryType().StartsWith("tem");
            }
        }

        static public string SenseDefaultBoundaryAction
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultBoundaryAction").GetString("on");
            }
        }

        public string SenseBoundaryAction
        {
            get
            {
                return GetParameter("boac", "");
            }
            set
            {
                SetParameter("boac", value);
            }
        }
        public string GetSenseBoundaryAction()
        {
            return GetParameter("boac", SenseDefaultBoundaryAction);
        }


        static public int SenseDefaultHumidityBoundaryMax
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultHumidityBoundaryMax").GetInt(95);
            }
        }

        static public int SenseDefaultTemperatureBoundaryMax
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultTemperatureBoundaryMax").GetInt(60);
            }
        }

        static public int SenseDefaultHumidityBoundaryMin
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultHumidityBoundaryMin").GetInt(5);
            }
        }

        static public int SenseDefaultTemperatureBoundaryMin
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultTemperatureBoundaryMin").GetInt(0);
            }
        }

        /// <summary>
        /// The parameter key depends on the current boundary type, so the type has to be set before
        /// the limits; changing the type afterwards exposes the other pair. Any type that is not
        /// humidity uses the temperature keys. Int32.MinValue means unset and is never stored.
        /// </summary>
        public int SenseBoundaryMax
        {
            get
            {
                return GetParameter(SenseBoundaryIsHumidity ? "huma" : "tema", Int32.MinValue);
            }
            set
            {
                SetParameterIf(
                        SenseBoundaryIsHumidity ? "huma" : "tema",
                        value, 
                        (value != Int32.MinValue)
                    );
            }
        }
        public int SenseBoundaryMin
        {
            get
            {
                return GetParameter(SenseBoundaryIsHumidity ? "humi" : "temi", Int32.MinValue);
            }
            set
            {
                SetParameterIf(
                        SenseBoundaryIsHumidity ? "humi" : "temi",
                        value, 
                        (value != Int32.MinValue)
                    );
            }
        }

        /// <summary>
        /// Falls back to the setting default of the same kind: 95 for humidity and 60 for
        /// temperature, unless the settings give other values.
        /// </summary>
        public int GetSenseBoundaryMax()
        {
            return GetParameter(
                    SenseBoundaryIsHumidity ? "huma" : "tema",
                    SenseBoundaryIsHumidity ? SenseDefaultHumidityBoundaryMax : SenseDefaultTemperatureBoundaryMax
                );
        }
        /// <summary>
        /// The fallback defaults are 5 for humidity and 0 for temperature.
        /// </summary>
        public int GetSenseBoundaryMin()
        {
            return GetParameter(
                    SenseBoundaryIsHumidity ? "humi" : "temi",
                    SenseBoundaryIsHumidity ? SenseDefaultHumidityBoundaryMin : SenseDefaultTemperatureBoundaryMin
                );
        }

        #endregion

        #region scan settings
        static public string ScanDefaultSensitivity
        {
            get
            {
                return PWSetting.GetByName("ScanDefaultSensitivity").GetString("off");
            }
        }

        /// <summary>
        /// Empty when unset. GetScanSensitivity falls back to the setting, which defaults to "off".
        /// </summary>
        public string ScanSensitivity
        {
            get
            {
                return GetParameter("mose", "");
            }
            set
            {
                SetParameter("mose", value);
            }
        }
        public string GetScanSensitivity()
        {
            return GetParameter("mose", ScanDefaultSensitivity);
        }

        static public int ScanDefaultSwitchOffDelay
        {
            get
            {
                return PWSetting.GetByName("ScanDefaultSwitchOffDelay").GetInt(15);
            }
        }

        /// <summary>
        /// Only values above 0 are stored, so 0 cannot be set through this property.
        /// GetScanSwitchOffDelay falls back to a default of 15.
        /// </summary>
        public int ScanSwitchOffDelay
        {
            get
            {
                return GetParameter("ofde", -1);
            }
            set
            {
                SetParameterIf("ofde", value, (value > 0));
            }
        }
        public int GetScanSwitchOffDelay()
        {
            return GetParameter("ofde", ScanDefaultSwitchOffDelay);
        }

        /// <summary>
        /// The boolean setting is turned into 1 or 0 so that it fits the integer parameter.
        /// GetScanDaylightOverride treats any value above 0 as true.
        /// </summary>
        static public int ScanDefaultDaylightOverride
        {
            get
            {
                return PWSetting.GetByName("ScanDefaultDaylightOverride").Bool ? 1 : 0;
            }
        }
        /// <summary>
        /// -1 when unset; 0 and above are stored.
        /// </summary>
        public int ScanDaylightOverride
        {
            get
            {
                return GetParameter("daov", -1);
            }
            set
            {
                SetParameterIf("daov", value, (value >= 0));
            }
        }
        public bool GetScanDaylightOverride()
        {
            return GetParameter("daov", ScanDefaultDaylightOverride) > 0;
        }

        public bool ScanDoCalibration
        {
            get
            {
                return GetParameter("doca", false);
            }
            set
            {
                SetParameter("doca", value);
            }
        }
        #endregion

        #region sensor properties
        /// <summary>
        /// The PowerUsage setter reads this on every update.
        /// </summary>
        public bool IgnoreMeasuringSign
        {
            get
            {
                return GetParameter("igsg", false);
            }
            set
            {
                SetParameter("igsg", value);
            }
        }
        #endregion

        #region log
        /// <summary>
        /// Reads the setting named SenseDefaultMeasuringInterval, with a default of 15.
        /// </summary>
        static public int SenseDefaultLogInterval
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultMeasuringInterval").GetInt(15);
            }
        }

        static public int SensorDefaultLogInterval
        {
            get
            {
                return PWSetting.GetByName("SensorDefaultMeasuringInterval").GetInt(15);
            }
        }

        static public int CircleDefaultLogInterval
        {
            get
            {
                return PWSetting.GetByName("CircleDefaultLogInterval").GetInt(60);
            }
        }

        /// <summary>
        /// Disabling logging shares the "loin" parameter with LogInterval: the text "off" takes the
        /// place of the number. A later positive LogInterval overwrites it, which enables logging
        /// again.
        /// </summary>
        public bool LoggingDisabled
        {
            get
            {
                return GetParameter("loin", "") == "off";
            }
            set
            {
                // The value "off" is only ever written here. Passing false leaves an earlier "off"
                // in place.
                SetParameterIf("loin", "off", value);
            }
        }

        /// <summary>
        /// With logging disabled the result is 0 for every type. NC, NR, Sense, pulse meter and CO2
        /// modules read -1 when unset, meters default to 60, and unlisted types give 0.
        /// GetOffLineTimeout uses this value for water and gas meters.
        /// </summary>
        public int LogInterval
        {
            get
            {
                if (LoggingDisabled)
                {
                    return 0;
                }
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                        return GetParameter("loin", -1);
                    case TYPE_SENSE:
                    case TYPE_PULSEMETER:
                    case TYPE_ENOCEAN_CO2T:
                        return GetParameter("loin", -1);
                    case TYPE_EMETER:
                    case TYPE_WMETER:
                    case TYPE_GMETER:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        return GetParameter("loin", 60);
                }
                return 0;
            }
            set
            {
                // Only positive intervals are stored. Zero or a negative value leaves the old one.
                SetParameterIf("loin", value, (value > 0));
            }
        }

        /// <summary>
        /// The flag is kept only for NC, NR, submeter (and so the modbus meter, which has the same
        /// code) and combined meters. For any other type the getter returns false and the setter
        /// does nothing. PowerUsage uses it to pick the sign.
        /// </summary>
        public bool IsProducer
        {
            get
            {
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        return GetParameter("ispd", false);
                }
                return false;
            }
            set
            {
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        SetParameter("ispd", value);
                        break;
                }
            }
        }

        public int GetLogInterval()
        {
            // LogInterval is read first, so with logging disabled an NC or NR returns 0, while
            // meters return 60, because 0 is not positive.
            int li = LogInterval;

            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                    if (li >= 0)
                    {
                        return li;
                    }
                    return CircleDefaultLogInterval;
                case TYPE_EMETER:
                case TYPE_WMETER:
                case TYPE_GMETER:
                case TYPE_SUBMETER:
                case TYPE_PULSEMETER:
                case TYPE_COMBIMETER:
               	    // Meters fall back to 60 minutes when no positive interval is set. An NC or NR
               	    // with a stored -1 uses the circle default.
               	    if (li > 0)
					{
						return li;
					}
                    return 60;

                // Sense and CO2 modules read the parameter directly and skip the disabled check
                // that LogInterval makes.
                case TYPE_SENSE:
                    return GetParameter("loin", SenseDefaultLogInterval);
                case TYPE_ENOCEAN_CO2T:
                    return GetParameter("loin", SensorDefaultLogInterval);
            }
            return 0;
        }
        #endregion

        #region groupbroadcast
        public bool SendBroadcastGroups
        {
            get
            {
                return GetParameter("sebg", false);
            }
            set
            {
                if (IsCombi)
                {
                    foreach(PWModule m in CombinedModules)
                    {
                        m.SendBroadcastGroups = value;
                    }
                    return;
                }

                // The flag only sticks on a module with a relay. A combined meter passes it on to
                // each of its children instead.
                SetParameter("sebg", value && HasRelay);
                // The failure counter is reset on every set, even when the stored flag ends up
                // false.
                SendBroadcastGroupsFailedCount = 0;
            }
        }

        /// <summary>
        /// The time a module was last switched using the global switching group.
        /// </summary>		
        public DateTime LastReceivedOnBroadcast
        {
            get
            {
                return GetParameter("labc", DateTime.MinValue);
            }
            set
            {
                SetParameterIf("labc", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }
        #endregion

        #region migration
        /// <summary>
        /// The destination is stored as the MAC address of value.MC, together with the current
        /// network's MC MAC as the source. A null value or one with Id 0 clears both. The getters
        /// map the MAC back through PWNetwork.GetByAddress and turn an Id of 0 or below into null.
        /// </summary>
        public PWNetwork MigrationDestinationNetwork
        {
            get
            {
                PWNetwork n = PWNetwork.GetByAddress(GetParameter("mdmc", ""));
                if (n.Id <= 0)
                {
                    return null;
                }
                return n;
            }
            set
            {
                if ((value == null) || (value.Id == 0))
                {
                    ClearParameter("mdmc");
                    ClearParameter("msmc");
                    return;
                }
                SetParameter("mdmc", value.MC.MACAddress);
                SetParameter("msmc", this.Network == null ? "" : this.Network.MC.MACAddress);
            }

        }

        /// <summary>
        /// Written only by the MigrationDestinationNetwork setter.
        /// </summary>
        public PWNetwork MigrationSourceNetwork
        {
            get
            {
                PWNetwork n = PWNetwork.GetByAddress(GetParameter("msmc", ""));
                if (n.Id <= 0)
                {
                    return null;
                }
                return n;
            }
        }

        public int SendBroadcastGroupsFailedCount
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Empty when there is no room. RoomId is read first, so the room is already resolved when
        /// Room is used.
        /// </summary>
        public string RoomName
        {
            get
            {
                if (RoomId <= 0)
                {
                    return "";
                }
                return Room.Name;
            }
        }
        public DateTime? LastClockSetCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same 1000-second value for no command as LastSwitchCommandAge.
        /// </summary>
        public int LastClockSetAge
        {
            get
            {
                if (!LastClockSetCommand.HasValue)
                {
                    return 1000;
                }
                return (int)DateTime.Now.Subtract((DateTime)LastClockSetCommand).TotalSeconds;
            }
        }
        /// <summary>
        /// Setting the flag either way resets SendScheduleFailedCount to 0.
        /// </summary>
        bool _sendSchedule = false;
        public bool SendSchedule
        {
            get
            {
                return _sendSchedule;
            }
            set
            {
                _sendSchedule = value;
                this.SendScheduleFailedCount = 0;
            }
        }
        public int SendScheduleFailedCount
        {
            get;
            set;
        }

        public bool IgonoreFirstLogEntry
        {
            get;
            set;
        }
        /// <summary>
        /// MinValue means never done. CleanupOldLogEntriesDone compares against it.
        /// </summary>
        DateTime _cleanupOldLogEntriesDoneDate = DateTime.MinValue;

        public bool CleanupOldLogEntriesDone
        {
            get
            {
                // Cleanup runs at most once every 24 hours per module, even when the last run
                // failed.
                return (DateTime.Now.Subtract(_cleanupOldLogEntriesDoneDate).TotalHours < 24);
            }
            set
            {
                _cleanupOldLogEntriesDoneDate = value ? DateTime.Now : DateTime.MinValue;
            }
        }

        public void CleanupOldLogEntries(int age)
        {
            String table;

            // Every path through the try block, including the early returns for a short log or
            // another type, marks the cleanup done in finally, so the next attempt waits 24 hours.
            if (CleanupOldLogEntriesDone)
            {
                return;
            }
            try
            {
                // Nothing is deleted until the log is at least "age" entries long. After that,
                // entries more than "age" addresses below the last complete one are deleted.
                if (this.LastCompleteAddress < age)
                {
                    return;
                }
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                        table = "Module_Data_Buffer";
                        break;

                    case TYPE_SENSE:
                    case TYPE_SCAN:
                        table = "Sensor_Data_Buffer";
                        break;

                    default:
                        return;
                }
                dbgWrite("{0}:{1} Cleaning up old data...", (this.Network != null) ? this.Network.Name : "------", this.Name);

                // For example, with LastCompleteAddress 5000 and age 1000, rows with LogAddress
                // below 4000 are deleted.
                ExecuteQuery(String.Format("DELETE FROM [{0}] WHERE [ModuleId]={1} AND [LogAddress]<{2}",
                    table,Id,(this.LastCompleteAddress - age)));
            }
            catch(Exception ouch)
            {
                PWDBObject.dbgWrite("{0}:{1} CleanupOldLogEntries: {2}", (this.Network != null) ? this.Network.Name : "------", this.Name,ouch.Message);
            }
            finally
            {
                CleanupOldLogEntriesDone = true;
            }
        }


        /// <summary>
        /// Only non-empty text is stored; an empty or null value leaves the earlier remark in
        /// place.
        /// </summary>
        public string Remarks
        {
            get
            {
                return GetParameter("rmks","");
            }
            set
            {
                SetParameterIf("rmks", value, !String.IsNullOrEmpty(value));
            }
        }

        /// <summary>
        /// -1 means not computed yet; the Type setter and Refresh reset it.
        /// </summary>
        int _actLikeType = -1;
        /// <summary>
        /// Only code-1004 modules read "mttp". For them "emeter" maps to 1001, "gmeter" to 1003,
        /// "wmeter" to 1002 and "submeter" to 1004, and any other text keeps 1004. Every other
        /// module acts as its own Type.
        /// </summary>
        public int ActLikeType
        {
            get
            {
                if (_actLikeType < 0)
                {
                    if (Type != TYPE_MODBUSMETER)
                    {
                        _actLikeType = Type;
                    }
                    else
                    {
                        // A modbus meter acts as the meter kind stored in "mttp", and defaults to
                        // submeter.
                        switch (GetParameter("mttp", "submeter"))
                        {
                            case "emeter": _actLikeType = TYPE_MODBUSEMETER; break;
                            case "gmeter": _actLikeType = TYPE_MODBUSGMETER; break;
                            case "wmeter": _actLikeType = TYPE_MODBUSWMETER; break;
                            case "submeter": _actLikeType = TYPE_MODBUSMETER; break;
                            default: _actLikeType = Type; break;
                        }
                    }
                }
                return _actLikeType;
            }
        }

        /// <summary>
        /// Reads the cached _type directly, so it stays false until Type has been read once on this
        /// instance. Modules obtained through Get already have it set.
        /// </summary>
        public bool IsCombi
        {
            get
            {
                return (_type == TYPE_COMBIMETER);
            }
        }

        static char[] _idSep = new char[] { ',' };

        /// <summary>
        /// Set by a combined meter when it loads or adds its children, and cleared on removal or
        /// deletion. It is not stored, so a child has a parent only after the parent's
        /// CombinedModules has been read in this process.
        /// </summary>
        public PWModule ParentModule { get; set; }

        /// <summary>
        /// Null means not loaded. ClearList, ClearCombinedModuleList, AddCombinedModule and
        /// RemoveCombinedModule set it back to null, and the getter then reloads it from "cbmo".
        /// </summary>
        List<PWModule> _combinedModules = null;

        public IList<PWModule> CombinedModules
        {
            get
            {
                lock (this)
                {
                    if (_combinedModules == null)
                    {
                        _combinedModules = new List<PWModule>();
                        // The parameter holds a comma-separated list of Ids. Invalid or removed
                        // Ids are skipped, and each child loaded this way gets this module as its
                        // parent.
                        string[] ids = GetParameter("cbmo", "").Split(_idSep);

                        foreach (string id in ids)
                        {
                            int mid;
                            if (Int32.TryParse(id, out mid))
                            {
                                // Get also refreshes the child's offline timeout and, for a ZigBee
                                // child, its MAC index entry.
                                PWModule m = Get(mid);
                                if (m.Id > 0)
                                {
                                    _combinedModules.Add(m);
                                    m.ParentModule = this;
                                }
                            }
                        }
                    }
                    if (_comboLogCache == null)
                    {
                        _comboLogCache = new Dictionary<DateTime, Dictionary<PWModule, double>>();
                    }
                }
                return _combinedModules;
            }
        }

        /// <summary>
        /// Empties the stored Id list and the cache but does not call Store, so the parameter
        /// change waits for the next Store.
        /// </summary>
        public void ClearCombinedModuleList()
        {
            SetParameter("cbmo", "");
            _combinedModules = null;
        }

        /// <summary>
        /// Parses the stored list on every read without loading any modules. Unlike
        /// CombinedModules, it also keeps Ids whose modules no longer exist.
        /// </summary>
        public IList<int> CombinedModuleIds
        {
            get
            {
                List<int> result = new List<int>();
                string[] ids = GetParameter("cbmo", "").Split(_idSep);
                int id;

                foreach (string sid in ids)
                {
                    if (Int32.TryParse(sid, out id))
                    {
                        result.Add(id);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Throws for a module that is not a combined meter, and ignores a module that is already
        /// in the list.
        /// </summary>
        public void AddCombinedModule(PWModule mod)
        {
            if (!IsCombi)
            {
                throw new PWDBException(String.Format("AddCombinedModule not allowed for type {0}", this._type));
            }
            if (!CombinedModules.Contains(mod))
            {
                // Trimming the commas first avoids a leading empty entry when the list is empty.
                // Clearing _combinedModules and the network forces both to be re-derived.
                string ids = GetParameter("cbmo", "").Trim(_idSep) + "," + mod.Id.ToString();
                // For example, a stored "3,7" plus Id 9 becomes "3,7,9".
                SetParameter("cbmo", ids);
                mod.ParentModule = this;
                _combinedModules = null;
                _networkId = -1;
                Store(); // save with ID
                mod.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// Throws for a module that is not a combined meter, and returns false when the module is
        /// not in the loaded list.
        /// </summary>
        public bool RemoveCombinedModule(PWModule mod)
        {
            if (!IsCombi)
            {
                throw new PWDBException(String.Format("RemoveCombinedModule not allowed for type {0}", this._type));
            }
            if (!CombinedModules.Remove(mod))
            {
                return false;
            }
            string ids = "," + GetParameter("cbmo", "") + ",";
            // The list is padded with commas, so a single "," + Id + "," replacement removes the
            // Id wherever it appears.
            ids = ids.Replace("," + mod.Id.ToString() + ",", ",").Replace(",,", "");
            // For example, removing 7 from "3,7,9" pads the list to ",3,7,9,", replaces ",7," with
            // "," to give ",3,9,", and stores that. The parsers skip the empty pieces at either
            // end.
            SetParameter("cbmo", ids);
            mod.ParentModule = null;
            _combinedModules = null;
            _networkId = -1;
            Store(); // save with ID
            mod.CallUpdateHandler(false);
            return true;
        }

        /// <summary>
        /// Keyed by the interval-floored time, and each entry collects one value per child module.
        /// </summary>
        Dictionary<DateTime, Dictionary<PWModule, double>> _comboLogCache = null;

		/// <summary>
        /// Processing logs at once from a ComboMeter
		/// </summary>
        public bool SetComboLogEntry(DateTime logdate, PWModule mod, double usage, out double total)
        {
            Dictionary<PWModule, double> cache;
            DateTime date = logdate.Date;
            // The date is floored to its LogInterval bucket: at a 15-minute interval, 10:37
            // becomes 10:30. LogInterval must be nonzero, and CombinedModules must have been read
            // first, because that is where the cache is created.
            logdate=date.AddHours(logdate.Hour).AddMinutes(logdate.Minute - (logdate.Minute%LogInterval)); // setseconds doesnt work properly

            if (!_comboLogCache.TryGetValue(logdate, out cache))
            {
                cache = _comboLogCache[logdate] = new Dictionary<PWModule, double>(CombinedModules.Count);
            }

            cache[mod] = usage;
            total = 0.0;
            // The total is only reported once every child has supplied a value for that bucket.
            if (cache.Count != CombinedModules.Count)
            {
                return false;
            }
			// For example, two children report 10 and 15 for the 10:30 bucket: the first call
			// returns false with a total of 0, and the second returns true with 25. A repeated
			// value from the same child overwrites its entry, so it is not counted twice.
			foreach(KeyValuePair<PWModule, double> kvp in cache)
            {
                total += kvp.Value;
            }
            return true;
        }

        PWModule _ZEParentModule = null;

        public PWModule ZEParentModule
        {
            get
            {
                if (_ZEParentModule == null)
                {
                    // The parent is stored as the ZE's MAC in "zepa" and resolved through the
                    // string GetByAddress on the first read. A missing parameter leaves the cache
                    // null, so the lookup is tried again on the next read.
                    string mac = GetParameter("zepa", null);
                    if (mac != null)
                    {
                        PWModule zem = GetByAddress(mac);
                        _ZEParentModule = (zem.Id <= 0) ? null : zem;

                        if ((_ZEParentModule != null) && !String.IsNullOrEmpty(MACAddress) && MACAddress.StartsWith("EN"))
                        { 
                            // The child's MAC is rebuilt from the ZE MAC, from index 12 onward,
                            // plus "EN" and the existing suffix. The existing MAC must already
                            // contain "EN".
                            MACAddress = zem.MACAddress.Substring(12) + "EN" + MACAddress.Split(new string[] { "EN" },StringSplitOptions.None)[1];
                        }
                    }
                }
                return _ZEParentModule;
            }
            // Throws unless this is an EnOcean module and the new parent is a ZE. Attaching stores
            // the parent's MAC and rebuilds this module's MAC, renaming it through the MACAddress
            // setter. With a 16-character ZE MAC "0123456789ABCDEF", a child "...EN12" becomes
            // "CDEFEN12". Detaching clears "zepa" and keeps the MAC.
            set
            {
                if (!IsEnOcean)
                {
                    throw new PWDBException(String.Format("Not an EnOcean module: {0}:{1} ", Name, Type));
                }
                if (value != _ZEParentModule)
                {
                    if (value == null)
                    {
                        SetParameter("zepa",null);
                    }
                    else
                    {
                        if (!value.IsZE)
                        {
                            throw new PWDBException(String.Format("Not a ZE module: {0}:{1} ", Name, _type));
                        }
                        SetParameter("zepa", value.MACAddress);
                        MACAddress = value.MACAddress.Substring(12) + "EN" + MACAddress.Split(new string[] { "EN" }, StringSplitOptions.None)[1];
                    }
                    _ZEParentModule = value;
                }
            }
        }

        List<PWModule> _zechilds = null;

        public List<PWModule> ZEChildModules
        {
            get
            {
                // Null for any module that is not a ZE.
                if (!IsZE)
                {
                    return null;
                }
                if (_zechilds == null)
                {
                    _zechilds = new List<PWModule>(8);

                    lock (_zechilds)
                    {
                        string[] mprs = GetParameter("zemo", "").Split(_idSep);

                        foreach (string mpr in mprs)
                        {
                            // Only entries that contain "EN" are looked up. Entries that are just
                            // "EN"+suffix get this module's MAC prefix added.
                            if (mpr.Contains("EN")) // no leakage
                            {
                                PWModule m = GetByAddress(mpr);
                                if (m.Id == 0 && mpr.StartsWith("EN")) // update legacy missing high oct.
                                {
                                    m = GetByAddress(MACAddress.Substring(12)+ mpr);
                                }
                                if ((m.Id > 0) && !_zechilds.Contains(m))
                                {
                                    _zechilds.Add(m);
                                    // Assigned through the setter, so each child found here gets
                                    // this module as its ZE parent, which can rewrite the child's
                                    // MAC.
                                    m.ZEParentModule = this;
                                }
                            }
                        }
                    }
                }
                return _zechilds;
            }
        }

        /// <summary>
        /// Detaches each loaded child and clears its commands, then empties the stored list and the
        /// cache. The module is not stored here.
        /// </summary>
        public void ZEClearChildModuleList()
        {
            if (!IsZE)
            {
                throw new PWDBException(String.Format("Not a ZE module: {0}:{1} ", Name, _type));
            }

            List<PWModule> children = ZEChildModules;
            lock (children)
            {
                foreach (PWModule m in children)
                {
                    m.ZECommands = null;
                    m.ZEParentModule = null;
                }
            }
            SetParameter("zemo", "");
            _zechilds = null;
        }

        /// <summary>
        /// Children are stored by MAC, not by Id. The MAC is appended before the child's parent
        /// setter rewrites it, so the stored entry holds the MAC as it was before that rewrite.
        /// </summary>
        public void ZEAddChildModule(PWModule enmod)
        {
            if (!IsZE)
            {
                throw new PWDBException(String.Format("Not a ZE module: {0}:{1} ", Name, _type));
            }
            if (!enmod.IsEnOcean)
            {
                throw new PWDBException(String.Format("Not an EnOcean module: {0}:{1} ", enmod.Name, enmod.Type));
            }
            if (!ZEChildModules.Contains(enmod))
            {
                string mods = GetParameter("zemo", "").Trim(_idSep) + "," + enmod.MACAddress;
                SetParameter("zemo", mods);
                enmod.ZEParentModule = this;
                _zechilds = null;
                _networkId = -1;
                Store();
                enmod.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// Throws for a module that is not a ZE or a child that is not EnOcean, and returns true in
        /// every other case, even when the MAC was not in the list.
        /// </summary>
        public bool ZERemoveChildModule(PWModule enmod)
        {
            if (!IsZE)
            {
                throw new PWDBException(String.Format("Not a ZE module: {0}:{1} ", Name, _type));
            }
            if (!enmod.IsEnOcean)
            {
                throw new PWDBException(String.Format("Not an EnOcean module: {0}:{1} ", enmod.Name, enmod.Type));
            }
            string mods = GetParameter("zemo", "");
            // Removing the MAC can leave a doubled comma, and it is collapsed into one.
            mods = mods.Replace(enmod.MACAddress, "").Replace(",,", ",");
            // For example, removing "B" from "A,B,C" gives "A,,C", which is collapsed to "A,C".
            SetParameter("zemo", mods);
            enmod.ZEParentModule = null;
            _zechilds = null;
            _networkId = -1;
            Store();
            enmod.CallUpdateHandler(false);
            return true;
        }

        Dictionary<int, PWZECmdEntry> _zeCommands = null;

        /// <summary>
        /// Held only in memory. ZEClearChildModuleList sets each child's commands to null.
        /// </summary>
        public Dictionary<int, PWZECmdEntry> ZECommands
        {
            get
            {
                return _zeCommands;
            }
            set
            {
                _zeCommands = value;
            }
        }

        public string Subtype
        {
            get
            {
                return GetParameter("sbtp", "");
            }
            set
            {
                SetParameter("sbtp", value);
            }
        }


        double _co2ppm=0;
        public double CO2ppm
        {
            get
            {
                return _co2ppm;
            }
            set
            {
                _co2ppm = value;
                CallUpdateHandler(true);
            }
        }

        /// <summary>
        /// The same set as Unassignables without TYPE_MC and with TYPE_LGZED added. RoomlessList
        /// filters on it.
        /// </summary>
        public bool IsRoomAssignable
        {
            get
            {
                switch (Type)
                {
                    case PWModule.TYPE_SWITCH:
                    case PWModule.TYPE_SENSE:
                    case PWModule.TYPE_SCAN:
                    case PWModule.TYPE_LGZED:
                        return true;
                }
                if (IsEnOcean)
                {
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Stored as the enum's integer value, and reads Closed when unset.
        /// </summary>
        public PWEnum.PowerUpRelayState PowerUpRelayState
        {
            get
            {
                return (PWEnum.PowerUpRelayState)GetParameter("purs", (int)PWEnum.PowerUpRelayState.Closed);
            }
            set
            {
                SetParameter("purs", (int)value);
            }
        }
        #endregion
    }
}
