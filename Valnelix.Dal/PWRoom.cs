/*
 * Rooms are stored and looked up here on top of PWClassObject. A static prototype instance
 * (_instance, made by Init) supplies the table name and runs the list query, while the static Get,
 * GetByUuid, GetByName and Find helpers pass typeof(PWRoom) to the base lookups. Each room lazily
 * caches its related appliances and modules, and Refresh drops those caches. The room list and
 * type list are static caches shared by all rooms. Init must run before List, Root or TableName
 * are used, because they read _instance and _tablename.
 */
using System.Collections.Generic;
using System.Collections;
using System;

using Valnelix.Util;
using static Valnelix.Util.PWEnum;

namespace Valnelix.Dal
{
    public class PWRoom : PWClassObject
    {
        /// <summary>
        /// create a list from a list of ids
        /// </summary>
        /// <returns></returns>
        public static List<PWRoom> ToList(List<int> ids)
        {
            // The capacity is preset to ids.Count, but ids whose Get result has an Id of 0 or less
            // are dropped. The result can therefore be shorter than ids; it keeps the input order.
            List<PWRoom> list = new List<PWRoom>(ids.Count);
            PWRoom obj;

            foreach (int id in ids)
            {
                obj = Get(id);
                if (obj.Id > 0)
                    list.Add(obj);
            }

            return list;
        }

        /// <summary>
        /// Filled from Root on the first read of TypeList and kept after that; ClearList does not
        /// reset it.
        /// </summary>
        internal static Dictionary<string, PWType> _typeList = null;
        public static Dictionary<string, PWType> TypeList
        {
            get
            {
                if (_typeList == null)
                    _typeList = Root.GetTypeList();
                return _typeList;
            }
        }

        /// <summary>
        /// Rebuilt on every read from Root and the cached TypeList.
        /// </summary>
        public static IList<PWItem> TypeIList
        {
            get { return GetTypeIList(Root, TypeList); }
        }

        public static PWClassObject Root { get { return _instance; } }

        internal static PWRoom _instance;
        /// <summary>
        /// Only the static room cache is dropped, so the next read of List queries the database
        /// again.
        /// </summary>
        public override bool ClearList()
        {
            _rooms = null;
            return true;
        }

        internal static string _tablename;

        internal IList<PWAppliance> _appliances;

        public override int Store()
        {
            return base.Store();
        }

        public override void Delete()
        {
            base.Delete();
        }
        public override void Delete(bool deleteChilds)
        {
            base.Delete(deleteChilds);
        }

        public override void HardDelete(bool deleteChilds)
        {
            base.HardDelete(deleteChilds);
        }

        private static List<PWRoom> _rooms = null;
        public static IList<PWRoom> List {
            get {
                if (_rooms == null)
                    return _rooms = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name", 0));
                return _rooms;
            }
        }

        public static int Count { get { return List.Count; } }

        public override string TableName { get { return _tablename; } }

        /// <summary>
        /// Running it again does nothing once the prototype exists. The table name comes from the
        /// runtime type, and the prototype has id 0.
        /// </summary>
        public override void Init()
        {
            if (_instance != null)
                return;
            _tablename = PWRoom.GetTableName(GetType());
            _instance = new PWRoom(0);
        }

        public static PWRoom Get(int id) {
            return (PWRoom)PWClassObject.Get(typeof(PWRoom), id);
        }

        public static PWRoom GetByUuid(string uuid, bool undelete) {
            return (PWRoom)PWClassObject.GetByUuid(typeof(PWRoom), uuid, undelete);
        }
        public static PWRoom GetByUuid(string uuid) {
            return (PWRoom)PWClassObject.GetByUuid(typeof(PWRoom), uuid);
        }

        /// <summary>
        /// see if the id matches an object in the database
        /// </summary>
        /// <param name="id"></param>
        /// <returns>a matching object or null</returns>
        public static PWRoom Find(int id)
        {
            // An Id of 0 or less from Get is treated as no match and returned as null.
            PWClassObject obj = Get(id);
            if (obj.Id > 0)
                return (PWRoom)obj;
            return null;
        }

        public static PWRoom GetByName(string name)
        {
            return (PWRoom)PWClassObject.GetByName(typeof(PWRoom), name);
        }

        public PWRoom()
        { }
        public PWRoom(int id)
            : base(id)
        { }
        public PWRoom(Hashtable row)
            : base(row)
        { }

        /// <summary>
        /// Clearing both caches makes the next read of Appliances or Modules reload them from the
        /// relations before the base refresh runs.
        /// </summary>
        public override bool Refresh()
        {
            _appliances = null;
            _modules = null;
            _updateGateway();     // only refresh the current Gateway

            return base.Refresh();
        }

        #region Properties

        public string Type
        {
            get { return this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        public IList<PWAppliance> Appliances
        {
            get
            {
                if (_appliances != null)
                    return _appliances;
                // The sorted list is wrapped read-only, so callers cannot change the cached
                // collection.
                return _appliances = PWAppliance.ToSortedList(GetRelatedIds(typeof(PWAppliance))).AsReadOnly();
            }
        }
        public List<int> ApplianceIds { get{
            // A new list is built on each read, in the same order as Appliances.
            List<int> ids = new List<int>(Appliances.Count);
            foreach (PWAppliance obj in Appliances)
                ids.Add(obj.Id);
            return ids;
        }}

        /// <summary>
        /// Nothing happens if the appliance is already in this room. Otherwise it is first removed
        /// from its previous room, then related here, and -1 is written into its _roomId field.
        /// </summary>
        public void AddAppliance(PWAppliance appl) {
            if (appl.RoomId == this.ID)
                return;
            if (appl.RoomId > 0)
                appl.Room.RemoveAppliance(appl);
            Relate(appl);
            appl._roomId = -1;
        }

        public void RemoveAppliance(PWAppliance appl)
        {
            this.Unrelate(appl);
        }

        List<PWModule> _modules = null;
        public IList<PWModule> Modules {
            get {
                if (_modules == null)
                    _modules = PWModule.ToList(GetRelatedIds(typeof(PWModule)));
                return _modules;
            }
        }

        /// <summary>
        /// Fires needed processes when a module is added to a room.
        /// </summary>
        /// <param name="mod"></param>
        public void AddModule(PWModule mod)
        {
            if (mod == null) return;
            if (mod.RoomId == this.ID) return; // already matching
            // The old room id is captured before removal, because the log check below needs to
            // know whether the module had no room (0) before this call.
            int oldroomid = mod.RoomId;
            if (mod.RoomId > 0)
                mod.Room.RemoveModule(mod);

            // Room handles Module events
            AddChild(mod); // now for that specific room

            // Create log entries for newly added roommodules, if they should be logging to this room
            if (mod.IsRoomAssignable && oldroomid == 0 && mod.GetParameter("firo", 0) > 0)
            {
                //update initialdate
                DateTime initialdate = mod.FirstSeenDate > CreatedDate ? mod.FirstSeenDate : CreatedDate;
                // The later of the module's first-seen date and the room's creation date becomes
                // the relation date. For example, a module first seen after the room was created
                // uses its first-seen date.
                PWClassObject.UpdateRelation(this, mod, initialdate, Constant.VALNELIX_EPOCH);
                // Clearing the "firo" parameter and storing it keeps this initial logging from
                // running again for the same module.
                mod.ClearParameter("firo");
                mod.Store();

                // Create a log-entry -means: that was the first data
                if (mod.IsSense)
                    PWSenseLog.AssignData(mod, this, initialdate, DateTime.Now.AddDays(1));
                else if (mod.IsScan)
                    PWScanLog.AssignData(mod, this, initialdate, DateTime.Now.AddDays(1));
                else if (mod.IsEnOcean)
                    PWSensorLog.AssignData(mod, this, initialdate, DateTime.Now.AddDays(1));
                // DO NOT LOG INITIAL STATE FOR SWITCHES - they will be only be added when they are changed (only interesting data)
            }
        }

        public void RemoveModule(PWModule mod) {
            Unrelate(mod);
        }

        public bool HasScheduleConflict { get { return false; } }

        public double CurrentPowerUsage
        {
            get
            {
                // Online appliances that are not skipped are summed. If there are none, the sum of
                // the skipped appliances is returned instead, whether or not they are online.
                // Example: skipped A at 10 and online B at 40 gives 40. With B offline, skip_all
                // stays true and the result is 10.
                Double total = 0, skipped = 0;
                bool skip_all = true;
                foreach (PWAppliance obj in Appliances)
                {
                    if (obj.SkipInTotals)
                        skipped += obj.CurrentUsage;       // clear the skipped current usage - if all appliances are relevant
                    else if (obj.Online)
                    {
                        skip_all = false;
                        total += obj.CurrentUsage;
                    }
                }

                // The result is rounded to a whole number.
                return Math.Round(skip_all ? skipped : total, 0);
            }
        }

        public SwitchState SwitchStatus
        {
            get
            {
                // The result is Unknown when no online, switchable appliance exists. It is On as
                // soon as one is powered on, and Off otherwise.
                SwitchState state = SwitchState.Unknown;
                foreach (PWAppliance app in Appliances)
                {
                    if (!app.Online) continue;
                    if (app.DoNotSwitchOff) continue;
                    if (app.PoweredOn) return SwitchState.On;
                    state = SwitchState.Off;
                }
                return state;
            }
        }

        public string SwitchStatusName
        {
            get
            {
                switch (SwitchStatus)
                {
                    case SwitchState.On: return "on";
                    case SwitchState.Off: return "off";
                    default: return "unknown";
                }
            }
        }

        public double TotalUsage
        {
            get
            {
                // This uses the same fallback as CurrentPowerUsage, but offline appliances also
                // count and the result keeps two decimals.
                Double total = 0, skipped = 0;
                bool skip_all = true;
                foreach (PWAppliance obj in Appliances)
                {
                    if (obj.SkipInTotals)
                        skipped += obj.TotalUsage;       // clear the skipped current usage - if all appliances are relevant
                    else
                    {
                        skip_all = false;
                        total += obj.TotalUsage;
                    }
                }
                return Math.Round(skip_all ? skipped : total, 2);
            }
        }

        public double TotalUsageToday
        {
            get
            {
                // This is the same calculation as TotalUsage, applied to each appliance's
                // TotalUsageToday.
                Double total = 0, skipped = 0;
                bool skip_all = true;
                foreach (PWAppliance obj in Appliances)
                {
                    if (obj.SkipInTotals)
                        skipped += obj.TotalUsageToday;       // clear the skipped current usage - if all appliances are relevant
                    else
                    {
                        skip_all = false;
                        total += obj.TotalUsageToday;
                    }
                }
                return Math.Round(skip_all ? skipped : total, 2);
            }
        }

        #endregion

        #region Room Methods
        public int GetTemperatureAndHumidity()
        {
            double tempTotal, rhTotal;
            int num;
            // Reading Modules makes sure _modules is loaded, and that list object also serves as
            // the lock while it is iterated.
            lock (Modules)
            {
                tempTotal = 0;
                rhTotal = 0;
                num = 0;
                foreach (PWModule obj in _modules)
                {
                    if (obj.Type != PWModule.TYPE_SENSE) continue;
                    // A module is skipped when LastSeenSeconds divided by 60 exceeds twice its log
                    // interval.
                    if (obj.LastSeenSeconds / 60 > obj.GetLogInterval() * 2) continue; // usually skipped 2 logtipes, then it should be considered offline
                    if (double.IsNaN(obj.ConvertedTemperature) || double.IsNaN(obj.ConvertedHumidity)) continue;
                    tempTotal += obj.ConvertedTemperature;
                    rhTotal += obj.ConvertedHumidity;
                    num++;
                }
                // Zero is returned when no sense module has a usable reading.
                if (num == 0)
                    return 0;
                // The temperature average is rounded to half-degree steps, and the rounded value
                // times two is scaled by 5000, plus the rounded humidity average. Example:
                // temperatures 21.3 and 22.0 with humidity 40 and 45 give Round(86.6/2)=43, so
                // 215000, plus Round(42.5)=42 (banker's rounding), which is 215042.
                return (int)Math.Round(tempTotal * 2 / num) * 5000 + (int)Math.Round(rhTotal / num);
            }
        }

        #endregion
    }
}
