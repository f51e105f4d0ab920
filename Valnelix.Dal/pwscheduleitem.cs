/*
 * Links an owner object to a `PWSchedule` through a stored child item with a priority.
 * `GetByOwner` finds the owner's first schedule child. `Set` replaces that child when the schedule
 * or priority differs, flushing the item, the owner and the schedule and calling their update
 * handlers. `Compare` orders items: disabled first, then unscheduled, then by ascending priority.
 * The static `List` is cached until `ClearList`, while `Count` queries the table each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using Valnelix.Util;

namespace Valnelix.Dal {
	/// <summary>
	/// PWScheduleItem ordered list for connecting PWSchedule to other PWObjects
	/// </summary>
	public class PWScheduleItem: PWClassObject {
		/// <summary>
		/// Missing records (`Id` 0 or less) are dropped, and the order of `ids` is kept.
		/// </summary>
		public static List<PWScheduleItem> ToList(List<int> ids) {
			List<PWScheduleItem> items=new List<PWScheduleItem>(ids.Count);
			PWScheduleItem item;
			foreach (int id in ids) {
				item=PWScheduleItem.Get(id);
				if (item.Id>0) items.Add(item);
			}
			return items;
		}
		
		#region static
		internal static  PWScheduleItem _instance  =null;
		internal static  string         _tablename =null;
		#endregion
		
		#region static used as buffers
		private static List<PWScheduleItem> _scheduleitems = null;
		#endregion
		
		public static  PWClassObject Root { get { return _instance; } }
		
		public static IList<PWScheduleItem> List {
			get {
				if (_scheduleitems==null) {
					// Cached with the same deletion and status filter as the other lists, ordered
					// by `Priority`.
					return _scheduleitems=PWScheduleItem.ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0",
						"[Priority]"));  // ORDER BY
				}
				return _scheduleitems;
			}
		}
		
		public static  int Count {
			get {
				// Counts in the database on every call, so it can differ from `List.Count` while
				// the cache is stale.
				return PWDataObject.Count(Root.GetType(), "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0");
			}
		}
		
		public static  int  Compare(PWScheduleItem x, PWScheduleItem y) {
		    return x.Compare(y);
		}

		public static  void Sort(List<PWScheduleItem> list) {
			list.Sort(Compare);
		}
		
		public static  PWScheduleItem Get(int id) {
            return (PWScheduleItem)PWClassObject.Get(typeof(PWScheduleItem), id);
		}
		
        public static PWScheduleItem Find(int id) {
			PWClassObject obj=PWScheduleItem.Get(id);
            if (obj.Id<=0) return null;
            return (PWScheduleItem)obj;
		}
		
        public static PWScheduleItem GetByOwner(IOwner owner) {
			// The owner is expected to be a `PWClassObject`. With no child, `Get(0)` yields an
			// unsaved item, and `_owner` is still set so `Owner` can be read.
			List<int> ids=(owner as PWClassObject).GetChildIds(typeof(PWScheduleItem));
			
			int id=(ids.Count==0)? 0: ids[0];
			PWScheduleItem item=PWScheduleItem.Get(id);
			item._owner=owner;
			return item;
		}
        
        /// <summary>
        /// `prio` only decides the early return: a replacement item gets priority 1 for appliances
        /// and 50 for other owners. Example: `Set(group, 7, 3)` with schedule 7 at priority 50
        /// replaces the item, and the new one is still 50.
        /// </summary>
        public static PWScheduleItem Set(IOwner owner, int schdid, int prio) {
			PWScheduleItem item=PWScheduleItem.GetByOwner(owner);
			if (item.ScheduleId==schdid && item.Priority==prio) return item;
			
            item.Delete();
            item = PWScheduleItem.GetByOwner(owner);

			// Stored so the item has an id before the `Owner` setter adds it as a child.
			item.Store();
			item.Owner=owner as PWClassObject;
            item.Priority=(owner is PWAppliance)? 1: 50;
			// A schedule id of 0 or less detaches the item from any previous schedule.
			if (schdid>0) item.Schedule=PWSchedule.Get(schdid);
			else if (item.ScheduleId>0) item.Unrelate( (PWClassObject)item.Schedule );
			
			item.Flush();
			item.Owner.Flush();
			item.Owner.CallUpdateHandler(false);
			if (item.Schedule!=null) { 
				item.Schedule.Flush();
				item.Schedule.CallUpdateHandler(false);
			}
			return item;
		}
		
		/// <summary>
		/// Unlike `Set`, this leaves the owner with no schedule item at all.
		/// </summary>
		public static void Clear(IOwner owner) {
			(owner as PWClassObject).DeleteChilds(typeof(PWScheduleItem));
			(owner as PWClassObject).CallUpdateHandler(false);
		}
		
		public static void Disable(IOwner owner) {
			// An absent item reads priority 0, so -1 never matches and a stored item without a
			// schedule is always written.
			PWScheduleItem.Set(owner, 0, -1);
		}
		
        public interface IOwner {
			PWScheduleItem         ScheduleItem       { get; }
			List<PWScheduleItem>   GetScheduleStack();
			bool                   HasScheduleConflict{ get; }
			PWScheduleItem         ActiveSchedule     { get; }
		}
		
		/// <summary>
		/// Null on items loaded through `Get` alone. Set by `GetByOwner` and by the `Owner` setter.
		/// </summary>
		internal    IOwner    _owner;
		
		#region Constructors, serializers
		public PWScheduleItem() : base(0) {
            _owner=null;
            this.Priority = 0;
		}

		public PWScheduleItem(int id) : base(id) {
		}
		
		public PWScheduleItem(Hashtable row) : base(row) {
		}

		public override bool Refresh() {
			return base.Refresh();
		}
		#endregion
		
		#region Class specific properties
		
		override public string TableName {
			get { return _tablename; }
		}
		
		override public string ImageName { get { return "schedule"; } }
		
		#region static Initializer
		/// <summary>
		/// "static constructor" called after static constructors of all classes 
		/// </summary>
		override public void Init() {
			if (_instance!=null) return;
			_tablename = PWDataObject.GetTableName(GetType());
            _instance = new PWScheduleItem(0);
		}
		#endregion
		
		public override bool ClearList() {
			_scheduleitems = null;
			return true;
		}
		#endregion
		
		#region Value properties
		
		public int Priority {
            // Unsaved items read priority 0.
            get { return (Id>0? (int)this["Priority"]: 0); }
            set { this["Priority"]=value; }
        }
		
		public bool Disabled {
			// True when there is no parent schedule or that schedule is disabled.
			get { return ScheduleId==0 || Schedule.Disabled; }
		}
		
		public int ScheduleId {
			get { return GetParentId(typeof(PWSchedule)); }
		}
		#endregion
		
		#region Relational properties
            
		public PWSchedule Schedule {
			get {
                int scheduleid=this.ScheduleId;
				return (scheduleid==0)? null: PWSchedule.Get(scheduleid);
			}
			// Adds this item as a child of the given schedule.
			set { AddToParent(value); }
		}
		
		public PWClassObject Owner {
			get {
				return _owner as PWClassObject;
			}
			set {
				Store();
				// Deletes the owner's existing schedule children, so only this item stays
				// attached.
				value.DeleteChilds(typeof(PWScheduleItem));	// remove potential collision for new updated item
				value.AddChild(this);
				
				_owner=value as IOwner;
			}
		}
		#endregion

		#region Comparison and Sorting
		public int Compare(PWScheduleItem y) {
            // Items with the same id, both disabled, or sharing schedule and priority count as
            // equal.
            if (ID==y.ID)                                                    return 0;
            if ((Disabled && y.Disabled)||
                (ScheduleId==y.ScheduleId && Priority==y.Priority))    return 0;
            
            if (Disabled)           // first on the list
                                                                         return -1;
            
            if (y.Disabled)                                              return 1;
            
            if (ScheduleId==0)      // second on the list
                                                                         return -1;
            if (y.ScheduleId==0)                                         return 1;
            
            // Example: priorities 10 and 50 give -40, so the item with 10 sorts first.
            return Priority-y.Priority;    // regular comparison
		}

		public bool HasPriorityOver(PWScheduleItem y) {
			// "Priority" here means sorting earlier under `Compare`.
			return this.Compare(y)<0;
		}
		
		public bool HasNoPriorityOver(PWScheduleItem y) {
			return this.Compare(y)>=0;
		}
        #endregion
	}
}
