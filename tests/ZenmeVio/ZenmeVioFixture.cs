using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Xunit;
using ZenmeVio;

namespace Valnelix.Tests.ZenmeVio
{
    /// <summary>
    /// ZenmeVio behind its licence check: the stick stand-in with 3 plugs, a fresh copy of the
    /// template opened with FastInit as Main does, then MainForm running on a UI thread of its
    /// own. The portal's addresses point at a closed port on this machine.
    /// </summary>
    public sealed class ZenmeVioFixture : IDisposable
    {
        public StickSimulator Stick { get; private set; }
        public string Dir { get; private set; }
        public string Db { get; private set; }
        public MainForm Form { get; private set; }
        public readonly System.Collections.Concurrent.ConcurrentBag<Exception> Errors = new System.Collections.Concurrent.ConcurrentBag<Exception>();
        private readonly Thread _ui;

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

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public ZenmeVioFixture()
        {
            Stick = new StickSimulator(3);
            Stick.Start();
            Dir = Path.Combine(Path.GetTempPath(), "valnelix-zenmevio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Db = Path.Combine(Dir, "zenmevio.db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), Db);

            // As Main starts: the switches of the README start line, then the database opens.
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin + Path.DirectorySeparatorChar;
            PWApplication.ParseCommandArguments(new[] { "/db=" + Db, "/comport=" + Stick.PortName, "/extraview=Extra" });
            PWSettings.ValidationUrl = PWSettings.ServiceUrl = "http://127.0.0.1:" + FreePort();
            // A new process: a Main run here before marked this one as terminating on its exit.
            global::Valnelix.Util.PWProcess.IsTerminating = false;
            global::Valnelix.UI.Util.Init(null);
            PWCore.FastInit();
            Configure();
            // Behind the licence check Main goes on with these.
            global::Valnelix.Images.ResourceFrm.Init();
            global::Valnelix.UI.Util.InitImageLists();
            PWApplication.AllowBackgroundFirmwareUpdate = true;

            Application.ThreadException += (s, e) => { Errors.Add(e.Exception); Console.WriteLine("UI thread: " + e.Exception); };
            var ready = new ManualResetEvent(false);
            Exception error = null;
            _ui = new Thread(() =>
            {
                try
                {
                    Form = new MainForm();
                    Form.Shown += (s, e) => ready.Set();
                    Application.Run(Form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    Errors.Add(ex);
                    Console.WriteLine("UI thread ended: " + ex);
                    ready.Set();
                }
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            Assert.True(ready.WaitOne(60000), "MainForm did not show");
            if (error != null)
                throw new Exception("MainForm failed", error);
        }

        /// <summary>
        /// The database as the configuration wizard leaves it: the stick's network found by the
        /// port scan (with its coordinator), each plug added to it with an appliance attached, and a tariff.
        /// </summary>
        private void Configure()
        {
            ScanPortsThread.SkipNC = false;
            // the wizard scans again while no stick is found
            Assert.True(WaitFor(() =>
            {
                if (ScanPortsThread.IsRunning) return false;
                if (ScanPortsThread.MCCount > 0) return true;
                ScanPortsThread.StartThread(PWSettings.ComPortNames);
                return false;
            }, 90), "no stick found");
            Network = ScanPortsThread.FoundMCs[0];
            foreach (SimulatedModule plug in Stick.Modules.Where(m => m != Stick.Stick && m != Stick.Coordinator))
            {
                PWModule mod = PWModule.GetByAddress(plug.Mac);
                mod.Type = PWModule.TYPE_NR;
                mod.Store();
                PWCore.AddModuleToNetwork(Network, mod);
                PWCore.AttachNewAppliance(mod).Name = "Plug " + mod.ShortMACAddress;
            }
            PWTariff tariff = PWCore.AddNewTariff();
            tariff.StartDate = new DateTime(2020, 1, 1);
            tariff.EndDate = DateTime.Today.AddYears(1);
            tariff.Tariff = 0.25;
            tariff.Store();
            PWCore.StopThreads();
        }

        public PWNetwork Network { get; private set; }

        /// <summary>Runs f on the UI thread and returns its result.</summary>
        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>Starts a on the UI thread without waiting (for actions that open a dialog).</summary>
        public void Post(Action a)
        {
            Form.BeginInvoke(a);
        }

        /// <summary>The control of type T (with that name when given) inside root, on the UI thread.</summary>
        public T Find<T>(Control root, string name = null) where T : Control
        {
            return Ui(() => FindIn<T>(root ?? Form, name));
        }

        public T Find<T>(string name = null) where T : Control
        {
            return Find<T>(null, name);
        }

        private static T FindIn<T>(Control root, string name) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && (name == null || c.Name == name))
                    return (T)c;
                T found = FindIn<T>(c, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Clicks an image button as the user does, without waiting for what it opens.</summary>
        public void Click(PWImageControl button)
        {
            Post(() => button.PerformClick());
        }

        /// <summary>
        /// Waits for a message box, presses one of its buttons and returns its text.
        /// </summary>
        public string Answer(string button = "btOk", int seconds = 30)
        {
            PWMessageBox box = null;
            Assert.True(WaitFor(() => (box = Open<PWMessageBox>()) != null, seconds), "no message box");
            string prompt = Ui(() => box.Prompt);
            Post(() => Ctl<PWTextButton>(box, button).PerformClick());
            Assert.True(WaitFor(() => Ui(() => !box.Visible)), "the message box stays");
            return prompt;
        }

        /// <summary>Waits for a visible form of type T.</summary>
        public T WaitForm<T>(int seconds = 30) where T : Form
        {
            T form = null;
            Assert.True(WaitFor(() => (form = Open<T>()) != null, seconds), "no " + typeof(T).Name);
            return form;
        }

        /// <summary>The visible form of type T opened last, read on the UI thread.</summary>
        public T Open<T>() where T : Form
        {
            return Ui(() => Application.OpenForms.Cast<Form>().OfType<T>().LastOrDefault(f => f.Visible));
        }

        public static T Ctl<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        /// <summary>Waits (up to the timeout in seconds) until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                if (Form != null && !Form.IsDisposed)
                    Form.Invoke(new Action(() => Form.Close()));
                _ui.Join(30000);
            }
            catch { }
            global::Valnelix.UI.Forms.SplashForm.Kill();
            PWCore.Exit();
            Stick.Stop();
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
