/*
 * Keeps the program's configuration as process-wide static state. Values are persisted by whatever
 * the application attaches to Get, Set, GetFlag and SetFlag; the private _check helpers forward to
 * those handlers and fall back to defaults when none is attached. License features run a pipeline:
 * the license hash and the stored feature string go through ProcessFeatures, which matches
 * 8-character tokens against a table derived from the hash and checks them against expiration
 * dates decoded from the stored Features value. The allowed set is cached until ClearFeatures,
 * which every feature-changing setter calls, so the next CheckFeature recomputes it. Folder
 * lookups, two INI parsers, a portal action queue and web server settings share the same static
 * store.
 */
namespace Valnelix.Settings {
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Xml;
    using Microsoft.Win32;
    using Valnelix.Images.Properties;
    using Valnelix.Util;

    #endregion

    /// <summary>
    /// Every member is static, so all callers in the process share one copy of each value; several
    /// getters read the registry or create folders as a side effect.
    /// </summary>
    public static class PWSettings
    {
        /// <summary>
        /// A Get handler returns null to let the caller's default apply, because _checkGet treats
        /// null the same as no handler.
        /// </summary>
        public delegate object GetHandler(string name);                   // Get shared value from application

        /// <summary>
        /// Returns whether the application accepted the value; _checkSet passes this back, but most
        /// setters here discard it.
        /// </summary>
        public delegate bool SetHandler(string name, object value);

        public delegate bool GetFlagHandler(string name);

        public delegate bool SetFlagHandler(string name, bool value);

        /// <summary>
        /// If several handlers subscribe, invoking the event returns only the last handler's
        /// result, so one store is expected to be attached.
        /// </summary>
        public static event GetHandler Get;

        // set shared value of application
        public static event SetHandler Set;

        // Get shared value from application
        public static event GetFlagHandler GetFlag;

        // set shared value of application
        public static event SetFlagHandler SetFlag;

        private static string _tempdatabase = null;
        private static DateTime _databaseVersion = new DateTime(2099, 1, 1);

        /// <summary>
        /// Falls back to deflt both when no Get handler is attached and when the handler returns
        /// null, so callers can call ToString() on the result as long as their default is non-null;
        /// _checkGet("Hash", "") yields "" before any handler is wired.
        /// </summary>
        private static object _checkGet(string name, object deflt)
        {
            object r = (Get == null) ? deflt : Get(name);
            return (r != null) ? r : deflt;
        }

        /// <summary>
        /// Short-circuits to false when nothing has subscribed, so a value set before the handler
        /// is wired is dropped, not queued.
        /// </summary>
        private static bool _checkSet(string name, object value)
        {
            return (Set != null) && Set(name, value);
        }

        /// <summary>
        /// Flags read as false while no GetFlag handler is attached; UseNegativeScale and
        /// UseFahrenheit read through this helper.
        /// </summary>
        private static bool _checkGetFlag(string name)
        {
            return (GetFlag != null) && GetFlag(name);
        }

        private static bool _checkSetFlag(string name, bool value)
        {
            return (SetFlag != null) && SetFlag(name, value);
        }

        public static string TranslationData
        {
            get
            {
                return Resources.ValnelixTranslation;
            }
        }

        public static NumberFormatInfo NFI
        {
            get
            {
                return _NFI;
            }
        }

        /// <summary>
        /// Uses en-US with useUserOverride false, so the decimal separator is '.' and the group
        /// separator ',' whatever the machine or user culture is.
        /// </summary>
        internal static NumberFormatInfo _NFI = new CultureInfo("en-US", false).NumberFormat;

        /// <summary>
        /// These arrays are copied by their public getters further down, so a caller may change a
        /// returned list without affecting other callers.
        /// </summary>
        private static string[] _anonymousInfoNames = new[]
                                                      {
                                                          "SendData", "DataPostalCode", "DataCountry",
                                                          "SendData_text",
                                                          "EmailAddress", "ReceiveUpdate", "EmailAddress_text"
                                                      };

        private static string[] _anonymousWizardInfoNames = new[]
                                                            {
                                                                "NoConnection_text", "xDataPostalCode", "xDataCountry",
                                                                "SendData", "SendData2", "SendData2_text"
                                                            };

        private static string[] _personalInfoNames = new[]
                                                     {
                                                         "SendInfo", "FirstName", "LastName", "Street",
                                                         "Number", "PostalCode", "Town", "DataCountry", "EmailAddress",
                                                         "SendInfo_text"
                                                     };

        private static string[] _withInfoNames = new[] {"ReceiveUpdate"};

        private static string[] _noInfoNames = new[]
                                               {
                                                   "EmailAddress2_text", "EmailAddress", "ReceiveUpdate"
                                               };

        private static string[] _noDataNames = new[]
                                               {
                                                   "Activate_text", "*SendInfo", "*EmailAddress", "*ReceiveUpdate"
                                               };

        // check usb stick
        private static List<string> _remoteUSBips = new List<string>();
        /// <summary>
        /// Unlike the name arrays, these port lists are handed out as the same List instances, so
        /// whatever one caller adds or clears is seen by every other caller.
        /// </summary>
        private static List<string> _comPortNames = new List<string>();
        private static List<string> _nonComPortNames = new List<string>();
        private static List<string> _p1PortNames = new List<string>();
        private static List<string> _pwfpPortNames = new List<string>();
        private static List<string> _p62k21cPortNames = new List<string>();
        private static List<string> _smileNames = new List<string>();
        private static List<string> _modbusPortNames = new List<string>();

        public static List<string> AnonymousInfoNames
        {
            get
            {
                return new List<string>(_anonymousInfoNames);
            }
        }

        public static List<string> AnonymousWizardInfoNames
        {
            get
            {
                return new List<string>(_anonymousWizardInfoNames);
            }
        }

        public static List<string> PersonalInfoNames
        {
            get
            {
                return new List<string>(_personalInfoNames);
            }
        }

        public static List<string> NoDataNames
        {
            get
            {
                return new List<string>(_noDataNames);
            }
        }

        public static List<string> WithInfoNames
        {
            get
            {
                return new List<string>(_withInfoNames);
            }
        }

        public static List<string> NoInfoNames
        {
            get
            {
                return new List<string>(_noInfoNames);
            }
        }

        public static List<string> RemoteUsbIps
        {
            get
            {
                return _remoteUSBips;
            }
        }

        public static List<string> ComPortNames
        {
            get
            {
                return _comPortNames;
            }
        }

        public static List<string> NonComPortNames
        {
            get
            {
                return _nonComPortNames;
            }
        }

        public static List<string> P1PortNames
        {
            get
            {
                return _p1PortNames;
            }
        }

        public static List<string> PwfpPortNames
        {
            get
            {
                return _pwfpPortNames;
            }
        }

        public static List<string> P62k21cPortNames
        {
            get
            {
                return _p62k21cPortNames;
            }
        }

        public static List<string> SmileNames
        {
            get
            {
                return _smileNames;
            }
        }

        // start pwmain again after finishing parameter edit
        public static string RestartProg { get; set; }

        public static string CustomLogo { get; set; }

        public static string CustomTitle { get; set; }

        public static bool MaximizeWindow { get; set; }

        public static bool IgnoreUpdate { get; set; }

        public static bool ShowWindow { get; set; }

        // minimize window during operation
        public static bool MinimizeWindow { get; set; }

        // things that need to be traced
        public static bool TraceModules { get; set; }

        public static bool TraceErrors { get; set; }

        public static bool TracePorts { get; set; }

        public static bool TraceSql { get; set; }

        /// <summary>
        /// True when any trace category is on; TraceToWindow counts only when every window flag is
        /// set, and TraceHttpServer is not part of this test.
        /// </summary>
        public static bool IsTracingToFile
        {
            get
            {
                return TraceErrors || TraceSEDs || TraceToWindow || TraceModules ||
                       TracePorts || TraceSql;
            }
        }

        public static bool TraceSEDs { get; set; }

        public static bool TraceToWindow
        {
            get
            {
                // Compares for equality with All, which is -1 (every bit set): a partial mask such
                // as Http alone leaves this false even though some window tracing was requested.
                return TraceToWindowFlags == TraceFlags.All;
            }
        }

        public static TraceFlags TraceToWindowFlags { get; set; }

        public enum TraceFlags
        {
            None = 0,
            All = -1,

            Http = 0x01,
            Valnelix = 0x02,

            Legrand = 0x04,

            /// <summary>
            /// Composite members share bits: this one is 0x02|0x04|0x180 = 0x186, and SED below is
            /// 0x100|0x80 = 0x180. A mask test (flags &amp; member) != 0 therefore succeeds on any
            /// overlap; Sense alone (0x80) already matches this member.
            /// </summary>
            Zigbee = Valnelix | Legrand | 0x180, // plus sniff
            Enocean = 0x08,

            Smile = 0x10,
            Stretch = 0x20,

            NetBroadcast = 0x40,

            Sense = 0x80,
            NetScan = 0x100,
            SED = NetScan | Sense
        }

        public static bool TraceHttpServer { get; set; } // trace http server

        private static string _workfolder = null;

        public static string WorkFolder
        {
            get
            {
                return _workfolder;
            }
            set
            {
                _workfolder = value;
            }
        }

        public static string WorkFile
        {
            get
            {
                // Appends the file name after a backslash and then collapses doubled backslashes.
                // "C:\work\" and "C:\work" both give "C:\work\workfile.plw", and a null folder
                // gives null.
                return (_workfolder == null) ? null : (_workfolder + "\\workfile.plw").Replace("\\\\", "\\");
            }
        }

        /// <summary>
        /// No range check is applied when FlushInterval is set; 5 holds until something assigns it.
        /// </summary>
        private static int _flushinterval = 5;

        public static int FlushInterval
        {
            get
            {
                return _flushinterval;
            }
            set
            {
                _flushinterval = value;
            }
        }

        public static bool SilentBackup { get; set; }

        public static bool Uninstall { get; set; }

        // database to be used instead
        public static string TempDatabase
        {
            get
            {
                return _tempdatabase;
            }
            set
            {
                _tempdatabase = value;
                // The |= makes this one-way: a non-null path switches ReadOnly on, and setting
                // TempDatabase back to null leaves ReadOnly as it was.
                ReadOnly |= (value != null);
            }
        }

        public static string SavedDatabase { get; set; }

        public static bool ReadOnly { get; set; }

        // application in debug mode
        public static bool DebugMode { get; set; }

        // send xml file even with unregistered module counts
        public static bool ForceSoftwareUpdate { get; set; }

        // do not send standby level changes that are below this level
        public static int SenseMinimalTemperatureBoudary { get; set; }

        // log failed module communications
        public static bool ModuleFailureLogging { get; set; }

        public static bool IsMono { get; set; }

        public static bool NoLiveUpdates { get; set; }

        public static bool NoCleanup { get; set; }

        public static bool CreateAppliances { get; set; }

        public static int TimeSyncInterval { get; set; }

        public static int WakeUpInterval { get; set; }

        public static string DiagDump { get; set; }

        public static bool DiagMode { get; set; }

        public static bool ValidateOnly { get; set; }

        public static bool ClearLicense { get; set; }

        public static bool WebConfig { get; set; }

        public static bool OverruleProxySettings { get; set; }

        public static Dictionary<string, object> ProxySettings
        {
            get
            {
                // Missing keys are filled with defaults on every read, and the live dictionary is
                // returned. Callers see manual=false, port 8080 and empty strings until they store
                // their own values, and those stores are then seen by every caller.
                if (!_proxysettings.ContainsKey("manual"))
                {
                    _proxysettings["manual"] = false;
                }
                if (!_proxysettings.ContainsKey("address"))
                {
                    _proxysettings["address"] = "";
                }
                if (!_proxysettings.ContainsKey("port"))
                {
                    _proxysettings["port"] = 8080;
                }
                if (!_proxysettings.ContainsKey("user"))
                {
                    _proxysettings["user"] = "";
                }
                if (!_proxysettings.ContainsKey("password"))
                {
                    _proxysettings["password"] = "";
                }
                return _proxysettings;
            }
        }

        private static Dictionary<string, object> _proxysettings = new Dictionary<string, object>();

        private static String _applicationPath;

        public static String ApplicationPath
        {
            get
            {
                // Resolved lazily from the entry assembly's folder; an empty string assigned
                // through the setter triggers the same lookup on the next read.
                if (_applicationPath == null || _applicationPath.Length == 0)
                {
                    _applicationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
                // Runs on every read, so a path assigned without a trailing backslash gains one
                // the next time it is read; callers such as P1PatternsIni append file names
                // directly.
                if (!_applicationPath.EndsWith("\\"))
                {
                    _applicationPath += @"\";
                }
                return _applicationPath;
            }
            set
            {
                _applicationPath = value;
            }
        }

        /// <summary>
        /// Deletes any existing file at the candidate path. Each time PWFile.Delete reports
        /// failure, a "~" is prefixed and the next name is tried, so "log.txt" becomes "~log.txt"
        /// and then "~~log.txt". The first name whose delete succeeds is returned.
        /// </summary>
        public static string GetTempFileName(string name)
        {
            String v = ApplicationTempPath + name;
            while (!PWFile.Delete(v))
            {
                name = "~" + name;
                v = ApplicationTempPath + name;
            }
            return v;
        }

        private static String _applicationTempPath;

        public static String ApplicationTempPath
        {
            get
            {
                if (_applicationTempPath == null || _applicationTempPath.Length == 0)
                {
                    // Defaults to a product-named folder under the system temp path, ending in a
                    // backslash so names can be appended.
                    _applicationTempPath = Path.GetTempPath() + Constants.PRODUCTNAME + "\\";
                }
                // CreatePath runs on every read, not only when the path is first built.
                PWFile.CreatePath(_applicationTempPath);
                return _applicationTempPath;
            }
            set
            {
                _applicationTempPath = value;
            }
        }


        private static String _databasePath;

        public static bool UseMsSql { get; set; }

        public static bool UseSqLite { get; set; }

        public static bool ToSqLite { get; set; }

        public static bool AdminMode { get; set; }

        public static string AnnounceId { get; set; }

        public static bool DoImport { get; set; }

        public static String DatabasePath
        {
            get
            {
                return _databasePath;
            }
            set
            {
                // Null clears the path but keeps UseMsSql and UseSqLite as earlier assignments
                // left them.
                if (value == null)
                {
                    _databasePath = null;
                    return;
                }
                // Prefixes are matched case-insensitively and stripped: "MsSql:server;db" stores
                // "server;db" (6 characters removed) and sets UseMsSql. Neither prefix branch
                // resets the other database flag.
                if (value.ToLower().StartsWith("mssql:"))
                {
                    UseMsSql = true;
                    _databasePath = value.Substring(6);
                    return;
                }
                if (value.ToLower().StartsWith("sqlite:"))
                {
                    UseSqLite = true;
                    _databasePath = value.Substring(7);
                    return;
                }
                // Without a prefix, SQLite is chosen only by a case-sensitive ".db3" ending, and
                // UseSqLite is overwritten either way while UseMsSql is left as it was.
                _databasePath = value;
                UseSqLite = _databasePath.EndsWith(".db3");
            }
        }

        private static string _tracepath = "";

        public static string TracingFolder
        {
            get
            {
                // Built once per process: the folder name takes the first 12 characters of the
                // compact timestamp at first access and sits under a tracing folder beside the
                // database. It is created at that point, and later changes to DatabasePath do not
                // move it.
                if (_tracepath.Length == 0)
                {
                    _tracepath = PWFile.CorrectPath(
                        string.Format(@"{0}\tracing\{1}", DatabaseFolder,
                                      PWFormat.CompactDateTimeString(DateTime.Now).Substring(0, 12)));
                    PWFile.CreatePath(_tracepath);
                }
                return _tracepath;
            }
        }

        public static String DatabaseFolder
        {
            get
            {
                // Derived from DatabasePath on each read; Path.GetDirectoryName returns null for a
                // null path, so TracingFolder and ModBusConfigFolder rely on DatabasePath being
                // set first.
                return Path.GetDirectoryName(DatabasePath);
            }
        }

        public static String DataSubfolder
        {
            get
            {
                return Constants.DATASUBFOLDER;
            }
        }

        public static String DatabaseSubpath
        {
            get
            {
                // Both subpaths follow UseSqLite, so their result changes once DatabasePath has
                // been assigned.
                return UseSqLite ? Constants.SQLITEDATABASESUBPATH : Constants.DATABASESUBPATH;
            }
        }

        public static string EmptyDatabaseSubpath
        {
            get
            {
                return UseSqLite ? Constants.EMPTYSQLITEDATABASESUBPATH : Constants.EMPTYDATABASESUBPATH;
            }
        }

        public static DateTime DatabaseVersion
        {
            get
            {
                return _databaseVersion;
            }
            set
            {
                _databaseVersion = value;
            }
        }

        public static String RegistrySubPath
        {
            get
            {
                return Constants.REGSUBPATH;
            }
        }

        public static String MachineRegistryPath
        {
            get
            {
                return @"HKEY_LOCAL_MACHINE\SOFTWARE\" + Constants.REGSUBPATH;
            }
        }

        public static String UserRegistryPath
        {
            get
            {
                return @"HKEY_CURRENT_USER\SOFTWARE\" + Constants.REGSUBPATH;
            }
        }

        private static string _language = null;

        public static String Language
        {
            get
            {
                // Cached after the first composed value; the setter refreshes the cache.
                if (_language != null)
                {
                    return _language;
                }
                // Precedence runs from lowest to highest: "en", then the machine registry, then
                // the application store (given the machine value as its default), then the user
                // registry. Registry.GetValue returns the supplied default when the value is
                // absent and null when the key is absent, so each step keeps the earlier result in
                // both cases. An exception stops the chain, and whatever was gathered so far is
                // cached.
                String l = "en";
                try
                {
                    object o = Registry.GetValue(MachineRegistryPath, "Language", l);
                    if (o != null)
                    {
                        l = o.ToString();
                    }
                    l = _checkGet("Language", l).ToString();
                    o = Registry.GetValue(UserRegistryPath, "Language", l);
                    if (o != null)
                    {
                        l = o.ToString();
                    }
                }
                catch
                {
                }
                return _language = l;
            }
            set
            {
                // The registry write comes first; if it throws, the application store and the
                // cache are not updated, and the exception is swallowed.
                try
                {
                    Registry.SetValue(UserRegistryPath, "Language", value);
                    _checkSet("Language", value);
                    _language = value;
                }
                catch
                {
                }
            }
        }

        private static string _currency = null;

        public static String CurrencySymbol
        {
            get
            {
                if (_currency != null)
                {
                    return _currency;
                }
                // The symbol is cached only when a Get handler is attached; without one, the
                // current culture is read on every call.
                return (Get != null)
                           ? (_currency = _checkGet("Currency",
                                                    CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol).ToString())
                           : CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            }
            set
            {
                // The assignment inside the call updates the cache even when no Set handler
                // accepts the value.
                _checkSet("Currency", _currency = value);
            }
        }

        public static String P1PatternsIni
        {
            get
            {
                // An empty field means the default file beside the executable; assigning ""
                // restores that default on the next read.
                if (_p1PatternsInifile.Length == 0)
                {
                    _p1PatternsInifile = ApplicationPath + "P1Patterns.ini";
                }
                return _p1PatternsInifile;
            }
            set
            {
                _p1PatternsInifile = value;
            }
        }

        private static string _p1PatternsInifile = "";

        public static String P0PatternsIni
        {
            get
            {
                // Uses the same defaulting as P1PatternsIni, with its own file name.
                if (_p0PatternsInifile.Length == 0)
                {
                    _p0PatternsInifile = ApplicationPath + "P0Patterns.ini";
                }
                return _p0PatternsInifile;
            }
            set
            {
                _p0PatternsInifile = value;
            }
        }

        private static string _p0PatternsInifile = "";
        private static string _httpdInifile = "";

        public static String HttpdIni
        {
            get
            {
                return _httpdInifile;
            }
            set
            {
                _httpdInifile = value;
            }
        }

        private static string _ModBusConfigFolder = null;

        public static String ModBusConfigFolder
        {
            get
            {
                // The default goes through the setter, so the database folder also gains the
                // trailing backslash. It is taken once and kept even if DatabasePath changes
                // later.
                if (_ModBusConfigFolder == null)
                {
                    ModBusConfigFolder = DatabaseFolder;
                }
                return _ModBusConfigFolder;
            }
            set
            {
                _ModBusConfigFolder = value;
                // Guarantees a trailing backslash so that file names can be appended directly.
                if (!_ModBusConfigFolder.EndsWith(@"\"))
                {
                    _ModBusConfigFolder += @"\";
                }
            }
        }

        public static bool NoDiscover { get; set; }
        public static bool NoGateways { get; set; }
        public static int NodeTimeOut { get; set; }


        public static String ApplicationVersion
        {
            get
            {
                // F_SourcePro calls CheckFeature("1"), which can start license processing. The
                // date part is the first 8 characters of the compact build-version string, and the
                // number in brackets comes from ApplicationBuildNumber.
                return String.Format("{0} {1}({2}.{3})", (F_SourcePro) ? "Pro " : "",
                                     ApplicationProductVersion,
                                     PWFormat.CompactDateTimeString(ApplicationBuildVersion).Substring(0, 8),
                                     ApplicationBuildNumber);
            }
        }

        public static String ApplicationProductName
        {
            get
            {
                return Constants.PRODUCTNAME;
            }
        }

        public static String ApplicationBrandName
        {
            get
            {
                return Constants.BRANDNAME;
            }
        }

        public static String ApplicationProductVersion
        {
            get
            {
                return Constants.PRODUCTVERSION;
            }
        }

        public static bool IsAlphaVersion
        {
            get
            {
                // Lower-cases before testing, so a version ending in "ALPHA" also qualifies;
                // "alpha" elsewhere in the string does not.
                return Constants.PRODUCTVERSION.ToLower().EndsWith("alpha");
            }
        }

        public static bool IsBetaVersion
        {
            get
            {
                // Matches "beta" or "rc" anywhere in the lower-cased version, or a limited-trial
                // build; any version containing the letters "rc" therefore counts.
                return Constants.PRODUCTVERSION.ToLower().Contains("beta") ||
                       Constants.PRODUCTVERSION.ToLower().Contains("rc") ||
                       Constants.LIMITEDTRIAL;
            }
        }

        public static DateTime ApplicationBuildVersion
        {
            get
            {
                return Constants.PRODUCTBUILDVERSION;
            }
        }

        public static String ApplicationBuildVersionString
        {
            get
            {
                return String.Format("{0}.{1}", PWFormat.CompactDateString(ApplicationBuildVersion),
                                     ApplicationBuildNumber);
            }
        }

        public static int ApplicationBuildNumber
        {
            get
            {
                // Counts the days between the assembly build date and the product build date,
                // truncated toward zero and clamped at 0: 12.7 days gives 12, and a build date
                // before the product date gives 0.
                var d = (int) (ApplicationBuildDateUTC - ApplicationBuildVersion).TotalDays;
                return (d < 0) ? 0 : d;
            }
        }

        public static DateTime ApplicationBuildDateUTC
        {
            get
            {
                var bv = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // A host without an entry assembly (a test runner) takes this library's build.
                Version build = (Assembly.GetEntryAssembly() ?? typeof(PWSettings).Assembly).GetName().Version;
                // Version.Build is added as a number of days to the base date; ToUniversalTime
                // leaves a value of Utc kind unchanged.
                bv = bv.AddDays(build.Build);
                return bv.ToUniversalTime();
            }
        }

        public static String ApplicationLicense
        {
            get
            {
                // The license hash comes only from the application store; without a Get handler it
                // is "", which ProcessFeatures rejects because it is not 64 characters long, so no
                // feature is granted.
                return _checkGet("LicenseHash", "").ToString();
            }
        }

        public static string ApplicationLicenseUUid
        {
            get
            {
                return _checkGet("LicenseUUid", "").ToString();
            }
        }

        public static bool UseNegativeScale
        {
            get
            {
                return _checkGetFlag("UseNegativeScale");
            }
            set
            {
                _checkSetFlag("UseNegativeScale", value);
            }
        }

        public static bool UseFahrenheit
        {
            get
            {
                return _checkGetFlag("UseFahrenheit");
            }
            set
            {
                _checkSetFlag("UseFahrenheit", value);
            }
        }

        private static List<string> _portalActionQueue = new List<string>();

        public static bool PortalActionWaiting
        {
            get
            {
                // True while any queued action remains; once it is false, NextPortalAction returns
                // "".
                return _portalActionQueue.Count > 0;
            }
        }

        public static String NextPortalAction
        {
            get
            {
                // First in, first out: the oldest entry is removed and returned, and an empty
                // queue yields "" rather than null.
                lock (_portalActionQueue)
                {
                    if (_portalActionQueue.Count == 0)
                    {
                        return "";
                    }
                    String rslt = _portalActionQueue[0];
                    _portalActionQueue.RemoveAt(0);
                    return rslt;
                }
            }
        }

        /// <summary>
        /// Compares only the part before the first '|', case-insensitively, and scans from the
        /// newest entry. With a queue of "sync|1" then "SYNC|2", MatchPortalAction("Sync") removes
        /// and returns "SYNC|2" whole and leaves "sync|1". No match returns "".
        /// </summary>
        public static String MatchPortalAction(String action)
        {
            action = action.ToLower();
            lock (_portalActionQueue)
            {
                for (int i = _portalActionQueue.Count - 1; i >= 0; i--)
                {
                    String f = _portalActionQueue[i];
                    var s = f.Split('|');
                    if (s[0].ToLower() == action)
                    {
                        _portalActionQueue.RemoveAt(i);
                        return f;
                    }
                }
            }
            return "";
        }

        public static void EnqueuePortalAction(string actions)
        {
            // One string can carry several actions separated by the marker or by line breaks. Each
            // piece is trimmed and added only if an identical entry is not already queued, so
            // repeating an action while it waits has no effect.
            String[] acts = actions.Split(new[] {"<========>", "\n", "\r"},
                                          StringSplitOptions.RemoveEmptyEntries);
            foreach (String a in acts)
            {
                String c = a.Trim();
                if (!_portalActionQueue.Contains(c))
                {
                    _portalActionQueue.Add(c);
                }
            }
        }

        public static String ApplicationFeatures
        {
            get
            {
                return _checkGet("Hash", "").ToString();
            }
            set
            {
                // Stores the new feature string and then drops the derived allowed set, so the
                // next CheckFeature recomputes it.
                _checkSet("Hash", value);
                ClearFeatures();
            }
        }

        public static Dictionary<String, int> FeatureExpirationWarnings
        {
            get
            {
                var dict = new Dictionary<string, int>();
                // Stored as "code=count|" pairs. A pair without '=' or with a non-integer count
                // throws inside the try and is skipped, and a repeated code keeps its last value:
                // "A=3|B|A=5|" gives {A:5}.
                String fea = _checkGet("FeatExpWarns", "").ToString();
                String[] fs = fea.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                foreach (String fe in fs)
                {
                    try
                    {
                        String[] kv = fe.Split(new[] {"="}, StringSplitOptions.None);
                        dict[kv[0]] = Int32.Parse(kv[1]);
                    }
                    catch (Exception)
                    {
                    }
                }
                return dict;
            }

            set
            {
                var warning = new StringBuilder(value.Count*4);
                foreach (KeyValuePair<string, int> kvp in value)
                {
                    // Only positive counts are written, so {A:3, B:0} is saved as "A=3|", and B is
                    // absent on the next read.
                    if (kvp.Value > 0)
                    {
                        warning.AppendFormat("{0}={1}|", kvp.Key, kvp.Value);
                    }
                }
                _checkSet("FeatExpWarns", warning.ToString());
            }
        }

        /// <summary>
        /// ProcessFeatures fills this with the recognised codes that have no expiration date and
        /// resets it at the start of every run that gets past its input check.
        /// </summary>
        public static string EternalFeatures { get; private set; }

        /// <summary>
        /// Reads the Features value with 11-character line headers and a one-character code at
        /// offset 6, where ApplicationFeatureExpirationDates uses 13 and 3. When a code occurs more
        /// than once, the latest date wins. It decodes only while the shared cache is empty and
        /// never fills that cache.
        /// </summary>
        public static Dictionary<String, DateTime> OldApplicationFeatureExpirationDates
        {
            get
            {
                var f = new Dictionary<string, DateTime>();
                if (_applicationFeatureExpirationDates == null || _applicationFeatureExpirationDates.Count == 0)
                {
                    // get features for this license
                    String hx = _checkGet("Features", "").ToString();
                    // decode
                    hx = PWBin.DecodeFrom64(PWBin.Reverse(hx));
                    hx = PWBin.DecodeFrom64(hx);
                    if (!String.IsNullOrEmpty(hx) && hx.Length > 48)
                    {
                        // get hash
                        String h64 = hx.Substring(0, 14) + hx.Substring(hx.Length - 30);
                        hx = hx.Substring(14, hx.Length - 48);
                        // validate
                        String h642 = PWBin.EncodeTo64("A" + PWBin.MD5("FEATURE_HASH_SALT" + hx));
                        if (h64 == h642)
                        {
                            // process
                            String[] hs = hx.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                            foreach (String h in hs)
                            {
                                String h64A = h.Substring(0, 11);
                                String dHx = h.Substring(11);
                                String fc = h64A.Substring(6, 1);
                                var mg = (uint) (char.GetNumericValue(fc[0])%256)*3614257u;
                                uint mg2 = PWBin.HexStringToUInt32(dHx) ^ (6251060 + mg);
                                dHx = mg2.ToString();
                                String dText = dHx.Substring(0, 4) + "-" + dHx.Substring(4, 2) + "-" + dHx.Substring(6);
                                DateTime dt;
                                if (DateTime.TryParse(dText, out dt))
                                {
                                    // store 
                                    DateTime dt2;
                                    // Keeps the later date when the same one-letter code appears
                                    // on more than one line.
                                    if (!f.TryGetValue(fc, out dt2) || (dt2 <= dt))
                                    {
                                        f[fc] = dt;
                                    }
                                }
                            }
                        }
                    }
                }
                return f;
            }
        }

        public static Dictionary<String, DateTime> ApplicationFeatureExpirationDates
        {
            get
            {
                if (_applicationFeatureExpirationDates == null || _applicationFeatureExpirationDates.Count == 0)
                {
                    var f = new Dictionary<String, DateTime>();
                    // get features for this license
                    String hx = _checkGet("Features", "").ToString();
                    // decode
                    hx = PWBin.DecodeFrom64(PWBin.Reverse(hx));
                    // Undoes the setter's outer steps in reverse order: the line above reverses
                    // the string and removes the outer base64 layer, and this removes the inner
                    // layer that wraps the hash and body.
                    hx = PWBin.DecodeFrom64(hx);
                    // A valid frame has 14 hash characters before the body and 34 after it, 48 in
                    // all, so a value of 48 characters or fewer, including an empty store, yields
                    // no features.
                    if (!String.IsNullOrEmpty(hx) && hx.Length > 48)
                    {
                        // get hash
                        String h64 = hx.Substring(0, 14) + hx.Substring(hx.Length - 30);
                        hx = hx.Substring(14, hx.Length - 48);
                        // validate
                        String h642 = PWBin.EncodeTo64("A" + PWBin.MD5("FEATURE_HASH_SALT" + hx));
                        if (h64 == h642)
                        {
                            // process
                            String[] hs = hx.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                            foreach (String h in hs)
                            {
                                // Each line as the setter writes it: 6 checksum characters, the
                                // 3-character code (letter plus two-digit position, such as
                                // "A03"), 4 more checksum characters, then the hex date. The code
                                // therefore sits at offset 6, and the hex starts at 13.
                                String h64A = h.Substring(0, 13);
                                String dHx = h.Substring(13);
                                String fc = h64A.Substring(6, 3);
                                var mg = (uint)(char.GetNumericValue(fc[0]) % 256) * 3614257u;
                                // Undoes the setter's XOR with the same letter-dependent constant.
                                // The decimal digits of the result are split 4, 2 and the rest
                                // with dashes and parsed as a date, and a line whose digits do not
                                // form a date is skipped.
                                uint mg2 = PWBin.HexStringToUInt32(dHx) ^ (6251060 + mg);
                                dHx = mg2.ToString();
                                String dText = dHx.Substring(0, 4) + "-" + dHx.Substring(4, 2) + "-" + dHx.Substring(6);
                                DateTime dt;
                                if (DateTime.TryParse(dText, out dt))
                                {
                                    // store 
                                    f[fc] = dt;
                                }
                            }
                        }
                    }
                    // The decoded table becomes the shared cache; an empty result leaves the cache
                    // empty, so the next read decodes the stored value again.
                    _applicationFeatureExpirationDates = (f.Count > 0) ? f : new Dictionary<String, DateTime>();
                }
                return _applicationFeatureExpirationDates;
            }
            set
            {
                var hs = new StringBuilder();
                _applicationFeatureExpirationDates = value;
                // i is the entry's position in enumeration order and becomes the two-digit suffix
                // for bare letter keys, so enumerating the entries in a different order changes
                // the stored codes.
                int i = -1;
                foreach (KeyValuePair<String, DateTime> kvp in value)
                {
                    i++;
                    // Uses the same letter-dependent constant that the getter XORs with: the
                    // date's compact decimal string is parsed as a uint, XORed and stored as hex.
                    var mg = (uint) (char.GetNumericValue(kvp.Key[0])%256)*3614257u;
                    String dHx = PWBin.UInt32ToHexString(uint.Parse(PWFormat.CompactDateString(kvp.Value))^
                                                         (6251060 + mg));
                    // ApplicationLicense.Substring(2, 10) below needs a license of at least 12
                    // characters; otherwise the setter throws before anything is stored.
                    String fc = kvp.Key.ToUpper();
                    // hash checksum
                    String h = PWBin.MD5(dHx + ApplicationLicense.Substring(2, 10)) + fc;
                    // A key that already holds the feature's position ("A03", as PWLicense.Validate
                    // gives) is stored as is; a bare feature letter gets its place in the list.
                    String h64 = PWBin.EncodeTo64(h).Substring(0, 6) + fc + (fc.Length == 1 ? i.ToString("D2") : "");
                    // data checksum
                    h = PWBin.MD5(kvp.Key.ToUpper() + PWFormat.ISODateString(kvp.Value));
                    // These four checksum characters complete the 13-character header that the
                    // getter skips; changing any of these widths has to be matched by the getter's
                    // Substring(0, 13) and Substring(6, 3).
                    h64 += PWBin.EncodeTo64(h).Substring(10, 4);
                    // "\r\n" as the getter splits on, also where AppendLine writes "\n" (Mono on Linux)
                    hs.Append(h64 + dHx + "\r\n");
                }
                String hx = hs.ToString();
                {
                    // create final hash
                    String fh = PWBin.EncodeTo64("A" + PWBin.MD5("FEATURE_HASH_SALT" + hx));
                    // Frames the body with the first 14 characters of the hash before it and
                    // fh.Substring(10) after it, which the getter splits as 14 + 34.
                    hx = PWBin.EncodeTo64(fh.Substring(0, 14) + hx + fh.Substring(10));
                    hx = PWBin.Reverse(PWBin.EncodeTo64(hx));
                    _checkSet("Features", hx);
                    // Emptying the cache and the allowed set makes the next read decode the newly
                    // stored value and the next CheckFeature reprocess it.
                    _applicationFeatureExpirationDates.Clear();
                    ClearFeatures();
                }
            }
        }

        /// <summary>
        /// Shared cache for ApplicationFeatureExpirationDates; empty means either not decoded yet
        /// or nothing valid was stored.
        /// </summary>
        private static Dictionary<String, DateTime> _applicationFeatureExpirationDates =
            new Dictionary<String, DateTime>();

        public static int BetaSoftwareLevel { get; set; }

        public static int BetaFirmwareLevel { get; set; }

        public static Dictionary<String, String> ApplicationFeatureNames
        {
            get
            {
                var f = new Dictionary<String, String>();
                try
                {
                    // Expects LicenseFeatures/Feature elements with code and name attributes. A
                    // node missing either attribute is skipped, the first name for a code wins,
                    // and unreadable XML, including an empty store, gives an empty dictionary.
                    var x = new XmlDocument();
                    x.LoadXml(ApplicationFeatureNamesXml);
                    XmlNodeList ns = x.SelectNodes("LicenseFeatures/Feature");
                    foreach (XmlNode n in ns)
                    {
                        try
                        {
                            String c = n.Attributes["code"].InnerText;
                            if (!f.ContainsKey(c))
                            {
                                f.Add(c, n.Attributes["name"].InnerText);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                return f;
            }
        }

        public static String ApplicationFeatureNamesXml
        {
            get
            {
                // Kept base64-encoded in the application store, in both directions.
                return PWBin.DecodeFrom64(_checkGet("LicenseFeatureNames", "").ToString());
            }
            set
            {
                _checkSet("LicenseFeatureNames", PWBin.EncodeTo64(value));
            }
        }

        /// <summary>
        /// Feature codes are the 26 letters and the 10 digits, one character each; their order here
        /// fixes their offsets into the license hash.
        /// </summary>
        private static string FEATURES = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private static string FEATURESD = "0123456789";
        /// <summary>
        /// Maps an 8-character token derived from the license hash to its feature code. It is built
        /// once per process, from the first hash ProcessFeatures accepts, and ClearFeatures does
        /// not reset it.
        /// </summary>
        private static Dictionary<string, string> _knownfeaturers = new Dictionary<string, string>(36);
        private static string _allowedfeatures = "";
        /// <summary>
        /// Extra module allowance from timed features, added to the base of 25 in
        /// F_MaxAllowedModules.
        /// </summary>
        private static int _additionalmodulesbyfeatures = 0;

        /// <summary>
        /// Resets only the derived results, so the next CheckFeature call runs ProcessFeatures
        /// again; the token table is kept.
        /// </summary>
        public static void ClearFeatures()
        {
            _allowedfeatures = "";
            _additionalmodulesbyfeatures = 0;
        }

        public static void ProcessFeatures(string hash, string features)
        {
            // A hash that is not 64 characters long, or an empty feature string, returns early and
            // leaves the previous results and EternalFeatures untouched.
            if ((hash.Length != 64) || (features.Length == 0))
            {
                // no features
                return;
            }
            lock (_knownfeaturers)
            {
                String flist = "";

                if (_knownfeaturers.Count == 0)
                {
                    //create offset table for ABCD... characters
                    var offsets = new Dictionary<char, int>(36);
                    for (int i = 0; i < FEATURES.Length; i++)
                    {
                        // Spreads the letters over the hash with offset = Math.Round((c - 'A') *
                        // 1.3): 'C' gives 2.6, so 3. Math.Round rounds halves to even, so 'F'
                        // (6.5) and 'Z' (32.5) would give 6 and 32; right after the loop they are
                        // set to 7 and 33.
                        int j = FEATURES[i] - 65; //position in table
                        j = (int) Math.Round(j*1.3);
                        offsets[FEATURES[i]] = j;
                    }
                    offsets['F'] = 7;
                    offsets['Z'] = 33;
                    for (int i = 0; i < FEATURESD.Length; i++)
                    {
                        int j = FEATURESD[i] - 48; //position in table
                        // Digits continue after the letters at 35 + Math.Round(d * 1.3). '9' gives
                        // 35 + 12 = 47, whose 8-character slice ends at 55, inside the
                        // 64-character hash; '5' gives 35 + 6 (6.5 rounds to even) and is then set
                        // to 42.
                        j = 35 + (int) Math.Round(j*1.3);
                        offsets[FEATURESD[i]] = j;
                    }
                    offsets['5'] = 42;
                    // Because the hash is upper-cased first, two hashes differing only in letter
                    // case produce the same tokens.
                    string HASH = hash.ToUpper();
                    for (int i = 0; i < FEATURES.Length; i++)
                    {
                        int k = offsets[FEATURES[i]];
                        // Each code's token is characters 1 to 8 of the MD5 of its 8-character
                        // hash slice; if two codes produced equal tokens, only the later one would
                        // stay in the table.
                        string h8 = HASH.Substring(k, 8);
                        string t8 = PWBin.MD5(h8).Substring(1, 8);
                        _knownfeaturers[t8] = FEATURES[i].ToString();
                    }
                    for (int i = 0; i < FEATURESD.Length; i++)
                    {
                        int k = offsets[FEATURESD[i]];
                        string h8 = HASH.Substring(k, 8);
                        string t8 = PWBin.MD5(h8).Substring(1, 8);
                        _knownfeaturers[t8] = FEATURESD[i].ToString();
                    }
                }
                int xM = 0; // extra number of modules
                EternalFeatures = "";
                // The feature string is read as 8-character tokens, and j is each token's
                // position: a 20-character string yields positions 0 and 1, and its last 4
                // characters are ignored.
                for (int i = 0; i + 7 < features.Length; i += 8)
                {
                    string PF = features.Substring(i, 8);
                    int j = i/8;
                    string k;
                    if (_knownfeaturers.TryGetValue(PF, out k))
                    {
                        try
                        {
                            DateTime d;
                            // The expiration table is keyed by code plus two-digit position, such
                            // as "Q02" for a Q token at position 2, so the same code at another
                            // position needs its own date.
                            if (ApplicationFeatureExpirationDates.TryGetValue(k + j.ToString("0#"), out d))
                            {
                                // A dated feature counts only while its date has not passed. Q
                                // adds 50 and Z adds 250 modules for each valid token, so one Q
                                // and one Z give 300 extra.
                                if (d >= DateTime.Now)
                                {
                                    flist += k;
                                    //allowed feature
                                    switch (k)
                                    {
                                        case "Q":
                                            xM += 50;
                                            break;
                                        case "Z":
                                            //1000% module count increase
                                            xM += 250;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // A recognised token without a date is permanent and is also
                                // listed in EternalFeatures.
                                flist += k;
                                EternalFeatures += k;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                _additionalmodulesbyfeatures = xM;
                // Both results are published together at the end; an exception inside one token
                // only skips that token.
                _allowedfeatures = flist;
            }
        }

        public static bool CheckFeature(string f)
        {
            try
            {
                
                lock (_allowedfeatures)
                {
                    // Processing runs only while the allowed set is empty, so with no valid
                    // feature it is recomputed on every call; any exception gives false.
                    if (_allowedfeatures.Length == 0)
                    {
                        ProcessFeatures(ApplicationLicense, ApplicationFeatures);
                    }
                    // A substring test on the concatenated codes: "W" is true for "AWX", and an
                    // empty argument would be true for any non-empty list.
                    return _allowedfeatures.Contains((f));
                }
            }
            catch
            {
            }
            return false;
        }

        public static String AllowedFeatures
        {
            get
            {
                // Always reprocesses, unlike CheckFeature, so the result reflects the current
                // license and expiration dates.
                ProcessFeatures(ApplicationLicense, ApplicationFeatures);
                return _allowedfeatures.Clone().ToString();
            }
        }

        public static bool F_Webserver
        {
            get
            {
                return CheckFeature("W");
            }
        }

        public static bool F_ImportLogData
        {
            get
            {
                return CheckFeature("I");
            }
        }

        public static bool F_Export
        {
            get
            {
                return CheckFeature("X");
            }
        }

        public static bool F_Submetering
        {
            get
            {
                return CheckFeature("U");
            }
        }

        public static bool F_ExtendedScripting
        {
            get
            {
                // Read-only sessions get extended scripting without the E feature.
                return ReadOnly || CheckFeature("E");
            }
        }

        public static bool F_EventScripting
        {
            get
            {
                return CheckFeature("V");
            }
        }

        public static bool F_AlertAndNotification
        {
            get
            {
                return CheckFeature("A");
            }
        }

        public static bool F_LegrandModbus
        {
            get
            {
                return CheckFeature("L");
            }
        }

        public static bool F_LegrandZedConfig { get; set; }

        public static bool F_LegrandZed
        {
            get
            {
                return CheckFeature("G");
            }
        }

        public static bool F_1IntervalZigbee
        {
            get
            {
                // Code 9 satisfies every interval property that includes F_AnyIntervalZigbee or
                // F_AnyIntervalSubmeters, because both of those test 9.
                return F_AnyIntervalZigbee || CheckFeature("2");
            }
        }

        public static bool F_5IntervalZigbee
        {
            get
            {
                return F_AnyIntervalZigbee || CheckFeature("5");
            }
        }

        public static bool F_5IntervalSubmeters
        {
            get
            {
                return F_AnyIntervalZigbee || CheckFeature("6");
            }
        }

        public static bool F_15IntervalZigbee
        {
            get
            {
                return F_AnyIntervalSubmeters || CheckFeature("7");
            }
        }

        public static bool F_15IntervalSubmeters
        {
            get
            {
                return F_AnyIntervalSubmeters || CheckFeature("8");
            }
        }

        public static bool F_AnyIntervalZigbee
        {
            get
            {
                return CheckFeature("9");
            }
        }

        public static bool F_AnyIntervalSubmeters
        {
            get
            {
                return CheckFeature("9");
            }
        }

        public static bool F_MoreThan25Modules
        {
            get
            {
                return CheckFeature("H");
            }
        }

        public static bool F_MoreThan250Modules
        {
            get
            {
                return CheckFeature("T");
            }
        }

        public static int F_MaxAllowedModules
        {
            get
            {
                // T gives 10000 and H gives 250, whatever the timed extras; otherwise the result
                // is 25 plus the Q/Z allowance, so 25 + 300 = 325 with one Q and one Z.
                return (F_MoreThan250Modules)
                           ? 10000
                           : (F_MoreThan25Modules)
                                 ? 250
                                 : (25) + _additionalmodulesbyfeatures;
            }
        }

        public static bool F_MultipleNetworks
        {
            get
            {
                return CheckFeature("M");
            }
        }

        public static bool F_SourcePro
        {
            get
            {
                return CheckFeature("1");
            }
        }

        // service url should never conatin paths or date time garbage
        private static String _validationUrl = "https://securedata.example";

        public static String ValidationUrl
        {
            get
            {
                return _validationUrl;
            }
            set
            {
                // The new value is also forwarded to the application store; UpdateUrl and
                // UploadUrl follow it for as long as they are empty.
                _checkSet("ValidationUrl", _validationUrl = value);
            }
        }

        public static String ActivationUrl
        {
            get
            {
                // Derived on each read, so it follows any change to ValidationUrl.
                return ValidationUrl + "/activate";
            }
        }

        private static String _updateUrl = "";

        public static String UpdateUrl
        {
            get
            {
                // An empty override falls back to the validation URL, and setting "" restores that
                // fallback.
                return (_updateUrl.Length > 0) ? _updateUrl : _validationUrl;
            }
            set
            {
                _updateUrl = value;
            }
        }

        private static String _uploadUrl = "";

        public static String UploadUrl
        {
            get
            {
                return (_uploadUrl.Length > 0) ? _uploadUrl : _validationUrl;
            }
            set
            {
                _uploadUrl = value;
            }
        }

        private static string _serviceUrl = "https://securedata.example";

        public static String ServiceUrl
        {
            get
            {
                return _serviceUrl;
            }
            set
            {
                // Forwarded to the application store in the same way as ValidationUrl.
                _checkSet("ServiceUrl", _serviceUrl = value);
            }
        }

        public static bool PollingEnabled { get; set; }

        public static String PollingUrl { get; set; }

        public static FileInfo GetManualPath(String file, String alternative)
        {
            // Constants.MANUALPATH receives the application folder as {0} and the trimmed name as
            // {1}; the alternative's path is returned without checking that the file exists.
            String mf = String.Format(Constants.MANUALPATH, ApplicationPath, file.Trim());
            if (File.Exists(mf))
            {
                return new FileInfo(mf);
            }
            mf = String.Format(Constants.MANUALPATH, ApplicationPath, alternative.Trim());
            return new FileInfo(mf);
        }

        public static FileInfo UpdateManualPath
        {
            get
            {
                // Tries the current language first, then English; if neither file exists, the
                // English path is returned anyway, so callers need FileInfo.Exists to tell the
                // difference.
                var opts = new List<string> { Language, "en" };
                String path = "";
                foreach (String opt in opts)
                {
                    path = String.Format(Constants.UPDATEMANUALPATH, ApplicationPath, opt);
                    if (File.Exists(path))
                    {
                        return new FileInfo(path);
                    }
                }
                return new FileInfo(path);
            }
        }

        public static FileInfo LicenseAgreementPath
        {
            get
            {
                var opts = new List<string> { Language, "en" };
                String path = "";
                foreach (String opt in opts)
                {
                    // For each language a PDF is preferred over a text file; when nothing matches,
                    // the English text path is returned.
                    path = string.Format(@"{0}Licenses\license_{1}.pdf", ApplicationPath, opt);
                    if (File.Exists(path))
                    {
                        return new FileInfo(path);
                    }
                    path = string.Format(@"{0}Licenses\license_{1}.txt", ApplicationPath, opt);
                    if (File.Exists(path))
                    {
                        return new FileInfo(path);
                    }
                }
                return new FileInfo(path);
            }
        }

        public static String ConfigExe
        {
            get
            {
                return Constants.CONFIGEXE;
            }
        }

        public static String UpdateExe
        {
            get
            {
                return Constants.UPDATEEXE;
            }
        }

        public static String BackupExe
        {
            get
            {
                return Constants.BACKUPEXE;
            }
        }

        public static String MeterWizardExe
        {
            get
            {
                return Constants.METERWIZARDEXE;
            }
        }

        public static String UtilExe
        {
            get
            {
                return Constants.UTILEXE;
            }
        }

        public static String MainExe
        {
            get
            {
                return Constants.MAINEXE;
            }
        }

        public static String ServerExe
        {
            get
            {
                return Constants.SERVEREXE;
            }
        }

        // names of the EXE's of the sub-systems
        public static String WatchDogExe
        {
            get
            {
                return Constants.WATCHDOGEXE;
            }
        }

        // don't send xml files before this date
        public static DateTime FirstDataToSendDate { get; set; }

        // flag, do not send anything
        public static bool DoNotSendData { get; set; }

        // do not send alter legal names
        public static bool DoNotSendInfo { get; set; }

        // delay configurator from auto starting at boot
        public static int StartupDelay { get; set; }

        // maximum number of messages in buffer
        public static int BackLogCount { get; set; }

        // maximum time to wait for response from system
        public static int WatchdogTimeout { get; set; }

        // hide crash windows and other ugly things ;-)
        public static bool CrashQuietly { get; set; }

        // shrink unused space in database
        public static bool Shrink { get; set; }

        // Do not overwrite main exe
        public static bool NoMCUpdate { get; set; }

        // Do not overwrite main exe
        public static bool NoNCUpdate { get; set; }

        // process all history data
        public static String FullXmlDump { get; set; }

        // Do a full xml dump before each upload
        public static bool FullXmlUpload { get; set; }

        // remember last xml upload
        public static DateTime LastXmlUpload { get; set; }

        // Extra screen

        public static string ExtraScreenTitle { get; set; }

        public static string ExtraScreenImage { get; set; }

        public static IList<string> EnabledScreens { get; set; }

        private static List<String> _compatibiltyFlags = new List<string>();

        public static void SetCompatibilityFlag(String flag)
        {
            // Flags are kept without duplicates, in the order they were first set, and
            // CompatibilityFlags hands out this same live list.
            if (!_compatibiltyFlags.Contains(flag))
            {
                _compatibiltyFlags.Add(flag);
            }
        }

        public static void ClearCompatibilityFlag(string flag)
        {
            // Removing a flag that is not set does nothing.
            _compatibiltyFlags.Remove(flag);
        }

        public static IList<String> CompatibilityFlags
        {
            get
            {
                return _compatibiltyFlags;
            }
        }

        public static bool TestCompatibityFlag(String flag)
        {
            return _compatibiltyFlags.Contains(flag);
        }

        private static Hashtable _webserverSettings = null;

        public static void SetWebserverSettings(Hashtable settings)
        {
            // Replaces the whole table with the caller's instance, which is then shared;
            // WebServerSetting may write defaults into it.
            _webserverSettings = settings;
        }

        public static Hashtable WebServerSettings
        {
            get
            {
                // A table created here starts with only a Status entry.
                if (_webserverSettings == null)
                {
                    _webserverSettings = new Hashtable();
                    _webserverSettings.Add("Status", "{Stopped}");
                }
                return _webserverSettings;
            }
        }

        public static object WebServerSetting(String name, object dflt)
        {
            if (_webserverSettings == null)
            {
                _webserverSettings = new Hashtable();
                _webserverSettings.Add("Status", "{Stopped}");
            }
            // A missing value, or one of a different type, is replaced by the default and stored:
            // a port held as the string "8080" with default 8080 becomes the int 8080. dflt cannot
            // be null, since its type is read.
            if (!_webserverSettings.ContainsKey(name) || _webserverSettings[name].GetType() != dflt.GetType())
            {
                _webserverSettings[name] = dflt;
            }
            return _webserverSettings[name];
        }

        public static String WebServerUrl
        {
            get
            {
                return (((bool) WebServerSetting("server.usehttps", false)) ? "https" : "http") + @"://localhost" +
                       (((int) WebServerSetting("server.port", 8080) == 80)
                            ? "/"
                            : ":" + WebServerSetting("server.port", 8080) + "/");
            }
        }

        public static bool JpFollowRegulations
        {
            get
            {
                // True for the Japanese language or when the currency symbol is the full-width yen
                // sign.
                return Language == "ja" || CurrencySymbol == "￥";
            }
        }

        public static Hashtable ReadIni(String inifile)
        {
            // Builds a flat table keyed "section.key" in lower case; keys before any section
            // header have no prefix. Values that parse as int are stored as int and the rest as
            // trimmed strings, so "[Server]" followed by "Port = 80" gives "server.port" = 80.
            var result = new Hashtable();
            try
            {
                String[] lines = File.ReadAllLines(inifile);
                String section = "";
                foreach (String l in lines)
                {
                    String line = l.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    switch (line[0])
                    {
                        case ';':
                            break;
                        case '[':
                            // The section name is whatever follows '[' up to the first ']',
                            // lower-cased, with a dot appended to form the key prefix.
                            section = line.Substring(1).Split(']')[0].ToLower() + ".";
                            break;
                        default:
                            // Only the first '=' splits, so "a=b=c" stores "b=c" under "a"; a line
                            // without '=' stores "" under its name, and a later duplicate key
                            // overwrites an earlier one.
                            String[] kv = line.Split(new[] {'='}, 2);
                            String key = section + kv[0].Trim().ToLower();
                            String value = kv.Length > 1 ? kv[1].Trim() : "";
                            int i;
                            if (int.TryParse(value, out i))
                            {
                                result[key] = i;
                            }
                            else
                            {
                                result[key] = value;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure, such as a missing file, is not thrown; its message is stored
                // under "ERR", which is how callers detect it.
                result["ERR"] = e.Message;
            }
            return result;
        }


        /// <summary>
        /// Parses INI text into one dictionary per lower-cased section, with lower-cased keys and
        /// untouched string values; blank lines and ';' comments are skipped.
        /// </summary>
        public static Dictionary<String, Dictionary<String, String>> ProcessIniData(string data)
        {
            var sections = new Dictionary<String, Dictionary<String, String>>();
            String[] lines = data.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            String section = "";
            var dict = new Dictionary<String, String>();
            foreach (String l in lines)
            {
                String line = l.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                switch (line[0])
                {
                    case ';':
                        break;
                    case '[':
                        // The current dictionary is stored and replaced only once a section is
                        // open, so key lines before the first header end up in the first section's
                        // dictionary. A repeated section header replaces the earlier section's
                        // entries.
                        if (section != "")
                        {
                            sections[section] = dict;
                            dict = new Dictionary<string, string>();
                        }
                        section = line.Substring(1).Split(']')[0].ToLower();
                        break;
                    default:
                        String[] kv = line.Split(new[] {'='}, 2);
                        String key = kv[0].Trim().ToLower();
                        String value = kv.Length > 1 ? kv[1].Trim() : "";
                        dict[key] = value;
                        break;
                }
            }
            if (section != "")
            {
                // The last section is stored after the loop; text with no header at all gives an
                // empty result.
                sections[section] = dict;
            }
            return sections;
        }
    }
}
