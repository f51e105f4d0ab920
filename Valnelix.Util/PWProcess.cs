/*
 * Starts external programs and keeps a per-application record under HKLM that separate processes
 * use to find, heartbeat and stop one another. Register writes the current process's id, program
 * file, arguments, paths, database and UTC timestamps under an id key, such as one made by
 * CreateApplicationId. SetHeartBeat refreshes the timestamp, and StopRequested lets the registered
 * process see a Stop flag that StopApplication sets. StopApplication then polls GetRegistration
 * for up to 30 seconds and kills the process if it is still there. GetRegistration returns the
 * Process only while it has not exited and responds; otherwise it deletes the key.
 * CleanupDeadRegistrations and StopApplicationsWithDatabase sweep all keys and treat heartbeats
 * older than the current boot as dead. Instances wrap a ProcessStartInfo and start it either
 * directly or on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;
using System.IO;
using System.Reflection;

namespace Valnelix.Util
{
    /// <summary>
    /// Encapsulation for the Process object
    /// </summary>
    public class PWProcess
    {
        /// <summary>
        /// PWProcess met name, file directory en start argumenten
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="args"></param>
        /// <param name="dir"></param>
        public PWProcess(ProcessStartInfo psi)
        {
            // The given start info is used exactly as supplied, with no shell setting chosen.
            StartInfo = psi;
        }

        public PWProcess(string filename, string args, string dir)
        {
            StartInfo = new ProcessStartInfo(filename);
            StartInfo.Arguments = args;
            StartInfo.WorkingDirectory = dir;
            // Lower-casing only affects the local copy used for the extension test. A ".exe" or
            // ".bat" file is run directly. Any other file, such as a document, is opened through
            // the shell, so its associated program handles it.
            filename = filename.ToLower();
            if (filename.EndsWith(".exe") || filename.EndsWith(".bat"))
            {
                StartInfo.UseShellExecute = false;
            }
            else StartInfo.UseShellExecute = true;
        }

        public static bool IsTerminating
        {
            get;
            set;
        }
    
        public static void dbgWrite(string path, string message, params object[] list)
        {
            // The path is a format string whose {0} receives the current date from
            // PWFormat.ISODateString. "log_{0}.txt" therefore gives one file per day. Each line
            // starts with a timestamp and is also sent to Trace.
            path = String.Format(path, PWFormat.ISODateString(DateTime.Now));
            message = String.Format(message, list);
            File.AppendAllText(path, String.Format("{0}: {1}\r\n",PWFormat.ISODateTimeString(DateTime.Now), message));                             
            System.Diagnostics.Trace.WriteLine(message, "#" + DateTime.Now.ToLongTimeString() + ": PWProcess");
        }

        /// <summary>
        /// Mono's Process.Responding is always false, so there a live process counts as responding.
        /// </summary>
        static readonly bool _isMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The program's own file: the entry assembly, since under Mono Process.MainModule is the
        /// mono binary.
        /// </summary>
        static string ProgramFileName
        {
            get
            {
                // GetEntryAssembly returns null when the process was started from unmanaged code.
                // In that case the main module's file is used instead.
                Assembly a = Assembly.GetEntryAssembly();
                return a != null ? a.Location : Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        internal static DateTime GetSystemBootTime()
        {
            // Where WMI fails (Mono has none), the boot time comes from the milliseconds since
            // boot (Environment.TickCount, which wraps after 24.9 days).
            DateTime dt = DateTime.Now.AddMilliseconds(-(Environment.TickCount & int.MaxValue));
            try
            {
                SelectQuery query = new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                // Only the first result is used. ManagementDateTimeConverter turns the WMI date
                // string into a local DateTime. Any exception keeps the estimate computed above.
                foreach (ManagementObject mo in searcher.Get())
                {
                    dt = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
                    break;
                }
            }
            catch (Exception ) { }
            return dt;
        }

        public static string CreateApplicationId(string modulename, string databasepath)
        {
            // Both parts are lower-cased before hashing, so ids ignore case. A null database path
            // counts as empty.
            return PWBin.MD5(modulename.ToLower() + (databasepath == null ? "" : databasepath.ToLower()));
        }

        internal static string REGSUBPATH = @"SOFTWARE\Valnelix Source";

        public static string RegistryKeyPath
        {
            // The trailing backslash lets callers append an id directly.
            get { return REGSUBPATH + "\\Processes\\"; }
        }

        public static bool Unregister(string id)
        {
            try
            {
                // DeleteSubKeyTree throws when the key does not exist, so an unknown id returns
                // false.
                Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyPath + id);
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        public static bool Register(string id, string cmdline, string startuppath, string databasepath)
        {
            // Removing the old key and sweeping dead registrations first means the id's values are
            // written fresh.
            Unregister(id);
            CleanupDeadRegistrations();

            try
            {
                Process p = Process.GetCurrentProcess();
                RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath + id, RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.SetValue("Id", p.Id);
                key.SetValue("Name", Path.GetFileName(ProgramFileName));
                key.SetValue("FileName", ProgramFileName);
                key.SetValue("Arguments", cmdline);
                key.SetValue("WorkingDirectory", startuppath);
                key.SetValue("Path", startuppath);
                key.SetValue("DataBase", databasepath);
                // Timestamps are stored as the DateTime.ToBinary form of UTC time in a QWord.
                // Readers restore them with DateTime.FromBinary.
                key.SetValue("HeartBeat", DateTime.UtcNow.ToBinary(), RegistryValueKind.QWord);
                key.SetValue("StartTime", DateTime.UtcNow.ToBinary(), RegistryValueKind.QWord);
                key.Close();
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        public static Process GetRegistration(string id)
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath + "\\" + id);
                if (key != null)
                {
                    // GetProcessById throws when no process has that id. The catch then lets the
                    // key be deleted below.
                    Process fnd = Process.GetProcessById((int)key.GetValue("Id"));
                    if (fnd != null && !fnd.HasExited && (_isMono || fnd.Responding))
                    {
                        key.Close();
                        return fnd;
                    }
                    // A process that exists but has exited or stopped responding is killed and
                    // given one second before its registration is removed.
                    fnd.Kill();
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ) { }
            // Reaching this point means no live process was returned, so the registration is
            // deleted.
            if (key != null)
            {
                key.Close();
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyPath + id);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// The key is closed after each beat: Mono's file-backed registry keeps an open key's values
        /// in memory, so a Stop flag set by another process would be neither seen nor kept.
        /// </summary>
        public static bool SetHeartBeat(string id)
        {
            try
            {
                // CreateSubKey recreates the key if a sweep has removed it, so a beat always
                // leaves a registration behind.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath + id, RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.SetValue("HeartBeat", DateTime.UtcNow.ToBinary(), RegistryValueKind.QWord);
                key.Close();
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool SetRegisterValue(string id, string name, object value)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath + id, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // A null value deletes the named value. The false argument makes an absent value a
                // no-op rather than an error.
                if(value != null)
                    key.SetValue(name, value);
                else key.DeleteValue(name, false);
                key.Close();
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        public static object GetRegisterValue(string id, string name, object deflt)
        {
            try
            {
                // Returns deflt when the name is absent and null on any exception. The key is
                // created if it does not exist.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath + id, RegistryKeyPermissionCheck.ReadWriteSubTree);
                object o = key.GetValue(name, deflt);
                key.Close();
                return o;
            }
            catch (Exception ) { }
            return null;
        }


        public static int GetHeartBeatAge(string id)
        {
            try
            {
                // A missing heartbeat defaults to a fixed old date, which gives a very large age.
                DateTime hbeat = DateTime.FromBinary((long)GetRegisterValue(id, "HeartBeat", new DateTime(2000, 1, 1).ToBinary()));
                DateTime now = DateTime.Now;
                return (int)now.ToUniversalTime().Subtract(hbeat).TotalSeconds;
            }
            catch { }
            // Any failure reports 90000 seconds (60 × 60 × 25), which is longer than a day.
            return 60 * 60 * 25;
        }

        public static void StopApplicationsWithDatabase(string database)
        {
            // Database paths are compared lower-cased, so they match regardless of case.
            database = database.ToLower();
            DateTime sysboottime = GetSystemBootTime();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            string[] subkeys = key.GetSubKeyNames();
            int mypid = Process.GetCurrentProcess().Id;
            foreach(string subkey in subkeys)
            {
                // Each key is closed again: Mono's registry keeps an open key's values in memory.
                RegistryKey app = null;
                try
                {
                    app = key.OpenSubKey(subkey);
                    // The value is converted to local time because the boot time is local.
                    DateTime lastbeat = DateTime.FromBinary((long)GetRegisterValue(subkey, "HeartBeat", new DateTime(2000, 1, 1).ToBinary())).ToLocalTime();
                    if (lastbeat > sysboottime)
                    {
                        int pid = (int)app.GetValue("Id");
                        // A continue skips the delete at the end of the loop. The caller's own key
                        // and keys for other databases are therefore kept.
                        if (pid == mypid) continue;
                        string dbpath = app.GetValue("DataBase").ToString().ToLower();
                        if (dbpath != database) continue;

                        // another application with the same data base directory detected and not closed properly (after a system crash for instance): close it now
                        Process proc = Process.GetProcessById(pid);
                        if (!proc.HasExited)
                        {
                            StopApplication(subkey);
                        }
                    }
                }
                catch { }
                finally { if (app != null) app.Close(); }
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyPath + subkey);
                }
                catch { }
            }
            key.Close();
        }

        public static void CleanupDeadRegistrations()
        {
            DateTime sysboottime = GetSystemBootTime();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            string[] subkeys = key.GetSubKeyNames();
            int mypid = Process.GetCurrentProcess().Id;
            foreach (string subkey in subkeys)
            {
                // Each key is closed again: Mono's registry keeps an open key's values in memory.
                RegistryKey app = null;
                try
                {
                    app = key.OpenSubKey(subkey);
                    DateTime lastbeat = DateTime.FromBinary((long)GetRegisterValue(subkey, "HeartBeat", new DateTime(2000, 1, 1).ToBinary())).ToLocalTime();
                    if (lastbeat > sysboottime)
                    {
                        int pid = (int)app.GetValue("Id");
                        Process proc = Process.GetProcessById(pid);
                        // A key is kept only if it has a heartbeat since boot and a process with
                        // that id that has not exited. Every other key, including unreadable ones,
                        // is deleted.
                        if (!proc.HasExited) continue;
                    }
                }
                catch { }
                finally { if (app != null) app.Close(); }
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyPath + subkey);
                }
                catch { }
            }
            key.Close();
        }

        public static ProcessStartInfo GetStartInfo(string id)
        {
            // Returns null unless a live registration exists. Missing values become empty strings.
            if (GetRegistration(id) == null)
                return null;
            ProcessStartInfo si = new ProcessStartInfo();
            si.Arguments = GetRegisterValue(id, "Arguments","").ToString();
            si.WorkingDirectory = GetRegisterValue(id, "WorkingDirectory", "").ToString();
            si.FileName = GetRegisterValue(id, "FileName", "").ToString();
            return si;
        }

        public static void ClearStopApplicationFlag(string appid)
        {
            // Removing the flag keeps a later run under the same id from seeing an old stop
            // request.
            SetRegisterValue(appid, "Stop", null);
        }

        public static bool StopApplication(string appid)
        {
            Process proc = GetRegistration(appid);
            if (proc == null) return false;

            // Returns false only when no live process is registered. Otherwise the method returns
            // true whether the process exited on its own or was killed.
            SetRegisterValue(appid, "Stop", 1);
            try
            {
                DateTime endtime = DateTime.Now.AddSeconds(30);
                do
                {
                    // Checks every 100 ms. GetRegistration returns null once the process has
                    // exited, which ends the wait early.
                    System.Threading.Thread.Sleep(100);
                    proc = GetRegistration(appid);
                }
                while (proc != null && endtime > DateTime.Now);
                if (proc != null)
                {
                    proc.Kill();
                    Thread.Sleep(3000);
                }
            }
            catch { }
            return true;
        }

        public static bool StopRequested(string appid)
        {
            Process proc = GetRegistration(appid);
            if (proc == null) return false;
            // The flag was written as the int 1, so it reads back as an int. An absent flag reads
            // as 0.
            return ((int)GetRegisterValue(appid, "Stop", 0) > 0);
        }

        public static Process StartProgram(ProcessStartInfo si)
        {
            Process proc = new Process();
            proc.StartInfo = si;
            // Process.Start returns false when no new process was started, and then null is
            // returned.
            if (!proc.Start())
                return null;
            return proc;
        }
        /// <summary>
        /// Startparameters van programma
        /// </summary>
        public ProcessStartInfo StartInfo
        {
            get;
            protected set;
        }

        /// <summary>
        /// Procesinformatie (bevat PID, handle, etc.) Null als het nog niet gestart is, zeker niet actief is of niet gevonden is
        /// </summary>
        public Process ProcessInfo
        {
            get;
            protected set;
        }

        /// <summary>
        /// Tekst van de laatste error
        /// </summary>
        public string Error
        {
            get; 
            protected set;
        }

        /// <summary>
        /// Start een proces
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // Error is cleared on each call. A thrown exception leaves its message in Error and
            // returns false.
            try
            {
                Error = "";
                if (StartInfo == null)
                {
                    return false;
                }

                if (StartInfo.UseShellExecute)
                {
                    ProcessInfo = Process.Start(StartInfo);
                }
                else
                {
                    ProcessInfo = Process.Start(StartInfo);

                }
                Thread.Sleep(100);
                // With a "runas" verb, the call blocks until the started process exits.
                if (StartInfo.Verb.Contains("runas"))
                {
                    ProcessInfo.WaitForExit();
                }

                return (ProcessInfo != null);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            finally
            {
                // The event is signalled on every exit path, so StartInThread's wait ends even
                // after a failure. It exists only when StartInThread created it.
                if (_startEvent != null)
                    _startEvent.Set();
            }
        }

        private Thread _thread;
        private AutoResetEvent _startEvent;

        protected void _StartInThreadThread()
        {
            Start();
        }

        public bool StartInThread()
        {
            // The helper is a background thread, so it does not keep the program running.
            _thread = new Thread(new ThreadStart(_StartInThreadThread));
            _thread.IsBackground = true;
            _startEvent = new AutoResetEvent(false);
            _thread.Start();
            // Waits at most 5 seconds. If the start has finished by then, the result is whether it
            // succeeded; otherwise it is whether the helper thread is still running.
            if (_startEvent.WaitOne(5000, false))
                return ProcessInfo != null && Error == "";
            return _thread.IsAlive;
        }
    }
}
