/*
 * Acts as the static front end that the rest of the application calls to load the database, start
 * and stop device threads, talk to modules and gateways, and run per-object event scripts.
 * Start-up runs Init, then FastInit (once per process), then InitDatabase, which may call itself
 * again after an upgrade or compaction. Init then calls InitAPI to open IO and start the worker
 * threads, and Exit takes these down in roughly reverse order. Most device methods forward to PWIO
 * or to a thread class, and static events let a UI follow progress and object changes. Object
 * events go from DoEvent into a queue, and a dispatcher thread runs each object's script on a
 * thread of its own, one script per object at a time through EventLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using Valnelix.Core.Commands;
using Valnelix.Core.Gateways;
using Valnelix.Core.Meters;
using Valnelix.Core.MeterThreads;
using Valnelix.Core.Remote;
using Valnelix.Core.Server;
using Valnelix.Core.Threads;
using Valnelix.Debug;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Remote;
using Valnelix.IO.Utilities;
using Valnelix.Net;
using Valnelix.Net.PTE.Objects;
using Valnelix.Rest.Core;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Beacons;
using Valnelix.Rest.Core.DataModel.System.Status;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Settings;
using Valnelix.Util;
using PWFile = Valnelix.Util.PWFile;

namespace Valnelix.Core
{
    /// <summary>
    /// Holds only static members, so every caller shares the same flags, caches, timer, event queue
    /// and dispatcher thread.
    /// </summary>
    public static class PWCore
    {
        #region Delegates

        /// <summary>
        /// Signatures for the static events below; an IOActivityHandler returns the value that
        /// DoActivity stores back into ActivityCounter.
        /// </summary>
        public delegate void BuzyUpdateHandler(string s);
        public delegate int IOActivityHandler(int cntr);
        public delegate void ModuleInfoUpdateHandler(PWModule mod);
        public delegate void ApplianceInfoUpdateHandler(PWAppliance appl);
        public delegate void GroupInfoUpdateHandler(PWGroup group);
        public delegate void RoomInfoUpdateHandler(PWRoom room);
        public delegate void NetworkInfoUpdateHandler(PWNetwork netw);
        public delegate void StretchInfoUpdateHandler(PWStretch strch);
        public delegate void GatewayInfoUpdateHandler(PWGateway gway);
        public delegate void ScheduleInfoUpdateHandler(PWSchedule sched);
        public delegate void SwitchItemInfoUpdateHandler(PWTrigger swi);
        public delegate void EnOceanReportIdHandler(PWModule mod, PWModule enmod);
        public delegate void EnOceanRawDataHandler(PWModule mod, String data);
        public delegate bool ModuleJoinRequestHandler(PWNetwork netw, PWModule mod);

        #endregion

        #region BackGround Tasks
    
        /// <summary>
        /// Connection target the data layer opens. CreateWorkCopy points it at the working copy;
        /// otherwise InitDatabase sets the plain DatabasePath when UseMsSql or UseSqLite is set,
        /// and an OLE DB connection string for the file in every other case.
        /// </summary>
        public static string DatabaseSource;
        public static bool DebugMode = false;
        public static bool UseDbForTranslations = false;
        /// <summary>
        /// Running IO activity count; DoActivity increments it and then lets the onIOActivity
        /// subscriber replace it.
        /// </summary>
        public static int ActivityCounter;

        public static Dictionary<PWModule, Dictionary<DateTime, string>> _modulemessages = new Dictionary<PWModule, Dictionary<DateTime, string>>();

        /// <summary>
        /// _progresscnt is appended to every busy message and grows by one on each ShowProgress
        /// call, so a UI sees a changing text even when the message itself repeats.
        /// </summary>
        private static int _progresscnt = 0;
        private static string _progressmsg = "";
        private static string _lastprogressmsg = null;
        /// <summary>
        /// Created once by StartThreads; the null check there keeps repeated StartThreads calls
        /// from adding more timers.
        /// </summary>
        private static System.Timers.Timer _gatewayThreadsTimer = null;

        /// <summary>
        /// Writes nothing unless PWSettings.DiagMode is on; the trace category is the current time
        /// in long time format followed by ': Core'.
        /// </summary>
        public static void dbgWrite(string message)
        {
            if (!PWSettings.DiagMode)
                return;
            Trace.WriteLine(message, "#" + DateTime.Now.ToLongTimeString() + ": Core");
        }

        /// <summary>
        /// The DiagMode check comes before String.Format, so with diagnostics off no formatting
        /// work is done.
        /// </summary>
        public static void dbgWrite(string message, params object[] list)
        {
            if (!PWSettings.DiagMode)
                return;
            message = String.Format(message, list);
            Trace.WriteLine(message, "#" + DateTime.Now.ToLongTimeString() + ": Core");
        }

        /// <summary>
        /// Counts modules only on interfaces whose port is open; an interface with a closed port
        /// adds nothing, however many modules it knows.
        /// </summary>
        public static int ModuleCount
        {
            get
            {
                var cnt = 0;
                foreach (var iface in PWIO.NetworkInterfaces)
                    if (iface.IsPortOpen)
                        cnt += iface.ModuleCount;
                return cnt;
            }
        }

        /// <summary>
        /// onBuzyUpdate receives the text built by ShowProgress; onSplashUpdate receives the
        /// application version once the classes are preinitialised in InitDatabase.
        /// </summary>
        public static event BuzyUpdateHandler onBuzyUpdate;
        public static event BuzyUpdateHandler onSplashUpdate;
        public static event IOActivityHandler onIOActivity;
        /// <summary>
        /// Raised through the On...Update helpers further down; each helper checks for a subscriber
        /// first, so raising an event that has no subscribers does nothing.
        /// </summary>
        public static event ModuleInfoUpdateHandler onModuleInfoUpdate;
        public static event ApplianceInfoUpdateHandler onApplianceInfoUpdate;
        public static event GroupInfoUpdateHandler onGroupInfoUpdate;
        public static event RoomInfoUpdateHandler onRoomInfoUpdate;
        public static event NetworkInfoUpdateHandler onNetworkInfoUpdate;
        public static event StretchInfoUpdateHandler onStretchInfoUpdate;
        public static event GatewayInfoUpdateHandler onGatewayInfoUpdate;
        public static event ScheduleInfoUpdateHandler onScheduleInfoUpdate;
        public static event SwitchItemInfoUpdateHandler onTriggerInfoUpdate;
        public static event EnOceanReportIdHandler onEnOceanReportId;
        public static event EnOceanRawDataHandler onEnOceanRawData;

        /// <summary>
        /// Builds '&lt;msg&gt;, &lt;please wait&gt;... (n)', passing both parts through the
        /// translator as '{text}' keys. For example, msg 'Loading' on the fourth call gives the
        /// translated 'Loading, please wait... (3)', because the counter is post-incremented. A
        /// null msg keeps the last built text and only advances the counter, which is why most call
        /// sites pass null. Each call also refreshes the application heartbeat, so long
        /// initialisation steps keep it alive.
        /// </summary>
        private static void ShowProgress(string msg)
        {
            if (msg == null && _lastprogressmsg != null) msg = _lastprogressmsg;
            if (msg != null) _progressmsg = String.Format("{0}, {1}", PWTranslate.T("{" + msg + "}"), PWTranslate.T("{please wait}"));
            if (onBuzyUpdate != null) onBuzyUpdate(String.Format("{0}... ({1})", _progressmsg, _progresscnt++));
            PWApplication.SetHeartBeat();
        }

        /// <summary>
        /// Increments ActivityCounter, then stores whatever the onIOActivity subscriber returns.
        /// With several subscribers only the last one's return value is kept, as with any multicast
        /// delegate that returns a value.
        /// </summary>
        internal static void DoActivity()
        {
            ActivityCounter++;
            if (onIOActivity != null)
                ActivityCounter = onIOActivity(ActivityCounter);
        }

        #endregion

        #region Pre- and Initialization

        /// <summary>
        /// Tries to run on a compacted working copy of the database. It returns false, leaving
        /// DatabaseSource untouched, when no WorkFile is configured, the work folder doesn't exist
        /// or the compacting copy fails. On success it points DatabaseSource at the copy and starts
        /// the thread that FlushWorkFile later wakes.
        /// </summary>
        private static bool CreateWorkCopy()
        {
            if (PWSettings.WorkFile == null)
                return false;
            if (!Directory.Exists(PWFile.CreatePath(PWSettings.WorkFolder)))
                return false;
            if (!Tools.CompactDBCopy(PWSettings.DatabasePath, PWSettings.WorkFile))
                return false;
            DatabaseSource = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + PWSettings.WorkFile;
            WorkFileFlushThread.StartThread();
            return true;
        }
        /// <summary>
        /// Does nothing without a WorkFile; otherwise it only wakes the flush thread and doesn't
        /// write here.
        /// </summary>
        public static void FlushWorkFile()
        {
            if (PWSettings.WorkFile == null)
                return;
            WorkFileFlushThread.KickThread();
        }
        
        /// <summary>
        /// DatabaseIsUpdated is set on a start in which FinishUpgrade changed the version string.
        /// OriginalDatabaseVersion keeps the version read on the first pass, even after
        /// InitDatabase calls itself again.
        /// </summary>
        public static bool DatabaseIsUpdated {get; internal set;}
        public static string OriginalDatabaseVersion {get; internal set;}
        public static string DatabaseVersion {get; internal set;}
        /// <summary>
        /// Full start-up entry point. It runs the loader with upgrades enabled, then imports a
        /// pending ModbusMeters.xml when F_Submetering or F_LegrandModbus is set. The nested call
        /// inside InitDatabase(bool) also comes through here, so the import can be tried on both
        /// the inner and the outer pass. A completed import renames the file, so only the first
        /// attempt finds it.
        /// </summary>
        public static void InitDatabase()
        {
            InitDatabase(false); 
            if (PWSettings.F_Submetering || PWSettings.F_LegrandModbus)
                ConvertModbusMetersXml();
        }

        /// <summary>
        /// Opens the database, loads translations and type lists and, unless noupdate is set,
        /// upgrades, tidies and possibly compacts the data. It compacts, sets _reInitiating and
        /// calls InitDatabase() again when the upgrade changed the version, Shrink is requested, or
        /// the last compaction is more than six days old; it then returns, and the nested pass
        /// reloads from the cleaned data. With noupdate it returns right after the type lists,
        /// which skips the currency, personal-info and network steps at the end.
        /// </summary>
        public static void InitDatabase(bool noupdate)
        {
            ShowProgress("Loading");
            
            DebugMode = PWSettings.DebugMode;
            PWDBObject.DebugMode = DebugMode;
            // Lazy writes stay off while loading and are turned back on only at the end of
            // FastInit; ClearAll drops objects cached by an earlier run.
            PWClassObject.DisableLazyWrite = true;
            PWClassObject.ClearAll();

            if (PWSettings.DebugMode)
                Dbg.Init();
            if (PWSettings.IsTracingToFile)
                PWDBObject.TracingFolder = PWSettings.TracingFolder;
            if (PWSettings.TraceSql)
                PWDBObject.TraceSql = true;
            // A DiagDump value turns on diagnostics even when DiagMode is off. An empty string
            // chooses a timestamped .pld file in the application document folder, and DiagMode is
            // set afterwards so that dbgWrite starts writing.
            if (PWSettings.DiagDump != null && !PWSettings.DiagMode)
            {
                if (PWSettings.DiagDump.Length == 0)
                    PWSettings.DiagDump = String.Format("{0}\\diagtrace_{1}.pld", 
                                                        PWApplication.Paths.ApplicationDocumentPath.FullName, 
                                                        PWFormat.CompactDateTimeString(DateTime.Now));
                Dbg.Init(PWSettings.DiagDump);
                PWSettings.DiagMode = true;
            }

            dbgWrite("Init classes...");

            // Routes PWSettings reads and writes to database setting records. The handlers answer
            // false or null while the database is closed, and Close detaches Get and Set again.
            PWSettings.Get += PWSettings_Get;
            PWSettings.Set += PWSettings_Set;
            PWSettings.GetFlag += PWSettings_GetFlag;
            PWSettings.SetFlag += PWSettings_SetFlag;
            PWDBObject.GetFlagEvent += PWSettings_GetFlag;

            // Falls back to a .db3 file with the same base name when the configured file is
            // missing, e.g. data.mdb becomes data.db3 if that file exists.
            if (!File.Exists(PWSettings.DatabasePath))
            {
                var path = PWSettings.DatabasePath.Substring(0, PWSettings.DatabasePath.LastIndexOf('.')) + ".db3";
                if (File.Exists(path))
                    PWSettings.DatabasePath = path;
            }

            // Without a working copy the database is opened in place.
            if (!CreateWorkCopy())
                DatabaseSource = PWSettings.UseMsSql || PWSettings.UseSqLite ? PWSettings.DatabasePath : "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + PWSettings.DatabasePath;
            ShowProgress(null);
            try
            {
                // PreinitClasses returns the stored version string. It is parsed as a UTC date for
                // PWSettings.DatabaseVersion, and the raw string is later compared with the
                // version after upgrade to decide on a reload.
                String newver = PWValnelix.PreinitClasses(DatabaseSource, PWSettings.Language, new PWTranslate.Translator());
                // A FeatureFormat of 0 marks feature expiry dates kept in the older property. They
                // are copied to the new property once, and the flag is set to 1 so the copy isn't
                // repeated on later starts.
                if (PWSetting.GetByName("FeatureFormat").Int == 0)
                {
                    PWSettings.ApplicationFeatureExpirationDates = PWSettings.OldApplicationFeatureExpirationDates;
                    PWSetting.GetByName("FeatureFormat").Int = 1;
                }
                if (onSplashUpdate != null) 
                    onSplashUpdate(PWSettings.ApplicationVersion);
                DateTime dt;
                if (DateTime.TryParse(newver, out dt))
                {
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                    PWSettings.DatabaseVersion = dt;
                }
                // Only the first pass records OriginalDatabaseVersion; on the nested pass newver
                // is already the upgraded version.
                if (!_reInitiating)
                    OriginalDatabaseVersion = newver;
                dbgWrite("Initializing...");
                UpdateLanguages(false);
                // When the configured language isn't supported, the closest supported one replaces
                // it and Shrink is set, which later forces the cleanup-and-reload branch. The
                // nested pass leaves the language alone.
                var closest = PWTranslate.ClosestSupportedLanguage(PWSettings.Language);
                if (!_reInitiating && PWSettings.Language != closest)
                {
                    PWSettings.Shrink = true;
                    PWSettings.Language = closest;
                }
                PWTranslate.T("{dummy €}"); //Dummy call to load the text-database
                PWValnelix.ModuleTypes = PWTranslate.GetTypeList("Module");
                PWValnelix.ApplianceTypes = PWTranslate.GetTypeList("Appliance");
                PWValnelix.RoomTypes = PWTranslate.GetTypeList("Room");
                PWValnelix.GroupTypes = PWTranslate.GetTypeList("Group");
                PWValnelix.TariffTypes = PWTranslate.GetTypeList("Tariff");
                if (noupdate)
                    return;
                // InitClasses returns the version after loading, and UpgradeDatabase and
                // FinishUpgrade may move it further. FinishUpgrade receives true when NoCleanup is
                // set or on the nested pass.
                String updatedver = PWValnelix.InitClasses(BusyCallback);
                ShowProgress(null);
                UpgradeDatabase(newver, updatedver);
                updatedver = PWValnelix.FinishUpgrade(newver, updatedver, PWSettings.NoCleanup || _reInitiating);
                PWApplianceLog.RemoveDuplicates();
                // Recalculates minute-log totals from the last recalculation stamp, then moves the
                // stamp to now, so the next start passes the newer stamp.
                PWMinuteLog.RecalculateTotals(PWSetting.GetByName("LastRecalculateIntervals").Date.Value);
                PWSetting.GetByName("LastRecalculateIntervals").Date = DateTime.Now;
                // A LastFullUpload stamp older than the fixed cutoff forces a full XML upload.
                if (PWSetting.GetByName("LastFullUpload").Date.Value < new DateTime(2011,9,11))
                    PWSettings.FullXmlUpload = true;
                if (PWSettings.ModuleFailureLogging)
                    PWValnelix.CreateModuleFailureTable();
                
                ShowProgress(null);
                // dayssince stays 0 if the compaction stamp can't be read, so a missing stamp
                // alone never triggers compaction. Example: a stamp eight days old gives 8, which
                // is above 6 and leads into the compact-and-reload branch.
                int dayssince = 0;
                try
                {
                    DateTime now = DateTime.Now;
                    dayssince = (int)now.Subtract(PWSetting.GetByName("DBCompactDate").Date.Value).TotalDays;
                }
                catch
                {}
                if (PWSettings.Shrink || updatedver != newver || dayssince > 6)
                {
                    // A changed version or an overdue compaction also requests a full structure
                    // upload; a Shrink request alone doesn't.
                    DatabaseIsUpdated = updatedver != newver;
                    if (DatabaseIsUpdated || dayssince > 6)
                        PWSetting.GetByName("FullStructureUpload").Bool = true;
                    if (PWSettings.Shrink)
                    {
                        ShowProgress("Cleaning up database");
                        PWModuleLog.ShrinkProcessed();
                        PWSettings.Shrink = false;
                    }
                    // File databases go through CompactDatabase, while MS SQL and SQLite only get
                    // their stamp renewed. In both cases the stamp is set to now while the
                    // database is open, so the nested pass computes dayssince as 0.
                    if (!PWSettings.UseMsSql && !PWSettings.UseSqLite)
                        CompactDatabase();
                    else
                        PWSetting.GetByName("DBCompactDate").Date = DateTime.Now;
                    _reInitiating = true;
                    InitDatabase();
                    return;
                }
                DatabaseVersion = updatedver;
            }
            catch (Exception e)
            {
                // On failure the data source is closed and the exception rethrown. While the
                // application is closing, the error is dropped instead and execution continues
                // with the steps below.
                Close();
                if (!IsClosing)
                {
                    dbgWrite("InitDatabase error:\n{0}", e.Message);
                    throw e;
                }
            }
            // An empty currency symbol is filled from the current culture; both the configured
            // symbol and the culture's symbol are registered with the translator.
            if ((PWSettings.CurrencySymbol == null) || (PWSettings.CurrencySymbol.Length == 0))
                PWSettings.CurrencySymbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            PWTranslate.AddSupportedCurrency(PWSettings.CurrencySymbol);
            PWTranslate.AddSupportedCurrency(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol);
            // The personal-info records hold the user's consent, and the settings store its
            // inverse.
            PWSettings.DoNotSendData = !PWPersonalInfo.GetByName("SendData").Bool;
            PWSettings.DoNotSendInfo = !PWPersonalInfo.GetByName("SendInfo").Bool;
            ShowProgress(null);
            // Every network record is marked inactive on each start.
            foreach (var netw in PWNetwork.List)
                netw.Active = false;
            // Moves LastCompleteAddress of each ZigBee power-meter module back by BackLogCount.
            // With BackLogCount 100, address 500 becomes 400, while address 50 becomes -1.
            if (PWSettings.BackLogCount > 0)
            {
                foreach (var mod in PWModule.List)
                    if (mod.IsZigBee && mod.HasPowerMeter)
                    {
                        if (mod.LastCompleteAddress > PWSettings.BackLogCount)
                            mod.LastCompleteAddress -= PWSettings.BackLogCount;
                        else
                            mod.LastCompleteAddress = -1;
                    }
            }
            // RStateObject setup and the beacon subscription run last, after the database steps
            // above.
            RStateObject.Init();
            RequestHelper.BeaconReceived += RequestHelper_BeaconReceived;
        }
        static void RequestHelper_BeaconReceived(Beacon beacon)
        {
            
        }
        /// <summary>
        /// Adapter passed to InitClasses so its progress messages reach ShowProgress; it returns 0
        /// every time.
        /// </summary>
        public static int BusyCallback(int i, String msg)
        {
            ShowProgress(msg);
            return 0;
        }

        /// <summary>
        /// With a working copy it only stamps DBCompactDate, and only while the database is open.
        /// Otherwise it stamps the date, empties the class caches and closes the data source before
        /// compacting through a temporary file in the database folder, so the file isn't held open
        /// during compaction.
        /// </summary>
        public static void CompactDatabase()
        {
            if (PWSettings.WorkFile != null)
            {
                if (PWDBObject.isOpen)
                    PWSetting.GetByName("DBCompactDate").Date = DateTime.Now;
                return;
            }
            ShowProgress("Cleaning up database");
            dbgWrite("Compacting database...");
            if (PWDBObject.isOpen)
            {
                PWSetting.GetByName("DBCompactDate").Date = DateTime.Now;
                PWClassObject.ClearAllCache();
                Close();
            }
            Tools.CompactDB(PWSettings.DatabasePath, PWSettings.DatabaseFolder + @"/tempdb.mdb");
        }

        #endregion

        #region Database maintenace
        
        /// <summary>
        /// Opens the IO layer and the object update thread; in read-only mode nothing else happens.
        /// Otherwise it clears module status and enables automatic group updates, and when threads
        /// is true it starts all worker threads. Returns true on every path.
        /// </summary>
        public static bool InitAPI (bool threads, bool storage)
        {
            PWIO.Init(storage);
            ObjectUpdateThread.StartThread();
            if (!PWSettings.ReadOnly)
            {
                PWModule.ClearAllStatus();
                SendSwitchGroupThread.AutoUpdateGroups = true;
                if (threads)
                {
                    ShowProgress(null);
                    StartThreads();
                    Thread.Sleep(100); //Make sure the first NodeInfoThread has started
                }
            }
            return true;
        }

        /// <summary>
        /// Resets IsClosing, then brings up HTTP, the database, the portal and the web-server
        /// settings. The httpd ini is read only to set WebServerStatus, to its ERR entry or
        /// '{Stopped}'; the server itself is started by StartWebServer. Setting _fastInitDone lets
        /// Init skip all of this, and lazy writes are switched back on only here, after loading.
        /// </summary>
        public static void FastInit()
        {
            IsClosing = false;
            ShowProgress(null);
            Http.Init();
            InitDatabase();
            ShowProgress(null);
            PWPortal.Init();
            ShowProgress(null);
            PWApplication.InitWebServerSettings(null);
            if (PWSettings.HttpdIni.Length > 0)
            {
                dbgWrite("Processing httpd settings file '{0}'...", PWSettings.HttpdIni);
                var t = PWSettings.ReadIni(PWSettings.HttpdIni);
                if (t.ContainsKey("ERR")) 
                    PWApplication.WebServerStatus = t["ERR"].ToString();
                else
                    PWApplication.WebServerStatus = "{Stopped}";
            }
            _fastInitDone = true;
            PWClassObject.DisableLazyWrite = false;
        }

        /// <summary>
        /// Runs FastInit only on the first call, then InitAPI, and at the end subscribes DoEvent to
        /// object events, so scripts receive events only after everything is loaded; Exit removes
        /// that subscription. Returns true on every path.
        /// </summary>
        public static bool Init(bool threads, bool storage)
        {
            IsClosing = false;
            if (!_fastInitDone)
                FastInit();
            else
                ShowProgress(null);
            ShowProgress(null); InitAPI(threads, storage);
            ShowProgress("Loading");
            dbgWrite("Ready.");
            var mods = PWModule.List.Count;
            var apps = PWAppliance.List.Count;
            var rooms = PWRoom.List.Count;
            var grps = PWGroup.List.Count;
            var scheds = PWSchedule.List.Count;
            PWClassObject.OnObjectEvent += DoEvent;
            return true;
        }

        /// <summary>
        /// Starts the web server with the httpd ini settings when one is configured, or with
        /// defaults otherwise. An ERR entry in the ini, or any exception, goes into WebServerStatus
        /// instead. Returns the actual running state, not whether this call started anything.
        /// </summary>
        public static bool StartWebServer()
        {
            try
            {
                if (PWSettings.HttpdIni.Length > 0)
                {
                    var t = PWSettings.ReadIni(PWSettings.HttpdIni);
                    if (t.ContainsKey("ERR"))
                        PWApplication.WebServerStatus = t["ERR"].ToString();
                    else
                        PWApplication.StartWebServer(t);
                }
                else
                    PWApplication.StartWebServer(null);
            }
            catch (Exception e)
            {
                PWApplication.WebServerStatus = e.Message;
            }
            return PWApplication.WebServerIsRunning;
        }
        /// <summary>
        /// Each of the four settings handlers refuses, with false or null, while the database is
        /// closed or the settings root isn't loaded, so PWSettings can be used before InitDatabase
        /// has opened anything.
        /// </summary>
        private static bool PWSettings_Set(String name, object value)
        {
            if (!PWCore.IsOpen || PWSetting.Root==null) return false;
            PWSetting.GetByName(name).Value = value;
            return true;
        }

        private static object PWSettings_Get(String name)
        {
            if (!PWCore.IsOpen || PWSetting.Root == null) return null;
            return PWSetting.GetByName(name).Value;
        }

        private static bool PWSettings_SetFlag(String name, bool value)
        {
            if (!PWCore.IsOpen || PWSetting.Root == null) return false;
            PWSetting.GetByName(name).Bool = value;
            return true;
        }

        private static bool PWSettings_GetFlag(String name)
        {
            if (!PWCore.IsOpen || PWSetting.Root == null) return false;
            return PWSetting.GetByName(name).Bool;
        }

        /// <summary>
        /// Set by Exit and cleared by FastInit and Init; InitDatabase checks it to drop errors
        /// during shutdown.
        /// </summary>
        public static bool IsClosing { get; set; }

        /// <summary>
        /// Shuts down in this order: stop scripts from receiving events, disable lazy writes, flag
        /// termination, and stop the web server, the ZigBee and Modbus threads and the announce
        /// thread. It then closes the database, IO and every remaining thread and deletes the temp
        /// files. Any exception ends the sequence silently and leaves the later steps undone.
        /// </summary>
        public static void Exit()
        {
            try
            {
                PWClassObject.OnObjectEvent -= DoEvent;
                PWClassObject.DisableLazyWrite = true;
                IsClosing = true;
                PWProcess.IsTerminating = true;
                PWApplication.StopWebServer();
                StopZigBeeThreads();
                StopModBusThreads();
                PortalAnnounceThread.StopThread();
                Close();
                PWIO.Close();
                PWThread.StopAll();
                DisconnectUSB();
                PWFile.DeleteAll(PWApplication.Paths.TempPath);
                if (PWSettings.DiagMode)
                    Dbg.Exit();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches the Get and Set settings handlers, then closes the data source; the flag
        /// handlers stay attached and refuse on their own through the IsOpen check.
        /// </summary>
        public static void Close()
        {
            PWSettings.Get -= PWSettings_Get;
            PWSettings.Set -= PWSettings_Set;
            PWClassObject.CloseDataSource();
        }

        #endregion

        #region Data access from database

        public static bool IsOpen { get { return PWDBObject.isOpen; } }
        public static bool IsInitializing { get { return NodeInfoThread.IsAnyFirst; } }
        /// <summary>
        /// Needs an open database, write access and at least one open interface that maps to a
        /// known network record.
        /// </summary>
        public static bool IsUpAndRunning { get { return IsOpen && !PWSettings.ReadOnly && OpenNetworks.Count > 0; } }
        internal static int DoBusy { get; set; }
        /// <summary>
        /// Busy while DoBusy is positive or switch groups are being sent; a DoBusy that has gone
        /// negative is reset to 0 when read.
        /// </summary>
        public static bool IsBusy
        {
            get
            {
                if (DoBusy < 0) DoBusy = 0;
                return DoBusy > 0 || SendSwitchGroupThread.IsSending;
            }
        }
        #endregion


        #region Device interaction
        /// <summary>
        /// True only when an interface exists for the network and its port is open.
        /// </summary>
        public static bool IsNetworkOpen(PWNetwork netw)
        {
            var iface = PWIO.GetInterface(netw);
            return iface != null && iface.IsPortOpen;
        }
        public static void OnNetworkUpdate(PWNetwork netw)
        {
            if (onNetworkInfoUpdate != null) onNetworkInfoUpdate(netw);
        }
        public static void OnGatewayUpdate(PWGateway gway)
        {
            if (onGatewayInfoUpdate != null) onGatewayInfoUpdate(gway);
        }
        /// <summary>
        /// Also raises the appliance event for the module's appliance, so appliance listeners hear
        /// of module changes too.
        /// </summary>
        public static void OnModuleUpdate(PWModule mod)
        {
            if (onModuleInfoUpdate != null) onModuleInfoUpdate(mod);
            if (mod.Appliance != null && onApplianceInfoUpdate != null) onApplianceInfoUpdate(mod.Appliance);
        }
        public static void OnApplianceUpdate(PWAppliance appl)
        {
            if (onApplianceInfoUpdate != null) onApplianceInfoUpdate(appl);
        }
        public static void OnGroupUpdate(PWGroup group)
        {
            if (onGroupInfoUpdate != null) onGroupInfoUpdate(group);
        }
        public static void OnRoomUpdate(PWRoom room)
        {
            if (onRoomInfoUpdate != null) onRoomInfoUpdate(room);
        }
        public static void OnScheduleUpdate(PWSchedule sched)
        {
            if (onScheduleInfoUpdate != null) onScheduleInfoUpdate(sched);
        }
        public static void OnSwitchItemUpdate(PWTrigger swi)
        {
            if (onTriggerInfoUpdate != null) onTriggerInfoUpdate(swi);
        }
        /// <summary>
        /// Starts the network checker, waits one second, then starts the portal upload thread, and
        /// registers OnStretchAnnounce to decide which announced devices are ignored.
        /// </summary>
        public static void StartZigBeeThreads()
        {
            dbgWrite("Starting ZigBee threads");
            CheckNetworkThread.StartThread(true);
            dbgWrite("Done starting threads");
            Thread.Sleep(1000);
            PortalUploadThread.StartThread();
            StretchAnnounce.SetHandlers(OnStretchAnnounce, null);
        }
        /// <summary>
        /// Starts every worker: ZigBee, the P1 readers, the PWFP readers, the gateways (now and
        /// every five minutes through the timer), the announce thread when AnnounceId is set, the
        /// P62k21c readers, Modbus, and one timer thread per schedule.
        /// </summary>
        public static void StartThreads()
        {
            dbgWrite("Starting threads");
            StartZigBeeThreads();
            int cnt;
            // Example: 'COM3' and '/dev/ttyUSB0' go to P1DirectThread; 'COMX' fails the number
            // parse and, like any other name, goes to P1ReaderThread.
            foreach (var comname in PWSettings.P1PortNames)
                // A serial port: COMn, or a device path where ports have no COM names (Mono).
                if ((comname.ToLower().StartsWith("com") && int.TryParse(comname.Substring(3), out cnt)) || comname.StartsWith("/dev/"))
                {
                    P1DirectThread.StartThread(comname);
                }
                else
                {
                    P1ReaderThread.StartThread(comname);
                }
            foreach (var comname in PWSettings.PwfpPortNames)
                PWFP3PRLGThread.StartThread(comname);
            if (_gatewayThreadsTimer == null)
            {
                _gatewayThreadsTimer = new System.Timers.Timer();
                _gatewayThreadsTimer.Elapsed += _gatewayThreadsTimer_Elapsed;
                _gatewayThreadsTimer.AutoReset = true;
                _gatewayThreadsTimer.Interval = 300000; //5 minutes
                _gatewayThreadsTimer.Start();
            }
            StartGatewayThreads();
            if (!String.IsNullOrEmpty(PWSettings.AnnounceId)) 
                PortalAnnounceThread.StartThread();
            foreach (var comname in PWSettings.P62k21cPortNames)
                P6k21cThread.StartThread(comname);
            StartModBusThreads();
            foreach (var sched in PWSchedule.List)
                ScheduleTimerEventThread.StartThread(sched);
            dbgWrite("Done starting threads");
        }

        /// <summary>
        /// Runs on a thread-pool thread at every five-minute tick and repeats the gateway thread
        /// start pass.
        /// </summary>
        static void _gatewayThreadsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartGatewayThreads();
        }

        /// <summary>
        /// Skipped entirely when NoGateways is set; 'smilep1' gateways get a SmileP1Thread and
        /// 'smile2' gateways a RestGatewayThread.
        /// </summary>
        private static void StartGatewayThreads()
        {
            if (!PWSettings.NoGateways)
            {
                foreach (var gway in PWGateway.ListByType("smilep1"))
                    SmileP1Thread.StartThread(gway);
                foreach (var gway in PWGateway.ListByType("smile2"))
                    RestGatewayThread.StartThread(gway);
            }
        }

        public static void StartGatewayThread(PWGateway gway)
        {
            RestGatewayThread.StartThread(gway);
        }

        public static void StopGatewayThread(PWGateway gway)
        {
            RestGatewayThread.StopThread(gway);
        }

        public static PWThread StartScheduleThread(PWSchedule sched)
        {
            return ScheduleTimerEventThread.StartThread(sched);
        }

        /// <summary>
        /// Returns true, meaning ignore, while the database is closed; otherwise it returns the
        /// Ignore flag of the StretchLite that StretchLite.Get yields for the announcement.
        /// </summary>
        private static bool OnStretchAnnounce(StretchInfo si)
        {
            if (!IsOpen) return true;
            var strch = StretchLite.Get(si);
            return strch.Ignore;
        }

        /// <summary>
        /// Probes a device through a shell login and records the result in StatusMessage. The
        /// result is 'available' when no pwstick2cli process runs, or the first word of the client
        /// file when one does ('?' if it can't be read). When the SSH_CONNECTION echo comes back
        /// empty, an error class derived from the connection's last exception is recorded instead.
        /// The lock keeps two tests of one device from overlapping, exceptions are swallowed, and
        /// the update handler is called in every case.
        /// </summary>
        public static void TestStretchLogin(PWStretch strch)
        {
            lock (strch)
            {
                strch.LastConnectionAttempt = DateTime.Now;
                try
                {
                    var conn = new ShellConnection(strch.HostAddress, strch.UserName, strch.UserPassword);
                    if (conn.Open())
                    {
                        conn.SendCommandAndWait("stty -echo", 2);
                        var str = conn.SendCommandAndWait("echo $SSH_CONNECTION", 2);
                        if (str.Trim().Length != 0)
                        {
                            var connection = str.Split(new char[] { ' ' })[0];
                            str = conn.SendCommandAndWait("ps|grep -v grep | grep pwstick2cli", 2);
                            // A null reply counts as in use, as does any non-empty ps output.
                            strch.InUse = (str == null || (str.Trim() != ""));
                            if (strch.InUse)
                            {
                                str = conn.SendCommandAndWait("cat /tmp/pwstick2cli.client", 2);
                                if (str != null && str.Length > 0 && !str.Contains("No such file"))
                                    strch.StatusMessage = str.Split(new char[] { ' ' })[0];
                                else
                                    strch.StatusMessage = "?";
                            }
                            else
                                strch.StatusMessage = "available";
                        }
                        else
                        {
                            var msg = conn.LastException.Message;
                            if (msg.Contains("authentication"))
                                strch.StatusMessage = "Authentication failed";
                            else if (msg.Contains("correct SSH server"))
                                strch.StatusMessage = "Connection refused";
                            else
                                strch.StatusMessage = "Connection failed";
                        }
                        conn.SendCommandAndWait("exit", 2);
                        conn.Close();
                    }

                }
                catch (Exception)
                {
                }
            }
            strch.CallUpdateHandler(true);
        }

        /// <summary>
        /// Asks the device for its info with the current credentials. The user name is then reset
        /// from the name prefix ('slp' gives 'stretch', anything else 'smile'), even after a
        /// successful first request, and the request is repeated if the first got no answer. The
        /// first entry whose Device ends strch.Device fills in the three MAC fields; an empty
        /// Device takes the first entry. Returns false when no answer arrives or nothing matches.
        /// </summary>
        public static bool RequestSlpInfo(StretchLite strch)
        {
            var l = StretchAnnounce.RequestStretchInfo(strch.Host, strch.UserName, strch.UserPassword);
            if (strch.Name.StartsWith("slp"))
                strch.UserName = "stretch";
            else
                strch.UserName = "smile";

            if (l == null)
                l = StretchAnnounce.RequestStretchInfo(strch.Host, strch.UserName, strch.UserPassword);
            if (l == null)
                return false;
            foreach (var si in l)
            {
                if (strch.Device == "" || strch.Device.EndsWith(si.Device))
                {
                    strch.MacAddress = si.MacAddress;
                    strch.MCMac = si.MCMac;
                    strch.NCMac = si.NCMac;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests a StretchLite and fills in its status, usage and MAC fields, returning true only
        /// when StatusMessage ends as 'Success'. A 'smile' user name is tested by opening the
        /// serial interface directly; that branch returns true whatever the outcome and skips the
        /// gateway update at the end. Otherwise it logs in through the shell to check for running
        /// pwstick2cli clients. When the stick is free it reads the MC and NC MAC ids through a
        /// temporary parallel interface, and it takes the WAN MAC from ifconfig.
        /// </summary>
        public static bool TestStretchLiteLogin(StretchLite strch)
        {
            lock (strch)
            {
                strch.LastConnectionAttempt = DateTime.Now;
                strch.StatusMessage = "";
                try
                {
                    if (strch.UserName == "smile")
                    {
                        var netiface = PWNetworks.Instance.OpenPWNetworkInterface(strch.ConnectionString, PWSendingMode.Serial);
                        if (netiface != null && netiface.IsPortOpen)
                        {
                            strch.StatusMessage = "Success";
                            netiface.CloseSerialPort();
                        }
                        else
                            strch.StatusMessage = "Could not connect";
                        return true;
                    }
                    var conn = new ShellConnection(strch.Host, strch.UserName, strch.UserPassword);
                    if (conn.Open())
                    {
                        if (!conn.IsClientRunning)
                        {
                            conn.SendCommandAndWait("stty -echo", 2);
                            var str = conn.SendCommandAndWait("echo $SSH_CONNECTION", 2);
                            var clip = str.Split(new char[] { ' ' })[0];
                            str = conn.SendCommandAndWait("echo `ps|grep -v grep|grep pwstick2cli|wc`", 2);
                            // The first number of the wc output is the process count, e.g. '2 10
                            // 80' gives 2. More than one client with no SSH client address leads
                            // to killing them all and treating the stick as free.
                            var sticknum = int.Parse(str.Trim().Split(new char[] { ' ' })[0]);
                            if (sticknum > 1 && clip == "")
                            {
                                conn.SendCommandAndWait("killall pwstick2cli", 2);
                                strch.InUse = false;
                            }
                            else
                                strch.InUse = (sticknum > 0);
                            if (clip != "" && strch.InUse)
                            {
                                str = conn.SendCommandAndWait("echo `cat /tmp/pwstick2cli.client`", 2);
                                if (str != null && str.Length > 0 && !str.Contains("No such file"))
                                    strch.ClientIpAddress = str.Split(new char[] { ' ' })[0];
                                else
                                    strch.ClientIpAddress = "?";
                            }
                            else
                                strch.ClientIpAddress = "?";
                        }
                        else
                            conn.Close();
                        if (!strch.InUse)
                        {
                            // The temporary interface is closed and removed from both interface
                            // lists after the MACs are read, so it doesn't remain as an open
                            // network.
                            var netiface = PWNetworks.Instance.OpenPWNetworkInterface(strch.ConnectionString, PWSendingMode.Parallel);
                            if (netiface != null)
                            {
                                strch.MCMac = netiface.MacId > 0 ? PWBin.UInt64ToHexString(netiface.MacId) : "";
                                strch.NCMac = netiface.NCModule != null && netiface.NCModule.MacId > 0 ? PWBin.UInt64ToHexString(netiface.NCModule.MacId) : "";
                                netiface.CloseSerialPort();
                                PWIO.OpenNetworkInterfaces.Remove(netiface);
                                PWNetworks.Instance.RemovePWNetworkInterface(netiface);
                            }
                        }

                        if (!conn.IsClientRunning)
                        {
                            strch.StatusMessage = "Success";
                            // Everything after 'HWaddr' on the WAN interface line, trimmed,
                            // becomes MacAddress.
                            var str = conn.SendCommandAndWait("ifconfig | grep `uci get network.wan.ifname`", 2);
                            if (str.Contains("HWaddr"))
                                strch.MacAddress = str.Split(new[] { "HWaddr" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        }
                    }
                    else
                    {
                        // The error text is lower-cased before matching, so the class chosen
                        // doesn't depend on the exception's capitalisation.
                        var msg = conn.LastException.Message.ToLower();
                        if (msg.Contains("authentication"))
                            strch.StatusMessage = "Authentication failed";
                        else if (msg.Contains("correct ssh server"))
                            strch.StatusMessage = "Connection refused";
                        else if (msg.Contains("shell access refused"))
                            strch.StatusMessage = "Shell access refused";
                        else
                            strch.StatusMessage = "Connection failed";
                    }
                    if (!conn.IsClientRunning)
                    {
                        try
                        {
                            conn.SendCommandAndWait("exit", 2);
                        }
                        catch { }
                    }
                    conn.Close();
                }
                catch (Exception exc)
                {
                    // Any exception text becomes the status, so the method then returns false.
                    strch.StatusMessage = exc.Message;
                }
            }
            strch.Gateway.CallUpdateHandler(true); //Make sure stretch is saved
            return (strch.StatusMessage == "Success");
        }

        private static bool OnStretchAuthorize(StretchInfo si)
        {
            return true;
        }

        /// <summary>
        /// Starting either search stops the other first, so at most one search runs.
        /// </summary>
        public static void StartStretchSearch()
        {
            StopGatewaySearch();
            StretchAnnounce.StartSearch();
        }
        public static void StopStretchSearch()
        {
            StretchAnnounce.StopSearch();
        }
        public static void StartGatewaySearch()
        {
            StopStretchSearch();
            SearchGatewaysThread.StartSearch();
        }
        public static void StopGatewaySearch()
        {
            SearchGatewaysThread.StopSearch();
        }
        public static Dictionary<String, Dictionary<String, String>> GetSearchGatewaysResults()
        {
            return SearchGatewaysThread.GetSearchResults();
        }

        /// <summary>
        /// Both Modbus methods return at once unless F_Submetering or F_LegrandModbus is set.
        /// </summary>
        public static void StopModBusThreads()
        {
            if (!PWSettings.F_Submetering && !PWSettings.F_LegrandModbus) return;
            ModbusThread.StopThreads();
        }

        /// <summary>
        /// Imports any pending meter XML before starting one thread per 'modbus' gateway; a gateway
        /// whose start throws is logged, and the rest still start.
        /// </summary>
        public static void StartModBusThreads()
        {
            if (!PWSettings.F_Submetering && !PWSettings.F_LegrandModbus) return;
            ConvertModbusMetersXml();
            foreach (var mod in PWGateway.ListByType("modbus"))
                try
                {
                    ModbusThread.StartThread(mod);
                }
                catch (Exception e)
                {
                    dbgWrite("StartModBusThreads:ModBus.StartThread: {0}", e.Message);
                }
        }

        /// <summary>
        /// Imports ModbusMeters.xml from the Modbus config folder. Top-level meters are added
        /// unassigned. Each listed gateway other than '_unassigned_meters' is added, and its meters
        /// are attached to it. The file is then renamed with a timestamp, so the next call finds
        /// nothing. Any exception ends the import silently; if that happens before the rename, the
        /// file stays for another attempt.
        /// </summary>
        static void ConvertModbusMetersXml()
        {
            try
            {
                if (File.Exists(PWSettings.ModBusConfigFolder + "ModbusMeters.xml"))
                {
                    var xd = new XmlDocument();
                    xd.Load(PWSettings.ModBusConfigFolder + "ModbusMeters.xml");
                    var modmeters = WizardUtils.GetModBusDevices(xd);
                    foreach (var modmeter in modmeters)
                        AddMeter("StartModBusThreads", modmeter);
                    var gateways = WizardUtils.GetWizardEthernetDevices(xd);
                    foreach (var gateway in gateways)
                    {
                        if (gateway.Name == "_unassigned_meters")
                            continue;
                        var gway = AddGateway("StartModBusThreads", gateway);
                        foreach (var modmeter in gateway.ModBusDevices)
                        {
                            var cmeter = AddMeter("StartModBusThreads", modmeter);
                            gway.Gateway.AddModule(cmeter.Module);
                        }
                    }
                    PWFile.Move(PWSettings.ModBusConfigFolder + "ModbusMeters.xml",
                                PWSettings.ModBusConfigFolder +
                                String.Format("ModbusMeters_{0}.xml", PWFormat.CompactDateTimeString(DateTime.Now)),
                                true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ignores modules whose serial isn't in PwfpPortNames; only the 'PWFP-3PRLG' type starts a
        /// thread, and it is started under the module's name.
        /// </summary>
        static void PWFPAnnounce_onModuleFound(PWFPAnnounce.PWFPInfo minfo)
        {
            if (!PWSettings.PwfpPortNames.Contains(minfo.Serial))
                return;
            switch (minfo.Type)
            {
                case "PWFP-3PRLG": PWFP3PRLGThread.StartThread(minfo.Name); break;
            }
        }

        /// <summary>
        /// Unhooks the announce handler and stops each ZigBee-side thread class; Modbus, gateway
        /// and P1 threads aren't stopped here.
        /// </summary>
        public static void StopZigBeeThreads()
        {
            dbgWrite("Stopping ZigBee threads");
            StretchAnnounce.ClearHandlers(OnStretchAnnounce, null);
            AcceptModulesThread.StopThreads();
            CheckNetworkThread.StopThread();
            GetOwnershipThread.StopThread();
            InventoryScanThread.StopThread();
            NodeInfoThread.StopThreads();
            RetreiveModuleLogThread.StopThreads();
            PortalUploadThread.StopThread();
            QueryNodeThread.StopThreads();
            SendScheduleThread.StopThreads();
            SendSwitchGroupThread.StopThreads();
            SwitchAppliancesThread.StopThreads();
            WaitForNCOnlineThread.StopThreads();
            dbgWrite("Done stopping ZigBee threads");
        }
        /// <summary>
        /// Stops only the ZigBee threads.
        /// </summary>
        public static void StopThreads()
        {
            StopZigBeeThreads();
        }
        #endregion

        #region Language

        /// <summary>
        /// TranslationData is a script whose first three lines are statements; the third is an
        /// insert that carries the list version in its [en] column. Splitting that line on '] ('
        /// and ') VALUES (' yields the column list and the value list. The value at the [en]
        /// position, with quotes trimmed, is the script version. The table counts as outdated when
        /// the stored _ListVersion_ sorts lower or can't be read.
        /// </summary>
        public static bool UpdateLanguages(bool dbmustbefilled)
        {
            var buf = PWSettings.TranslationData;
            var updated = false;
            List<Object> vl = null;
            int cnt = 0;
            var arr = buf.Split(new char[] { '\n' }, 4, StringSplitOptions.RemoveEmptyEntries);
            var cols = arr[2].Split(new string[] { "] (", ") VALUES (" }, StringSplitOptions.RemoveEmptyEntries);
            var coldta = new List<string>(cols[1].Split(new char[] { ',' }));
            // Example: '([Code],[en],[de]) VALUES ('_ListVersion_','v2','v2')' gives incol 1 and
            // lstver 'v2'.
            int incol = coldta.IndexOf("[en]");
            coldta = new List<string>(cols[2].Split(new char[] { ',' }));
            var lstver = coldta[incol].Trim(new char[] { '\'' });
            try
            {
                vl = PWDBObject.FetchValueList("SELECT [en] FROM [TextWord] WHERE [Code]='_ListVersion_'");
                String curver = vl.Count > 0 ? vl[0].ToString() : "";
                updated = curver.CompareTo(lstver) < 0;
                vl = PWDBObject.FetchValueList("SELECT COUNT(*) FROM [TextWord]");
                cnt = (vl.Count > 0 && vl[0] is int) ? (int)vl[0] : 0;
            }
            catch
            {
                updated = true;
            }
            try
            {
                // With dbmustbefilled, the whole script runs statement by statement, split on ';'
                // plus carriage return, when the version is newer or the table has fewer than two
                // rows. Otherwise only the first three lines run, and only for a newer version.
                // Errors are ignored either way.
                if (dbmustbefilled)
                {
                    if (updated || cnt < 2)
                        PWDBObject.ExecuteMultiple(buf, ";\r");
                }
                else
                {
                    if (updated)
                    {
                        PWDBObject.ForceQuery(arr[0]);
                        PWDBObject.ForceQuery(arr[1]);
                        PWDBObject.ForceQuery(arr[2]);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Recounts the table; more than one row switches translation lookups to the database.
            // The return value is false on every path.
            vl = PWDBObject.FetchValueList("SELECT COUNT(*) FROM [TextWord]");
            cnt = (vl.Count > 0 && vl[0] is int) ? (int)vl[0] : 0;
            UseDbForTranslations = cnt > 1;
            return false;
        }

        #endregion

        #region Database upgrade
        /// <summary>
        /// Applies one-off migrations chosen by string comparison of dbversion, which works because
        /// the versions sort by their date-like form. The first step moves the old single-network
        /// MC and NC address settings into a network record. It also turns the flat tariff settings
        /// into a tariff record and rebuilds earlier tariff periods from the appliance log. The
        /// second step re-encrypts each gateway's stored 'uspw' password with the current scheme.
        /// Returns true only when the first step ran, since only that step changes version.
        /// </summary>
        public static bool UpgradeDatabase(String dbversion, String updatedversion)
        {
            var version = dbversion;
            if (dbversion.CompareTo("2009-01-01") < 0)
            {
                ShowProgress("Upgrading database");
                version = "2009-01-01";
                var setting_mcmac = PWSetting.GetByName("MC_MACID");
                var setting_ncmac = PWSetting.GetByName("NC_MACID");
                // Migration runs only when an MC address was configured and no network with that
                // address exists yet. Modules missing from the database (Id 0) are created with
                // the MC or NC type, and every module without a network is added to the new one.
                if (setting_mcmac.String.Length > 0) //Migrate existing settings
                {
                    var netw = PWNetwork.GetByAddress(setting_mcmac.String);
                    if (netw.Id == 0)
                    {
                        var mc = PWModule.GetByAddress(setting_mcmac.String);
                        if (mc.Id == 0)
                        {
                            mc.Type = (int)PWModuleType.MC;
                            mc.Store();
                        }
                        if (setting_ncmac.String.Length > 0)
                        {
                            var nc = PWModule.GetByAddress(setting_ncmac.String);
                            if (nc.Id == 0)
                            {
                                nc.Type = (int)PWModuleType.NC;
                                nc.Store();
                            }

                            netw.MC = mc;
                            netw.NC = nc;
                            netw.Active = false;
                            netw.Store();
                            netw.AddModule(mc);
                            netw.AddModule(nc);
                            foreach (var mod in PWModule.List)
                                if (mod.NetworkId == 0)
                                    netw.AddModule(mod);
                        }
                    }
                }
                ShowProgress(null);
                DateTime ddd = PWSetting.GetByName("TarifInfoStartDate").Date.Value;
                var tar = PWTariff.GetByDate(ddd, PWEnum.LogDataType.ElectricityUsage);
                tar.StartDate = ddd;
                tar.Type = (int)PWEnum.LogDataType.ElectricityUsage;
                tar.EndDate = ddd.AddYears(10);
                tar.FirstPeakHour = PWSetting.GetByName("TarifInfoFirstPeakHour").Int;
                tar.LastPeakHour = PWSetting.GetByName("TarifInfoLastPeakHour").Int;
                // Peak hours both 0 mean no peak window and are stored as -1, as in AddNewTariff.
                // A single-rate setup uses the single rate with a peak tariff of 0.
                if (tar.LastPeakHour == 0 && tar.FirstPeakHour == 0) tar.LastPeakHour = tar.FirstPeakHour = -1;
                bool issingle = PWSetting.GetByName("TarifInfoIsSingleRate").Bool;
                tar.Tariff = issingle ? PWSetting.GetByName("TarifInfoSingleRate").Float : PWSetting.GetByName("TarifInfoOffPeakRate").Float;
                tar.PeakTariff = issingle ? 0 : PWSetting.GetByName("TarifInfoPeakRate").Float;
                tar.CO2PerkWh = PWSetting.GetByName("kgCO2PerkWh").Float;
                tar.Name = PWTranslate.T("{Tariff 1}");
                tar.CompanyName = PWTranslate.T("{Valnelix}");
                tar.ProductName = PWTranslate.T("{Existing settings}");
                tar.Status = (int)PWEnum.Status.Online;
                tar.Store();
                ReconstructTariffs(tar);
            }
            if (dbversion.CompareTo("2012-02-04") < 0)
            {
                foreach (var gway in PWGateway.List)
                {
                    var pw = gway.GetParameter("uspw", "");
                    if (!String.IsNullOrEmpty(pw))
                    {
                        // A password that the old scheme decrypts to an empty string is left
                        // unchanged.
                        pw = StretchLite.OldDecrypt(gway.UUId, pw);
                        if (!String.IsNullOrEmpty(pw))
                        {
                            pw = StretchLite.Encrypt(gway.UUId, pw);
                            gway.SetParameter("uspw", pw);
                            gway.Store();
                        }
                    }
                }
            }
            ShowProgress(null);
            return dbversion.CompareTo(version) != 0;
        }
        #endregion

        #region Communication

        /// <summary>
        /// The waiting-SED list is kept in PWIO; these four methods only forward.
        /// </summary>
        public static void AddWaitingSED(PWModule mod)
        {
            PWIO.AddWaitingSED(mod);
        }

        public static void RemoveWaitingSED(PWModule mod)
        {
            PWIO.RemoveWaitingSED(mod);
        }

        public static List<PWModule> GetWaitingSEDs(PWNetwork netw)
        {
            return PWIO.GetWaitingSEDs(netw);
        }

        public static int GetWaitingSEDCount(PWNetwork netw)
        {
            return PWIO.GetWaitingSEDCount(netw);
        }

        /// <summary>
        /// Timeouts are taken in seconds and passed on in milliseconds, e.g. 5 becomes 5000;
        /// retries is passed unchanged.
        /// </summary>
        public static bool QueryInfoWait(PWModule mod, int timoutsec, int retries)
        {
            return QueryNodeThread.QueryInfoAndWait(mod, timoutsec * 1000, retries);
        }

        /// <summary>
        /// Queues one power query per appliance and doesn't wait for results.
        /// </summary>
        public static void QueryUsage(List<PWAppliance> appls)
        {
            foreach (var appl in appls)
                QueryNodeThread.QueryPowerInfo(appl, 0);
        }

        public static bool QueryUsageWait(PWModule mod, int timoutsec, int retries)
        {
            return QueryNodeThread.QueryPowerInfoAndWait(mod, timoutsec * 1000, retries);
        }

        public static bool QueryCalibrationWait(PWModule mod, int timoutsec, int retries)
        {
            return QueryNodeThread.QueryCalibrationInfoAndWait(mod, timoutsec * 1000, retries);
        }

        /// <summary>
        /// Switch requests are queued on SwitchAppliancesThread; the overloads without a delay pass
        /// 0.
        /// </summary>
        public static void SwitchModule(PWModule mod, bool switchOn)
        {
            SwitchAppliancesThread.SwitchNode(mod, switchOn, 0);
        }

        public static bool SwitchModuleWait(PWModule mod, bool switchOn, int timoutsec, int retries)
        {
            return SwitchAppliancesThread.SwitchNodeAndWait(mod, switchOn, timoutsec * 1000, retries);
        }

        public static void SwitchModule(PWModule mod, bool switchOn, int delay)
        {
            SwitchAppliancesThread.SwitchNode(mod, switchOn, delay);
        }

        public static void SwitchModules(IList<PWModule> list, bool switchOn)
        {
            foreach (var mod in list)
                SwitchAppliancesThread.SwitchNode(mod, switchOn, 0);
        }

        public static void SwitchAppliance(PWAppliance appl, bool switchOn)
        {
            SwitchAppliancesThread.SwitchAppliance(appl, switchOn, 0);
        }

        public static void SwitchAppliances(IList<PWAppliance> list, bool switchOn)
        {
            SwitchAppliancesThread.SwitchAppliances(list, switchOn);
        }

        /// <summary>
        /// A group is switched by switching its appliance list in one call.
        /// </summary>
        public static void SwitchGroup(PWGroup grp, bool switchOn)
        {
            SwitchAppliances(grp.Appliances, switchOn);
        }

        /// <summary>
        /// Each image method returns MakeSizedIcon for the object's ImageName at imgsz. The
        /// appliance method and the room and group state methods also pass the switch status, and
        /// the appliance method passes DoNotSwitchOff.
        /// </summary>
        public static String GetModuleImage(PWModule mod, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, mod.ImageName);
        }

        public static String GetNetworkImage(PWNetwork netw, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, netw.ImageName);
        }

        public static String GetApplianceImage(PWAppliance appl, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, appl.ImageName, appl.SwitchStatus, appl.DoNotSwitchOff);
        }

        public static String GetRoomImage(PWRoom room, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, room.ImageName);
        }

        public static String GetRoomStateImage(PWRoom room, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, room.ImageName, room.SwitchStatus, false);
        }

        public static String GetGroupImage(PWGroup grp, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, grp.ImageName);
        }

        public static String GetGroupStateImage(PWGroup grp, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, grp.ImageName, grp.SwitchStatus, false);
        }

        public static String GetScheduleImage(PWSchedule sched, int imgsz)
        {
            return Images.Util.MakeSizedIcon(imgsz, sched.ImageName);
        }

        /// <summary>
        /// Creates and stores a placeholder module whose MACAddress is the next free variant of
        /// name, with LogInterval 60 and the minimum date as LastAttemptDate.
        /// </summary>
        public static PWModule AddNewModule(int type, String name)
        {
            var nm = PWModule.Root.FindNextName(name);
            var mod = PWModule.Get(0);
            mod.Type = type;
            mod.MACAddress = nm;
            mod.FirstSeenDate = DateTime.Now;
            mod.LogInterval = 60;
            mod.LastAttemptDate = Constant.VALNELIX_MINDATE;
            mod.Store();
            return mod;
        }

        /// <summary>
        /// Creates and stores a 'zz_misc' appliance under the next free variant of the translated
        /// 'Appliance 1'.
        /// </summary>
        public static PWAppliance AddNewAppliance()
        {
            var nm = PWAppliance.Root.FindNextName(PWTranslate.T("{Appliance 1}"));
            var appl = PWAppliance.Get(0);
            appl.Type = "zz_misc";
            appl.Name = nm;
            appl.FirstSeenDate = DateTime.Now;
            appl.Store();
            return appl;
        }

        /// <summary>
        /// Acts only when CreateAppliances is set and the module has no appliance; it then creates
        /// a 'lamp' appliance named after the module and links it.
        /// </summary>
        public static void CheckAndCreateNewAppliance(PWModule mod)
        {
            if (PWSettings.CreateAppliances && mod.Appliance == null)
            {
                var appl = AddNewAppliance();
                appl.Name = mod.Name;
                appl.Type = "lamp";
                appl.Store();
                mod.AddAppliance(appl);
            }
        }

        /// <summary>
        /// Returns a clone with an optional new type and a unique variant of newname. Store isn't
        /// called here.
        /// </summary>
        public static PWAppliance CopyAppliance(PWAppliance appl, String newtype, String newname)
        {
            var copy = appl.Clone() as PWAppliance;
            if (newtype != null) copy.Type = newtype;
            if (newname != null) copy.Name = PWClassObject.FindNextName(typeof(PWAppliance), newname);
            return copy;
        }

        /// <summary>
        /// A null name uses the translated 'Room 1', and a null or empty tp gives 'zz_misc';
        /// FindNextName then yields a free variant of the name.
        /// </summary>
        public static PWRoom AddNewRoom(String name, String tp)
        {
            if (name==null) name = PWTranslate.T("{Room 1}");
            var nm = PWRoom.Root.FindNextName(name);
            var room = PWRoom.Get(0);
            room.Type = String.IsNullOrEmpty(tp) ? "zz_misc" : tp;
            room.Name = nm;
            room.Store();
            return room;
        }

        /// <summary>
        /// A null tp gives 'appliances', while an empty tp is kept as it is, unlike in AddNewRoom.
        /// </summary>
        public static PWGroup AddNewGroup(String name, String tp)
        {
            if (name == null) name = PWTranslate.T("{Group 1}");
            var nm = PWGroup.Root.FindNextName(name);
            var grp = PWGroup.Get(0);
            grp.Type = (tp==null)?"appliances":tp;
            grp.Name = nm;
            grp.Store();
            return grp;
        }

        /// <summary>
        /// Each of the seven entries Day_0 to Day_6 gets 96 slots of -1. The loop appends ';-1' 96
        /// times, and Substring(1) drops the leading separator, giving '-1;-1;...;-1'.
        /// </summary>
        public static PWSchedule AddNewSchedule(String name)
        {
            var sched = PWSchedule.Get(0);
            name = sched.FindNextName(name!=null?name:PWTranslate.T("{Schedule 1}"));
            sched.Name = name;
            sched.Status = (int)PWEnum.Status.Online;
            StringBuilder sb = new StringBuilder(96);
            for(int i=0; i<96; i++)
                sb.Append(";-1");
            string sd = sb.ToString().Substring(1);
            for (int i = 0; i < 7; i++)
                sched.Set("Day_" + i.ToString(), sd);
            sched.Store();
            return sched;
        }

        //Add new tariff with defaultsettings and set it for the last period
        public static PWTariff AddNewTariff()
        {
            // The stored tariff covers one year from today, counts as electricity usage, and has
            // no peak window (-1).
            var tar = PWTariff.Get(0);
            tar.CompanyName = PWTranslate.T("{Valnelix}");
            tar.ProductName = PWTranslate.T("{Tariff}");
            tar.Name = tar.FindNextName(PWTranslate.T("{Tariff 1}"));
            tar.Type = (int)PWEnum.LogDataType.ElectricityUsage;
            tar.StartDate = DateTime.Now.Date;
            tar.EndDate = tar.StartDate.AddYears(1);
            tar.FirstPeakHour = tar.LastPeakHour = -1;
            tar.Status = (int)PWEnum.Status.Online;
            tar.Store();
            return tar;
        }

        /// <summary>
        /// Only NC, NR and types of 1000 or above get an appliance; other types return null. Meter
        /// types get a specific appliance type, and other allowed types keep 'zz_misc'. Current
        /// usage and relay state are copied from the module, and the module log is erased after
        /// attaching.
        /// </summary>
        public static PWAppliance AttachNewAppliance(PWModule mod)
        {
            if((mod.Type != (int)PWModuleType.NC)
            && (mod.Type != (int)PWModuleType.NR)
            && (mod.Type < 1000))
                return null;
            var appl = AddNewAppliance();
            switch (mod.Type)
            {
                case PWModule.TYPE_EMETER: appl.Type = "pwcentral"; break;
                case PWModule.TYPE_WMETER: appl.Type = "pwcentralwater"; break;
                case PWModule.TYPE_GMETER: appl.Type = "pwcentralgas"; break;
                case PWModule.TYPE_SUBMETER:
                case PWModule.TYPE_COMBIMETER: appl.Type = "submeter"; break;
            }
            appl.CurrentUsage = mod.PowerUsage;
            appl.PoweredOn = mod.RelayClosed;
            appl.Store();
            mod.AddAppliance(appl);
            EraseModuleLog(mod);
            return appl;
        }

        /// <summary>
        /// Rebuilds past tariff periods from old appliance-log rates outside currenttar's period,
        /// skipping weekend rows and rows where both rates are zero. A row within 0.002 of the open
        /// period's rates extends that period and raises its rates to the highest seen. A larger
        /// difference stores the open period and starts a new one. Example: 0.200/0.250 on Monday,
        /// 0.201/0.250 on Tuesday and 0.180/0.250 on Wednesday give one Monday-to-Tuesday period at
        /// 0.201 and a new period from Wednesday.
        /// </summary>
        public static void ReconstructTariffs(PWTariff currenttar)
        {
            ShowProgress(null);
            var q = PWApplianceLog.GetOtherOldTariffs(currenttar.StartDate, currenttar.EndDate);
            if (q == null || q.Count < 0) return;
            ShowProgress(null);
            var tar = AddNewTariff(); //new period
            // The first period starts far in the future, so the first differing row reuses it
            // instead of storing an empty period.
            tar.StartDate = DateTime.Now.AddYears(100);
            foreach (var r in q)
            {
                DateTime dt = (DateTime)r["LogDate"];
                if (dt.DayOfWeek == DayOfWeek.Sunday || dt.DayOfWeek == DayOfWeek.Saturday) continue;
                double offtar = (double)r["offtar"];
                double peaktar = (double)r["peaktar"];
                if (offtar == 0 && peaktar == 0) continue;
                if (Math.Abs(offtar - tar.Tariff) > 0.002 || Math.Abs(peaktar - tar.PeakTariff) > 0.002)
                {
                    if (tar.StartDate.CompareTo(dt) < 0)
                    {
                        tar.Type = (int)PWEnum.LogDataType.ElectricityUsage;
                        tar.Store();
                        tar = AddNewTariff(); //new period
                        ShowProgress(null);
                    }
                    tar.StartDate = tar.EndDate = dt;
                    tar.Tariff = offtar;
                    tar.PeakTariff = peaktar;
                    tar.CO2PerkWh = currenttar.CO2PerkWh;
                    tar.FirstPeakHour = (int)r["peakstart"];
                    if (tar.FirstPeakHour <= 0) tar.FirstPeakHour = -1;
                    tar.LastPeakHour = (tar.FirstPeakHour > 0) ? (int)r["peakend"] : -1;
                }
                else
                {
                    tar.EndDate = dt;
                    tar.Tariff = Math.Max(tar.Tariff, offtar);
                    tar.PeakTariff = Math.Max(tar.PeakTariff, peaktar);
                }
            }
            // A period that ends on its start day is deleted, not stored.
            if (tar.EndDate > tar.StartDate)
            {
                tar.Type = (int)PWEnum.LogDataType.ElectricityUsage;
                tar.Store();
            }
            else
                tar.Delete(); //If nothing is calculated delete
            PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityUsage); //Prepare next tariff
            ShowProgress(null);

        }
        /// <summary>
        /// Both schedule methods return false without sending when the module is null, offline or
        /// has no clock.
        /// </summary>
        public static bool EraseSchedule(PWModule mod)
        {
            return mod != null && mod.Online && mod.HasClock && SendScheduleThread.EnableSchedule(mod, false, true);
        }

        public static bool EnableSchedule(PWModule mod, bool enable)
        {
            return mod != null && mod.Online && mod.HasClock && SendScheduleThread.EnableSchedule(mod, enable, false);
        }
        public static bool IsAnyNetworkBlocked { get { return false; } }
        /// <summary>
        /// Returns true when QueryNode returns null.
        /// </summary>
        public static bool QueryModule(PWModule mod)
        {
            return QueryNodeThread.QueryNode(mod, 0) == null;
        }

        public static bool PingModuleWait(PWModule mod, int timeoutsec, int retries)
        {
            return QueryNodeThread.PingNodeDirectAndWait(mod, timeoutsec, retries);
        }

        public static bool TestNodeOnNetwork(PWNetwork netw, PWModule mod)
        {
            return QueryNodeThread.TestNodeOnNetwork(netw, mod);
        }

        /// <summary>
        /// True only when a query result comes back and reports success; a null module gives false.
        /// </summary>
        public static bool QueryPowerInfo (PWModule mod, int delay)
        {
            if (mod == null) return false;
            var qn = QueryNodeThread.QueryPowerInfo(mod, delay);
            return (qn != null && qn.IsSuccess);
        }

        /// <summary>
        /// When the interface reports its stack up, the NC module record is stored and set as the
        /// network's NC before true is returned.
        /// </summary>
        public static bool IsStackUp(PWNetwork netw)
        {
            var iface = PWIO.GetInterface(netw);
            if (netw != null && iface != null && iface.StackIsUp)
            {
                var ncmod = PWIO.GetModule(iface.NCModule);
                ncmod.Store();
                netw.NC = ncmod;
                return true;
            }
            return false;
        }

        public static void AllowModulesToJoin(PWNetwork netw, bool allow)
        {
            PWIO.SendAllowModulesToJoinRequest(netw, allow);
        }
        public static bool Allow3rdPartyNodes { get { return PWIO.Allow3rdPartyNodes; } set { PWIO.Allow3rdPartyNodes = value; } }
        #endregion

        /// <summary>
        /// Clears the IO queues, restarts the threads and kicks the network checker.
        /// </summary>
        public static void CheckPorts()
        {
            ClearQueues();
            StartThreads();
            CheckNetworkThread.KickThread(true);
        }
        #region Portcomm
        /// <summary>
        /// Errors while clearing the queues are ignored.
        /// </summary>
        public static void ClearQueues()
        {
            try
            {
                PWIO.ClearQueues();
            }
            catch (Exception)
            {
            }
        }

        public static String GetPortName(PWNetwork netw)
        {
            var iface = PWIO.GetInterface(netw);
            if (iface == null) return null;
            return iface.PortName;
        }
        public static void StopNetwork(PWNetwork netw)
        {
            PWIO.StopNetwork(netw);
        }
        public static void CloseNetwork(PWNetwork netw)
        {
            PWIO.CloseNetwork(netw);
        }

        public static void ClosePorts()
        {
            PWIO.ClosePorts();
        }

        /// <summary>
        /// Stops the network, then requests its public network info.
        /// </summary>
        public static void ResetStick(PWNetwork netw)
        {
            StopNetwork(netw);
            PWIO.GetPublicNetworkInfoRequest(netw);
        }

        //Calculate CRC for all schedules
        public static UInt16 ScheduleCRC(PWSchedule sched, PWModule mod)
        {
            // Converts each UTC schedule value into the raw pulse count the module uses, based on
            // its calibration, then computes a CRC16 over them and stores it in mod.ScheduleCRC.
            // Zero is returned for an unsaved schedule, for a module that isn't a ZigBee power
            // meter, and when the module has no NR interface.
            if (sched.Id == 0 || !mod.HasPowerMeter || !mod.IsZigBee)
                return 0;
            var num = sched.UTCScheduleValues;
            int[] data = new int[num.Length];
            var niface = PWIO.GetInterface(mod).Specialized as PWNRInterface;
            if (niface == null) return 0;
            var GainA = niface.Calibration.GainA;
            var GainB = niface.Calibration.GainB;
            var Noise = niface.Calibration.OffsetNoise;
            var Offset = niface.Calibration.OffsetTotal;
            // Positive watts become uncorrected pulses plus 1 on odd slots (i & 1); negative
            // values become 0xFFFF and zero stays 0. Example: -1 at any slot gives 0xFFFF.
            for (int i = 0; i < num.Length; i++)
            {
                var n = num[i];
                UInt16 pulse;
                if (n > 0)
                {
                    double corrpulses = CalcPulses.WattToCorrectedPulses(n, PowerConsumptionTimeSpan.OneSecond);
                    pulse = (UInt16)((i & 1) + (UInt16)CalcPulses.UncorrectPulses(corrpulses, PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneSecond, Noise, Offset, GainA, GainB));
                }
                else if (n < 0)
                    pulse = 0xFFFF;
                else
                    pulse = 0;
                data[i] = pulse;
            }
            return mod.ScheduleCRC = CRC16.GetCRC16(data);
        }

        /// <summary>
        /// Maps open interfaces to network records while holding a lock on the interface list.
        /// Interfaces without a record (Id 0) go into _unknownNetworks and are skipped until the
        /// 30-second reset clears that list. Removing before adding keeps each network once.
        /// Without F_MultipleNetworks only the first known network is returned.
        /// </summary>
        public static List<PWNetwork> OpenNetworks
        {
            get
            {
                lock (PWIO.OpenNetworkInterfaces)
                {
                    if (DateTime.Now > _unknownNetworksNextCheck)
                    {
                        _unknownNetworks.Clear();
                        _unknownNetworksNextCheck = DateTime.Now.AddSeconds(30);
                    }
                    var l = new List<PWNetwork>(PWIO.OpenNetworkInterfaces.Count);
                    foreach (var iface in PWIO.OpenNetworkInterfaces)
                    {
                        if (_unknownNetworks.Contains(iface))
                            continue;
                        var netw = PWIO.GetNetwork(iface);
                        if (netw.Id == 0)
                        {
                            _unknownNetworks.Add(iface);
                            continue;
                        }
                        l.Remove(netw);
                        l.Add(netw);
                        if (!PWApplication.F_MultipleNetworks)
                            break;
                    }
                    return l;
                }
            }
        }

        static List<PWNetworkInterface> _unknownNetworks = new List<PWNetworkInterface>();
        static DateTime _unknownNetworksNextCheck = DateTime.Now;

        /// <summary>
        /// Without multiple-network support, the result holds the first open network, or else the
        /// first active one, so at most one item. With it, the result is a copy of all networks.
        /// </summary>
        public static IList<PWNetwork> AllowedNetworks
        {
            get
            {
                IList<PWNetwork> list;
                if (!PWApplication.F_MultipleNetworks)
                {
                    list = OpenNetworks;
                    if (list.Count == 0)
                        list = PWNetwork.ActiveList;
                }
                else
                    list = PWNetwork.List;
                var l = new List<PWNetwork>(1);
                foreach (var n in list)
                {
                    l.Add(n);
                    if (!PWApplication.F_MultipleNetworks)
                        break;
                }
                return l;
            }
        }

        /// <summary>
        /// Computed lazily from the MC of every network while it is still 0. The setter only ever
        /// raises it: setting 1 after 2 keeps 2.
        /// </summary>
        static int _highestProtocolVersion = 0;
        public static int HighestProtocolVersion 
        { 
            get
            {
                if (_highestProtocolVersion == 0)
                    foreach (var n in PWNetwork.List)
                        _highestProtocolVersion = Math.Max(n.MC.ProtocolMajorVersionNumber, _highestProtocolVersion);
                return _highestProtocolVersion;
            }
            internal set { _highestProtocolVersion = Math.Max(value, _highestProtocolVersion); }
        }

        public static void SwitchProtocol(PWModule mod)
        {
            PWIO.SwitchProtocol(mod);
        }

        public static void SwitchProtocol(PWNetwork netw, int proto)
        {
            PWIO.SwitchProtocol(netw, proto);
        }

        #region XP Broadcast
        /// <summary>
        /// Broadcast group membership is handled entirely by PWIO; these methods only forward.
        /// </summary>
        public static bool AddToBroadcastGroup(PWModule mod, String grpmac, PWPortMask port)
        {
            return PWIO.AddToBroadcastGroup(mod, grpmac, port);
        }
        public static bool RemoveFromBroadcastGroup(PWModule mod, String grpmac)
        {
            return PWIO.RemoveFromBroadcastGroup(mod, grpmac);
        }
        public static bool ClearBroadcastGroups(PWModule mod)
        {
            return PWIO.ClearBroadcastGroups(mod);
        }
        #endregion XP Broadcast

        #endregion

        #region Groups
        /// <summary>
        /// Iterates over a copy because RemoveAppliance changes group.Appliances. For online
        /// modules whose active schedule belongs to the group, the schedule is resent at once.
        /// Returns whether that happened for any appliance.
        /// </summary>
        public static bool DeleteGroup(PWGroup group)
        {
            if (group == null) return false;
            var appls = new List<PWAppliance>(group.Appliances);
            bool needsupdate = false;
            foreach (var appl in appls)
            {
                if (appl.Module != null && appl.Module.Online)
                    if (appl.ActiveSchedule.Owner == group)
                    {
                        SendScheduleThread.SendScheduleNow(appl.Module);
                        needsupdate = true;
                    }
                group.RemoveAppliance(appl);
            }
            group.Delete();
            return needsupdate;
        }
        #endregion

        #region Network & NC

        /// <summary>
        /// Network membership calls forward to PWIO.
        /// </summary>
        public static void AddModuleToNetwork(PWNetwork netw, PWModule mod)
        {
            PWIO.AddModuleToNetwork(netw, mod);
        }

        public static void RemoveRegistration(PWNetwork netw, PWModule mod)
        {
            PWIO.RemoveRegistration(netw, mod);
        }

        public static void LeaveNetwork(PWModule mod)
        {
            PWIO.LeaveNetwork(mod);
        }

        public static void RemoveModuleFromNetwork(PWModule mod)
        {
            PWIO.RemoveModuleFromNetwork(mod);
        }
        #endregion

        #region Logging
        #region Logging
        /// <summary>
        /// Retries depend on module type: 4 by default, 30 for NR, and 2 for SEDSwitch, StealthZE
        /// and SEDScan.
        /// </summary>
        public static void ResetModule(PWModule mod)
        {
            int retries = 4;
            switch (mod.Type)
            {
                case (int)PWModuleType.NR: retries = 30; break;
                case (int)PWModuleType.SEDSwitch:
                case (int)PWModuleType.StealthZE:
                case (int)PWModuleType.SEDScan:
                    retries = 2;
                    break;
            }
            PWIO.ResetModule(mod, retries);
        }
        public static PWTrigger CheckTrigger(PWModule mod, UInt32 port)
        {
            return PWIO.CheckTrigger(mod, port);
        }
        #endregion Logging

        /// <summary>
        /// Read-throughs used by Stats.
        /// </summary>
        public static int RealPendingCount { get { return ApiCommand.RealPendingCount; } }
        public static int ProcessedEntryCount { get { return PWModuleLog.ProcessedEntryCount; } }
        /// <summary>
        /// Starts an hour in the past, so the first read of MissingEntriesCount computes a value
        /// instead of returning the cached 0.
        /// </summary>
        static DateTime _lastMissingEntriesCountDate = DateTime.Now.AddHours(-1);
        static int _lastMissingEntriesCount = 0;
        /// <summary>
        /// Cached for 10 seconds. Otherwise it counts missing log addresses over the online modules
        /// of every open network, iterating a copy of the interface list and locking each module
        /// list while reading it. More than 100 online modules raises the module-log cache size to
        /// that count.
        /// </summary>
        public static int MissingEntriesCount
        {
            get
            {
                if (DateTime.Now.Subtract(_lastMissingEntriesCountDate).TotalSeconds < 10) return _lastMissingEntriesCount;
                _lastMissingEntriesCountDate = DateTime.Now;
                var netws = new List<PWNetworkInterface>(PWIO.OpenNetworkInterfaces);
                int cnt = 0;
                int cntmods = 0;
                foreach (var netw in netws)
                {
                    var n = PWIO.GetNetwork(netw);
                    if (n != null)
                        lock (n.Modules)
                            foreach (var mod in n.Modules)
                                if (mod.Online)
                                {
                                    cntmods++;
                                    if (mod.MissingLogAddresses != null) cnt += mod.MissingLogAddresses.Count;
                                }
                }
                if (cntmods > 100) PWModuleLog.MaxCacheSize = cntmods;

                return _lastMissingEntriesCount = cnt;
            }
        }
        #endregion

        #region Node communication

        /// <summary>
        /// NodeTimeOut is in seconds: 5 gives 5000 ms, and 0 or less falls back to 4000. Nothing
        /// changes when the module-info timeout already equals that value.
        /// </summary>
        public static void SetShortModuleTimings(PWModule mod)
        {
            var iomod = PWIO.GetInterface(mod);
            if (iomod == null) return;
            int nto = (PWSettings.NodeTimeOut > 0) ? PWSettings.NodeTimeOut * 1000 : 4000;
            if (iomod.Settings.SendModuleInfoRequestTimeout == nto) return;
            SetShortModuleTimings(iomod, nto);
        }
        /// <summary>
        /// Sets the request timeouts to nto plus fixed ownership and broadcast delays. The
        /// module-info timeout serves as the marker that these timings are applied.
        /// SetLongModuleTimings sets it to 6000, so the next short call reapplies everything,
        /// unless nto is also 6000.
        /// </summary>
        public static void SetShortModuleTimings(PWModuleInterface iomod, int nto)
        {
            if (iomod == null)
                return;

            if (iomod.Settings.SendModuleInfoRequestTimeout == nto) return;
            iomod.Settings.SendModuleInfoRequestTimeout = nto;
            iomod.Settings.ExtraTimeout[(PWModuleType)(-1)] = 0;
            iomod.Settings.SendSetRelayTimeout = nto;
            iomod.Settings.SendPowerMeterInfoRequestTimeout = nto;
            iomod.Settings.SendPowerMeterLogRequestTimeout = nto;
            iomod.Settings.SendGetClockTimeout = nto;
            iomod.Settings.SendResetRequestTimeout = nto;
            iomod.Settings.SendEswActivateTimeout = nto;
            iomod.Settings.SendNCOwnershipRequestTimeout = 30000;
            iomod.Settings.SendNCOwnershipRequestDelay = 3000;
            iomod.Settings.SendAddToBroadcastGroupDelay = 150;
            iomod.Settings.SendSetBroadcastGroupRelayPositionDelay = 1000;
        }

        /// <summary>
        /// Sets five request timeouts to a fixed 6000 ms and leaves the others as they were.
        /// </summary>
        public static void SetLongModuleTimings(PWModule mod)
        {
            var iomod = PWIO.GetInterface(mod);
            if (iomod == null) return;
            iomod.Settings.SendModuleInfoRequestTimeout = 6000;
            iomod.Settings.SendSetRelayTimeout = 6000;
            iomod.Settings.SendPowerMeterInfoRequestTimeout = 6000;
            iomod.Settings.SendPowerMeterLogRequestTimeout = 6000;
            iomod.Settings.SendGetClockTimeout = 6000;
        }

        #endregion

        /// <summary>
        /// Upper-cases mac, then returns the first module that PWFormat.MatchMac accepts, or null.
        /// </summary>
        public static PWModule MatchMac(String mac)
        {
            mac = mac.ToUpper();
            foreach (PWModule mod in PWModule.List)
                if (PWFormat.MatchMac(mac, mod.MACAddress))
                    return mod;
            return null;
        }

        /// <summary>
        /// True as soon as any open network's MC reports a protocol major version above 1.
        /// </summary>
        public static bool CanUseBroadcast
        {
            get
            {
                foreach (var netw in PWCore.OpenNetworks)
                    if (netw.MC.ProtocolMajorVersionNumber > 1)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Builds two lines of diagnostic counters: database connections and queries, pending
        /// commands, finished results, missing and processed log entries, threads, handles and
        /// memory. Memory is given in KB, except the working set, which is in bytes. The second
        /// line adds lower-level query counters, uptime and CPU seconds. Any exception returns the
        /// stack trace instead.
        /// </summary>
        public static string Stats()
        {
            try
            {
                int me = MissingEntriesCount;
                var proc = Process.GetCurrentProcess();
                var msg = String.Format("DC={0}, SQ={1}, UQ={2}, RP={3}, TF={4}, ME={5}, PE={6}, TC={7}, HC={8}, NPM={9}, PM={10}, VM={11}, WM={12}",
                                         PWDBObject.DbConnectionCount,
                                         PWDBObject.SelectQueryCount,
                                         PWDBObject.WriteQueryCount,
                                         ApiCommand.RealPendingCount,
                                         ProcessApiResultThread.FinishedCount, me, ProcessedEntryCount, proc.Threads.Count, proc.HandleCount, proc.NonpagedSystemMemorySize64 / 1024, proc.PagedMemorySize64 / 1024, proc.VirtualMemorySize64 / 1024, proc.WorkingSet64);
                var msg2 = String.Format("\nRQC={0}, FRC={1}, BQC={2}, RQC={3}, EQC={4}, FQC={5}, MRC={6}, TRT={7}, TPT={8}, UPT={9}, GUC={10}, ALC={11},DEC={12},DET={13}",
                                         PWDBObject._fetchRowQCount,
                                         PWDBObject._fetchRowCount,
                                         PWDBObject._buildQueryCount,
                                         PWDBObject._readQueryCount,
                                         PWDBObject._executeQueryCount,
                                         PWDBObject._forceQueryCount,
                                         PWModuleLog._modLogRowCacheCount,
                                         (int)DateTime.Now.Subtract(_startTime).TotalSeconds,
                                         (int)proc.TotalProcessorTime.TotalSeconds,
                                         (int)proc.UserProcessorTime.TotalSeconds,
                                         PWClassObject._updateGatewayCounter, PWApplianceLog.AppLoggCacheCount, DurationEstimate.Count, DurationEstimate.Total);
                return msg + msg2;
            }
            catch (Exception e)
            {
                return e.StackTrace;
            }
        }
        /// <summary>
        /// Set when the class is first initialised; it is the base of the uptime figure TRT in
        /// Stats.
        /// </summary>
        static DateTime _startTime = DateTime.Now;

        public static void CheckForClosedPorts()
        {
            PWIO.CheckClosedNetworks();
        }

        public static bool EraseModuleLog(PWModule mod)
        {
            return PWIO.EraseModuleLog(mod);
        }

        /// <summary>
        /// Returns an empty list while any schedule send thread runs; otherwise it lists appliances
        /// whose module is online and has a changed schedule.
        /// </summary>
        public static List<PWAppliance> GetChangedScheduleAppliances()
        {
            var l = new List<PWAppliance>();
            if (SendScheduleThread.IsAnyRunning)
                return l;
            foreach (var appl in PWAppliance.List)
                if (appl.Module != null && appl.Module.Online && appl.Module.ScheduleIsChanged)
                    l.Add(appl);
            return l;
        }

        /// <summary>
        /// A null list means every appliance with a changed schedule at this moment.
        /// </summary>
        public static void SendChangedSchedules(List<PWAppliance> appls)
        {
            if (appls == null)
                appls = GetChangedScheduleAppliances();
            SendScheduleThread.SendSchedules(appls);
        }

        public static void AddModuleToConfigure(PWModule mod)
        {
            PWIO.AddModuleToConfigure(mod);
        }

        /// <summary>
        /// _nextPortalUpdateRequest limits portal firmware checks to one per 30 minutes;
        /// _busyCheckingPreparation makes other callers return false while a check is under way.
        /// </summary>
        static object _nextPortalUpdateRequestLock = new object();
        static DateTime _nextPortalUpdateRequest = DateTime.MinValue;
        static bool _busyCheckingPreparation = false;
        /// <summary>
        /// Decides whether mod should now have its firmware image prepared in the background. The
        /// feature must be on, and mod.Type must appear in the comma list: ',2,3,' contains ',3,'
        /// for type 3. Outside the hour window it stops the network's OTA thread if one was started
        /// and returns false. Inside the window, at most every 30 minutes, it asks the portal about
        /// updates for the listed types and rebuilds each open network's ModulesToPrepare.
        /// </summary>
        public static bool CheckPreparationRequested(PWModule mod)
        {
            if (!PWSetting.GetByName("BackgroundFirmwarePreparation").Bool ||
                !PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains("," + mod.Type.ToString() + ","))
                return false; //no
            var netw = mod.Network;
            int startat = PWSetting.GetByName("BackgroundFirmwarePreparationStartTime").Int;
            int endat = PWSetting.GetByName("BackgroundFirmwarePreparationEndTime").Int;
            var hr = DateTime.Now.Hour;
            // Equal hours mean the whole day; 8 to 18 covers hours 8 through 17; a wrapping window
            // of 22 to 6 accepts hour 23 and hour 5 but not hour 12.
            if (startat == endat ||
                 (startat < endat && hr >= startat && hr < endat ||
                  startat > endat && (hr < endat || hr >= startat)
                 )
               )
            {
                if (_busyCheckingPreparation)
                    return false;
                _busyCheckingPreparation = true;
                lock (_nextPortalUpdateRequestLock)
                {
                    netw.ScheduledFirmwareUpdateStarted = true;
                    if (mod.FirmwareUpdate == null && _nextPortalUpdateRequest < DateTime.Now)
                    {
                        var l = new List<PWModule>();
                        // Type 0 adds the network's MC and 1 its NC, and their presence also sets
                        // NoMCUpdate and NoNCUpdate; types 2, 3, 5 and 6 add all modules of that
                        // type.
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",0,"))
                        {
                            l.Add(netw.MC);
                            PWSettings.NoMCUpdate = false;
                        }
                        else
                            PWSettings.NoMCUpdate = true;
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",1,"))
                        {
                            l.Add(netw.NC);
                            PWSettings.NoNCUpdate = false;
                        }
                        else
                            PWSettings.NoNCUpdate = true;
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",2,"))
                            l.AddRange(PWModule.ListByType(2));
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",3,"))
                            l.AddRange(PWModule.ListByType(3));
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",5,"))
                            l.AddRange(PWModule.ListByType(5));
                        if (PWSetting.GetByName("BackgroundFirmwarePreparationModuleTypes").String.Contains(",6,"))
                            l.AddRange(PWModule.ListByType(6));
                        try
                        {
                            // Modules that already have an update, or whose network isn't open,
                            // are dropped before the portal is asked; portal errors are ignored.
                            foreach (var m in new List<PWModule>(l))
                                if (m.FirmwareUpdate != null || !OpenNetworks.Contains(m.Network))
                                {
                                    l.Remove(m);
                                }
                            PWPortal.CheckForFirmwareUpdate(l, false);
                            PWPortal.DownloadFirmware();
                        }
                        catch (Exception)
                        {
                        }
                        // Each open network's list is rebuilt from scratch. It takes modules that
                        // have an interface and an update that is neither current nor ready to
                        // activate, and each of them is flagged as needing an image.
                        foreach (var n in OpenNetworks)
                        {
                            n.ModuleTypeToPrepare = -1;
                            n.ModulesToPrepare = null;
                            n.ModulesToPrepare = new List<PWModule>();
                            lock (n.ModulesToPrepare)
                            foreach (var m in n.Modules)
                                if (PWIO.GetInterface(m) != null && m.FirmwareUpdate != null && !m.FirmwareUpdate.IsUpToDate && !m.FirmwareUpdate.ReadyForActivate)
                                {
                                    m.FirmwareUpdate.NeedsImage = true;
                                    n.ModulesToPrepare.Add(m);
                                }
                            dbgWrite("{0}: Update available for {1} modules.", n.Name, n.ModulesToPrepare.Count);
                        }

                        _nextPortalUpdateRequest = DateTime.Now.AddMinutes(30);
                    }
                    _busyCheckingPreparation = false;
                    // Only a module with an update that has aborted fewer than 5 boot loads, and
                    // that is in its network's list, can get true. The result is whether its type
                    // equals that of the first online entry in the list.
                    if (mod.FirmwareUpdate != null && mod.FirmwareUpdate.BootLoadAbortCount < 5)
                        if (netw.ModulesToPrepare.Contains(mod))
                        {
                            for (int i = 0; i < netw.ModulesToPrepare.Count; i++)
                            {
                                if (netw.ModulesToPrepare[i].Online)
                                {
                                    return mod.Type == netw.ModulesToPrepare[i].Type;
                                }
                            }
                        }
                }
            }
            else
            {
                if (netw.ScheduledFirmwareUpdateStarted)
                {
                    OTAThread.StopThread(netw);
                    netw.ScheduledFirmwareUpdateStarted = false;
                }
                return false;
            }
            return false;
        }

        #region ModBus
        /// <summary>
        /// _reInitiating is set just before InitDatabase calls itself again; _fastInitDone makes
        /// Init skip FastInit.
        /// </summary>
        private static bool _reInitiating = false;
        private static bool _fastInitDone = false;
        /// <summary>
        /// Returns the ModbusGateway for the device, or null after logging when the conversion
        /// throws; callername appears only in the log text.
        /// </summary>
        public static ModbusGateway AddGateway(string callername, EthernetDevice ethernetDevice)
        {
            try
            {
                var mgway = ModbusGateway.Get(ethernetDevice);
                dbgWrite("PWCore: Converted gateway '{0}' to '{1}'", ethernetDevice.Model, callername);
                return mgway;
            }
            catch (Exception e)
            {
                dbgWrite("PWCore: Could not convert gateway '{0}' to '{1}': {2}", ethernetDevice.Model, callername, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the ModbusMeter for the device, refreshes its module, and copies the model name and
        /// bus address into the custom meter it returns; returns null after logging on failure.
        /// </summary>
        public static PWCustomMeter AddMeter(string callername, ModBusDevice modmeter)
        {
            try
            {
                var meter = ModbusMeter.Get(modmeter);
                var mod = meter.Module;
                mod.Refresh();
                var custommeter = meter.CustomMeter;
                custommeter.ModelName = modmeter.Model;
                custommeter.BusAddress = modmeter.ModBusAddress;
                dbgWrite("PWCore: Converted meter '{0}' to '{1}' at {2}", modmeter.Model, callername, modmeter.ModBusAddress);
                return custommeter;
            }
            catch (Exception e)
            {
                dbgWrite("PWCore: Could not convert meter '{0}' to '{1}' at {2}: {3}", modmeter.Model, callername, modmeter.ModBusAddress, e.Message);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Lists 'code=Label' entries for the events an object can raise, such as 'pwru=Power
        /// usage'. For modules the list depends on Type, and NC and NR also offer raw data when the
        /// real type is third party. Unknown module types and other object classes give null. The
        /// codes are the keys used by GetEventHandlerName and GetEventHandlerArgs.
        /// </summary>
        public static List<string> GetEventTypes (PWClassObject obj)
        {
            string[] tps = null;
            if (obj is PWModule)
            {
                var t = (obj as PWModule).Type;
                switch(t)
                {
                    case (int)PWModuleType.NC:
                    case (int)PWModuleType.NR:
                        if ((obj as PWModule).RealType == (int)PWModuleType.ThirdParty)
                            tps = new string[] { "swtc=Switching", "pwr0=Zero usage", "pwru=Power usage", "onln=Online status", "rawd=Raw data"};
                        else
                            tps = new string[] { "swtc=Switching", "pwr0=Zero usage", "pwru=Power usage", "onln=Online status"};
                        break;
                    case (int)PWModuleType.SEDSwitch: tps = new string[] {"bcst=Broadcast"}; break;
                    case (int)PWModuleType.StealthZE: tps = new string[] { "rprt=Report", "bcst=Broadcast" }; break;
                    case (int)PWModuleType.SEDScan: tps = new string[] { "bcst=Broadcast"}; break;
                    case PWModule.TYPE_EMETER:
                    case PWModule.TYPE_WMETER:
                    case PWModule.TYPE_GMETER: tps = new string[] {"pwr0=Zero usage","pwru=Power usage","onln=Online status", "mesg=Message" }; break;
                    case PWModule.TYPE_SUBMETER: tps = new string[] { "pwr0=Zero usage", "pwru=Power usage", "onln=Online status" }; break;
                    case PWModule.TYPE_COMBIMETER: tps = new string[] { "swtc=Switching", "pwr0=Zero usage", "pwru=Power usage", "onln=Online status" }; break;
                    // EnOcean module types as stored (PWModule.TYPE_ENOCEAN...): the gateway and
                    // switches, then the sensors.
                    case PWModule.TYPE_ENOCEAN:
                    case PWModule.TYPE_ENOCEAN_SWITCH: tps = new string[] { "swch=Switch", "bcst=Broadcast", "rawd=Raw data"}; break;
                    case PWModule.TYPE_ENOCEAN_CO2T:
                    case PWModule.TYPE_ENOCEAN_CONTACT:
                    case PWModule.TYPE_ENOCEAN_POSITION:
                    case PWModule.TYPE_ENOCEAN_T: tps = new string[] { "rprt=Report", "rawd=Raw data" }; break;
                    default:
                        return null;
                }
            }
            else if (obj is PWAppliance)
                tps = new string[] { "swtc=Switching", "pwr0=Zero usage", "pwru=Power usage", "onln=Online status" };
            else if (obj is PWGateway)
                tps = new string[] { "onln=Online status" };
            else if (obj is PWTrigger)
                tps = new string[] { "bcst=Broadcast" };
            else if (obj is PWGroup)
                tps = new string[] { "bcst=Broadcast" };
            else if (obj is PWNetwork)
                tps = new string[] { "onln=Online status" };
            else if (obj is PWSchedule)
                tps = new string[] { "mint=Each minute", "edge=Edge"};
            
            if (tps != null)
                return new List<string>(tps);
            return null;
        }
        /// <summary>
        /// Returns null when obj is null, when the event isn't one of obj.EventTypes, or when no
        /// script file is set; read errors are logged and also give null.
        /// </summary>
        public static string GetEventScript(PWClassObject obj, String eventtype)
        {
            try
            {
                if (obj == null) return null;
                if (!obj.EventTypes.Contains(eventtype)) return null;
                // The script text is read from the file named by EventScriptFile on every call.
                if (obj.EventScriptFile == null) return null;
                return File.ReadAllText(PWApplication.EventScriptsRootFolder + obj.EventScriptFile);
            }
            catch (Exception e)
            {
                dbgWrite("GetEventScript({0},{1}): {2}", obj.ToString(), eventtype, e.Message);
            }
            return null;
        }

        /// <summary>
        /// The two arrays are paired by index, from swtc with OnSwitched to swch with OnButton, 12
        /// entries each. They must keep the same length and order, because InitEventHandlers zips
        /// them into _eventHandlers.
        /// </summary>
        static string[] _eventTypes = new string[] { "swtc", "pwr0", "pwru", "onln", "bcst", "rprt", "mesg", "errr", "mint", "edge", "rawd", "swch" };
        static string[] _eventHandlerNames = new string[] { "OnSwitched", "OnPowerZero", "OnPowerUsage", "OnOnlineStatus", "OnBroadcast", "OnReport", "OnMessage", "OnError", "OnMinute", "OnEdge", "OnRawData", "OnButton" };
        private static Dictionary<String, String> _eventHandlers = null;
        /// <summary>
        /// An unknown event type gives an empty name.
        /// </summary>
        public static string GetEventHandlerName(string eventtype)
        {
            InitEventHandlers();
            if (!_eventHandlers.ContainsKey(eventtype)) return "";
            return _eventHandlers[eventtype];
        }
        /// <summary>
        /// Builds a handler's parameter list, always starting with $sender. 'bcst' gives '$sender,
        /// $switchedOn' on a trigger and '$sender, $switchedOn, $eventId' otherwise; 'onln' on a
        /// network gives '$sender, $count, $module'; 'rprt' gives '$sender'.
        /// </summary>
        public static string GetEventHandlerArgs(PWClassObject obj, string eventtype)
        {
            var args = "";
            switch (eventtype)
            {
                case "bcst":
                    args = (obj is PWTrigger) ? "$switchedOn" : "$switchedOn, $eventId"; break;
                case "swtc": args = "$switchedOn"; break;
                case "pwru": args = "$usage"; break;
                case "onln": args = (obj is PWNetwork) ? "$count, $module" : ""; break;
                case "mesg": args = "$type, $message"; break;
                case "mint": args = "$datetime, $value"; break;
                case "edge": args = "$datetime, $value, $delta"; break;
                case "rawd": args = "$data";break;
                case "rprt": args = ""; break;
                case "swch": args = "$button"; break;
            }
            if (args.Length > 0)
                return "$sender, " + args;
            return "$sender";
        }
        /// <summary>
        /// Edits source in place. An OnInit stub is put in front when ' OnInit(' is missing, and a
        /// stub for the event's handler is appended when ' Name(' isn't found. For 'pwru' the
        /// appended stub is 'Function OnPowerUsage($sender, $usage)' followed by '/Function'. The
        /// empty char arrays make TrimStart and TrimEnd strip white space. Returns true only when
        /// the handler stub was added.
        /// </summary>
        public static bool AddEventHandler(PWClassObject obj, ref string source, string eventtype)
        {
            var handname = GetEventHandlerName(eventtype);
            var handargs = GetEventHandlerArgs(obj, eventtype);
            if (!source.Contains(" OnInit("))
                source = "Function OnInit($sender)\n/Function\n\n" + source.TrimStart(new char[] { });
            if (!source.Contains(String.Format(" {0}(", handname)))
            {
                source = source.TrimEnd(new char[] { }) + String.Format("\n\nFunction {0}({1})\n/Function\n", handname, handargs);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the code-to-handler map once and starts the dispatcher thread when there is none
        /// or it has ended. DoEvent calls this before queueing, so the map always exists by the
        /// time a script thread reads it.
        /// </summary>
        private static void InitEventHandlers()
        {
            if (_eventHandlers == null)
            {
                _eventHandlers = new Dictionary<string, string>(_eventTypes.Length);
                for (int i=0; i<_eventTypes.Length; i++)
                {
                    _eventHandlers.Add(_eventTypes[i], _eventHandlerNames[i]);
                }
            }
            if (_eventDispatcher == null || !_eventDispatcher.IsAlive)
            {
                _eventDispatcher = new System.Threading.Thread(_eventDispatcherThread);
                _eventDispatcher.IsBackground = true;
                _eventDispatcher.Priority = ThreadPriority.BelowNormal;
                _eventDispatcher.Start();
            }
        }
        /// <summary>
        /// One queued event: sender, code, arguments and the time it was queued. Age counts whole
        /// seconds since then.
        /// </summary>
        class ObjectEvent
        {
            public PWClassObject Sender;
            public string EventType;
            public DateTime Timestamp;
            public object[] Arguments;
            public ObjectEvent (PWClassObject obj, string evtp, object[] args)
            {
                Sender = obj;
                EventType = evtp;
                Arguments = args;
                Timestamp = DateTime.Now;
            }
            public int Age { get { return (int)DateTime.Now.Subtract(Timestamp).TotalSeconds;}}
        }
        /// <summary>
        /// The queue is shared by DoEvent and the dispatcher and is locked on itself; _eventAdded
        /// wakes the dispatcher early.
        /// </summary>
        static Queue<ObjectEvent> _objectEventQueue = new Queue<ObjectEvent>();
        static AutoResetEvent _eventAdded = new AutoResetEvent(false);
        static Thread _eventDispatcher = null;
        /// <summary>
        /// Loops forever. It takes the oldest event no older than 10 seconds, dropping stale ones,
        /// and skips events without a sender. If the sender is still running a script, the event
        /// goes back to the tail of the queue and the loop pauses 200 ms. Otherwise it runs the
        /// script on a new lowest-priority background thread, so a slow script doesn't hold up
        /// other objects. Between rounds it waits for a new event, or one second at most.
        /// </summary>
        private static void _eventDispatcherThread()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        ObjectEvent evs = null;
                        lock (_objectEventQueue)
                        {
                            while (_objectEventQueue.Count > 0)
                            {
                                evs = _objectEventQueue.Dequeue();
                                if (evs != null)
                                {
                                    if (evs.Age > 10) //10 seconds
                                        evs = null; //Ignore old events
                                    else
                                        break;
                                }
                            }
                        }
                        if (evs != null)
                        {
                            if (evs.Sender == null)
                                continue;
                            if (evs.Sender.EventLock)
                            {
                                lock (_objectEventQueue)
                                    _objectEventQueue.Enqueue(evs);
                                Thread.Sleep(200);
                                continue;
                            }
                            // EventLock is set before the thread starts, so the next round can't
                            // start a second script for the same object.
                            evs.Sender.EventLock = true;
                            new Thread(_EventScriptThread) { IsBackground = true, Priority = ThreadPriority.Lowest }.Start(evs);
                        }
                    }
                    catch (Exception)
                    {}
                    _eventAdded.WaitOne(1000); //Max 1 second wait
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hooked to PWClassObject.OnObjectEvent by Init, and does nothing unless event scripting
        /// is licensed. When more than 100 events are waiting, the new one is dropped and logged.
        /// Otherwise it makes sure the dispatcher runs, queues the event and wakes it.
        /// </summary>
        public static void DoEvent(PWClassObject sender, String eventtype, params object[] args)
        {
            try
            {
                if (!PWApplication.F_EventScripting)
                    return;
                if (_objectEventQueue.Count>100) //More than 100 events means trouble
                        throw new PWException ("Object event queue is Full");
                InitEventHandlers();
                lock (_objectEventQueue)
                    _objectEventQueue.Enqueue(new ObjectEvent(sender, eventtype, args));
                _eventAdded.Set();
            }
            catch (Exception e)
            {
                dbgWrite("DoEvent({0},{1}): {2}", sender.ToString(), eventtype, e.Message);
            }
        }

        /// <summary>
        /// Runs the handler for one event from the sender's script file. The parsed script is
        /// cached on the object and rebuilt, including a call to oninit, whenever the file's write
        /// time differs from EventScriptDate. Returns false when the event type isn't allowed, the
        /// file is missing, or the script throws; in that case the message and time go into
        /// LastEventScriptResult. Returns true otherwise, also when CheckThread declines the run.
        /// The finally block clears EventLock, releasing the object for the dispatcher.
        /// </summary>
        private static bool _CheckAndRunEventScript(ObjectEvent evo)
        {
            var obj = evo.Sender;
            var eventtype = evo.EventType;
            try
            {
                obj.EventLock = true;
                var filename = PWApplication.EventScriptsRootFolder + evo.Sender.EventScriptFile;
                if (!obj.EventTypes.Contains(eventtype) || !File.Exists(filename))
                {
                    return false;
                }
                PWPteParser pp;
                if (!(obj.ScriptParser is PWPteParser) || obj.EventScriptDate != File.GetLastWriteTime(filename))
                {
                    obj.EventScriptDate = File.GetLastWriteTime(filename);
                    pp = new PWPteParser(null, PWApplication.WebServerRootFolder, filename, obj.UUId);
                    pp.ParseFastScript(filename);
                    obj.ScriptParser = pp;
                    pp.CallFunction("oninit", obj);
                    obj.LastEventScriptResult = pp.Flush();
                }
                else
                {
                    pp = obj.ScriptParser as PWPteParser;
                }
                if (!pp.CheckThread())
                    return true;
                pp.ResetTimer();
                pp.CallFunction(_eventHandlers[eventtype], obj, evo.Arguments);
                pp.StopTimer();
                // Line endings are normalised to CRLF: both 'a\nb' and 'a\r\nb' become 'a\r\nb'.
                obj.LastEventScriptResult = pp.Flush().Replace("\r\n", "\n").Replace("\n", "\r\n");
                return true;

           }
            catch (Exception e)
            {
                obj.LastEventScriptResultDate = DateTime.Now;
                obj.LastEventScriptResult = e.Message;
                return false;
            }
            finally
            {
                obj.EventLock = false;
            }
        }
        /// <summary>
        /// Thread body for one event: runs the script, then calls the sender's update handler with
        /// true; every error is ignored.
        /// </summary>
        private static void _EventScriptThread(object data)
        {
            try
            {
                var evs = data as ObjectEvent;
                if (evs == null)
                    return;
                _CheckAndRunEventScript(evs);
                evs.Sender.CallUpdateHandler(true);
            }
            catch
            { }
        }

        /// <summary>
        /// Runs one event handler on demand and returns its output or an 'Error...' text. It first
        /// waits up to one second (10 × 100 ms) for the object's lock. It then checks that the
        /// script exists and that eventtype begins one of the GetEventTypes entries. When the
        /// parser is rebuilt, the oninit output comes first in the returned text.
        /// </summary>
        public static string CallEventHandler(PWClassObject obj, string script, string eventtype, string arguments)
        {
            for(int t = 10; obj.EventLock && t>0; t--)
                Thread.Sleep(100);
            if (obj.EventLock)
                return "Error: Object is locked by an event";
            obj.EventLock = true;
            try
            {
                var filename = PWApplication.EventScriptsRootFolder + script;
                if (!File.Exists(filename))
                {
                    return "Error:Script does not exist.";
                }
                List<string> evs = GetEventTypes(obj);
                bool vld = false;
                foreach (var ev in evs)
                {
                    // Prefix matching lets 'swtc' match 'swtc=Switching'.
                    if (ev.StartsWith(eventtype)) { vld = true; break; }
                }
                if (!vld)
                    return "Error: Wrong event for this type";
                PWPteParser pp;
                var res = "";
                try
                {
                    if (!(obj.ScriptParser is PWPteParser) || obj.EventScriptDate != File.GetLastWriteTime(filename))
                    {
                        obj.EventScriptDate = File.GetLastWriteTime(filename);
                        pp = new PWPteParser(null, PWApplication.WebServerRootFolder, filename, obj.UUId);
                        pp.ParseFastScript(filename);
                        obj.ScriptParser = pp;
                        pp.CallFunction("oninit", obj);
                        res = pp.Flush() + "\n";
                    }
                    else
                    {
                        pp = obj.ScriptParser as PWPteParser;
                    }
                    var objs = new object[0];
                    // arguments is evaluated as a script array after being wrapped in braces: '1,
                    // 2' becomes '{1, 2}' and gives two values. An empty string passes none, and a
                    // result that isn't an array returns an error.
                    if (arguments.Length > 0)
                    {
                        var argval = pp.Evaluate(0, "{"+arguments+"}") as PWArray;
                        if (argval == null)
                            return "Error: One or more arguments missing";
                        objs = new object[argval.Count];
                        int idx = 0;
                        foreach (var arg in argval.Values)
                            objs[idx++] = arg;
                    }
                    pp.ResetTimer();
                    pp.CallFunction(_eventHandlers[eventtype], obj, objs);
                    pp.StopTimer();
                    res += pp.Flush();
                    return res.Replace("\r\n", "\n").Replace("\n", "\r\n");
                }
                catch (Exception e)
                {
                    return "Error: " + e.Message;
                }
            }
            finally
            {
                obj.EventLock = false;
            }
        }

        #region USB
        public static int ConnectUSB()
        {
            return 0;
        }
        public static void DisconnectUSB()
        {
        }
        #endregion USB

        #region REST

        public static GatewayInfo RequestGatewayBeacon(String gwayid)
        {
            return GatewayInfo.RequestBeacon(gwayid);
        }
        #endregion

        #region No Stick

        /// <summary>
        /// Resolves again by serial, host and port, and returns the live gateway as a Smile, or
        /// null when resolving fails.
        /// </summary>
        public static Smile ResolveGateway(PWGateway gway)
        {
            gway = ResolveGateway(gway.Serial, gway.Host, gway.Port);
            if (gway != null) return gway.RGateway as Smile;
            return null;
        }

        /// <summary>
        /// Splits 'host:port': 'host:8080' gives port 8080, a host without a port gives 80, and a
        /// null or empty ipaddr leaves port 0.
        /// </summary>
        public static PWGateway ResolveGateway(String id, String ipaddr)
        {
            var port = 0;
            if (!String.IsNullOrEmpty(ipaddr))
            {
                var parts = ipaddr.Split(new[] { ':' });
                ipaddr = parts[0];
                port = parts.Length>1 ? int.Parse(parts[1]) : 80; 
            }
            return ResolveGateway(id, ipaddr, port);
        }

        /// <summary>
        /// Looks the gateway up by id alone first, and only then by the given IP and port. Only
        /// Smile gateways are accepted. Below firmware major 3 the system status must also be
        /// readable, and it supplies the host name and mode. The matching PWGateway record is
        /// updated and stored; its name changes only when the record is new or blank, and its type
        /// is 'smilep1' for firmware major 1 and 'smile2' otherwise. RGateway keeps the live
        /// object.
        /// </summary>
        public static PWGateway ResolveGateway(String id, String ipaddr, Int32 port)
        {
            IPAddress ip;
            Gateway gateway = null;
            gateway = RequestHelper.GetGateway(id, null, 0);
            if(gateway == null && IPAddress.TryParse(ipaddr, out ip))
                gateway = RequestHelper.GetGateway(id, ip, port);
            if (gateway == null)
                return null;
            PWGateway pwgway;
            if (gateway is Smile)
            {
                SystemStatus status = null;
                if (gateway.FirmwareVersion.Major < 3)
                {
                    status = (gateway as Smile).GetSystemStatus(null);
                    if (status == null) return null;
                }
                pwgway = PWClassObject.GetByUuid(typeof(PWGateway), gateway.Id) as PWGateway;
                if (status != null)
                {
                    if (pwgway.Id == 0 || pwgway.Name.Trim().Length==0)
                        pwgway.Name = status.Network.Hostname;
                    pwgway.Model = "Smile " + status.System.Mode;
                }
                else
                {
                    if (pwgway.Id == 0 || pwgway.Name.Trim().Length == 0)
                        pwgway.Name = "smile" + gateway.MacAddress.ToString().Substring(6);
                    pwgway.Model = "SmileP1";
                }
                pwgway.FirmwareVersion = gateway.FirmwareVersion.ToString();
                pwgway.Type = gateway.FirmwareVersion.Major == 1 ? "smilep1" : "smile2";
                pwgway.LastSeenDate = DateTime.Now;
                pwgway.Serial = id;
                pwgway.MacAddress = gateway.MacAddress.ToString();
                pwgway.Host = gateway.Beacon.PreferedIP.ToString();
                pwgway.Port = port;
                pwgway.Store();
                pwgway.RGateway = gateway;
            }
            else
                return null;
            return pwgway;
        }

        /// <summary>
        /// 'smilep1' gateways are read through SmileP1Thread and every other type through
        /// RestGatewayThread; StartSmileThread chooses the same way.
        /// </summary>
        public static IList<PWModule> RequestSmileModules(PWGateway gway)
        {
            if (gway.Type == "smilep1")
                return SmileP1Thread.RequestCurrentInfo(gway);
            return RestGatewayThread.RequestSmileModules(gway);
        }

        public static void StartSmileThread(PWGateway gway)
        {
            if (gway.Type == "smilep1")
                SmileP1Thread.StartThread(gway);
            else
                RestGatewayThread.StartThread(gway);
        }

        /// <summary>
        /// Types other than 'smilep1' and 'smile2' are handled as StretchLite and deleted through
        /// it. For Smile gateways both thread kinds are stopped, and modules, appliances, groups
        /// and rooms are deleted when deletechilds is set. Triggers are deleted in every case, then
        /// the gateway itself. Each loop walks a copy of the list, so deleting an item doesn't
        /// disturb the iteration.
        /// </summary>
        public static void DeleteSmile(PWGateway gway, bool deletechilds)
        {
            if (gway.Type != "smilep1" && gway.Type != "smile2") //Must be a stretch
            {
                var strgway = StretchLite.Get(gway);
                if (strgway == null) return;
                strgway.Delete();
                return;
            }
            SmileP1Thread.StopThread(gway);
            RestGatewayThread.StopThread(gway);
            if (deletechilds)
            {
                foreach (var mod in new List<PWModule>(gway.Modules))
                    mod.Delete();
                foreach (var appl in new List<PWAppliance>(gway.Appliances))
                    appl.Delete();
                foreach (var grp in new List<PWGroup>(gway.Groups))
                    grp.Delete();
                foreach (var rm in new List<PWRoom>(gway.Rooms))
                    rm.Delete();
            }
            foreach (var trg in new List<PWTrigger>(gway.Triggers))
                trg.Delete();
            gway.Delete();
        }
        #endregion
        
        #region EnOcean (RF6) & Sensing (RF8)
        /// <summary>
        /// Subscriber exceptions are swallowed, so a failing handler can't break the caller that
        /// reports EnOcean ids or raw data.
        /// </summary>
        public static void CallEnOceanReportId(PWModule mod, PWModule enmod)
        {
            try
            {
                if (onEnOceanReportId != null)
                    onEnOceanReportId(mod, enmod);
            }
            catch (Exception)
            {
            }
        }

        public static void CallEnOceanRawData(PWModule mod, String data)
        {
            try
            {
                if (onEnOceanRawData != null)
                    onEnOceanRawData(mod, data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The EnOcean and power-up relay methods forward to PWIO unchanged.
        /// </summary>
        public static bool EnOceanSetTeachMode(PWModule mod, bool enable)
        {
            return PWIO.EnOceanSetTeachMode(mod, enable);
        }

        public static IList<PWModule> EnOceanGetIdTable(PWModule mod)
        {
            return PWIO.EnOceanGetIdTable(mod);
        }

        public static bool EnOceanAddId(PWModule mod, PWModule enmod)
        {
            return PWIO.EnOceanAddId(mod, enmod);
        }

        public static bool EnOceanRemoveId(PWModule mod, PWModule enmod)
        {
            return PWIO.EnOceanRemoveId(mod, enmod);
        }

        public static IDictionary<Int32, PWZECmdEntry> EnOceanGetCommandTable(PWModule mod)
        {
            return PWIO.EnOceanGetCommandTable(mod);
        }

        public static bool EnOceanAddCommand(PWModule mod, PWZECmdEntry entry)
        {
            return PWIO.EnOceanAddCommand(mod, entry);
        }

        public static bool EnOceanRemoveCommand(PWModule mod, PWZECmdEntry entry)
        {
            return PWIO.EnOceanRemoveCommand(mod, entry);
        }

        public static bool EnOceanClearIds(PWModule mod)
        {
            return PWIO.EnOceanClearIds(mod);
        }

        public static bool EnOceanClearCmds(PWModule mod)
        {
            return PWIO.EnOceanClearCmds(mod);
        }

        public static PWModule processEnOceanFrame(PWModule mod, String rawdata)
        {
            return PWIO.processEnOceanFrame(mod, rawdata);
        }
        #endregion

        #region Power save
        public static PWEnum.PowerUpRelayState GetPowerUpRelayState(PWModule mod)
        {
            return PWIO.GetPowerUpRelayState(mod);
        }

        public static bool SetPowerUpRelayState(PWModule mod, PWEnum.PowerUpRelayState state)
        {
            return PWIO.SetPowerUpRelayState(mod, state);
        }
        #endregion
    }
}
