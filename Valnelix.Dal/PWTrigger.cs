/*
 * Represents a stored trigger that is tied to a parent module and, optionally, to a parent group,
 * with its fields read and written through the base indexer. Static members keep a lazily loaded,
 * name-deduplicated list of live triggers. They find a trigger by module and port mask, and create
 * or repurpose triggers for a module. Init must run first, because Root, List and Count all depend
 * on the prototype and table name it sets. Instance properties cache the parent module and group
 * until Refresh clears them, and they derive broadcast strings and recent-activity flags from
 * stored dates.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Valnelix.Util;
namespace Valnelix.Dal
{
	public class PWTrigger : PWClassObject
	{
        /// <summary>
        /// Prototype with Id 0 created by Init. It stays null until Init runs, and List uses it as
        /// the source for FetchIds.
        /// </summary>
        internal static PWTrigger _instance;
        internal static string _tablename;
        private string _imagename;
        /// <summary>
        /// Cached parent module and group, loaded on first access and cleared by Refresh.
        /// </summary>
        internal PWModule _switchmodule;
        internal PWGroup _group;

        /// <summary>
        /// Loads each id and keeps only the first trigger for each name, in id order. On a
        /// duplicate name the later trigger is hard-deleted and the whole scan restarts with fresh
        /// lists. For example, ids [4, 7] that are both named "A" keep 4, delete 7 and rescan. The
        /// loop ends only once a hard-deleted id no longer loads with an Id above zero.
        /// </summary>
        public static List<PWTrigger> ToList(List<int> ids)
        {
            bool again = true;
            List<PWTrigger> rv = null;
            while (again)
            {
                again = false;
                rv = new List<PWTrigger>(ids.Count);
                List<string> names = new List<string>(ids.Count);
                foreach (int id in ids)
                {
                    PWTrigger it = PWTrigger.Get(id);
                    // Ids that load with an Id of zero or less are dropped without any other
                    // action.
                    if (it.Id > 0)
                    {
                        if (!names.Contains(it.Name))
                        {
                            names.Add(it.Name);
                            rv.Add(it);
                        }
                        else
                        {
                            it.HardDelete(false);
                            again = true;
                            break;
                        }
                    }
                }
            }
            return rv;
        }

        public static PWClassObject Root
        {
            get
            {
                return PWTrigger._instance;
            }
        }

        /// <summary>
        /// Dropping the cache makes the next List access query and deduplicate again.
        /// </summary>
        public override bool ClearList()
        {
            PWTrigger._triggers = null;
            return true;
        }

        public override int Store()
        {
            return base.Store();
        }

        public override void Delete()
        {
            // The group link is removed before the base deletion runs. The overload below does the
            // same.
            RemoveFromGroup();
            base.Delete();
        }

        public override void Delete(bool deleteChilds)
        {
            RemoveFromGroup();
            base.Delete(deleteChilds);
        }

        private static List<PWTrigger> _triggers = null;
        public static IList<PWTrigger> List
        {
            get
            {
                if (_triggers == null)
                {
                    // Keeps rows that were never deleted or were deleted before they were
                    // recreated, and whose Status is not negative. The cached result is reused
                    // until ClearList sets it back to null.
                    return PWTrigger._triggers = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name], [CreatedDate]", 0));
                }
                return PWTrigger._triggers;
            }
        }

        public static int Count
        {
            get
            {
                // Queries the store directly with the same filter instead of the cache, so it can
                // differ from List.Count until ClearList runs.
                return PWDataObject.Count(PWTrigger.Root.GetType(), "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0");
            }
        }

        /// <summary>
        /// Collects each distinct module type used by the given triggers, by way of the typecheck
        /// dictionary. Triggers without a module, or with a negative type, are skipped. The loop
        /// works on a copy of the input, and the result is sorted by PWItem's ordering.
        /// </summary>
        public static List<PWItem> GetTypeList(List<PWTrigger> triggers)
        {
            Dictionary<int, PWType> typecheck = new Dictionary<int, PWType>();
            List<PWItem> ls = new List<PWItem>();
            foreach (PWTrigger trigger in new List<PWTrigger>(triggers))
            {
                if (trigger.SwitchModule != null && trigger.SwitchModule.Type >= 0 && !typecheck.ContainsKey(trigger.SwitchModule.Type))
                {
                    typecheck.Add(trigger.SwitchModule.Type, PWValnelix.ModuleTypes[trigger.SwitchModule.Type.ToString()]);
                    ls.Add((PWItem)PWValnelix.ModuleTypes[trigger.SwitchModule.Type.ToString()]);
                }
            }
            ls.Sort();
            return ls;
        }

		public static PWTrigger Get(int id)
		{
            return (PWTrigger)PWClassObject.Get(typeof(PWTrigger), id);
		}
		/// <summary>
		/// Unlike Get, returns null when the loaded object's Id is zero or less.
		/// </summary>
		public static PWTrigger Find(int id)
		{
            PWClassObject obj = PWTrigger.Get(id);
			if (obj.Id <= 0)
			{
				return null;
			}
            return (PWTrigger)obj;
		}

        /// <summary>
        /// Scans the cached list while holding a lock on that list. A match needs the same module
        /// and an exact port mask. When nothing matches it returns Get(0) instead of null, so
        /// callers check for Id == 0.
        /// </summary>
        public static PWTrigger GetByModule(PWModule mod, uint portmask)
        {
            lock (PWTrigger.List)
            {
                foreach (PWTrigger trig in PWTrigger.List)
                {
                    if (trig.SwitchModule == mod && trig.PortMask == portmask)
                    {
                        return trig;
                    }
                }
            }
            return PWTrigger.Get(0);
        }

        /// <summary>
        /// Builds a new list each time, holding the triggers whose group does not resolve. This may
        /// load each trigger's group.
        /// </summary>
        public static List<PWTrigger> GrouplessList
        {
            get
            {
                List<PWTrigger> newlist = new List<PWTrigger>();
                lock (PWTrigger.List)
                {
                    foreach (PWTrigger it in PWTrigger.List)
                    {
                        if (it.BroadcastGroup == null)
                        {
                            newlist.Add(it);
                        }
                    }
                }
                return newlist;
            }
        }

        public void RemoveFromGroup()
        {
            if (this.BroadcastGroup != null)
            {
                this.BroadcastGroup.RemoveTrigger(this);
            }
            else
            {
                // With no resolvable group, any PWGroup parent link is still removed, which covers
                // a link to a group whose Id is not positive.
                RemoveFromParent(typeof(PWGroup));
            }
        }
        /// <summary>
        /// Keeps one trigger per module for the sense boundary: mask 3 for temperature, mask 1 for
        /// humidity, with temperature checked first. A trigger that exists with the other mask is
        /// repurposed. For example, under a temperature boundary with no mask-3 trigger, a mask-1
        /// trigger gets mask 3, is stored, and its group refreshes its send group. If neither mask
        /// exists, a new trigger is created. The method returns null when no boundary kind is set.
        /// </summary>
        public static PWTrigger CorrectTrigger(PWModule mod)
        {
            // An empty action means no boundary, so no lookup or creation happens.
            if (mod.SenseBoundaryAction == "") return null;
            PWTrigger humidityTrigger = PWTrigger.GetByModule(mod, 1);
            PWTrigger temperatureTrigger = PWTrigger.GetByModule(mod, 3);
            if (mod.SenseBoundaryIsTemperature == true)
            {
                if (temperatureTrigger.Id == 0)
                {
                    if (humidityTrigger.Id != 0)
                    {
                        humidityTrigger.PortMask = 3;
                        humidityTrigger.Store();
                        if (humidityTrigger.BroadcastGroup != null)
                        {
                            humidityTrigger.BroadcastGroup.SetSendGroup();
                        }
                        return humidityTrigger;
                    }
                    else
                    {
                        return PWTrigger.CreateFromModule(mod, 3, "Sense_{0}");
                    }
                }
                else
                {
                    return temperatureTrigger;
                }
            }
            else if (mod.SenseBoundaryIsHumidity == true)
            {
                if (humidityTrigger.Id == 0)
                {
                    if (temperatureTrigger.Id != 0)
                    {
                        temperatureTrigger.PortMask = 1;
                        temperatureTrigger.Store();
                        if (temperatureTrigger.BroadcastGroup != null)
                        {
                            temperatureTrigger.BroadcastGroup.SetSendGroup();
                        }
                        return temperatureTrigger;
                    }
                    else
                    {
                        return PWTrigger.CreateFromModule(mod, 1, "Sense_{0}");
                    }
                }
                else
                {
                    return humidityTrigger;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for modules that do not send group broadcasts. An existing trigger for the
        /// module and mask is returned unchanged. Only a new one (Id 0) gets the mask and the
        /// formatted name, is stored, and is linked under the module.
        /// </summary>
        public static PWTrigger CreateFromModule(PWModule mod, uint portmask, string name)
        {
            if (mod.SendsGroupBroadcast == false)
            {
                return null;
            }
            if (name == null)
            {
                name = "{0}_{1}";
            }
            PWTrigger trig = PWTrigger.GetByModule(mod, portmask);
            string bcmac = "";
            switch (mod.Type)
            {
                case 5:
                    // For type 5 the second placeholder becomes "T" for mask 3 and "H" otherwise.
                    // A module "Hall" with "{0}_{1}" gives "Hall_T". Other types use the number,
                    // so mask 2 gives "Hall_2". With "Sense_{0}" the second argument is ignored,
                    // giving "Sense_Hall".
                    bcmac = string.Format(name, mod.Name, portmask == 3 ? "T" : "H");
                    break;
                default:
                    bcmac = string.Format(name, mod.Name, portmask);
                    break;
            }
            if (trig.Id == 0)
            {
                lock (trig)
                {
                    trig.PortMask = portmask;
                    trig.Name = bcmac;
                    trig.Store();
                    trig.AddToParent(mod);
                }
            }
            // Cleared whether or not a trigger was created.
            mod._triggers = null;
            return trig;
        }

        public static PWTrigger GetByName(string name)
        {
            return (PWTrigger)PWClassObject.GetByName(typeof(PWTrigger), name);
        }

		//constructor
        public PWTrigger()
            : base(0) {}

        public PWTrigger(int id)
            : base(id)
		{
            if (this.Id == 0)
            {
                // New unsaved triggers start with PortMask and Task at -1. Read through PortMask,
                // -1 comes back as 4294967295.
                this["PortMask"] = this["Task"] = -1;
                this["Type"] = 0;
            }
		}

        public PWTrigger(Hashtable row)
            : base(row) { }

        /// <summary>
        /// Clears both cached parents so the next access reloads them, and refreshes the previously
        /// cached group as well.
        /// </summary>
        public override bool Refresh()
        {
            PWGroup g = _group;
            _group = null;
            _switchmodule = null;
            if (g != null)
            {
                g.Refresh();
            }
            return base.Refresh();
        }

        public override string TableName
        {
            get { return _tablename; }
        }

        /// <summary>
        /// Only the first call sets the table name and the prototype. Later calls return at once.
        /// </summary>
        public override void Init()
        {
            if (PWTrigger._instance != null)
                return;

            PWTrigger._tablename = PWDataObject.GetTableName(GetType());
            PWTrigger._instance = new PWTrigger(0);
        }

        /// <summary>
        /// Reads the cached module field without loading it. A name such as "trigger_type_5" is
        /// cached only when a module was already cached. The "trigger_type_3" fallback is not
        /// cached, so it is evaluated again later.
        /// </summary>
        public override string ImageName
        {
            get
            {
                if (_imagename == null)
                {
                    if (_switchmodule != null)
                    {
                        return _imagename = "trigger_type_" + _switchmodule.Type;
                    }
                    return "trigger_type_3";
                }
                return _imagename;
            }
        }

        public uint PortMask
        {
            get
            {
                // Stored as int and reinterpreted as uint. The setter reverses the cast, so the
                // full 32-bit mask round-trips.
                return (uint)(int)this["PortMask"];
            }
            set
            {
                this["PortMask"] = (int)value;
            }
        }

        /// <summary>
        /// Loads the parent module under a lock on this trigger. If the module resolves with Id 0,
        /// the trigger deletes itself, including its group link, and the getter returns null. The
        /// Id-0 module stays cached, so the deletion runs once until Refresh.
        /// </summary>
        public PWModule SwitchModule
        {
            get
            {
                lock (this)
                {
                    if (_switchmodule == null)
                    {
                        _switchmodule = PWModule.Get(GetParentId(typeof(PWModule)));
                        if (_switchmodule.Id == 0)
                        {
                            Delete();
                        }
                    }
                    return (_switchmodule != null && _switchmodule.Id > 0) ? _switchmodule : null;
                }
            }
        }

        /// <summary>
        /// The getter returns null whenever the group's Id is not positive. The setter does nothing
        /// if the group is unchanged. Otherwise it leaves the old group, and for a non-null value
        /// it joins that group and calls SetSendGroup on it.
        /// </summary>
        public PWGroup BroadcastGroup
        {
            get
            {
                if (_group == null)
                {
                    _group = PWGroup.Get(GetParentId(typeof(PWGroup)));
                }
                return (_group.Id > 0) ? _group : null;
            }
            set
            {
                if (BroadcastGroup != value)
                {
                    if (BroadcastGroup != null)
                    {
                        BroadcastGroup.RemoveTrigger(this);
                    }
                    if (value != null)
                    {
                        value.AddTrigger(this);
                        value.SetSendGroup();
                    }
                }
            }
        }

        public string BroadcastString
        {
            get
            {
                // The module MAC, a colon, then the mask as eight uppercase hex digits. For
                // example, mask 3 gives "…:00000003".
                return string.Format("{0}:{1:X8}", this.SwitchModule.MACAddress, this.PortMask);
            }
        }

        public string BroadcastMac
        {
            get
            {
                return GetParameter("bcma", SwitchModule.MACAddress);
            }
            set
            {
                SetParameter("bcma", value);
            }
        }

        public IList<PWAppliance> Appliances
        {
            get
            {
                // Without a group, returns a new empty list rather than null.
                if (this.BroadcastGroup == null) return new List<PWAppliance>();
                return this.BroadcastGroup.Appliances;
            }
        }

        public DateTime LastSeenDate
        {
            get
            {
                // An unsaved trigger reports VALNELIX_MINDATE instead of reading the stored field.
                if (this.ID > 0)
                {
                    return (DateTime)this["LastEventDate"];
                }
                return Constant.VALNELIX_MINDATE;
            }
            set
            {
                this["LastEventDate"] = value;
            }
        }

        public int LastSeenSeconds
        {
            get
            {
                // Seconds since LastEventDate, measured against local time. A date not after
                // VALNELIX_EPOCH gives 10000. For example, an event 3 seconds ago gives 3, so
                // RecentlyPressed is true.
                if (LastSeenDate > Constant.VALNELIX_EPOCH)
                {
                    return (int)DateTime.Now.Subtract(LastSeenDate).TotalSeconds;
                }
                else
                {
                    return 10000;
                }
            }
        }

        public bool RecentlyPressed
        {
            get
            {
                return (LastSeenSeconds < 4);
            }
        }

        public bool RecentlyAwake
        {
            get
            {
                // Based on the module's last-seen time, not the trigger's. The window is 10
                // seconds when IsZed is true and 20 otherwise. As a side effect, the result is
                // copied into the group's RecentlyBroadcasted.
                bool recentlyBroadcasted = (SwitchModule.LastSeenSeconds < ((this.SwitchModule.IsZed) ? 10 : 20));
                if (BroadcastGroup != null)
                {
                    BroadcastGroup.RecentlyBroadcasted = recentlyBroadcasted;
                }
                return recentlyBroadcasted;
            }
        }

        public int PressedCount
        {
            get
            {
                // Stored in the EventCount field.
                return (int)this["EventCount"];
            }
            set
            {
                this["EventCount"] = value;
            }
        }
	}
}
