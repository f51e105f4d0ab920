/*
 * Wraps one appliance row and keeps a shared, lazily loaded cache of all live appliances, with
 * static lookups by id, uuid, name, type and serial. Most instance state comes from row columns or
 * keyed parameters, and several setters raise events or the update handler as a side effect.
 * Module, room, groups and image name are resolved on first read and cached until Refresh clears
 * them. Init must run first, because `_instance` is used as Root and for every id query.
 * GetAccumulatedUsage and the schedule members combine these per-appliance values across sets of
 * appliances or groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWAppliance : PWClassObject, PWScheduleItem.IOwner
    {
        #region Static functions & variables

        /// <summary>
        /// Keeps the order of `ids` and resolves each one through Get. Ids whose result has no
        /// positive Id or has an empty Name are dropped without notice. The capacity `ids.Count` is
        /// only an upper bound.
        /// </summary>
        public static List<PWAppliance> ToList(List<int> ids)
        {
            List<PWAppliance> res = new List<PWAppliance>(ids.Count);
            PWAppliance a;
            foreach (int id in ids)
            {
                a = PWAppliance.Get(id);
                if (a.Id > 0 && a.Name.Length>0) res.Add(a);
            }
            return res;
        }

        /// <summary>
        /// Orders by Name through the dictionary's default string comparer. When two appliances
        /// share a name, the first one met is kept. Any exception from the lookup or the add skips
        /// that appliance. Unlike ToList, empty names are not filtered out.
        /// </summary>
        public static List<PWAppliance> ToSortedList(List<int> ids)
        {
            SortedDictionary<string, PWAppliance> dict = new SortedDictionary<string, PWAppliance>();
            PWAppliance a;
            foreach (int id in ids)
            {
                a = PWAppliance.Get(id);
                try
                {
                    if (a.Id > 0 && !dict.ContainsKey(a.Name)) dict.Add(a.Name, a);
                }
                catch { };
            }

            List<PWAppliance> res = new List<PWAppliance>(ids.Count);
            foreach (KeyValuePair<string, PWAppliance> kvp in dict)
            {
                res.Add(kvp.Value);
            }
            return res ;
        }
        
        /// <summary>
        /// Filled from Root on the first read of TypeList and never reset by ClearList, so Init
        /// must have run before that first read.
        /// </summary>
        internal static Dictionary<string, PWType> _typeList = null;
        public static Dictionary<string, PWType> TypeList
        {
            get
            {
                if (PWAppliance._typeList == null)
                    PWAppliance._typeList = PWAppliance.Root.GetTypeList();
                return PWAppliance._typeList;
            }
        }

        /// <summary>
        /// Rebuilt from Root and TypeList on every read.
        /// </summary>
        public static IList<PWItem> TypeIList { get { return PWAppliance.GetTypeIList(PWAppliance.Root, PWAppliance.TypeList); } }

        /// <summary>
        /// Collects the distinct appliance types of `appls`, deduplicated by the string form of
        /// each type's Key, then sorts them. For example, appliances typed "lamp", "lamp" and "tv"
        /// give two entries. The lock is on `appls` itself, so writers must lock the same list.
        /// </summary>
        public static List<PWItem> GetTypeList(IList<PWAppliance> appls)
        {
            List<string> l = new List<string>();
            List<PWItem> res = new List<PWItem>();
            PWType t;
            lock(appls)
            foreach (PWAppliance a in appls)
            {
                t = PWValnelix.GetApplianceType(a.Type);
                if (!l.Contains(t.Key.ToString()))
                {
                    l.Add(t.Key.ToString());
                    res.Add(t);
                }
            }

            res.Sort();

            return res;
        }

        /// <summary>
        /// Returns the distinct ImageName values across the shared List in first-seen order.
        /// Because it uses a linear Contains, the cost is quadratic in the number of appliances.
        /// </summary>
        public static List<string> GetUsedImageNames()
        {
            string name;
            List<string> res = new List<string>();
            lock (PWAppliance.List)
            foreach(PWAppliance a in PWAppliance.List)
            {
                name = a.ImageName;
                if (!res.Contains(name))
                    res.Add(name);
            }

            return res;
        }
        
        /// <summary>
        /// Prototype with id 0, created by Init and exposed as Root. The static id queries below go
        /// through it, so they fail before Init has run.
        /// </summary>
        internal static PWAppliance _instance = null;
        public static PWClassObject Root { get { return PWAppliance._instance; } }

        internal static string _tablename = null;

        /// <summary>
        /// Backing cache for List. Setting it to null here makes the next List read fetch it again
        /// from the table.
        /// </summary>
        private static List<PWAppliance> _appliances = null;
        public override bool ClearList()
        {
            PWAppliance._appliances = null;

            return true;
        }

        /// <summary>
        /// This overload and the two below set the owning module's SendBroadcastGroups before the
        /// base deletion runs.
        /// </summary>
        public override void Delete()
        {
            if (Module != null) Module.SendBroadcastGroups = true;
            base.Delete();
        }

        public override void Delete(bool deleteChilds)
        {
            if (Module != null) Module.SendBroadcastGroups = true;
            base.Delete(deleteChilds);
        }

        public override void HardDelete(bool deleteChilds)
        {
            if (Module != null) Module.SendBroadcastGroups = true;
            base.HardDelete(deleteChilds);
        }

        public override int Store()
        {
            return base.Store();
        }
        #endregion Static functions & variables

        public static IList<PWAppliance> List
        {
            get
            {
                // The filter keeps rows never deleted, rows whose DeletedDate is before
                // CreatedDate, and only rows with Status >= 0, sorted by Name. The returned object
                // is the shared cache itself, so enumerating code locks on it.
                if (PWAppliance._appliances == null) return PWAppliance._appliances = PWAppliance.ToList(PWAppliance._instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name"));
                return  PWAppliance._appliances;
            }
        }

        /// <summary>
        /// The Complete List of Ids
        /// </summary>
        public static List<int> ListAllIds { get { return PWAppliance._instance.FetchIds("[Id]>0", "[Name]"); } }

        /// <summary>
        /// Reads List only for its side effect of filling `_appliances` before locking it. The
        /// comparison with Type is exact and Type is always lowercase, so `type` must be passed in
        /// lowercase. When two appliances of the type share a name, the later one is renamed with
        /// FindNextName and stored, so this method can write to the table. The result is ordered by
        /// name.
        /// </summary>
        public static List<PWAppliance> ListByType(string type)
        {
            SortedDictionary<string, PWAppliance> app = new SortedDictionary<string, PWAppliance>();

            if (_appliances == null)
            {
                var l = PWAppliance.List;
            }
            lock (_appliances)
            foreach(PWAppliance a in _appliances)
            {
                if (a.Type == type)
                {
                    if (app.ContainsKey(a.Name))
                    {
                        a.Name = a.FindNextName(a.Name);
                        a.Store();
                    }

                    app.Add(a.Name, a);
                }
            }

            return new List<PWAppliance>(app.Values);
        }

        /// <summary>
        /// Same filter as List, but it queries on every read and does not drop nameless rows.
        /// </summary>
        public static List<int> Ids { get { return PWAppliance._instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name"); } }
        /// <summary>
        /// A null filter also returns deleted rows; ToList still drops rows without an Id or a
        /// name.
        /// </summary>
        public static List<PWAppliance> ListAll { get { return PWAppliance.ToList(PWAppliance._instance.FetchIds(null, "Name")); } }

        /// <summary>
        /// Triggers the load of the cache when it is empty.
        /// </summary>
        public static int Count { get { return PWAppliance.List.Count; } }

        public static List<PWAppliance> ModulelessList
        {
            get
            {
                // Builds a snapshot copy under the list's lock, so callers can keep the result
                // after the lock is released.
                lock (List)
                {
                    List<PWAppliance> res = new List<PWAppliance>(PWAppliance.List.Count);
                    foreach(PWAppliance appl in PWAppliance.List)
                    {
                        if (appl.Module == null) res.Add(appl);
                    }
                    return res;
                }
            }
        }
        public static IList<PWAppliance> RoomlessList
        {
            get
            {
                lock (List)
                {
                    List<PWAppliance> res = new List<PWAppliance>(PWAppliance.List.Count);
                    foreach (PWAppliance appl in PWAppliance.List)
                    {
                        if (appl.Room == null) res.Add(appl);
                    }
                    return res;
                }
            }
        }

        public static PWFormattedLogDataList GetAccumulatedUsage(IList<PWAppliance> appls)
        {
            // Defaults to an hourly usage view of electricity data.
            return PWAppliance.GetAccumulatedUsage(appls, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Usage, PWEnum.LogDataType.ElectricityUsage);
        }

        /// <summary>
        /// Central units (type starting "pwcentral"), "submeter" appliances and SkipInTotals
        /// appliances are each left out unless every appliance in `appls` is of that kind. This
        /// lets a set made only of, say, central units still produce totals. For example,
        /// {pwcentral1, fridge} clears `no_central`, so only the fridge is summed.
        /// </summary>
        public static PWFormattedLogDataList GetAccumulatedUsage(IList<PWAppliance> appls, PWEnum.LogPeriodType logtype, PWEnum.LogViewType viewtype, PWEnum.LogDataType datatype)
        {
            PWFormattedLogDataList f = new PWFormattedLogDataList(logtype, viewtype, datatype);
            
            bool skip_all = true;
            bool no_central = true;
            bool no_submeters = true;

            foreach (PWAppliance a in appls)
            {
                if (skip_all && !a.SkipInTotals) skip_all = false;
                if (no_central && !a.Type.StartsWith("pwcentral")) no_central = false;
                if (no_submeters && a.Type != "submeter") no_submeters = false;
                // Stops scanning as soon as all three flags are false, because further appliances
                // cannot set them back.
                if (!skip_all && !no_central && !no_submeters) break;
            }

            List<PWAppliance> apps = new List<PWAppliance>(appls.Count);
            foreach (PWAppliance a in appls)
            {
                if (no_central || !a.Type.StartsWith("pwcentral"))
                    if (no_submeters || a.Type != "submeter")
                        if (skip_all || !a.SkipInTotals)
                        {
                            apps.Add(a);
                        }
            }

            // Stays true only if `appls` is non-empty and no included appliance reported a usage
            // of zero or more. A usage of 0 takes the usage branch and clears it.
            bool all_read_only = appls.Count > 0;
            double c;
            foreach (PWAppliance a in apps)
            {
                try
                {
                    c = a.CurrentUsage;
                    // A negative reading counts as production. For example, readings of -50 and 20
                    // give production 50 and usage 20, net -30, so `isproduction` is true. Any
                    // exception from reading CurrentUsage skips that appliance.
                    if (c < 0) f.totalproduction += -a.CurrentUsage;
                    else
                    {
                        f.totalusage += a.CurrentUsage;
                        all_read_only = false;
                    }
                }
                catch { }
            }
            double total = f.totalusage + f.totalpeakusage - (f.totalproduction + f.totalpeakproduction);
            f.isproduction = total < 0 || (total==0 && all_read_only == true);

            return f;
        }

        public override string TableName
        {
            get { return PWAppliance._tablename; }
        }

        /// <summary>
        /// Runs once; later calls return at once. The table name comes from the runtime type of the
        /// instance that calls it.
        /// </summary>
        public override void Init()
        {
            if (PWAppliance._instance != null) return;
            PWAppliance._tablename = PWDataObject.GetTableName(GetType());

            PWAppliance._instance = new PWAppliance(0);
        }

        /// <summary>
        /// Callers treat a result with Id &lt;= 0 as not found (see ToList and Find).
        /// </summary>
        public static PWAppliance Get(int id)
        {
            return (PWAppliance)PWClassObject.Get(typeof(PWAppliance), id);
        }

        public static PWAppliance GetByUuid(string uuid)
        {
            return (PWAppliance)PWClassObject.GetByUuid(typeof(PWAppliance), uuid);
        }

        public static PWAppliance GetByUuid(string uuid, bool undelete)
        {
            return (PWAppliance)PWClassObject.GetByUuid(typeof(PWAppliance), uuid, undelete);
        }


        /// <summary>
        /// Same as Get, but returns null instead of the placeholder object when no row exists.
        /// </summary>
        public static PWAppliance Find(int id)
        {
            PWClassObject res = PWAppliance.Get(id);
            if (res.Id <= 0) return null;
            return (PWAppliance)res;
        }

        public static PWAppliance GetByName(string name)
        {
            return (PWAppliance)PWClassObject.GetByName(typeof(PWAppliance), name);
        }

        /// <summary>
        /// Matches on the "serl" parameter. With a type, the search goes through ListByType, which
        /// may rename and store duplicates. If nothing matches, it returns an unsaved object from
        /// Get(0) with that serial and the type, or "zz_misc" when no type is given. The Type
        /// setter lowercases it, and the caller must Store the object.
        /// </summary>
        public static PWAppliance GetBySerial (string type, string serial)
        {
            IList<PWAppliance> apps = type != null ? PWAppliance.ListByType(type) : PWAppliance.List;
            foreach(PWAppliance appl in apps)
            {
                if(appl.GetParameter("serl", "") == serial) return appl;
            }
            PWAppliance res = PWAppliance.Get(0);

            res.SetParameter("serl", serial);
            res.Type = type != null ? type : "zz_misc";
        
            return res;
        }

        public static PWAppliance GetFromHistory(int id, DateTime date) { return (PWAppliance)PWClassObject.GetFromHistory(typeof(PWAppliance), id, date); }
        public static PWAppliance GetFromHistory(int id, DateTime firstdate, DateTime lastdate) { return (PWAppliance)PWClassObject.GetFromHistory(typeof(PWAppliance), id, firstdate, lastdate); }

        /// <summary>
        /// Returns the first appliance in List whose tariff type has no tariff for `date` (null or
        /// Id &lt;= 0), or null when every appliance has one. TariffType is cast to LogDataType for
        /// the lookup.
        /// </summary>
        public static PWAppliance CheckForTariffs(DateTime date)
        {
            foreach (PWAppliance ap in List)
            {
                PWTariff tariff = PWTariff.GetByDate(date, (PWEnum.LogDataType)ap.TariffType);
                if (tariff == null || tariff.Id <= 0) return ap;
            }
            return null;
        }

        /// <summary>
        /// -1 means not resolved yet and 0 means resolved with no parent. Refresh sets both back to
        /// -1.
        /// </summary>
        internal int _moduleId = -1;
        internal int _roomId = -1;

        public PWAppliance() { }

        public PWAppliance(int id)
            : base(id)
        {
            // A new unsaved object gets the minimum date in all three date columns, and zero in
            // the switch, network and total columns.
            if (id == 0) this["FirstSeenDate"] = this["LastSeenDate"] = this["ResetDate"] = Constant.VALNELIX_MINDATE;
            if (id == 0) this["DoNotSwitch"] = this["NotInNetwork"] = this["TotalUsage"] = 0;
        }

        public PWAppliance(Hashtable row)
            : base(row)
        {
        }

        /// <summary>
        /// The copy leaves out ResetDate and TotalUsage and is stored once before relations are
        /// attached. It gets a fresh name, joins the same groups and room, and takes a copy of the
        /// schedule if there is one. The module is moved rather than shared: it is removed from
        /// this appliance and added to the copy. Refresh then clears this object's stale module
        /// cache before the copy is stored again.
        /// </summary>
        public override PWClassObject Clone()
        {
            PWAppliance res = this.Clone(new string[] {"ResetDate", "TotalUsage"}) as PWAppliance;
            res.Store();
            res.Name = PWAppliance.FindNextName(typeof(PWAppliance), this.Name);

            foreach (PWGroup group in Groups)
            {
                group.AddAppliance(res);
            }

            if (Room != null) Room.AddAppliance(res);

            if (Module != null)
            {
                PWModule m = Module;
                m.RemoveAppliance(this);
                m.AddAppliance(res);
            }

            if (ScheduleItem.Id > 0) PWScheduleItem.Set(res, ScheduleItem.ScheduleId, ScheduleItem.Priority);

            Refresh();
            res.Store();

            return res;
        }

        /// <summary>
        /// Held in memory only and set by the LastSeenDate setter. LastSeenSeconds reads it, so
        /// after a load it counts from the minimum date until the setter has run.
        /// </summary>
        private DateTime _lastSeenDate = Constant.VALNELIX_MINDATE;

        internal List<PWGroup> _groups = null;
        
        /// <summary>
        /// Clears the lazy caches under the same lock as Groups, so the next reads of Module, Room,
        /// Groups and ImageName resolve them again.
        /// </summary>
        public override bool Refresh()
        {
            lock (this)
            {
                this._moduleId = -1;
                this._module = null;
                this._roomId = -1;
                this._room = null;
                this._groups = null;

                this._imageName = null;
            }
            this._updateGateway();

            return base.Refresh();
        }
        
        private string _type = null;
        /// <summary>
        /// Cached after the first read. Both the getter and the setter lowercase the value, and the
        /// setter writes the lowercase form back to the row.
        /// </summary>
        public string Type
        {
            get {
                if (this._type != null) return this._type;
                return this._type = this["Type"].ToString().ToLower();
            }
            set { this["Type"] = this._type = value.ToLower(); }
        }

        public double TotalUsageToday { get; set; }

        private double _currentUsage = 0;
        /// <summary>
        /// The update handler runs on every set, but events fire only when the value rounded to an
        /// integer changes: "pwr0" when it becomes 0, otherwise "pwru". For example, 10.2 to 10.4
        /// fires no event, while 0.4 to 0.6 fires "pwru". Math.Round rounds half to even, so 0.5
        /// rounds to 0.
        /// </summary>
        public double CurrentUsage
        {
            get { return this._currentUsage; }
            set 
            { 
                int old_val = (int)Math.Round(this._currentUsage);
                this._currentUsage = value;
                base.CallUpdateHandler(true);
                if (old_val != (int)Math.Round(value))
                {
                    if ((int)Math.Round(value) == 0) this.DoEvent("pwr0");
                    else this.DoEvent("pwru", value);
                }
            }
        }

        public DateTime LastSeenDate
        {
            get { return this.ID > 0 ? (DateTime)this["LastSeenDate"] : Constant.VALNELIX_MINDATE; }
            // Raises FirstSeenDate to CreatedDate when it is earlier, then stores at once, so each
            // assignment writes to the table.
            set
            {
                this["LastSeenDate"] = this._lastSeenDate = value;
                if (this.FirstSeenDate < CreatedDate) FirstSeenDate = CreatedDate;
                this.Store();
                this.CallUpdateHandler(true);
            }
        }
        public int LastSeenSeconds
        {
            // Unsaved objects report int.MaxValue.
            get { return this.ID > 0 ? (int)DateTime.Now.Subtract(this._lastSeenDate).TotalSeconds : int.MaxValue; }
        }
        public DateTime FirstSeenDate
        {
            get { return this.ID > 0 ? (DateTime)this["FirstSeenDate"] : Constant.VALNELIX_MINDATE; }
            set { this["FirstSeenDate"] = value; }
        }
        
        /// <summary>
        /// The DoNotSwitch column holds three states: 0 is the default, 1 is set by this setter,
        /// and 2 is set when DoRespondToBroadcasts is set to true. The getter is true for any value
        /// above 0, or when the module has no relay. The module is flagged only when the stored
        /// value actually changes.
        /// </summary>
        public bool DoNotSwitchOff
        {
            get
            {
                return this.ID > 0 && (this.Module != null && !this.Module.HasRelay || (int)this["DoNotSwitch"] > 0);
            }
            set
            {
                int v = value ? 1 : 0;
                if ((int)this["DoNotSwitch"] != v)
                {
                    this["DoNotSwitch"] = value ? 1 : 0;
                    if (Module != null) Module.SendBroadcastGroups = true;
                }
            }
        }

        /// <summary>
        /// False only when the column is exactly 1. Setting it to true stores 2, which also makes
        /// DoNotSwitchOff true; setting it to false stores 1, which makes DoNotSwitchOff true as
        /// well.
        /// </summary>
        public bool DoRespondToBroadcasts
        {
            get
            {
                return this.ID > 0 && ! ((int)this["DoNotSwitch"] == 1);
            }
            set
            {
                this["DoNotSwitch"] = value ? 2 : 1;
                if (Module != null) Module.SendBroadcastGroups = true;
            }
        }

        public bool NotInNetwork
        {
            get
            {
                // Unsaved objects always count as not in a network.
                return this.ID == 0 || (int)this["NotInNetwork"] > 0;
            }
            set
            {
                this["NotInNetwork"] = value ? 1 : 0;
            }
        }
        public bool NotInAnyNetwork
        {
            get
            {
                // The check on ModuleId comes before Module is read, so Module is never read when
                // there is no module. A module whose NetworkId is 0 also counts as not in any
                // network.
                return this.ID == 0 || this.ModuleId <= 0 || this.Module.NetworkId == 0 || (int)this["NotInNetwork"] > 0;
            }
        }

        private bool _poweredOn = false;
        public bool PoweredOn
        {
            get
            {
                // A module without a relay makes this true whatever the stored flag says.
                return this._poweredOn || this.Module != null && !this.Module.HasRelay;
            }
            set
            {
                bool old_val = this._poweredOn;
                this._poweredOn = value;
                this.CallUpdateHandler(true);
                // The change check compares the stored flag, not the getter, so "swtc" can fire
                // even when the getter's result does not change.
                if (value != old_val) this.DoEvent("swtc", value);
            }
        }

        public double TotalUsage 
        { 
            get
            {
                return this.ID > 0 ? (double)this["TotalUsage"] : 0;
            }
            set
            {
                this["TotalUsage"] = value;
                this.CallUpdateHandler(false);
            }
        }
        public int TariffType
        {
            get { return this.ID > 0 ? (int)this["TariffType"] : 1; }
            // Values of 0 or below are stored as 1, and unsaved objects report 1.
            set { this["TariffType"] = value > 0 ? value : 1; }
        }

        public bool IsProducer
        {
            get { return this.GetParameter("ispd", false); }
            set { this.SetParameter("ispd", value); }
        }

        public override bool IsReadOnly
        {
            // True when the already loaded module is read-only, when there is a gateway whose type
            // is not "modbus", or when the "isro" flag is set. It uses the field `_module` rather
            // than Module, so that branch is false until the module has been resolved. The setter
            // changes only the flag.
            get { return this._module != null && this._module.IsReadOnly || this.Gateway != null && this.Gateway.Type!="modbus" || this.GetParameter("isro", false); }
            set { this.SetParameter("isro", value);}
        }
        public bool NoDataUpload
        {
            get { return this.GetParameter("noup", false); }
            set { this.SetParameter("noup", value); }
        }

        public string Serial
        {
            get { return this.GetParameter("serl", ""); }
            // Passes non-emptiness as the condition, so null or empty values are not written
            // through.
            set { this.SetParameterIf("serl", value, !string.IsNullOrEmpty(value)); }
        }

        public bool SkipInTotals
        {
            get
            {
                // Forced to true for appliances on an energy-meter module; the setter changes only
                // the stored column.
                return this.ID > 0 && (this.Module !=null && this.Module.Type == PWModule.TYPE_EMETER || (int)this["SkipInTotals"] > 0);
            }
            set
            {
                this["SkipInTotals"] = value ? 1 : 0;
            }
        }

        public DateTime TotalResetDate
        {
            // A reading side effect: a stored ResetDate earlier than VALNELIX_VALIDDATE (such as
            // the minimum date set by the constructor) is replaced in the row by the date part of
            // CreatedDate, without storing.
            get { return this.ID > 0 ? (DateTime)this["ResetDate"] < Constant.VALNELIX_VALIDDATE ? (DateTime)(this["ResetDate"] = CreatedDate.Date) : (DateTime)this["ResetDate"] : Constant.VALNELIX_MINDATE; }
            set { this["ResetDate"] = value; }
        }

        private string _imageName = null;
        /// <summary>
        /// Cached until Refresh. A module's image is used when the module type is 1000 or more and
        /// either the module does not act like its own type or the appliance type is "submeter" or
        /// exactly "pwcentral". Otherwise the appliance type's image is used, and unsaved objects
        /// use "appliance".
        /// </summary>
        public override string ImageName
        {
            get
            {
                if (this._imageName != null) return this._imageName;

                if (this.ID <= 0) return this._imageName = "appliance";

                if (Module != null && Module.Type >= 1000 && (Module.Type != Module.ActLikeType || this.Type == "submeter" || this.Type == "pwcentral")) 
                    return this._imageName = Module.ImageName;

                return this._imageName = PWValnelix.GetApplianceType(this.Type).ImageName;
            }
        }

        private bool _online = false;
        /// <summary>
        /// Recomputed on every read. Reading it fires "onln" when the result differs from the last
        /// read, so even a status check can raise the event.
        /// </summary>
        public bool Online
        {
            get
            {
                bool old_online = this._online;

                this._online = ID > 0 && this.ModuleId > 0 && !NotInNetwork && Module.Online;
                
                if (this._online != old_online) DoEvent("onln");

                return this._online;
            }
        }

        public PWEnum.SwitchState SwitchStatus
        {
            get
            {
                // An offline appliance reports Unknown whatever PoweredOn says.
                if (!Online) return PWEnum.SwitchState.Unknown;
                return PoweredOn ? PWEnum.SwitchState.On : PWEnum.SwitchState.Off;
            }
        }

        public string SwitchStatusName
        {
            get
            {
                switch (SwitchStatus)
                {
                    case PWEnum.SwitchState.On: return "on";
                    case PWEnum.SwitchState.Off: return "off";
                    default: return "unknown";
                }
            }
        }

        internal PWModule _module = null;
        /// <summary>
        /// When Find gives no module, the id becomes 0 rather than -1, so no new lookup happens
        /// until Refresh. `_updateRoom` follows the same rule.
        /// </summary>
        internal void _updateModule()
        {
            this._moduleId = this.GetParentId(typeof(PWModule));
            this._module = PWModule.Find(this._moduleId);
            if (this._module == null) this._moduleId = 0;
        }

        public int ModuleId 
        {
            get
            {
                if (this._moduleId < 0)
                    this._updateModule();
                return this._moduleId;
            }
        }
        public PWModule Module
        {
            get
            {
                if (this._moduleId < 0)
                    this._updateModule();
                return this._module;
            } 
        }
        
        internal PWRoom _room = null;
        internal void _updateRoom()
        {
            this._roomId = this.GetParentId(typeof(PWRoom));
            this._room = PWRoom.Find(this._roomId);
            if (this._room == null) this._roomId = 0;
        }
        public int RoomId 
        {
            get
            {
                if (this._roomId < 0)
                    this._updateRoom();
                return this._roomId;
            }
        }
        public PWRoom Room
        {
            get
            {
                if (this._roomId < 0)
                    this._updateRoom();
                return this._room;
            }
            // Does nothing when the value equals the current room; otherwise the appliance is
            // removed from the old room before being added to the new one.
            set
            {
                if (Room != value)
                {
                    if (Room != null) Room.RemoveAppliance(this);
                    if (value != null) value.AddAppliance(this);
                    this.CallUpdateHandler(false);
                }
            }
        }
        public IList<PWGroup> Groups
        {
            get
            {
                // Locks on this object, the same lock Refresh takes, so a Refresh cannot run
                // between the check and the fill.
                lock (this)
                {
                    if (this._groups != null) return this._groups;
                    return this._groups = PWGroup.ToList(base.GetRelatedIds(typeof(PWGroup)));
                }
            }
        }
        
        /// <summary>
        /// Looked up again on every read, with no caching.
        /// </summary>
        public PWScheduleItem ScheduleItem { get { return PWScheduleItem.GetByOwner(this); } }

        /// <summary>
        /// Returns an empty list when the module has no clock; an appliance without a module still
        /// gets its schedules. It gathers each group's active schedule and the appliance's own
        /// item, keeping only those with a nonzero ScheduleId, then orders them with
        /// PWScheduleItem.Sort.
        /// </summary>
        public List<PWScheduleItem> GetScheduleStack()
        {
            List<PWScheduleItem> res = new List<PWScheduleItem>();
            if (this.Module != null && !this.Module.HasClock) return res;

            PWScheduleItem si;
            foreach (PWGroup g in this.Groups)
            {
                si = g.ActiveSchedule;
                if (si.ScheduleId != 0) res.Add(si);
            }

            si = ScheduleItem;
            if (si.ScheduleId != 0) res.Add(si);

            PWScheduleItem.Sort(res);

            return res;
        }

        public bool HasScheduleConflict
        {
            get
            {
                List<PWScheduleItem> sis = this.GetScheduleStack();
                if (sis.Count <= 1) return false;
                // A conflict means the first two stacked items have sis[0].Priority >=
                // sis[1].Priority; for example, priorities 3 and 3 conflict. ConflictedSchedule
                // uses the same test and returns the second item.
                return sis[0].Priority >= sis[1].Priority;
                }
        }

        public PWScheduleItem ConflictedSchedule
        {
            get
            {
                List<PWScheduleItem> sis = this.GetScheduleStack();

                if (sis.Count > 1 && sis[0].Priority >= sis[1].Priority) return sis[1];

                return null;
            }
        }

        public PWScheduleItem ActiveSchedule
        {
            get
            {
                List<PWScheduleItem> sis = this.GetScheduleStack();

                // Never returns null: an empty stack gives a new blank item.
                if (sis.Count <= 0) return new PWScheduleItem();

                return sis[0];
            }
        }

        /// <summary>
        /// Held in memory only, not in a row column.
        /// </summary>
        public PWRoom UseLogFromRoom { get; set; }

        public bool JpIsHazardous
        {
            // True unless "jphz" is exactly "N", so an unset parameter counts as true.
            // JpHazardousState reads and writes the same raw value.
            get { return this.GetParameter("jphz", "")!="N"; }
            set { this.SetParameter("jphz", value ? "Y" : "N"); }
        }

        public string JpHazardousState
        {
            get { return this.GetParameter("jphz", ""); }
            set { this.SetParameter("jphz", value); }
        }
    }
}
