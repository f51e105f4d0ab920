/*
 * Manages device groups: cached lookups of stored groups, the appliances and triggers related to
 * each group, broadcast settings kept in parameters, and usage and switch totals summed over the
 * group's appliances. Static members read through the `_instance` root, which `Init` must create
 * before `List`, `TypeList` or `Root` are used. Changes to appliances, triggers or broadcast
 * settings end in `SetSendGroup`, which flags the relay modules of the related appliances so that
 * their broadcast groups are sent again. Per-group caches (`_appliances`, `_triggers`, room) are
 * dropped by `Refresh`, which `Relation` calls on both sides whenever a relation is added or
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Valnelix.Util;

namespace Valnelix.Dal {
	public class PWGroup: PWClassObject, PWScheduleItem.IOwner {
		/// <summary>
		/// Ids whose lookup yields an object with `Id` 0 or less are dropped, and the order of
		/// `ids` is kept.
		/// </summary>
		public static List<PWGroup> ToList(List<int> ids) {
			List<PWGroup> items=new List<PWGroup>(ids.Count);
			PWGroup item;
			foreach (int id in ids) {
				item=PWGroup.Get(id);
				if (item.Id>0) items.Add(item);
			}
			return items;
		}
		
		/// <summary>
		/// Sorts by name through the `SortedDictionary`. Adding a second group with a name already
		/// present throws, and the empty catch skips that group, so only the first group with each
		/// name is returned.
		/// </summary>
		public static List<PWGroup> ToSortedList(List<int> ids) {
			SortedDictionary<string, PWGroup> items=new SortedDictionary<string, PWGroup>();
			PWGroup item;
			foreach (int id in ids) {
				item=PWGroup.Get(id);
				try {
					if (item.Id>0) items.Add(item.Name, item);
				} catch {}
			}
			List<PWGroup> sorted=new List<PWGroup>(ids.Count);
			foreach (KeyValuePair<string, PWGroup> entry in items)
				sorted.Add(entry.Value);
			return sorted;
		}
		
		#region static
		internal static  PWGroup _instance  =null;
		internal static  string  _tablename =null;
		
		internal static Dictionary<string, PWType>  _typeList = null;
		
		public static Dictionary<string, PWType> TypeList {
			get {
				// Filled once from the root and never reset by `ClearList`.
				if (_typeList==null) return _typeList=Root.GetTypeList();
				return _typeList;
			}
		}
		
		public static IList<PWItem> TypeIList { get { return PWClassObject.GetTypeIList(PWGroup.Root, TypeList); } }
		#endregion
		
		#region static used as buffers
        private static List<PWGroup>  _groups = null;
		#endregion
		
		/// <summary>
		/// Null until `Init` has run.
		/// </summary>
		public static  PWClassObject Root { get { return PWGroup._instance; } }
		
		/// <summary>
		/// Only drops the shared `List` cache, so the next read of `List` queries the table again.
		/// </summary>
		public override bool ClearList() {
			PWGroup._groups=null;
			return true;
		}
		
		public override int Store() {
			return base.Store();
		}
		
		public override void Delete() {
			base.Delete();
		}
		
		/// <summary>
		/// Runs before the base deletion, so the modules of the appliances related at that moment
		/// get flagged.
		/// </summary>
		public override void Delete(bool deleteChilds) {
			SetSendGroup();
			base.Delete(deleteChilds);
		}
		
		public override void HardDelete(bool deleteChilds) {
			SetSendGroup();
			base.HardDelete(deleteChilds);
		}
		
		public static IList<PWGroup> List {
			get {
                // Keeps rows that were never deleted or whose `DeletedDate` is older than
                // `CreatedDate`, with non-negative `Status`, ordered by `Name`. The result stays
                // cached until `ClearList` sets `_groups` to null.
                if (_groups==null) return PWGroup._groups=PWGroup.ToList( PWGroup._instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name") ); // ORDER BY
                return _groups;
			}
		}
		
		public static List<PWGroup> ListByType(string tp) {
			// Locks the cached list instance, so callers filtering by type do not run alongside
			// one another on the same list.
			lock (List) {
				List<PWGroup> groups=new List<PWGroup>(List.Count);
				foreach (PWGroup g in List) {
					if (g.Type==tp) groups.Add(g);
				}
				return groups;
			}
		}
		
		public static  int Count {
			get { return List.Count; }
		}
		
		override public string TableName {
            get { return PWGroup._tablename; }
        }
        
        #region static Initializer
		/// <summary>
		/// "static constructor" called after static constructors of all classes 
		/// </summary>
		override public void Init() {
			// Repeated calls do nothing once the root instance exists.
			if (PWGroup._instance!=null) return;
			PWGroup._tablename = PWDataObject.GetTableName(GetType());
			PWGroup._instance = new PWGroup(0);
		}
		
        public static PWGroup Get(int id) {
            return (PWGroup)PWClassObject.Get(typeof(PWGroup), id);
        }
        
        public static PWGroup GetByUuid(string uuid, bool undelete) {
            return (PWGroup)PWClassObject.GetByUuid(typeof(PWGroup), uuid, undelete);
        }
        
        public static PWGroup GetByUuid(string uuid) {
            return (PWGroup)PWClassObject.GetByUuid(typeof(PWGroup), uuid);
        }
        
        /// <summary>
        /// Turns the empty object that `Get` yields for an unknown id into null.
        /// </summary>
        public static PWGroup Find(int id) {
			PWClassObject obj=PWGroup.Get(id);
            if (obj.Id<=0) return null;
            return (PWGroup)obj;
        }
		
		public static PWGroup GetByName(string name) {
			return (PWGroup)PWClassObject.GetByName(typeof(PWGroup), name);
		}
		
		/// <summary>
		/// Looks the group up by the value of its `BroadcastMac` column.
		/// </summary>
		public static PWGroup GetByBroadcast(string mac) {
			return (PWGroup)PWClassObject.Get(typeof(PWGroup), "BroadcastMac", mac);
        }
		#endregion

        #region Constructors, serializers
        public PWGroup() { }
        
		public PWGroup(int id) : base(id) {}
		
		public PWGroup(Hashtable row) : base(row) {}
		
		public override PWClassObject Clone() {
			// The clone is stored before relations are copied, so it has an id to relate to.
			// Appliances go through `AddAppliance`, so the switching-type filter applies to them
			// too.
			PWGroup clone=(base.Clone("BroadcastMac") as PWGroup);
		    clone.Store();
			foreach (PWAppliance appl in Appliances)
				clone.AddAppliance(appl);
			// Copies the source's schedule and priority. `Set` only uses the priority to decide
			// whether anything changed.
			PWScheduleItem.Set( clone, ScheduleItem.ScheduleId, ScheduleItem.Priority);
			clone.Store();
			return clone;
		}
		
		public override bool Refresh() {
			_appliances = null;
			_triggers = null;
			_roomId=0; _room=null;
			return base.Refresh();
		}
		#endregion
		
		#region Class specific properties
		public string Type {
            get { return this["Type"].ToString(); }
            // Setting the type also sets visibility: only "report" groups stay visible. For
            // example, "switching" stores `Hidden` as 1.
            set { this["Type"]=value; this.IsHidden=(value!="report"); }
        }

        internal int    _roomId       = 0;
        internal PWRoom _room         = null;

        override public string ImageName {
			// Falls back to the base type name when `Type` is empty.
			get { return (this.Type.Length>0)? this.Type: this.TypeName; }
		}
		
		private List<PWTrigger>         _triggers    = null;

		public List<PWTrigger> Triggers {
			get {
				lock(this) {
					if (_triggers==null) do {
						// Leading triggers without a switch module are removed from the cached
						// list.
						_triggers=PWTrigger.ToList(GetRelatedIds(typeof(PWTrigger)));
						while (_triggers.Count>0 && _triggers[0].SwitchModule==null) _triggers.RemoveAt(0);
					} while (_triggers==null);
					return _triggers;
				}
			}
		}

		public void SetBroadcastMac() {
	        // Regenerates the value only when the stored MAC is not 16 characters long.
	        if (BroadcastMac.Length==16) return;
	        ResetBroadcastMac();
	    }
	    
	    public void ResetBroadcastMac() {
	        // The id is cast to `ushort`, so ids above 65535 wrap; for example, 65537 gives the
	        // same suffix as 1.
	        string mac=PWSetting.GetByName("LicenseHash").String.Substring(1,12) + PWBin.UInt16ToHexString((ushort)this.Id);
	        // Nothing is stored when the MAC and port are already current.
	        if (mac==BroadcastMac && BroadcastPort==1) return;
			
			BroadcastMac =mac;
			BroadcastPort=1;
			Store();
			// mark attached rt clients
			foreach (PWAppliance appl in Appliances)
				if (appl.Module!=null) appl.Module.SendBroadcastGroups=true;
	    }
	    
	    /// <summary>
	    /// Reads `UseBroadcast`, so reading it may also create and store a broadcast MAC.
	    /// </summary>
	    public bool NoSoftBroadcast {
			// Reads true whenever broadcast is off. While broadcast is off, the setter always
			// stores false.
			get { return (!this.UseBroadcast) || GetParameter("noso", false); }
			set { SetParameter("noso", (this.UseBroadcast ? value : false)); }
		}

		public bool UnicastAfterBroadcast {
			get { return (this.NoSoftBroadcast || GetParameter("unbr", false)); }
			set { SetParameter("unbr", value); }
		}

	    public bool UseBroadcast {
			get {
				// With "usbr" set, reading this property has a side effect: it makes sure a
				// broadcast MAC exists, which can store the group.
				if (!GetParameter("usbr", false)) return false;
				this.SetBroadcastMac();
				return true;
			}
			set {
			    // The comparison reads the old value before "usbr" is written. A real change also
			    // resets the "noso" flag and flags the relay modules.
			    bool changed=(value!=this.UseBroadcast);
			    if (changed) ClearParameter("noso");
			    this.SetParameter("usbr", value);
			    if (value) this.SetBroadcastMac();
			    if (changed) SetSendGroup();
			}
		}
		
		public string BroadcastMac {
			// Unsaved groups (`ID` 0) read as empty, and the port and hidden flag below read as 0
			// and false.
			get { return (this.ID>0)? this["BroadcastMac"].ToString(): ""; }
			set { this["BroadcastMac"]=value; }
		}
		
		public uint BroadcastPort {
			get { return (this.ID>0)? (uint)(int)this["BroadcastPort"]: 0; }
			set { this["BroadcastPort"]=(int)value; }
		}

		public bool IsHidden {
			get { return (this.ID>0)? (int)this["Hidden"]>0: false; }
			set { this["Hidden"]=value?1:0; }
		}

		public bool RecentlyBroadcasted {
		    set; get;
		}
		
		internal IList<PWAppliance>     _appliances  = null;
		
		public IList<PWAppliance> Appliances {
			get {
				if (_appliances!=null) return _appliances;
				// Cached read-only list sorted by appliance name, rebuilt after `Refresh` clears
				// `_appliances`.
				return _appliances=PWAppliance.ToSortedList(this.GetRelatedIds(typeof(PWAppliance))).AsReadOnly();
			}
		}
		#endregion
		
		#region Add and Remove Related classes
		public void AddAppliance(PWAppliance appl) {
			if (appl==null) return;
			// Switching groups refuse appliances whose hazardous state is "Y".
			if (Type=="switching" && appl.JpHazardousState=="Y") return;
			lock (this) {
				lock (appl) {
					// Stored first so the appliance has an id before the relation is made.
					appl.Store();
					this.Relate(appl);
				}
				// Only this appliance's module is flagged, and only when it has a relay.
				if (appl.Module!=null && appl.Module.HasRelay) appl.Module.SendBroadcastGroups=true;
			}
		}
		
		public void RemoveAppliance(PWAppliance appl) {
			if (appl==null) return;
			lock (this) {
				lock (appl) {
					appl.Store();
					this.Unrelate(appl);
				}
				if (appl.Module!=null && appl.Module.HasRelay) appl.Module.SendBroadcastGroups=true;
			}
		}
		
		public void RemoveTrigger(PWTrigger trigger) {
			if (trigger==null) return;
			lock (this) {
				lock (trigger) { 
					trigger.Store();
					RemoveChild(trigger);
					// Removing the last trigger clears the broadcast MAC and port on the object.
					if (Triggers.Count==0) {BroadcastMac=""; BroadcastPort=0;}
					this.SetSendGroup();
				}
			}
		}
		
		public void AddTrigger(PWTrigger trigger) {
			// Triggers that already belong to a broadcast group are ignored.
			if (trigger==null || trigger.BroadcastGroup!=null) return;
			lock (this) {
				lock(trigger) {
					trigger.Store();
					AddChild(trigger);
	                // Reading `Triggers` here fills the trigger cache before broadcast is turned
	                // on.
	                var tr=Triggers; // check & generate broadcast macs
					// Turns broadcast on, which creates the MAC if needed. `SetSendGroup` then
					// flags the modules even when broadcast was already on.
					UseBroadcast=true;
					this.SetSendGroup();
				}
			}
		}
		#endregion
		
		#region IOwner Schedule Stuff
		/// <summary>
		/// Queries the owner's schedule child on every read, so nothing is cached.
		/// </summary>
		public PWScheduleItem ScheduleItem { get { return PWScheduleItem.GetByOwner(this); } }
		
		/// <summary>
		/// The stack holds at most one item: the group's own schedule item, if it is stored.
		/// </summary>
		public List<PWScheduleItem> GetScheduleStack() {
			List<PWScheduleItem> stack=new List<PWScheduleItem>();
			PWScheduleItem item=this.ScheduleItem;
			if (item.Id>0) stack.Add(item);
			return stack;
		}
		
		public PWScheduleItem ActiveSchedule {
            get {
                List<PWScheduleItem>  list=this.GetScheduleStack();
                // Returns a new, unsaved item when the group has no schedule.
                return (list.Count>0)? list[0]: new PWScheduleItem();
            }
        }

		public bool HasScheduleConflict { get { return false; } }

		#endregion
		
		#region derived current and usage values
		/// <summary>
        /// <strong>derived</strong> Current power usage (W)<br/>
        /// <strong>default</strong> rounded to 0 decimals<br/>
        /// <strong>equal</strong> {0.000...}<br/>
        /// <strong>unit</strong> W
        /// </summary>
        public double CurrentPowerUsage {
            get {
				// Offline appliances count only in the skipped total. Example: a skipped 10 W
				// appliance plus an online 40 W one gives 40; if the 40 W one goes offline, no
				// counted appliance remains and 10 is returned.
				double total=0, skippedTotal=0;
				bool allskip=true;
                foreach (PWAppliance a in this.Appliances)
					if (a.SkipInTotals) skippedTotal+=a.CurrentUsage;
					else if (a.Online) {allskip=false; total+=a.CurrentUsage;}
				return Math.Round(allskip? skippedTotal: total, 0);
            }
        }
		
		/// <summary>
        /// <strong>derived</strong> Total usage lifespan (kWh)<br/>
        /// <strong>default</strong> rounded to 2 decimals<br/>
        /// <strong>equal</strong> {0.000...}<br/>
        /// <strong>unit</strong> kWh
        /// </summary>
        public double TotalUsage {
            get {
				// Unlike current power, these totals ignore `Online`. Skipped appliances are used
				// only when every appliance is skipped, and an empty group gives 0.
				double total=0, skippedTotal=0;
				bool allskip=true;
                foreach (PWAppliance a in this.Appliances)
					if (a.SkipInTotals) skippedTotal+=a.TotalUsage;
					else {allskip=false; total+=a.TotalUsage;}
				return(Math.Round(allskip? skippedTotal: total, 2));
            }
        }
        
		/// <summary>
        /// <strong>derived</strong> Total usage today (kWh)<br/>
        /// <strong>default</strong> rounded to 2 decimals<br/>
        /// <strong>equal</strong> {0.000...}<br/>
        /// <strong>unit</strong> kWh
        /// </summary>
        public double TotalUsageToday {
            get {
				double total=0, skippedTotal=0;
				bool allskip=true;
                foreach (PWAppliance a in this.Appliances)
					if (a.SkipInTotals) skippedTotal+=a.TotalUsageToday;
					else {allskip=false; total+=a.TotalUsageToday;}
				return(Math.Round(allskip? skippedTotal: total, 2));
            }
        }

        /// <summary>
        /// derived Switch status (On, Off, Unknown)
        /// </summary>
        public PWEnum.SwitchState SwitchStatus {
            get {
				// The first pass looks only at online appliances that may be switched off, and any
				// one that is on makes the group On. The second pass runs only if the first found
				// none, and then includes appliances marked `DoNotSwitchOff`. With no online
				// appliance the result stays Unknown.
				PWEnum.SwitchState SwitchStatus=PWEnum.SwitchState.Unknown;
				foreach (PWAppliance a in this.Appliances)
					if (a.Online && !a.DoNotSwitchOff)
						if (a.PoweredOn) return PWEnum.SwitchState.On;
						else SwitchStatus=PWEnum.SwitchState.Off;
				if (SwitchStatus==PWEnum.SwitchState.Unknown) 
				foreach (PWAppliance a in this.Appliances)
					if (a.Online)
						if (a.PoweredOn) return PWEnum.SwitchState.On;
						else SwitchStatus=PWEnum.SwitchState.Off;
				return SwitchStatus;
            }
        }

        public string SwitchStatusName {
            get {
				switch (SwitchStatus) {
					case PWEnum.SwitchState.On:  return "on";
					case PWEnum.SwitchState.Off: return "off";
				}
				return "unknown";
            }
        }
        #endregion
		
		/// <summary>
		/// Flags every related module that has a relay, so its broadcast groups are sent again.
		/// </summary>
		public void SetSendGroup() {
			foreach (PWAppliance a in this.Appliances)
				if (a.Module!=null && a.Module.HasRelay) a.Module.SendBroadcastGroups=true;
		}
	}
}
