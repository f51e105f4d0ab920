/*
 * Represents one network row and keeps a static cache of all networks not marked deleted, built
 * through a root instance that Init creates once. Each network links to its modules: the MC is
 * found by the stored MCMACAddress and the NC by the first child module with Type 1, and both are
 * cached after the first lookup. The module list and its SED subset are rebuilt together from
 * PWModule.List and reset by Refresh. AddModule and RemoveModule keep a module in at most one
 * network, and DeleteWithModules tears down appliances, modules and then the network itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWNetwork : PWClassObject
    {
        /// <summary>
        /// Root object with id 0, created by Init; List calls FetchIds on it, so Init must run
        /// before List is first read.
        /// </summary>
        internal static PWNetwork _instance;
        internal static string _tablename;

        #region Properties

        /// <summary>
        /// Static cache shared by all instances; it is null until List is first read and set back
        /// to null by ClearList.
        /// </summary>
        private static List<PWNetwork> _networks = null;

        /// <summary>
        /// Loads each id through Get and keeps only objects whose Id is above zero, so missing ids
        /// are dropped. For ids [3, 0, 7] where 0 does not resolve, the result holds networks 3 and
        /// 7.
        /// </summary>
        public static List<PWNetwork> ToList( List<int> ids ) {
            List<PWNetwork> list = new List<PWNetwork>(ids.Count);
            foreach ( int id in ids ) {
                PWNetwork n = PWNetwork.Get(id);
                if ( n.Id>0 ) {
                    list.Add(n);
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps rows with no DeletedDate, or a DeletedDate earlier than CreatedDate, and Status of
        /// 0 or more, sorted by Name. The result is cached until ClearList runs.
        /// </summary>
        public static IList<PWNetwork> List {
            get {
                if ( _networks==null ) {
                    return _networks = ToList( _instance.FetchIds( "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0 ) );
                }
                return _networks;
            }
        }

        public static int Count {
            get {
                return List.Count;
            }
        }

        /// <summary>
        /// Builds a new list on every call with Status above zero, so a network with Status 2 is
        /// included here even though Active reports false for it.
        /// </summary>
        public static List<PWNetwork> ActiveList {
            get {
                List<PWNetwork> list = new List<PWNetwork>(10);
                foreach ( PWNetwork n in PWNetwork.List ) {
                    if ( n.Status>0 ) {
                        list.Add(n);
                    }
                }
                return list;
            }
        }

        public static PWClassObject Root { get { return _instance; } }
        public override string TableName { get { return _tablename; } }

        #endregion

        #region Init

        /// <summary>
        /// Returns at once after the first call, so the table name and root instance are set only
        /// once per process.
        /// </summary>
        public override void Init() {
            if ( _instance!=null ) {
                return;
            }
            _tablename = PWDataObject.GetTableName(this.GetType());
            _instance = new PWNetwork(0);
        }
        #endregion

        #region StaticMethods

        public static PWNetwork Get( int id ) {
            return (PWNetwork)PWNetwork.Get(typeof(PWNetwork), id);
        }

        /// <summary>
        /// Unlike Get, returns null instead of an object whose Id is zero or below.
        /// </summary>
        public static PWNetwork Find( int id ) {
            PWClassObject n = PWNetwork.Get(id);
            if ( n.Id<=0 ) {
                return null;
            }
            return (PWNetwork)n;
        }

        public static PWNetwork GetByName( string name ) {
            return (PWNetwork)PWNetwork.GetByName(typeof(PWNetwork), name);
        }

        /// <summary>
        /// Looks the network up by its MCMACAddress column. When the name is empty, it takes the
        /// address from index 10 onward, so a 16-character address gives its last 6 characters.
        /// </summary>
        public static PWNetwork GetByAddress( string address ) {
            PWNetwork network = (PWNetwork)PWNetwork.Get(typeof(PWNetwork),"MCMACAddress",address);
            if ( network.Name.Length==0 ) {
                network.Name = network.MACAddress.Substring(10);
            }
            return network;
        }
        #endregion

        #region Constructor

        public PWNetwork() : base() {
        }

        public PWNetwork( int id ) : base(id) {
        }
        public PWNetwork( Hashtable row ) : base(row) {
        }

        #endregion

        #region Overrides

        private String _portName = "";
        public int ModuleTypeToPrepare = -1;

        /// <summary>
        /// Drops the cached module and SED lists so that the next read of Modules rebuilds both,
        /// then reloads the row.
        /// </summary>
        public override bool Refresh() {
            _modules = null;
            _seds = null;
            return base.Refresh();
        }

        /// <summary>
        /// Only resets the static network cache; List reloads it from the table on its next read.
        /// </summary>
        public override bool ClearList() {
            _networks = null;
            return true;
        }

        public override void Delete() {
            base.Delete();
        }

        public override void Delete( bool deleteChilds ) {
            base.Delete(deleteChilds);
        }

        public override void HardDelete( bool deleteChilds ) {
            base.HardDelete(deleteChilds);
        }

        public override int Store() {
            return base.Store();
        }
        #endregion

        /// <summary>
        /// Iterates a copy of Modules so the loop does not depend on that list while modules are
        /// removed. Each module's appliance is detached before the module leaves the network.
        /// Modules are deleted with deleteChilds false, and the network is deleted last in the same
        /// soft or hard mode.
        /// </summary>
        public void DeleteWithModules( bool harddelete ) {
            List<PWModule> modules = new List<PWModule>(this.Modules);
            PWAppliance a;
            foreach ( PWModule mod in modules ) {
                if ( mod.Appliance!=null ) {
                    a = mod.Appliance;
                    mod.RemoveAppliance(a);
                }
                this.RemoveModule(mod);
                if ( harddelete ) {
                    mod.HardDelete(false);
                } else {
                    mod.Delete();
                }
            }
            if ( harddelete ) {
                this.HardDelete(false);
            } else {
                this.Delete();
            }
        }
        #region Modules

        /// <summary>
        /// Does nothing for null or a module already in this network. Otherwise it detaches the
        /// module from its previous network first, so a module never belongs to two networks at
        /// once.
        /// </summary>
        public void AddModule( PWModule mod ) {
            if ( mod==null || mod.Network==this ) {
                return;
            }
            if ( mod.Network!=null ) {
                mod.Network.RemoveModule(mod);
            }
            AddChild(mod);
            mod.SendBroadcastGroups = true;
        }

        public void RemoveModule( PWModule mod ) {
            if ( mod==null ) {
                return;
            }
            RemoveChild(mod);
            mod.ClearOnline();
            mod.SendBroadcastGroups = true;
        }

        #endregion
        #region Properties

        public String Type {
            get {
                return this["Type"].ToString();
            }
            set {
                this["Type"] = value;
            }
        }

        private string _macaddress = null;
        public string MACAddress {
            get {
                if ( _macaddress!=null ) {
                    return _macaddress;
                }
                // The address is read from the row once and then cached; the setter writes the row
                // and the cache together.
                return _macaddress = this["MCMACAddress"].ToString();
            }
            set {
                this["MCMACAddress"] = _macaddress = value;
            }
        }

        internal ulong _macId = 0;
        public ulong MACId {
            get {
                // Zero doubles as the "not yet parsed" marker, so an address that parses to 0 is
                // parsed again on each read.
                if ( _macId==0 ) {
                    _macId = PWBin.HexStringToUInt64(this.MACAddress);
                }
                return _macId;
            }
        }

        private PWModule _MC;
        public PWModule MC {
            // On first read, looks up the module at MCMACAddress. If it exists, a type below
            // TYPE_MC is raised to TYPE_MC and stored, any other type throws, and the module is
            // moved into this network if it is elsewhere. An empty network name is copied from it.
            // The result is cached even when no module was found.
            get {
                if ( _MC==null ) {
                    if ( _macaddress==null ) {
                        _macaddress = this["MCMACAddress"].ToString();
                    }
                    PWModule mc = PWModule.GetByAddress(_macaddress);
                    if ( mc.Id>0 ) {
                        if ( mc.Type<PWModule.TYPE_MC ) {
                            mc.Type = PWModule.TYPE_MC;
                            mc.Store();
                        }
                        if ( mc.Type!=PWModule.TYPE_MC ) {
                            throw new PWDataException(this.GetType(),"Wrong module type for MC");
                        }
                        if ( mc.NetworkId!=this.ID ) {
                            AddModule(mc);
                        }
                        if ( Name.Length==0 ) {
                            Name = mc.Name;
                        }
                    }
                    _MC = mc;
                }
                return _MC;
            }
            set {
                // A TYPE_UNKNOWN module with Id 0 is stored first so it has an id, then it is
                // retyped and stored again. Any other non-MC type throws. The network is stored
                // before AddModule, so a new network has its ID when the module is attached.
                _MC = null;
                if ( value.Type==PWModule.TYPE_UNKNOWN ) {
                    if ( value.Id==0 ) {
                        value.Store();
                    }
                    value.Type = PWModule.TYPE_MC;
                    value.Store();
                } else if ( value.Type!=PWModule.TYPE_MC ) {
                    throw new PWDataException(this.GetType(),"Wrong module type for MC");
                }
                this["MCMACAddress"] = value.MACAddress;
                this.Store();
                if ( this.ID>0 ) {
                    AddModule(value);
                }
                _MC = value;
            }
        }

        private PWModule _NC;
        public PWModule NC {
            get {
                if ( _NC==null ) {
                    // Takes the first child module with Type 1; with no match it loads id 0 and
                    // caches that object with Id 0.
                    List<int> list = this.GetChildIds(typeof(PWModule),"[Type]=1",null);
                    PWModule nc = PWModule.Get((list.Count>0) ? list[0] : 0 );
                    if ( nc.Id>0 ) {
                        if ( nc.Type<PWModule.TYPE_MC ) {
                            nc.Type = PWModule.TYPE_NC;
                            nc.Store();
                        }
                        if ( nc.Type!=PWModule.TYPE_NC ) {
                            throw new PWDataException(this.GetType(),"Wrong module type for NC");
                        }
                    }
                    _NC = nc;
                }
                return _NC;
            }
            set {
                // When the NC is replaced or cleared, the old NC gets Status 0, is stored and
                // leaves this network.
                if ( value==null || value.Id!=NC.Id ) {
                    if ( NC.Id>0 ) {
                        NC.Status = 0;
                        NC.Store();
                        this.RemoveModule(NC);
                    }
                }
                // A null value clears NCMACAddress and the cache, so the next read runs the lookup
                // again.
                if ( value==null ) {
                    this["NCMACAddress"] = "";
                    this.Store();
                    _NC = null;
                    return;
                }
                if ( value.Type!=PWModule.TYPE_NC ) {
                    if ( value.Id==0 ) {
                        value.Store();
                    }
                    value.Type = PWModule.TYPE_NC;
                    value.Store();
                }
                this["NCMACAddress"] = value.MACAddress;
                this.Store();
                if ( this.ID>0 ) {
                    AddModule(value);
                }
                _NC = value;
            }
        }

        public int Quality { get; set; }

        private int _onlineCount = 0;
        public int OnlineCount {
            get {
                return _onlineCount;
            }
            set {
                _onlineCount = value;
                this.CallUpdateHandler(true);
            }
        }

        public int OnlineExpected { get; set; }
        public string TraceFile { get; set; }
        public string PortTraceFile { get; set; }

        public int DoBusy { get; set; }
        public bool SwitchProtocolsAllowed { get; set; }

        public bool IsBusy {
            get {
                // A negative counter is reset to 0 here, so busy means at least one pending DoBusy
                // count.
                if ( DoBusy<0 ) {
                    DoBusy = 0;
                }
                return DoBusy>0;
            }
        }

        /// <summary>
        /// Polls every 50 ms, and seconds is scaled by 20 polls per second: WaitBusy(3) allows up
        /// to 60 polls, about 3 seconds. Returns true once not busy, or false if still busy when
        /// time runs out.
        /// </summary>
        public bool WaitBusy( int seconds ) {
            seconds *= 20;
            while ( IsBusy && seconds>0 ) {
                System.Threading.Thread.Sleep(50);
                seconds--;
            }
            return !IsBusy;
        }


        public bool Active {
            get {
                return this.Status==1;
            }
            set {
                this.Status = (value) ? 1 : 0;
            }
        }

        private IList<PWModule> _modules;
        public IList<PWModule> Modules {
            get {
                // Rebuilds the module list and the SED list in one pass under a lock on
                // PWModule.List. A module is kept only if its Network is this network and it is
                // ZigBee or of TYPE_UNKNOWN; SEDs are the kept modules where IsSED is true.
                if ( _modules==null ) {
                    _modules = new List<PWModule>(65);
                    _seds = new List<PWModule>(65);
                    lock ( PWModule.List ) {
                        foreach ( PWModule mod in PWModule.List ) {
                            if ( (!mod.IsZigBee && mod.Type!=PWModule.TYPE_UNKNOWN) || mod.Network!=this ) {
                                continue;
                            }
                            _modules.Add(mod);
                            if ( mod.IsSED ) {
                                _seds.Add(mod);
                            }
                        }
                    }
                    this.CallUpdateHandler(false);
                }
                return _modules;
            }
        }


        private List<PWModule> _seds;
        public IList<PWModule> SEDs {
            get {
                // Reading Modules fills _seds as a side effect; the local variable only triggers
                // that.
                if ( _seds==null ) {
                    var t = this.Modules;
                }
                return _seds;
            }
        }

        public List<PWModule> AssignableModules {
            get {
                return PWModule.AppliancelessListFromNetwork(this);
            }
        }


        /// <summary>
        /// Queries child modules with Status 1 or above on every call; nothing is cached.
        /// </summary>
        public List<PWModule> ActiveModules {
            get {
                return PWModule.ToList(this.GetChildIds(typeof(PWModule),"[Status]>=1",null));
            }
        }

        public int CurrentProtocol { get; set; }

        public bool StackWasUp { get; set; }

        public string PortName {
            get {
                return _portName;
            }
            set {
                _portName = value;
                this.CallUpdateHandler(false);
            }
        }

        public string FullPortName { get; set; }

        public int ErrorCount { get; set; }

        public PWStretch Stretch { get; set; }

        public PWGateway SLP { get; set; }


        private List<PWModule> _modulesToPrepare;
        public List<PWModule> ModulesToPrepare {
            get {
                return _modulesToPrepare;
            }
            set {
                _modulesToPrepare = value;
            }
        }

        public bool ScheduledFirmwareUpdateStarted { get; set; }
        public bool IsUpdatingFirmware { get; set; }
        public PWModule ModuleBeingUpdated { get; set; }

        static private DateTime _LegrandVersion1 = new DateTime(2011,11,03);
        /// <summary>
        /// Compares only the date part of the NC firmware version with a fixed date, and is false
        /// when no NC exists.
        /// </summary>
        public bool LegrandCapable {
            get {
                if ( this.NC.Id>0 ) {
                    return this.NC.FirmwareVersion.Date==_LegrandVersion1;
                }
                return false;
            }
        }

        public DateTime LastNodeListRequest { get; set; }

        #endregion
    }
}
