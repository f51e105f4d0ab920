using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Valnelix.Dal
{
    /// <summary>
    /// Gateway record with static list access; the instance with id 0 doubles as the root and
    /// provides the table name for queries.
    /// </summary>
    public class PWGateway : PWClassObject
    {
        private static List<PWGateway> _gateways = null;

        /// <summary>
        /// Skips ids that resolve to an object with Id 0 or less, so the result can be shorter than
        /// the input list.
        /// </summary>
        public static List<PWGateway> ToList(List<int> ids)
        {
            List<PWGateway> result = new List<PWGateway>(ids.Count);
            foreach (int id in ids)
            {
                PWGateway tmp = Get(id);
                if(tmp.Id > 0)
                    result.Add(tmp);
            }
            return result;
        }

        internal static PWGateway _instance = null;

        internal static string _tablename;
        /// <summary>
        /// Runs on first Init, so every gateway starts offline until it is seen again. Rows with
        /// negative Status are left as they are.
        /// </summary>
        public static void ClearAllStatus()
        {
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [Status]=0 WHERE [Status]>0", _tablename));
        }

        /// <summary>
        /// Get all PW Gateways, except deleted ones
        /// </summary>
        public static IList<PWGateway> List
        {
            get
            {
                // The list is cached until ClearList sets it to null. The lazy fill is unlocked,
                // so two threads can both build a list and the last write wins.
                if (_gateways == null)
                {
                    // A record is listed when it was never deleted or was recreated after deletion
                    // (DeletedDate before CreatedDate). Negative Status excludes it, and the list
                    // is ordered by Name.
                    return _gateways = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]",0)); ;
                }

                return _gateways;
            }
        }
        public static int Count { get { return List.Count; } }
        /// <summary>
        /// Get all active PW Gateways
        /// </summary>
        public static List<PWGateway> ActiveList
        {
            get
            {
                // Only Status above zero counts as active. Active sets Status to exactly 1, so a
                // larger Status is active here while the Active property reads false.
                List<PWGateway> l=new List<PWGateway>(10);
                foreach (PWGateway pwgw in List)
                    if (pwgw.Status > 0)
                        l.Add(pwgw);
               
                return l;
            }
        }
        /// <summary>
        /// Get a list of PW Gateways with the given type
        /// </summary>
        public static List<PWGateway> ListByType(string type)
        {
            // Only the argument is lower-cased, so a gateway whose stored Type has upper-case
            // letters never matches.
            type = type.ToLower();
            List<PWGateway> result = new List<PWGateway>(List.Count);
            // Locks on whatever list object List returns at this moment. A ClearList call between
            // the two List calls makes them different objects.
            lock (List)
            {
                foreach (PWGateway g in List)
                    if (g.Type == type)
                        result.Add(g);
            }
            return result;
        }

        /// <summary>
        /// Root element, representing all Gateways
        /// </summary>
        public static PWClassObject Root
        {
            get { return _instance; }
        }

        /// <summary>
        /// Database table name
        /// </summary>
        public override string TableName
        {
            get { return _tablename; }
        }
        /// <summary>
        /// Initialise this object
        /// </summary>
        public override void Init()
        {
            // Init runs only once per process; later calls keep the existing root and table name.
            if (_instance != null)
                return;
            _tablename = PWDataObject.GetTableName(GetType());
            _instance = new PWGateway(0);
            // Must come after _tablename is set, because the UPDATE statement is built from it.
            ClearAllStatus();
        }

        /// <summary>
        /// Clear the list
        /// </summary>
        public override bool ClearList()
        {
            _gateways = null;
            return true;
        }

        /// <summary>
        /// Get a gateway by its id from database
        /// </summary>
        /// <param name="id">gateway ID</param>
        /// <returns>Gateway object</returns>
        public static PWGateway Get(int id)
        {
            return (PWGateway)Get(typeof(PWGateway), id);
        }
        /// <summary>
        /// Get a gateway by its id from database
        /// </summary>
        /// <param name="id">gateway ID</param>
        /// <returns>NULL or object</returns>
        public static PWGateway Find(int id)
        {
            PWClassObject pwc = Get(id);
            if (pwc.Id < 1)
                return null;
            return (PWGateway)pwc;
        }

        /// <summary>
        /// Get a gateway by its UUID from database
        /// </summary>
        /// <param name="uuid">gateway UUID</param>
        /// <param name="undelete">can retrieve deleted gateways</param>
        /// <returns>Gateway object</returns>
        public static PWGateway GetByUuid(string uuid, bool undelete)
        {
            return (PWGateway)GetByUuid(typeof(PWGateway), uuid,undelete);
        }
        /// <summary>
        /// Get a gateway by its uuid from database
        /// </summary>
        /// <param name="uuid">gateway uuid</param>
        /// <returns>Gateway object</returns>
        public static PWGateway GetByUuid(string uuid)
        {
            return (PWGateway)GetByUuid(typeof(PWGateway), uuid);
        }

        /// <summary>
        /// Get a gateway by its name from database
        /// </summary>
        /// <param name="name">gateway name</param>
        /// <returns>Gateway object</returns>
        public static PWGateway GetByName(string name)
        {
            return (PWGateway)GetByName(typeof(PWGateway), name);
        }

        /// <summary>
        /// Get a gateway by its mac address
        /// </summary>
        /// <param name="mac">Gateway mac address</param>
        /// <returns>Gateway Object</returns>
        public static PWGateway GetByMac(string mac)
        {
            return (PWGateway)Get(typeof(PWGateway), "MacAddress", mac);
        }
        /// <summary>
        /// Get a gateway by its serial number and type
        /// </summary>
        /// <param name="type">Gateway type/model</param>
        /// <param name="serial">serial number</param>
        /// <returns>Gateway Object</returns>
		public static PWGateway GetBySerial(string type, string serial) {
			// Searches only gateways of the given type, so the same serial under another type is
			// not found.
			foreach (PWGateway g in ListByType(type)) {
				if (g.GetParameter("serl", "") == serial) {
					return g;
				}
			}

			// not found, return empty gateway
			PWGateway gw = Get(0);
			gw.SetParameter("serl", serial);
			gw.Type = type;
			return gw;
		}
        /// <summary>
        /// Get a gateway by its MCMac
        /// </summary>
        /// <param name="mcmac">Gateway MCMac</param>
        /// <returns>Gateway object</returns>
		public static PWGateway GetByMCMac(string mcmac) {
			// Same pattern as GetBySerial, restricted to type "slp" and the "mcmc" parameter.
			foreach (PWGateway g in ListByType("slp")) {
				if (g.GetParameter("mcmc", "") == mcmac) {
					return g;
				}
			}

			// not found, return empty gateway
			PWGateway gw = Get(0);
			gw.SetParameter("mcmc", mcmac);
			gw.Type = "slp";
			return gw;
		}

        /// <summary>
        /// Create an empty Gateway object
        /// </summary>
        public PWGateway() : base()
        {
			// Starts one hour in the past so that LastConnectionAttemptSeconds is about 3600 at
			// once and a first connection is not held back by a retry delay.
			LastConnectionAttempt = DateTime.Now.AddHours(-1);
		}
        /// <summary>
        /// Create a Gateway object from the given id
        /// </summary>
        /// <param name="id">gateway id</param>
        public PWGateway(int id) : base(id)
        {
			LastConnectionAttempt = DateTime.Now.AddHours(-1);
		}

        /// <summary>
        /// Create a Gateway object from the given DB row
        /// </summary>
        /// <param name="row">DB row</param>
        public PWGateway(Hashtable row) : base(row)
        {
			LastConnectionAttempt = DateTime.Now.AddHours(-1);
		}


        /// <summary>
        /// Refresh the object
        /// </summary>
        /// <returns>success state</returns>
        public override bool Refresh()
        {
            // Drops the cached child lists so the next access rebuilds them from the global lists
            // after reloading.
            _modules = null;
            _appliances = null;
            _groups = null;
            _rooms = null;
            _triggers = null;
            return base.Refresh();
        }

        /// <summary>
        /// Delete the object
        /// </summary>
        public override void Delete()
        {
            base.Delete();
        }

        /// <summary>
        /// Delete the object, affects the related modules
        /// </summary>
        /// <param name="deleteChilds">cascade delete</param>
        public override void Delete(bool deleteChilds)
        {
            base.Delete(deleteChilds);
        }

        /// <summary>
        /// Hard delete the object
        /// </summary>
        /// <param name="deleteChilds">cascade delete</param>
        public override void HardDelete(bool deleteChilds)
        {
            base.HardDelete(deleteChilds);
        }

        /// <summary>
        /// Store the object
        /// </summary>
        /// <returns>success state</returns>
        public override int Store()
        {
            return base.Store();
        }

        /// <summary>
        /// Gateway Type
        /// </summary>
        public string Type
        {
            get { return this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        /// <summary>
        /// Firmware version
        /// </summary>
        public string FirmwareVersion
        {
			get { return this["FirmwareVersion"].ToString(); }
            set { this["FirmwareVersion"] = value; }
        }

        private string _imagename;
        /// <summary>
        /// Image name
        /// </summary>
        public override string ImageName
        {
			// Only stretch, umg604, slp and models starting with "smile" get their own image;
			// everything else, including an empty Model for id 0, falls back to "stretch".
			get {
				switch (Model.ToLower()) {
					case "stretch" :
					case "umg604" :
					case "slp" :
						_imagename = Model.ToLower();
						break;
					default :
						if (Model.ToLower().StartsWith("smile")) {
							_imagename = "smile";
							break;
						}
						// This returns without writing _imagename, so the field keeps whatever an
						// earlier read stored.
						return "stretch";
				}
				return _imagename;
			}
        }
        /// <summary>
        /// Last seen date
        /// </summary>
        public DateTime LastSeenDate
        {
            // Reading also refreshes _lastSeenDate, which LastSeenSeconds relies on; until the
            // getter or setter has run, that field is DateTime.MinValue.
            get { return _lastSeenDate = (DateTime)this["LastSeenDate"]; }
            set { this["LastSeenDate"] = _lastSeenDate = value; }
        }

		/// <summary>
        /// Last seen (from connection checks)
		/// </summary>
		private DateTime _lastSeenDate;

		/// <summary>
		/// Based on the cached _lastSeenDate, not the row value. Example: seen at 12:00:00 and read
		/// at 12:01:30 gives 90.
		/// </summary>
		public int LastSeenSeconds {
			get {
				if (ID > 0) {
					return (int)Math.Min(DateTime.Now.Subtract(_lastSeenDate).TotalSeconds, int.MaxValue);
				}
				// An unsaved object (ID 0) reports the largest int, so it is never considered
				// online.
				return int.MaxValue;
			}
		}

		/// <summary>
		/// We are online before check
		/// </summary>
		private bool _online = false;

        /// <summary>
        /// Gateway has been seen within the offline timeout
        /// </summary>
        public bool Online
        {
            get
            {
				bool r = _online;
				// Reading Online has a side effect: it stores the new state and raises the "onln"
				// event when the state changes. The event therefore fires only when some caller
				// polls this property.
				_online = (ID > 0 && LastSeenSeconds < PWModule.DefaultOffLineTimeoutSeconds);
				if (_online != r) {
					DoEvent("onln");
				}
                return _online;
            }
        }

        /// <summary>
        /// first seen date
        /// </summary>
        public DateTime FirstSeenDate
        {
            get { return (DateTime)this["FirstSeenDate"]; }
            set { this["FirstSeenDate"] = value; }
        }
        /// <summary>
        /// Gateway Model ( from database )
        /// </summary>
        public string Model
        {
            // Host, MacAddress, Model and Port return empty or 0 for ID 0 instead of reading the
            // row.
            get { return ID > 0 ? this["Model"].ToString() : ""; }
            set { this["Model"] = value; }
        }
        /// <summary>
        /// Ignore this gateway in searches
        /// </summary>
        public bool Ignore
        {
            get { return GetParameter("ignr", false); }
            set { SetParameter("ignr", value); }
        }

        /// <summary>
        /// Gateway Mac Address ( from database )
        /// </summary>
        public string MacAddress
        {
            get { return ID > 0 ? this["MacAddress"].ToString().Trim() : ""; }
            set { this["MacAddress"] = value;  }
        }
        /// <summary>
        /// Gateway Serial Number (s-version only )
        /// </summary>
        public string Serial
        {
			get { return GetParameter("serl", ""); }
            set { SetParameter("serl", value); }
        }
        /// <summary>
        /// Hostname to connect with
        /// </summary>
        public string Host
        {
            get { return ID > 0 ? this["Host"].ToString() : ""; }
            set { this["Host"] = value;  }
        }
        /// <summary>
        /// Port Number
        /// </summary>
        public int Port
        {
            get { return ID > 0 ? (int)this["Port"] : 0; }
            set { this["Port"] = value;  }
        }
        /// <summary>
        /// Runtime gateway object
        /// </summary>
        public object RGateway { get; set; }
        /// <summary>
        /// Last Status Message from a runtime gateway
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// Is Gateway visible
        /// </summary>
        public bool Active
        {
            // Only Status 1 is active; setting it writes 1 or 0.
            get { return Status == 1; }
            set { Status = value ? 1 : 0; }
        }
        /// <summary>
        /// Error count
        /// </summary>
        public int ErrorCount { get; set; }

        /// <summary>
        /// Last Connection Attempt
        /// </summary>
        public DateTime LastConnectionAttempt { get; set; }
        /// <summary>
        /// seconds elapsed since last connect try
        /// </summary>
        public int LastConnectionAttemptSeconds { get { return (int)(DateTime.Now.Subtract(LastConnectionAttempt)).TotalSeconds; } }

		public object RuntimeInfo;

        /// <summary>
        /// Add a module to this gateway
        /// </summary>
        /// <param name="mod">Module</param>
        public void AddModule(PWModule mod)
        {
            if (mod == null)
                return;
            // A module already on this gateway is not added a second time. A module on another
            // gateway is removed there first, so it belongs to one gateway at a time.
            if (mod.Gateway != this)
            {
                if (mod.Gateway != null)
                    mod.Gateway.RemoveModule(mod);
                AddChild(mod);
            }
        }
        /// <summary>
        /// Remove a module from this gateway
        /// </summary>
        /// <param name="mod">Module</param>
        public void RemoveModule(PWModule mod)
        {
            if (mod == null)
                return;
            RemoveChild(mod);
            // A module that leaves a gateway loses its online state.
            mod.ClearOnline();
        }
        /// <summary>
        /// Add an appliance to this gateway
        /// </summary>
        /// <param name="appl">Appliance</param>
        public void AddAppliance(PWAppliance appl)
        {
            if (appl == null)
                return;
            if (appl.Gateway != this)
            {
                if (appl.Gateway != null)
                    appl.Gateway.RemoveAppliance(appl);
                AddChild(appl);
            }
            // Refreshes even when the appliance was already on this gateway, so derived data is
            // reloaded either way.
            appl.Refresh();
        }
        /// <summary>
        /// Remove an appliance from this gateway
        /// </summary>
        /// <param name="appl">Appliance</param>
        public void RemoveAppliance(PWAppliance appl)
        {
            if (appl == null)
                return;
            RemoveChild(appl);
            appl.Refresh();
        }
        /// <summary>
        /// Add a room to this gateway
        /// </summary>
        /// <param name="room">Room</param>
        public void AddRoom(PWRoom room)
        {
            if (room == null)
                return;
            if (room.Gateway != this)
            {
                if (room.Gateway != null)
                    room.Gateway.RemoveRoom(room);
                AddChild(room);
                // The room's gateway link is updated before Refresh, so the refresh sees the new
                // parent.
                room._updateGateway();
                room.Refresh();
            }
        }
        /// <summary>
        /// Remove a room from this gateway
        /// </summary>
        /// <param name="room">PWRoom</param>
        public void RemoveRoom(PWRoom room)
        {
            if (room == null)
                return;
            RemoveChild(room);
            room.Refresh();

        }

        private List<PWModule> _modules = null;

        /// <summary>
        /// Get a list of all related modules
        /// </summary>
        public IList<PWModule> Modules
        {
            get
            {
                // Built once from the global module list and kept until Refresh. Modules added
                // later through AddModule show up here only after a Refresh.
                if (_modules == null)
                {
                    _modules = new List<PWModule>();
                    lock (PWModule.List)
                    {
                        foreach (PWModule obj in PWModule.List)
                            if (obj.Gateway == this)
                                _modules.Add(obj);
                    }
                    // Called only when the list is first built, not on every read.
                    CallUpdateHandler(false);
                }
                return _modules;
            }
        }

        private List<PWAppliance> _appliances = null;

        /// <summary>
        /// Get a list of all related Appliances
        /// </summary>
        public IList<PWAppliance> Appliances
        {
            get
            {
                if (_appliances == null)
                {
                    _appliances = new List<PWAppliance>();
                    lock (PWAppliance.List)
                    {
                        foreach (PWAppliance obj in PWAppliance.List)
                            if (obj.Gateway == this)
                                _appliances.Add(obj);
                    }
                    CallUpdateHandler(false);
                }
                return _appliances;
            }
        }

        private List<PWRoom> _rooms = null;

        /// <summary>
        /// Get a list of all related rooms
        /// </summary>
        public IList<PWRoom> Rooms
        {
            get
            {
                if (_rooms == null)
                {
                    _rooms = new List<PWRoom>();
                    lock (PWRoom.List)
                    {
                        foreach (PWRoom obj in PWRoom.List)
                            if (obj.Gateway == this)
                                _rooms.Add(obj);
                    }
                    CallUpdateHandler(false);
                }
                return _rooms;
            }
        }

        private List<PWGroup> _groups = null;

        /// <summary>
        /// Get a list of all related groups
        /// </summary>
        public IList<PWGroup> Groups
        {
            get
            {
                if (_groups == null)
                {
                    _groups = new List<PWGroup>();
                    lock (PWGroup.List)
                    {
                        foreach (PWGroup obj in PWGroup.List)
                            if (obj.Gateway == this)
                                _groups.Add(obj);
                    }
                    CallUpdateHandler(false);
                }
                return _groups;
            }
        }

        private List<PWTrigger> _triggers = null;
        /// <summary>
        /// Get a list of all related triggers
        /// </summary>
        public IList<PWTrigger> Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new List<PWTrigger>();
                    lock (PWTrigger.List)
                    {
                        foreach (PWTrigger obj in PWTrigger.List)
                            if (obj.Gateway == this)
                                _triggers.Add(obj);
                    }
                    CallUpdateHandler(false);
                }
                return _triggers;
            }
        }

    }

    /// <summary>
    /// Row cache keyed by id, holding about 25 entries for at most 120 seconds each. Expired
    /// entries are removed only when they are read.
    /// </summary>
    internal class CacheList
    {

        private class CachedRow
        {
            public int id;
            public Hashtable row;
            public string name="";
            public DateTime date;
            public int Age { get { return (int)(DateTime.Now.Subtract(date).TotalSeconds); } }
        }

        private Dictionary<int, CachedRow> rows;
        private static int cacheSize = 25;
        private static int cacheMaxAge = 120;

        /// <summary>
        /// Create a new Cache List obect
        /// </summary>
        public CacheList()
        {
            rows = new Dictionary<int, CachedRow>(cacheSize);
        }
        /// <summary>
        /// Store an item into the cache
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="row">Row</param>
        private void _Store(int id, Hashtable row)
        {
            lock (rows)
            {
                if (!rows.ContainsKey(id))
                {
                    // Uses "greater than", so the cache can hold cacheSize plus 1 rows. Evicts
                    // whichever key the dictionary enumerates first, which is not guaranteed to be
                    // the oldest row.
                    while (rows.Count > cacheSize)
                    {
                        System.Collections.IEnumerator ie=(System.Collections.IEnumerator)rows.Keys.GetEnumerator();
                        ie.MoveNext();
                        rows.Remove((int)ie.Current);
                    }
                }
                CachedRow newrow = new CachedRow();
                newrow.date = DateTime.Now;
                newrow.row = row;
                newrow.id = id;
                // Rows without a Name column are indexed by their ID text, so a name lookup can
                // match an id string.
                newrow.name = row.ContainsKey("Name")?row["Name"].ToString():row["ID"].ToString();;
                try
                {
                    // Replaces an existing entry with the same id and resets its age. If the
                    // assignment throws, the whole cache is emptied and only this row is kept.
                    rows[id] = newrow;
                }
                catch (Exception)
                {
                    rows.Clear();
                    rows.Add(id, newrow);
                }
            }
        }
        /// <summary>
        /// Find item in list by name
        /// </summary>
        /// <param name="name">name</param>
        /// <returns></returns>
        CachedRow FindName(string name)
        {
            // Linear scan that returns the first match; duplicate names resolve to whichever entry
            // is enumerated first.
            foreach (KeyValuePair<int, CachedRow> kvp in rows)
                if (kvp.Value.name == name)
                    return kvp.Value;
            return null;
        }
        /// <summary>
        /// Accessor to get a cached item
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>Row</returns>
        public Hashtable this[int id]
        {
            get
            {
                lock (rows)
                {
                    // Id 0 is never cached; writes for id 0 are ignored as well.
                    if (id == 0 || !rows.ContainsKey(id))
                        return null;
                    CachedRow r = rows[id];
                    // Exactly 120 seconds still counts as fresh. Past that, the entry is dropped
                    // on this read.
                    if (DateTime.Now.Subtract(r.date).TotalSeconds <= cacheMaxAge)
                        return r.row;
                    rows.Remove(id);
                    return null;
                }
            }
            set
            {
                lock (rows)
                {
                    if (id == 0)
                    {
                    }
                    else if (value == null)
                        rows.Remove(id);
                    else
                        _Store(id, value);
                }
            }
        }
        /// <summary>
        /// Accessor to get a cached item
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>Row</returns>
        public Hashtable this[string name]
        {
            get
            {
                lock (rows)
                {
                    if (name.Length == 0)
                        return null;
                    CachedRow r = FindName(name);
                    if (r == null)
                        return null;
                    if (r.Age <= cacheMaxAge)
                        return r.row;
                    rows.Remove(r.id);
                    return null;
                }
            }
            set
            {
                lock (rows)
                {
                    if (value == null)
                    {
                        CachedRow r = FindName(name);
                        if (r != null)
                            rows.Remove(r.id);
                    }
                    else
                    {
                        // A named row is stored under the ID from the row itself, so the row must
                        // have an ID column that parses as an int.
                        if(name.Length>0)
                            _Store(Int32.Parse(value["ID"].ToString()),  value);
                    }
                }
            }
        }
        /// <summary>
        /// Clear the cache
        /// </summary>
        public void Clear()
        {
            lock (rows)
            {
                rows.Clear();
                // Replaces the dictionary after clearing it; lock holders still refer to the old
                // instance.
                rows = new Dictionary<int, CachedRow>(cacheSize);
            }
        }
    }
}
