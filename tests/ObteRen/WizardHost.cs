using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObteRen;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.UpdateWizard
{
    /// <summary>
    /// Runs the update wizard's main window (MainForm, as Program.Main makes it) on a UI thread of
    /// its own, on a fresh copy of the template database, and answers its message boxes.
    /// </summary>
    public sealed class WizardHost : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-obteren-" + Guid.NewGuid().ToString("N"));
        private readonly ManualResetEvent _loaded = new ManualResetEvent(false);
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);

        public MainForm Form { get; private set; }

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

        /// <summary>Starts the wizard; args are its command line switches after /db.</summary>
        public WizardHost(params string[] args)
        {
            Directory.CreateDirectory(_dir);
            string db = Path.Combine(_dir, "update.db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), db);
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
            PWProcess.IsTerminating = false;
            PWApplication.ParseCommandArguments(new[] { "/db=" + db }.Concat(args).ToArray());
            Thread ui = new Thread(() =>
            {
                // As in a fresh process: MainForm's PWCore.Init opens the database only once per process.
                PWCore.FastInit();
                Form = new MainForm();
                Form.Shown += (s, e) => _loaded.Set();
                Application.Run(Form);
                _ended.Set();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(_loaded.WaitOne(60000), "wizard not shown");
        }

        /// <summary>
        /// Behind the licence, software and firmware checks of the update check page: the port
        /// scan has found the stick, the inventory has read the coordinator's plugs and they have
        /// answered (their calibration read before, as the source's threads do), and the network's
        /// modules (with the extra ones) are the updatable modules.
        /// </summary>
        public PWNetwork Behind(StickSimulator stick, params PWModule[] extra)
        {
            ScanPortsThread.StartThread(PWSettings.ComPortNames);
            Assert.True(WaitFor(() => !ScanPortsThread.IsRunning, 60), "port scan");
            PWNetwork netw = Assert.Single(PWCore.OpenNetworks);
            ScanPortsThread.FoundMCs.Clear();
            netw.StackWasUp = true;
            InventoryScanThread.StartThread(netw);
            Assert.True(WaitFor(() => !InventoryScanThread.IsThreadRunning(netw), 60), "inventory");
            AcceptModulesThread.StartThread(netw);
            Assert.True(WaitFor(() => netw.Modules.Count(m => m.Type == PWModule.TYPE_NR && m.Online) == stick.Modules.Count - 2, 60), "plugs");
            AcceptModulesThread.StopThread(netw);
            // Read before by the source's own threads, as the plugs' schedules need them.
            foreach (PWModule mod in netw.Modules.Where(m => m.Type == PWModule.TYPE_NR))
                Assert.True(PWCore.QueryCalibrationWait(mod, 5, 2), "calibration");
            foreach (PWModule mod in extra)
                netw.AddModule(mod);
            UpdateWizardData.AllUpdatableModules.AddRange(netw.Modules);
            return netw;
        }

        /// <summary>
        /// A firmware update to the given version for the module, as the portal offers it, and
        /// its image as the update check page downloads it (the stand-in reads the image's time
        /// stamp from its first four bytes).
        /// </summary>
        public FirmwareUpdate Offer(PWModule mod, string version)
        {
            FirmwareUpdate fu = new FirmwareUpdate(mod, mod.HardwareVersion, version, "image.bin", 40000);
            PWPortal.FirmwareUpdates[mod] = fu;
            uint seconds = (uint)(fu.ImageTimeStamp.Value - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            byte[] image = Enumerable.Range(0, fu.ImageSize).Select(i => (byte)(i * 7)).ToArray();
            for (int i = 0; i < 4; i++)
                image[i] = (byte)(seconds >> (24 - 8 * i));
            string file = Path.Combine(_dir, fu.HardwareType + ".bin");
            File.WriteAllBytes(file, image);
            PWPortal.FirmwareFiles[fu.HardwareType] = file;
            return fu;
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>
        /// Presses Next without waiting: a page may ask something before it goes on.
        /// </summary>
        public void Next()
        {
            Form.BeginInvoke(new Action(Form.ToNextPage));
        }

        public T Page<T>() where T : PWWizardPage
        {
            return Ui(() => (T)Form.GetPage(typeof(T).Name));
        }

        /// <summary>The page shown now.</summary>
        public PWWizardPage Shown
        {
            get { return Ui(() => Form.Controls.OfType<PWWizardPage>().FirstOrDefault(p => p.Visible)); }
        }

        /// <summary>Waits until the page of the given type is shown.</summary>
        public T Await<T>(int seconds) where T : PWWizardPage
        {
            Assert.True(WaitFor(() => Form.Controls.OfType<T>().Any(p => p.Visible), seconds), typeof(T).Name + " not shown");
            return (T)Shown;
        }

        public T Find<T>(Control page, string name) where T : Control
        {
            return Ui(() => (T)page.Controls.Find(name, true).Single());
        }

        public bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Ui(condition))
            {
                if (DateTime.Now > until || Ended) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// Waits for the next message box, answers it and returns its text.
        /// </summary>
        public string Answer(DialogResult answer, int seconds)
        {
            string prompt = null;
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (prompt == null && DateTime.Now < until && !Ended)
            {
                prompt = Ui(() =>
                {
                    PWMessageBox mb = Application.OpenForms.OfType<PWMessageBox>().FirstOrDefault(f => f.Visible);
                    if (mb == null)
                        return null;
                    mb.DialogResult = answer;
                    return mb.Controls.Find("lbPrompt", true).Single().Text;
                });
                if (prompt == null)
                    Thread.Sleep(200);
            }
            Assert.True(prompt != null, "no message box");
            return prompt;
        }

        public bool Ended
        {
            get { return _ended.WaitOne(0); }
        }

        public bool WaitEnded(int seconds)
        {
            return _ended.WaitOne(seconds * 1000);
        }

        public void Dispose()
        {
            if (!Ended)
            {
                try { Form.BeginInvoke(new Action(() => { UpdateWizardData.Terminate = true; Form.Close(); })); } catch { }
                _ended.WaitOne(30000);
            }
            PWCore.Exit();
            Valnelix.IO.Network.PWNetworks.ResetApi();
            UpdateWizardData.AllUpdatableModules.Clear();
            UpdateWizardData.Terminate = UpdateWizardData.AutoUpdate = UpdateWizardData.AutoActivate = false;
            UpdateWizardData.AutoRestartSource = UpdateWizardData.AutoRestartSourceAfterPreparation = false;
            PWPortal.FirmwareUpdates.Clear();
            PWPortal.FirmwareFiles.Clear();
            PWSettings.ComPortNames.Clear();
            PWSettings.RestartProg = null;
            PWClassObject.DisableLazyWrite = false;
            try { Directory.Delete(_dir, true); } catch { }
        }
    }
}
