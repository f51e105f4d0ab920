using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Xunit;
using ZenmeVio;

namespace Valnelix.Tests.ZenmeVio
{
    /// <summary>
    /// The start through Main: the README start line run as a process, and Main run here
    /// for a database that does not exist.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class ZenmeVioStartTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-zenmeviostart-" + Guid.NewGuid().ToString("N"));

        public ZenmeVioStartTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>The processes whose command line holds all the words.</summary>
        private static int[] ProcessesWith(params string[] words)
        {
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(n => n.All(char.IsDigit)).Where(n =>
            {
                try { return words.All(File.ReadAllText("/proc/" + n + "/cmdline").Replace('\0', ' ').Contains); }
                catch { return false; }
            }).Select(int.Parse).ToArray();
        }

        // The README start line on a copy of the template: the splash shows, the database opens,
        // the licence check finds no licence hash, so ValdeTor is started on that database (to
        // start ZenmeVio again when it is done) and ZenmeVio ends.
        [Fact]
        public void WithoutLicenceHashValdeTorStartsAndZenmeVioEnds()
        {
            string db = Path.Combine(_dir, "start.db3");
            File.Copy(Path.Combine(ZenmeVioFixture.Bin, "DB", "empty.db3"), db);
            var stick = new StickSimulator(3);
            stick.Start();
            int[] wizard = new int[0];
            try
            {
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" /db={1} /comport={2}",
                    Path.Combine(ZenmeVioFixture.Bin, "ZenmeVio.exe"), db, stick.PortName)) { UseShellExecute = false };
                using (Process zenmevio = Process.Start(start))
                {
                    Assert.True(ZenmeVioFixture.WaitFor(() => (wizard = ProcessesWith("ValdeTor.exe", "/db=" + db)).Length > 0, 90), "ValdeTor not started");
                    Assert.True(zenmevio.WaitForExit(60000), "ZenmeVio does not end");
                }
                Assert.Single(wizard);
                Assert.Contains("/restart=" + Path.Combine(ZenmeVioFixture.Bin, "ZenmeVio.exe"),
                    File.ReadAllText("/proc/" + wizard[0] + "/cmdline").Replace('\0', ' '));
            }
            finally
            {
                foreach (int pid in wizard)
                    try { Process.GetProcessById(pid).Kill(); } catch { }
                stick.Stop();
            }
        }

        // Main on a database file that does not exist shows its splash, says "Database location
        // unknown." and returns.
        [Fact]
        public void MissingDatabaseIsReported()
        {
            string missing = Path.Combine(_dir, "missing.db3");
            string prompt = null;
            bool splash = false;
            Exception error = null;
            Type program = typeof(MainForm).Assembly.GetType("ZenmeVio.Program");
            // The test host has no entry assembly to take the program's folder from.
            PWSettings.ApplicationPath = ZenmeVioFixture.Bin + Path.DirectorySeparatorChar;
            // Main's exit handler runs on the splash thread when its message loop ends (Mono): the
            // test waits for it before the next test opens a database.
            var exited = new ManualResetEvent(false);
            EventHandler onExit = (s, e) => exited.Set();
            var thread = new Thread(() =>
            {
                var invoker = new Control();
                IntPtr handle = invoker.Handle;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    PWMessageBox box = Application.OpenForms.OfType<PWMessageBox>().LastOrDefault(f => f.Visible);
                    if (box == null) return;
                    timer.Stop();
                    Application.ApplicationExit += onExit;
                    prompt = box.Prompt;
                    splash = SplashForm.Instance != null;
                    box.Controls.Find("btOk", true).OfType<PWTextButton>().First().PerformClick();
                };
                timer.Start();
                try
                {
                    program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "/db=" + missing } });
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                timer.Stop();
            });
            thread.SetApartmentState(ApartmentState.STA);
            try
            {
                thread.Start();
                Assert.True(thread.Join(60000), "Main does not return");
                Assert.True(exited.WaitOne(30000), "Main's exit handler did not run");
            }
            finally
            {
                Application.ApplicationExit -= onExit;
                // Main's handlers stay with this test process: they are taken off again.
                Func<Type, string, Delegate> handler = (t, m) => Delegate.CreateDelegate(t, program.GetMethod(m, BindingFlags.NonPublic | BindingFlags.Static));
                AppDomain.CurrentDomain.UnhandledException -= (UnhandledExceptionEventHandler)handler(typeof(UnhandledExceptionEventHandler), "CurrentDomain_UnhandledException");
                Application.ThreadException -= (ThreadExceptionEventHandler)handler(typeof(ThreadExceptionEventHandler), "Application_ThreadException");
                Application.ApplicationExit -= (EventHandler)handler(typeof(EventHandler), "Application_ApplicationExit");
                SplashForm.Kill();
                PWSettings.ApplicationPath = PWApplication.StartupPath = ZenmeVioFixture.Bin + Path.DirectorySeparatorChar;
            }
            Assert.Null(error);
            Assert.Equal("Database location unknown.", prompt);
            Assert.True(splash);
            Assert.False(File.Exists(missing));
        }
    }
}
