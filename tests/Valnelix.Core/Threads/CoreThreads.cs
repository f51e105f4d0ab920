using System;
using System.IO;
using System.Threading;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Core.Threads
{
    /// <summary>
    /// Opens a temporary copy of the built template DB/empty.db3 as the programs do (command line
    /// switches, then PWCore.Init) and closes it again.
    /// </summary>
    public static class CoreThreads
    {
        public static string Bin
        {
            get
            {
                string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
                foreach (string conf in new[] { "Debug", "Release" })
                    if (File.Exists(Path.Combine(bin, conf, "DB", "empty.db3")))
                        return Path.Combine(bin, conf);
                throw new FileNotFoundException("DB/empty.db3 not built", bin);
            }
        }

        /// <summary>Parses the switches after /db=(a fresh copy of the template) and opens it.</summary>
        public static string Open(string pvDir, bool pvThreads, params string[] pvArgs)
        {
            Directory.CreateDirectory(pvDir);
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
            string db = Path.Combine(pvDir, "threads.db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), db, true);
            string[] args = new string[pvArgs.Length + 1];
            args[0] = "/db=" + db;
            pvArgs.CopyTo(args, 1);
            PWApplication.ParseCommandArguments(args);
            Start(pvThreads);
            return db;
        }

        /// <summary>Opens the database set before (again), as a program start does.</summary>
        public static void Start(bool pvThreads)
        {
            // A new process: the last Exit marked this one as terminating.
            PWProcess.IsTerminating = false;
            PWCore.FastInit();
            PWCore.Init(pvThreads, true);
        }

        public static void Close(string pvDir)
        {
            PWCore.Exit();
            // The appliance log cache outlives the database: leave none behind.
            PWApplianceLog.ClearCache();
            PWSettings.ComPortNames.Clear();
            PWSettings.P1PortNames.Clear();
            PWSettings.P62k21cPortNames.Clear();
            PWSettings.NonComPortNames.Clear();
            PWClassObject.DisableLazyWrite = false;
            try { Directory.Delete(pvDir, true); } catch { }
        }

        /// <summary>Waits until the condition holds, at most pvSeconds.</summary>
        public static bool WaitFor(Func<bool> pvCondition, int pvSeconds)
        {
            DateTime until = DateTime.Now.AddSeconds(pvSeconds);
            while (!pvCondition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
