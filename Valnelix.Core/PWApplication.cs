/*
 * Turns command-line options and settings.ini files into PWSettings values, launches and tracks
 * sibling programs, runs the embedded web server, exposes licence flags and resolves the data,
 * database and temp folders. ParseCommandArguments sends each "/key=value" to ParseCommand, and
 * "ini" entries recurse through ParseCommandIni; _parsedIniFiles stops any file from being read
 * twice. The parsed options stay in CommandLineOptions, and StartProgram forwards them to child
 * processes. Every id used to register, find or stop a process comes from an executable name plus
 * PWSettings.DatabasePath, so the database must be settled before Register is called. Paths caches
 * the common data folder and the database file once they have been resolved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Threading;

using System.Diagnostics;
using Microsoft.Win32;

using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.Settings;

namespace Valnelix.Core
{
    public static class PWApplication
    {
        /// <summary>
        /// Set from the "path" option and used as the base for Root, the helper executable paths
        /// and the registration.
        /// </summary>
        public static string StartupPath;

        #region Command line arguments...
        /// <summary>
        /// Keys are lowercased option names without the leading '/' or '-', and values have their
        /// quotes removed; a repeated option overwrites the earlier one. Only command-line options
        /// are stored here, never ini entries, and StartProgram copies this dictionary into child
        /// command lines.
        /// </summary>
        private static Dictionary<string, string> _commandLineOptions = new Dictionary<string, string>();
        /// <summary>
        /// Normalised form of the parsed command line, passed to PWProcess.Register.
        /// </summary>
        private static string _cmdline = "";
        /// <summary>
        /// Ini files already read, in the order they were read. Adding a file before parsing it
        /// stops an ini that names itself, or a cycle of ini files, from recursing forever.
        /// </summary>
        private static List<string> _parsedIniFiles = new List<string>();

        public static Dictionary<string, string> CommandLineOptions { get { return _commandLineOptions; } }

        /// <summary>
        /// Each entry becomes " /key", plus =\"value\" when the value is non-empty. For example,
        /// {db: "C:\d.mdb", debug: ""} gives ` /db="C:\d.mdb" /debug`, with a leading space.
        /// Options appear in dictionary enumeration order.
        /// </summary>
        public static string BuildCommandLine(Dictionary<string, string> args)
        {
            var result = new StringBuilder(args.Count*4);
            foreach (var o in args)
            {
                result.Append(" /").Append(o.Key);
                if (o.Value.Length > 0) result.Append("=\"").Append(o.Value).Append('"');
            }
            return result.ToString();
        }

        /// <summary>
        /// Options are applied in the order given, so options that act at once (repair, newdb,
        /// savedb) see only the options before them. TimeSyncInterval is reset to 60 only when args
        /// is non-null, and that happens before the loop so that /timesyncinterval can override it.
        /// </summary>
        public static void ParseCommandArguments(string[] args)
        {
            try
            {
                // Working out the default also resolves Paths.ApplicationDBFile, which can create
                // the DB folder and copy the empty template database.
                if (PWSettings.DatabasePath == null) PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;                
                if (args != null)
                {
                    PWSettings.TimeSyncInterval = 60;
                    StringBuilder cmdline = new StringBuilder(args.Length);
                    foreach (var arg in args)
                    {
                        string parg = arg.Trim();
                        if (parg.Length > 0)
                        {
                            // Arguments that do not start with '/' or '-' are skipped.
                            if (parg[0] == '/' || parg[0] == '-')
                            {
                                // Only the first two '='-separated pieces are used. "/a=b=c" gives
                                // the value "b".
                                var cmdargs = parg.Split('=');
                                // Drops the prefix character and lowercases the name, so "/DB" and
                                // "-db" both map to "db".
                                var cmdarg = cmdargs[0].Substring(1).ToLower();
                                // Quotes, apostrophes and spaces are removed from both ends of the
                                // value; a bare "/debug" gives "".
                                var par = cmdargs.Length > 1 ? cmdargs[1].Trim("\'\" ".ToCharArray()) : "";
                                ParseCommand(cmdarg, par);
                                CommandLineOptions[cmdarg] = par;

                                cmdline.Append(" /").Append(cmdarg);
                                if (par.Length > 0) cmdline.Append("=\"").Append(par).Append('"');
                            }
                        }
                    }
                    _cmdline = cmdline.ToString().Trim();
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // settings.ini is read only if no ini was parsed already, so an earlier /ini=...
            // option replaces it. ApplicationPath may have been changed by /path.
            string mainsettingsname = PWSettings.ApplicationPath + "settings.ini";
            if (_parsedIniFiles.Count == 0 && File.Exists(mainsettingsname)) ParseCommandIni(mainsettingsname);
            // Applies the default again in case the try block failed before it was assigned.
            if (PWSettings.DatabasePath == null) PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;           
        }


        /// <summary>
        /// Returns false for a null or empty name, or for a name already in the list; names are
        /// compared as exact strings. PWFile.ParseIni calls ParseIniLine for each entry, so nested
        /// "ini" entries re-enter here.
        /// </summary>
        private static bool ParseCommandIni(string file)
        {
            if (file == null || file.Length == 0 || _parsedIniFiles.Contains(file)) return false;
            _parsedIniFiles.Add(file);
            PWCore.dbgWrite("Processing settings file '{0}'...", file);
            PWFile.ParseIni(file, ParseIniLine, null);
            return true;
        }

        /// <summary>
        /// Copies and clears the list, then parses every file again in its original order. The call
        /// comes before "||" so each file is still parsed after one returns true. A nested ini that
        /// was already re-read through its parent returns false when its own turn comes. Returns
        /// true if any file was parsed.
        /// </summary>
        public static bool ReparseCommandInis()
        {
            var inifiles = new List<string>(_parsedIniFiles);
            _parsedIniFiles.Clear();
            bool result = false;
            foreach (var sv in inifiles) result = ParseCommandIni(sv) || result;
            return result;
        }

        /// <summary>
        /// Only entries in the [main] section, in any letter case, become commands. Every line
        /// returns true.
        /// </summary>
        private static bool ParseIniLine(string section, string arg, string par, object tag)
        {
            if (section.ToLower() == "main") ParseCommand(arg, par);
            return true;
        }

        /// <summary>
        /// Option names match the switch in any letter case, and unknown names are ignored. The
        /// "script." and "proxy." prefix checks further down are case-sensitive on arg as given;
        /// command-line names are already lowercased, but ini names are not.
        /// </summary>
        private static void ParseCommand(string arg, string par)
        {
            int value;
            switch (arg.ToLower())
            {
                // True only when no value is given: "/admin" turns admin mode on and "/admin=1"
                // turns it off. "debug" works the same way.
                case "admin": PWSettings.AdminMode = par == ""; break;
                case "autoupdateschedules":
                    // "false" or "no" (any case) sets NoAutoUpdateSchedules to true. Any other
                    // value, including none, sets it to false.
                    Core.Threads.SendScheduleThread.NoAutoUpdateSchedules = (par.ToLower() == "false" || par.ToLower() == "no"); 
                    break;
                case "announceid": PWSettings.AnnounceId = par.ToLower(); break;
                case "db": PWSettings.DatabasePath = par; break;
                case "tosqlite": PWSettings.ToSqLite = true; break;
                case "import": PWSettings.DoImport = true; break;
                // Sets ApplicationPath and StartupPath together.
                case "path": PWSettings.ApplicationPath = StartupPath = par; break;
                case "ini": ParseCommandIni(par); break;
                case "p1patternsini": PWSettings.P1PatternsIni = par; break;
                case "p0patternsini": PWSettings.P0PatternsIni = par; break;
                case "httpdini": PWSettings.HttpdIni = par; break;
                case "debug": PWSettings.DebugMode = par == ""; break;
                case "fullxmldump": PWSettings.FullXmlDump = par; break;

                case "mono": PWSettings.IsMono = true; break;
                // The port and device lists ignore exact duplicate strings.
                case "remoteusb": if (!PWSettings.RemoteUsbIps.Contains(par)) PWSettings.RemoteUsbIps.Add(par); break;
                case "compatibility": PWSettings.SetCompatibilityFlag(par); break;

                case "comport": if (!PWSettings.ComPortNames.Contains(par)) { PWSettings.ComPortNames.Add(par); PWCore.dbgWrite("Added port '{0}'.", par); } break;
                // Smile, P1, PWFP and P0 names are also added to NonComPortNames, but only when
                // they were new to their own list.
                case "smile": if (!PWSettings.SmileNames.Contains(par)) { PWSettings.SmileNames.Add(par); PWSettings.NonComPortNames.Add(par); PWCore.dbgWrite("Added Smile '{0}'.", par); } break;
                case "p1port": if (!PWSettings.P1PortNames.Contains(par)) { PWSettings.P1PortNames.Add(par); PWSettings.NonComPortNames.Add(par); PWCore.dbgWrite("Added P1 '{0}'.", par); } break;
                case "pwfpport": if (!PWSettings.PwfpPortNames.Contains(par)) { PWSettings.PwfpPortNames.Add(par); PWSettings.NonComPortNames.Add(par); PWCore.dbgWrite("Added PWFP '{0}'.", par); } break;
                case "p0port": if (!PWSettings.P62k21cPortNames.Contains(par)) { PWSettings.P62k21cPortNames.Add(par); PWSettings.NonComPortNames.Add(par); PWCore.dbgWrite("Added P0 '{0}'.", par); } break;
                case "modbusconfigfolder": PWSettings.ModBusConfigFolder = par; break;

                case "crashquietly": PWSettings.CrashQuietly = true; break;
                case "nomcupdate": PWSettings.NoMCUpdate = true; break;
                // Sets both update-suppression flags.
                case "nomcncupdate": PWSettings.NoMCUpdate = PWSettings.NoNCUpdate = true; break;
                case "shrink": PWSettings.Shrink = true; break;

                // A value that is not an integer leaves the current setting unchanged. The same
                // holds for the other integer options.
                case "nodetimeout": if (int.TryParse(par, out value)) PWSettings.NodeTimeOut = value; break;
                case "restart": PWSettings.RestartProg = par; break;

                case "customlogo": PWSettings.CustomLogo = par; break;
                case "customtitle": PWSettings.CustomTitle = par; break;
                case "showwin": PWSettings.ShowWindow = true; break;
                case "maxwin": PWSettings.MaximizeWindow = true; break;
                case "minwin": PWSettings.MinimizeWindow = true; break;
                case "lang" : PWSettings.Language = par; break;
                case "workfolder" : PWSettings.WorkFolder = par; break;
                
                case "flushinterval": if (int.TryParse(par, out value)) PWSettings.FlushInterval = value; break;
                // Clamped to 0..255: 300 becomes 255 and -5 becomes 0. wakeupinterval is clamped
                // to 0..2880 in the same way.
                case "timesyncinterval": if (int.TryParse(par, out value)) PWSettings.TimeSyncInterval = Math.Max(0, Math.Min(value, 255)); break;
                case "wakeupinterval": if (int.TryParse(par, out value)) PWSettings.WakeUpInterval = Math.Max(0, Math.Min(value, 2880)); break;
                case "silentbackup": PWSettings.SilentBackup = true; break;
                case "open": PWSettings.TempDatabase = par; break;
                // Does something only if "open" came earlier. With no value, the saved name is the
                // temp name with every PWBackup.SYTERIO_FILE_EXTENTION replaced by ".mdb".
                case "savedb":
                    if (PWSettings.TempDatabase != null) 
                        PWSettings.SavedDatabase = (par.Length>0) ? par : PWSettings.TempDatabase.Replace(PWBackup.SYTERIO_FILE_EXTENTION, ".mdb");
                    break;

                case "nodiscover": PWSettings.NoDiscover = true; break;
                case "nogateways": PWSettings.NoGateways = true; break;

                // Only "on" (any case) enables polling; any other value disables it.
                case "polling": PWSettings.PollingEnabled = (par.ToLower() == "on"); break;
                case "pollingurl": PWSettings.PollingUrl = par; break;
                case "startupdelay": if (int.TryParse(par, out value)) PWSettings.StartupDelay = value; break;
                case "backlogcount": if (int.TryParse(par, out value)) PWSettings.BackLogCount = value; break;

                case "diagdump": PWSettings.DiagDump = par; break;

                // Each "trace" option adds one flag, and unknown values are ignored. "towindow"
                // assigns All and discards flags set earlier, while the named areas OR themselves
                // into the existing flags. "commands" is handled like "modules", and "httpd" also
                // turns on HTTP server tracing.
                case "trace":
                    switch (par.ToLower()) {
                        case "errors": PWSettings.TraceErrors = true; break;
                        case "commands": 
                        case "modules": PWSettings.TraceModules = true; break;
                        case "ports": PWSettings.TracePorts = true; break;
                        case "seds": PWSettings.TraceSEDs = true; break;
                        case "sql": PWSettings.TraceSql = true; break;
                        case "towindow": PWSettings.TraceToWindowFlags = PWSettings.TraceFlags.All; break;
                        case "valnelix": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Valnelix; break;
                        case "legrand": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Legrand; break;
                        case "zigbee": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Zigbee; break;
                        case "enocean": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Enocean; break;
                        case "broadcasts": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.NetBroadcast; break;
                        case "scan": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.NetScan; break;
                        case "sense": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Sense; break;
                        case "sed": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.SED; break;
                        case "smile": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Smile; break;
                        case "stretch": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Stretch; break;
                        case "httpd": PWSettings.TraceToWindowFlags |= PWSettings.TraceFlags.Http; PWSettings.TraceHttpServer = true; break;
                    }
                    break;

                // "uninstall" and "deletedb" are the same switch.
                case "uninstall":
                case "deletedb": PWSettings.Uninstall = true; break;
                case "createapps": PWSettings.CreateAppliances = true; break;
                                
                // Compacts the database at once, using whatever DatabasePath holds at this point,
                // so "/db=..." has to come before "/repair".
                case "repair":
                    Dal.Tools.CompactDB(PWSettings.DatabasePath, PWSettings.GetTempFileName("repair"));
                    break;
                // Deletes the current database right away and copies either the file named in the
                // value or the empty template from Root in its place.
                case "newdb":
                    PWFile.Delete(PWSettings.DatabasePath);
                    if (par.Length > 0)
                        PWFile.Copy(par, PWSettings.DatabasePath);
                    else
                        PWFile.Copy(PWApplication.Paths.Root + PWSettings.EmptyDatabaseSubpath, PWSettings.DatabasePath);
                    break;
                case "clearlicense": PWSettings.ClearLicense = true; break;
                case "validateonly": PWSettings.ValidateOnly = true; break;
                case "webconfig": PWSettings.WebConfig = true; break;
                case "watchdogtimeout": if (int.TryParse(par, out value)) PWSettings.WatchdogTimeout = value; break;
                case "protocolfile": GlobalSettings.ProtocolFileLocation = par; break;
                case "noliveupdates": PWSettings.NoLiveUpdates = true; break;
                case "forceupdate": PWSettings.ForceSoftwareUpdate = true; break;
                case "sensemintemp":
                    // GlobalSettings is updated even when the value does not parse; it then gets
                    // the previous PWSettings value.
                    if (int.TryParse(par, out value)) PWSettings.SenseMinimalTemperatureBoudary = value;
                    GlobalSettings.SenseMinimalTemperatureBoundary = PWSettings.SenseMinimalTemperatureBoudary;
                    break;
                // Integers above 0 turn module failure logging on, and 0 or below turn it off.
                case "modfailurelog" : if (int.TryParse(par, out value)) PWSettings.ModuleFailureLogging = (value > 0); break;
                case "readonly": PWSettings.ReadOnly = true; break;
                case "extraview": PWSettings.ExtraScreenTitle = par; break;
                // Lowercased and split on commas without trimming, so "a, b" gives "a" and " b".
                case "enabledscreens": PWSettings.EnabledScreens = par.ToLower().Split(new char[] { ',' }); break;
            }
            // Handled in addition to the switch, which never matches these names. "script.foo=1"
            // stores ScriptSettings["foo"] = "1"; a later entry overwrites it.
            if (arg.StartsWith("script."))
            {
                arg = arg.Substring(7);
                _scriptSettings[arg] = par;
            }
            // Any "proxy." option, even one with an unknown suffix, sets OverruleProxySettings.
            if (arg.StartsWith("proxy."))
            {
                arg = arg.Substring(6);
                PWSettings.OverruleProxySettings = true;
                switch (arg.ToLower())
                {
                    // "manual" is true only for an integer greater than 0; "port" is left
                    // unchanged when the value is not an integer.
                    case "manual": PWSettings.ProxySettings["manual"] = int.TryParse(par, out value) && value > 0; break;
                    case "address": PWSettings.ProxySettings["address"] = par; break;
                    case "port": if (int.TryParse(par, out value)) PWSettings.ProxySettings["port"] = value; break;
                    case "user": PWSettings.ProxySettings["user"] = par; break;
                    case "password": PWSettings.ProxySettings["password"] = par; break;
                }
            }
        }
        #endregion

        #region WatchDog methods

        /// <summary>
        /// Returns false when the timeout is 0 or below. Returns true, without starting anything,
        /// when a watchdog is already registered for this database. Otherwise it passes its own id,
        /// the timeout, the database folder as the log path, and the main and web server ids as the
        /// programs to watch. Because db is null, no options are forwarded.
        /// </summary>
        public static bool StartWatchDog()
        {
            if (PWSettings.WatchdogTimeout <= 0) return false;
            if (PWProcess.GetRegistration(WatchDogId) != null) return true;
            string cmd = String.Format("/id={0} /timeout={1} /logpath=\"{2}\" /appid={3} /appid={4}",
                WatchDogId, PWSettings.WatchdogTimeout, PWSettings.DatabaseFolder, SourceId, WebserverId);
            return StartProgram(new FileInfo(PWSettings.ApplicationPath + PWSettings.WatchDogExe), null, null, cmd) != null;
        }

        public static void StopWatchDog()
        {
            PWProcess.StopApplication(WatchDogId);
        }

        #endregion

        #region Application methods

        public static Process StartProgram(FileInfo exe)
        {
            return StartProgram(exe, null, null, null);
        }

        public static Process StartProgram(FileInfo exe, string db)
        {
            return StartProgram(exe, db, null, null);
        }

        /// <summary>
        /// Writes "restart" into the shared CommandLineOptions, so every later StartProgram call
        /// that has a database also forwards it. Options are forwarded only when db is non-null.
        /// </summary>
        public static Process StartProgramAndRestart(FileInfo exe, string db, FileInfo originator)
        {
            CommandLineOptions["restart"] = originator.FullName;
            return StartProgram(exe, db);
        }

        public static Process StartProgram(FileInfo exe, string db, string path)
        {
            return StartProgram(exe, db, path, null);
        }

        /// <summary>
        /// The "runas" verb with shell execute asks for elevation. No options are forwarded, and
        /// unlike StartProgram there is no try/catch, so exceptions reach the caller.
        /// </summary>
        public static Process StartAdminProgram(FileInfo exe, string pars)
        {
            var proc = new PWProcess(exe.FullName, pars, null);
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.UseShellExecute = true;
            proc.StartInThread();
            ProcessError = proc.Error;
            return proc.ProcessInfo;
        }

        /// <summary>
        /// Shell execute lets path be a document or other file opened by its associated program.
        /// </summary>
        public static Process StartShellProgram(string path, string pars)
        {
            var proc = new PWProcess(path, pars, null);
            proc.StartInfo.UseShellExecute = true;
            proc.StartInThread();
            ProcessError = proc.Error;
            return proc.ProcessInfo;
        }

        /// <summary>
        /// Error text of the most recent start; each start through PWProcess overwrites it.
        /// </summary>
        public static string ProcessError = null;
        /// <summary>
        /// Reading returns the stored exception and clears it, so a second read gives null until
        /// another start fails.
        /// </summary>
        public static Exception LastProcessError { get { Exception _ex = _lastProcessError; _lastProcessError = null; return _ex; } }
        private static Exception _lastProcessError;

        /// <summary>
        /// Works on a copy of CommandLineOptions, so db, debug and path never change the shared
        /// dictionary. Options are forwarded only when db is given: options {lang:"nl"}, db "d.mdb"
        /// and pars "/x" give ` /lang="nl" /db="d.mdb" /x` (option order follows the dictionary).
        /// Without db, only pars is passed.
        /// </summary>
        public static Process StartProgram(FileInfo exe, string db, string path, string pars)
        {
            _lastProcessError = null;
            Dictionary<string, string> par = new Dictionary<string, string>(CommandLineOptions);
            if (pars == null) pars = "";
            if (db != null)
            {
                par["db"] = db;
                if (PWSettings.DebugMode) par["debug"] = "";
                if (path != null) par["path"] = path;
                pars = BuildCommandLine(par) + " " + pars;
            }
            try
            {
                var proc = new PWProcess(exe.FullName, pars, null);
                proc.StartInThread();
                ProcessError = proc.Error;
                return proc.ProcessInfo;
            }
            catch (Exception ex)
            {
                // A failure returns null, and the exception is kept for LastProcessError.
                _lastProcessError = ex;
            }
            return null;
        }

        private static RegistryKey _applicationkey = null;
        public static RegistryKey ApplicationKey { get { return _applicationkey; } }

        public static bool SetHeartBeat()
        {
            return PWProcess.SetHeartBeat(ApplicationId);
        }

        public static bool SetRegisterValue(string name, object value)
        {
            return PWProcess.SetRegisterValue(ApplicationId, name, value);
        }

        public static object GetRegisterValue(string name, object deflt)
        {
            return PWProcess.GetRegisterValue(ApplicationId, name, deflt);
        }

        /// <summary>
        /// Each read also refreshes the heartbeat. A non-zero "Stop" value turns off lazy writes
        /// before true is returned. IsStopRequested below asks PWProcess directly and does neither
        /// of these.
        /// </summary>
        public static bool StopRequested
        {
            get
            {
                SetHeartBeat();
                if ((int)GetRegisterValue("Stop", 0) == 0) return false;
                PWClassObject.DisableLazyWrite = true;
                return true;
            }
        }

        /// <summary>
        /// Built from the running module name and the database path, so instances on different
        /// databases get different ids. The id changes if DatabasePath changes after registration.
        /// </summary>
        public static string ApplicationId
        {
            get
            {
                return PWProcess.CreateApplicationId(ModuleName, PWSettings.DatabasePath);
            }
        }

        /// <summary>
        /// The program's own file name, from the entry assembly: under Mono Process.MainModule is
        /// the mono binary.
        /// </summary>
        private static string ModuleName
        {
            get
            {
                // GetEntryAssembly can be null when managed code is hosted from unmanaged code, so
                // the main module path is the fallback.
                var entry = System.Reflection.Assembly.GetEntryAssembly();
                return Path.GetFileName(entry != null ? entry.Location : Process.GetCurrentProcess().MainModule.FileName);
            }
        }

        /// <summary>
        /// SourceId, WebserverId, UpdateWizId, ConfigWizId and WatchDogId are all keyed to the
        /// current database, so this process can find or stop the sibling programs working on the
        /// same data.
        /// </summary>
        public static string SourceId
        {
            get
            {
                return PWProcess.CreateApplicationId(PWSettings.MainExe, PWSettings.DatabasePath);
            }
        }


        public static string WebserverId
        {
            get
            {
                return PWProcess.CreateApplicationId(PWSettings.ServerExe, PWSettings.DatabasePath);
            }
        }

        public static string UpdateWizId
        {
            get
            {
                return PWProcess.CreateApplicationId(PWSettings.UpdateExe, PWSettings.DatabasePath);
            }
        }

        public static string ConfigWizId
        {
            get
            {
                return PWProcess.CreateApplicationId(PWSettings.ConfigExe, PWSettings.DatabasePath);
            }
        }

        public static string WatchDogId
        {
            get
            {
                return PWProcess.CreateApplicationId(PWSettings.WatchDogExe, PWSettings.DatabasePath);
            }
        }

        /// <summary>
        /// Besides an existing registration, this requires that the registered "Name" value matches
        /// this module name, ignoring case; otherwise it returns null.
        /// </summary>
        public static Process GetRegistration()
        {
            Process process = PWApplication.GetRegistration(PWApplication.ApplicationId);
            if (process == null) return null;
            if (!ModuleName.Equals(GetRegisterValue("Name", "") as string, StringComparison.OrdinalIgnoreCase)) return null;
            return process;
        }

        public static Process GetRegistration(string id)
        {
            return PWProcess.GetRegistration(id);
        }
             
        // returns true if not yet running and regsiter (should continue startup)
        // else just set focus to existing window and shutdown (if can be focused...)
        public static bool RegisterOrShow()
        {
            Process process = GetRegistration();
            if (process != null) {
                PWWin32.BringWindowToFront(process.MainWindowHandle);
                return false;
            }
            Register();
            return true;
        }

        /// <summary>
        /// A first attempt that fails with UnauthorizedAccessException runs PWUtil.exe /setregistry
        /// elevated and waits up to 10 s for it. Any failure of the first attempt leads to one
        /// retry, and a failure of the retry returns false. A first attempt that returns false is
        /// not retried.
        /// </summary>
        public static bool Register()
        {
            try
            {
                return PWProcess.Register(ApplicationId, _cmdline, StartupPath, PWSettings.DatabasePath);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                {
                    ProcessStartInfo psi = new ProcessStartInfo(StartupPath + "\\PWUtil.exe", "/setregistry");
                    psi.UseShellExecute = true;
                    psi.Verb = "runas";
                    try { Process proc = Process.Start(psi); proc.WaitForExit(10000); } catch (Exception) { /* ignored */ }
                }
            }
            try
            {
                return PWProcess.Register(ApplicationId, _cmdline, StartupPath, PWSettings.DatabasePath);
            }
            catch (Exception)
            {
                // ignore
            }
            return false;
        }

        public static bool Unregister()
        {
            return PWProcess.Unregister(ApplicationId);
        }

        public static bool IsStopRequested
        {
            get { return PWProcess.StopRequested(ApplicationId); }
        }

        public static ProcessStartInfo StarterInfo { get; set; }

        /// <summary>
        /// True when either a starter or a "restart" program is known; CancelParentApp clears both.
        /// </summary>
        public static bool HasParentApp { get { return StarterInfo != null || PWSettings.RestartProg != null; } }
        public static void CancelParentApp() { StarterInfo = null; PWSettings.RestartProg = null; }
        #endregion

        #region Web server methods
        /// <summary>
        /// Reading this getter also copies the server's LastStatus into WebServerStatus, which
        /// writes the registry value and the settings entry. It is false when no server was ever
        /// created.
        /// </summary>
        public static bool WebServerIsRunning
        {
            get
            {
                if (_webserver == null) return false;
                WebServerStatus = _webserver.LastStatus;
                return _webserver.IsRunning;
            }
        }

        public static string WebServerUrl { 
            get { return WebServerIsRunning ? PWSettings.WebServerUrl : ""; } 
        }

        public static string WebServerAutoScriptResult { get; set; }

        private static Server.PWWebServer _webserver;
        public static Exception WebserverException { get { return _webserver == null ? null : _webserver.LastException; } }

        /// <summary>
        /// When the server is running, the getter first replaces the status with "{Running}", then
        /// translates it. The braced values are translation keys, such as "{Stopped}". The setter
        /// stores the value both in the registry and in WebServerSettings["Status"].
        /// </summary>
        public static string WebServerStatus
        {
            get { if (WebServerIsRunning) WebServerStatus="{Running}"; return PWTranslate.T(PWSettings.WebServerSettings["Status"].ToString()); }
            set { SetRegisterValue("WebserverStatus", value); PWSettings.WebServerSettings["Status"]=value; }
        }

        /// <summary>
        /// An empty setting gives ApplicationPath + "www\". Otherwise a trailing backslash is added
        /// when missing, so "D:\web" becomes "D:\web\".
        /// </summary>
        public static string WebServerRootFolder
        {
            get
            {
                var root = PWSetting.GetByName("WebserverRoot").String;
                if (root.Length <= 0) return PWSettings.ApplicationPath + "www\\";
                if (!root.EndsWith("\\")) return root + "\\";
                return root;
            }
        }

        /// <summary>
        /// For example, "D:\web\" gives "D:\web\sys\events\".
        /// </summary>
        public static string EventScriptsRootFolder
        {
            get { return WebServerRootFolder + "sys\\events\\"; }
        }

        public delegate void StringMessageCallBack(string nmsg);

        /// <summary>
        /// Returns false when the application is not registered. Otherwise cb receives the
        /// translated closing message before the stop is requested, so cb must not be null in that
        /// case.
        /// </summary>
        public static bool StopApplication(string appid, string apptitle, StringMessageCallBack cb)
        {
            if (PWApplication.GetRegistration(appid) == null) return false;
            cb(PWTranslate.F("{Closing {0}...}", PWTranslate.T("{" + apptitle + "}")));
            PWProcess.StopApplication(appid);
            return true;
        }

        public static void StopApplicationsWithDatabase(string database)
        {
            PWProcess.StopApplicationsWithDatabase(database);
        }

        public static bool UseNegativeScale
        {
            get { return PWSettings.UseNegativeScale; }
            set { PWSettings.UseNegativeScale = value; }
        }

        public static bool UseFahrenheit
        {
            get { return PWSettings.UseFahrenheit; }
            set { PWSettings.UseFahrenheit = value; }
        }

        /// <summary>
        /// The field and the property expose the same dictionary, filled from "script." options.
        /// </summary>
        public static Dictionary<string, string> _scriptSettings = new Dictionary<string, string>();
        public static Dictionary<string, string> ScriptSettings { get { return _scriptSettings; } }

        public static void StopWebServer()
        {
            if (_webserver != null) _webserver.Quit();
            // The status becomes "{Stopped}" even when no server exists.
            WebServerStatus = "{Stopped}";
        }
        #endregion

        public static int TotalInstalledModules
        {
            get
            {
                return PWModule.List.Count;
            }
        }

        public static bool TotalInstalledModulesBelowLimit
        {
            get
            {
                // At most 25 modules: 25 gives true and 26 gives false.
                return PWModule.List.Count <= 25;
            }
        }

        #region Licensing
        public static bool F_Webserver
        {
            get
            {
                return PWSettings.F_Webserver;
            }
        }

        public static bool F_ImportLogData
        {
            get
            {
                return PWSettings.F_ImportLogData;
            }
        }

        public static bool F_1IntervalZigbee
        {
            get
            {
                return PWSettings.F_1IntervalZigbee;
            }
        }

        public static bool F_5IntervalZigbee
        {
            get
            {
                return PWSettings.F_5IntervalZigbee;
            }
        }

        /// <summary>
        /// The 5-minute licence also grants the 15-minute interval. F_15IntervalSubmeters below
        /// follows the same rule.
        /// </summary>
        public static bool F_15IntervalZigbee
        {
            get
            {
                return PWSettings.F_15IntervalZigbee || PWSettings.F_5IntervalZigbee;
            }
        }

        public static bool F_Bidirectional
        {
            get
            {
                return false;
            }
        }

        public static int F_MaxAllowedModules
        {
            get
            {
                return PWSettings.F_MaxAllowedModules;
            }
        }

        public static int F_MaxAllowedModulesPerNetwork
        {
            get
            {
                // Capped at 64 per network: a licence for 100 gives 64, and one for 30 gives 30.
                return Math.Min(PWSettings.F_MaxAllowedModules, 64);
            }
        }

        public static bool F_MoreThan25Modules
        {
            get
            {
                return PWSettings.F_MoreThan25Modules;
            }
        }

        public static bool F_MoreThan250Modules
        {
            get
            {
                return PWSettings.F_MoreThan250Modules;
            }
        }

        public static bool F_MultipleNetworks
        {
            get
            {
                return true;
            }
        }

        public static bool F_Export
        {
            get
            {
                return PWSettings.F_Export;
            }
        }

        public static bool F_Submetering
        {
            get
            {
                return PWSettings.F_Submetering;
            }
        }

        public static bool F_ExtendedScripting
        {
            get
            {
                return PWSettings.F_ExtendedScripting;
            }
        }

        public static bool F_AlertAndNotification
        {
            get
            {
                return PWSettings.F_AlertAndNotification;
            }
        }

        public static bool F_EventScripting
        {
            get
            {
                // Also true when the named cache file exists under the web server root, whatever
                // the licence says.
                return PWSettings.F_EventScripting || File.Exists(WebServerRootFolder + "coolding\\cache\\coolding_info.xml");
            }
        }

        public static bool F_15IntervalSubmeters
        {
            get
            {
                return PWSettings.F_5IntervalSubmeters || PWSettings.F_15IntervalSubmeters;
            }
        }

        public static bool F_5IntervalSubmeters
        {
            get
            {
                return PWSettings.F_5IntervalSubmeters;
            }
        }
        #endregion

        public class Paths
        {
            /// <summary>
            /// Cache for CommonDataPath; it is filled only by a successful probe.
            /// </summary>
            public static DirectoryInfo _commonAppDataPath = null;

            /// <summary>
            /// Tries local application data, roaming application data and then the desktop. For
            /// each, it creates the brand subfolder and writes and deletes a probe file. The first
            /// folder that passes is cached and returned as the parent folder, not the brand
            /// subfolder. If none passes, TempPath is returned and nothing is cached, so the probe
            /// runs again on the next read.
            /// </summary>
            public static DirectoryInfo CommonDataPath
            {
                get
                {
                    if (_commonAppDataPath != null) return _commonAppDataPath;
                    var paths = new[] {
                        Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolder.ApplicationData,
                        Environment.SpecialFolder.DesktopDirectory,
                    };
                    foreach (var spath in paths)
                    {
                        string path = Environment.GetFolderPath(spath);
                        try
                        {
                            var full = String.Format("{0}\\{1}", path, PWSettings.ApplicationBrandName);
                            PWFile.CreatePath(full);
                            System.IO.File.WriteAllText(full + "\\chk.tst", "**");
                            System.IO.File.Delete(full + "\\chk.tst");
                            return _commonAppDataPath = new DirectoryInfo(path); ;
                        }
                        catch (Exception) 
                        { // ignored
                        }
                    }
                    return TempPath;
                }
            }

            public static DirectoryInfo TempPath
            {
                get
                {
                    // System temp folder plus product name plus ApplicationId, created on every
                    // read. It therefore depends on the current DatabasePath.
                    string path = PWFile.CreatePath(System.IO.Path.GetTempPath() + PWSettings.ApplicationProductName + "\\" + PWApplication.ApplicationId);
                    return new DirectoryInfo(path);
                }
            }

            public static string TempPathName
            {
                get
                {
                    // Each read creates a new empty temp file and returns its name.
                    return System.IO.Path.GetTempFileName();
                }
            }

            public static DirectoryInfo DownloadPath
            {
                get
                {
                    // The Download folder inside TempPath, created on each read.
                    string path = PWFile.CreatePath(TempPath + "Download");
                    return new DirectoryInfo(path);
                }
            }

            public static DirectoryInfo Root
            {
                get
                {
                    // Throws if StartupPath has not been set, because DirectoryInfo rejects null.
                    return new DirectoryInfo(StartupPath);
                }
            }

            public static DirectoryInfo ApplicationDocumentPath
            {
                get
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    return new DirectoryInfo(path);
                }
            }

            public static DirectoryInfo ApplicationDataOldBasePath
            {
                get
                {
                    string path = CommonDataPath.FullName;
                    path = new DirectoryInfo(path + "\\..\\..\\..").FullName;
                    return new DirectoryInfo(path);
                }
            }

            public static DirectoryInfo ApplicationDataXPPath
            {
                get
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Valnelix\\Source";
                    return new DirectoryInfo(path);
                }
            }

            public static DirectoryInfo ApplicationDataPath
            {
                get
                {
                    // Joins CommonDataPath, which is the parent folder, with DataSubfolder.
                    return new DirectoryInfo(String.Format("{0}\\{1}", CommonDataPath, PWSettings.DataSubfolder));
                }
            }

            public static DirectoryInfo ApplicationDBPath
            {
                get
                {
                    return ApplicationDBFile.Directory;
                }
            }

            public static FileInfo ApplicationStringsFile
            {
                get
                {
                    // strings.dat sits in the same folder as the database file.
                    return new FileInfo(ApplicationDBPath.FullName + "\\strings.dat");
                }
            }

            /// <summary>
            /// Deletes the given file, swaps its extension for ".db3" or ".mdb" depending on
            /// UseSqLite, and copies the empty template there. "C:\a\new.tmp" with SQLite becomes
            /// "C:\a\new.db3". The name must contain a '.', or Substring throws. Returns null when
            /// no file exists after the copy.
            /// </summary>
            public static string CreateNewDb(string newfile)
            {
                PWFile.Delete(newfile);
                newfile = newfile.Substring(0, newfile.LastIndexOf('.')) + (PWSettings.UseSqLite ? ".db3" : ".mdb");
                PWFile.Copy(Root + PWSettings.EmptyDatabaseSubpath, newfile);
                return System.IO.File.Exists(newfile) ? newfile : null;
                
            }

            private static FileInfo _applicationDBFile;
            /// <summary>
            /// Resolved once and then cached. If the configured file is missing, a ".db3" file of
            /// the same name is used when it exists. Otherwise the DB folder is created and the
            /// empty template is copied to the configured path. The setter replaces the cached
            /// value.
            /// </summary>
            public static FileInfo ApplicationDBFile
            {
                get
                {
                    if (_applicationDBFile == null)
                    {
                        String path = ApplicationDataPath + PWSettings.DatabaseSubpath;
                        if (!File.Exists(path))
                        {
                            var db3path = path;
                            db3path = db3path.Substring(0, db3path.LastIndexOf('.')) + ".db3";
                            if (File.Exists(db3path))
                            {
                                _applicationDBFile = new FileInfo(db3path);
                                return _applicationDBFile;
                            }
                            else
                            {
                                PWFile.CreatePath(ApplicationDataPath + "\\DB");
                                if (!File.Exists(path))
                                    PWFile.Copy(Root + PWSettings.EmptyDatabaseSubpath, path);
                            }
                        }
                        _applicationDBFile = new FileInfo(path);
                    }
                    return _applicationDBFile;
                }
                set
                {
                    _applicationDBFile = value;
                }
            }

            public static void DeleteAllData()
            {
                // Deletes everything under the data folder, including the database and the Backups
                // folder.
                PWFile.DeleteAll(ApplicationDataPath);
            }

            public static DirectoryInfo ApplicationBackupPath
            {
                get
                {
                    // Created on each read.
                    string path = PWFile.CreatePath(ApplicationDataPath + "\\Backups");
                    return new DirectoryInfo(path);
                }
            }

            /// <summary>
            /// These helpers fall back to StartupPath when path is null.
            /// </summary>
            public static FileInfo ConfigurationWizardExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.ConfigExe);
            }

            public static FileInfo UpdateWizardExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.UpdateExe);
            }

            public static FileInfo BackupWizardExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.BackupExe);
            }

            public static FileInfo MeterWizardExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                // An exception from the FileInfo constructor, such as one caused by an invalid
                // path, makes this return null instead of throwing.
                try
                {
                    return new FileInfo(path + "\\" + PWSettings.MeterWizardExe);
                }
                catch
                {
                }
                return null;
            }

            public static FileInfo MainApplicationExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.MainExe);
            }

            public static FileInfo UtilExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.UtilExe);
            }

            public static FileInfo ServerExe(string path)
            {
                if (path == null) path = PWApplication.StartupPath;
                return new FileInfo(path + "\\" + PWSettings.ServerExe);
            }
        }

        #region WebServer general functions

        /// <summary>
        /// Fills WebServerSettings in three passes: stored PWSetting values first, then the given
        /// hashtable when it is non-null, then the fallbacks shown (port 8080, root "www",
        /// admin/admin, no HTTPS, interval 5). The auto script is stored as empty when it is
        /// disabled. Always returns true.
        /// </summary>
        public static bool InitWebServerSettings(Hashtable settings)
        {
            // set the defaults first...
            PWSettings.WebServerSettings["server.port"] = PWSetting.GetByName("WebserverPort").Int;
            PWSettings.WebServerSettings["server.root"] = WebServerRootFolder;
            PWSettings.WebServerSettings["server.user"] = PWSetting.GetByName("WebserverUsername").String;
            PWSettings.WebServerSettings["server.password"] = PWSetting.GetByName("WebserverPassword").String;
            PWSettings.WebServerSettings["server.usehttps"] = PWSetting.GetByName("WebserverUseHttps").Bool;
            PWSettings.WebServerSettings["server.autoscript"] = PWSetting.GetByName("WebserverAutoScriptEnabled").Bool ? PWSetting.GetByName("WebserverAutoScript").String : "";
            PWSettings.WebServerSettings["server.autoscriptinterval"] = PWSetting.GetByName("WebserverAutoScriptInterval").Int;
            PWSettings.WebServerSettings["server.accesslog"] = PWSetting.GetByName("WebserverAccessLog").String;
            if (settings == null) PWSetting.GetByName("WebserverEnabled"); else PWSettings.SetWebserverSettings(settings);
            // fill settings with any missing info
            PWSettings.WebServerSettings["server.port"] = PWSettings.WebServerSetting("server.port", 8080);
            PWSettings.WebServerSettings["server.root"] = PWSettings.WebServerSetting("server.root", "www");
            PWSettings.WebServerSettings["server.user"] = PWSettings.WebServerSetting("server.user", "admin");
            PWSettings.WebServerSettings["server.password"] = PWSettings.WebServerSetting("server.password", "admin");
            PWSettings.WebServerSettings["server.usehttps"] = PWSettings.WebServerSetting("server.usehttps", false);
            PWSettings.WebServerSettings["server.autoscript"] = PWSettings.WebServerSetting("server.autoscript", "");
            PWSettings.WebServerSettings["server.autoscriptinterval"] = PWSettings.WebServerSetting("server.autoscriptinterval", 5);
            PWSettings.WebServerSettings["server.accesslog"] = PWSettings.WebServerSetting("server.accesslog", "");
            return true;
        }

        public static bool StartWebServer(Hashtable settings)
        {
            InitWebServerSettings(settings);
            // Needs either /webconfig or the web server licence.
            if (!PWSettings.WebConfig && !F_Webserver) return false;
            // Without explicit settings, the stored "WebserverEnabled" flag decides; when it is
            // off, the server is stopped and false is returned.
            if (settings == null)
            {
                var enabl = PWSetting.GetByName("WebserverEnabled");
                if (!enabl.Bool)
                {
                    PWApplication.StopWebServer();
                    return false;
                }
            }
            else PWSettings.SetWebserverSettings(settings);
            try
            {
                // Any running server is quit before a new one is created, so calling this again
                // restarts the server.
                if (_webserver != null) _webserver.Quit();
                _webserver = new Server.PWWebServer(PWSettings.WebServerSettings);
                // Waits up to 10 × 100 ms, about one second, for the server to report that it is
                // running.
                for (int i = 0; i < 10 && !WebServerIsRunning; i++) Thread.Sleep(100);
                SetRegisterValue("WebserverPort", PWSettings.WebServerSettings["server.port"]);
                return WebServerIsRunning;
            }
            catch (Exception ex)
            {
                // A failure to start drops the server and puts the exception message in the
                // status.
                _webserver = null;
                WebServerStatus = ex.Message;
                return false;
            }
        }

        #endregion

        #region X documents
        public static void ShowLicenseAgreement()
        {
            var path = PWSettings.LicenseAgreementPath;
            // Opened through StartProgram without a database, so no options are forwarded.
            if (path != null && path.Exists) StartProgram(path);
        }

        public static FileInfo GetManual()
        {
            // Passes both the translated manual name and the T_en result to GetManualPath.
            return PWSettings.GetManualPath(PWTranslate.T("{manual.pdf}"), PWTranslate.T_en("", "{manual.pdf}"));
        }

        public static void ShowManual()
        {
            FileInfo fi = GetManual();
            if (fi.Exists) StartProgram(fi);
        }

        public static void ShowUpdateManual()
        {
            FileInfo fi = PWSettings.UpdateManualPath;
            if (fi != null && fi.Exists) StartProgram(fi);
        }
        #endregion

        public static bool AllowBackgroundFirmwareUpdate { get; set; }
    }
}
