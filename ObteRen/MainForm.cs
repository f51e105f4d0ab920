/*
 * A firmware update wizard that runs one window per network. The parameterless constructor makes
 * the main window, which shows the full page sequence. CreateThread starts each extra window on
 * its own background thread and message loop for one PWNetwork, and those windows show only the
 * network-level pages. Settings shared by every window live in static UpdateWizardData members,
 * while per-window state sits in each window's WizardData. Finish, Cancel and a polling timer on
 * the main window mark windows finished, wait for the others via Count, and end the application
 * once Terminate is set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using Hashtable = System.Collections.Hashtable;

using Valnelix.Core;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.UI.Controls;

using Valnelix.Images.Properties;

namespace ObteRen
{
    public class MainForm : WizardForm
    {
#region UpdateWizardData

        /// <summary>
        /// The static wrappers read and write static UpdateWizardData members, so every window on
        /// every thread sees the same flags and module list.
        /// </summary>
        private static bool AutoRestartSource
        {
            get { return UpdateWizardData.AutoRestartSource; }
            set { UpdateWizardData.AutoRestartSource = value; }
        }
        private static bool AutoRestartSourceAfterPreparation
        {
            get { return UpdateWizardData.AutoRestartSourceAfterPreparation; }
            set { UpdateWizardData.AutoRestartSourceAfterPreparation = value; }
        }
        private static bool AutoUpdate
        {
            get { return UpdateWizardData.AutoUpdate; }
            set { UpdateWizardData.AutoUpdate = value; }
        }
        private static bool AutoActivate
        {
            get { return UpdateWizardData.AutoActivate; }
            set { UpdateWizardData.AutoActivate = value; }
        }
        private static bool Terminate
        {
            get { return UpdateWizardData.Terminate; }
            set { UpdateWizardData.Terminate = value; }
        }
        private static List<PWModule> AllUpdatableModules
        {
            get { return UpdateWizardData.AllUpdatableModules; }
        }


        /// <summary>
        /// Per-window wrappers cast WizardData, so they work only after a constructor has assigned
        /// it. RefreshedModules is filled by Util_onModuleInfoUpdate while holding a lock on the
        /// list itself.
        /// </summary>
        private List<PWModule> RefreshedModules
        {
            get { return ((UpdateWizardData)WizardData).RefreshedModules; }
        }

        private string PortName
        {
            get { return ((UpdateWizardData)WizardData).PortName; }
            set { ((UpdateWizardData)WizardData).PortName = value; }
        }

        private PWNetwork Network
        {
            get { return ((UpdateWizardData)WizardData).Network; }
            set { ((UpdateWizardData)WizardData).Network = value; }
        }

        private List<PWModule> ModulesToUpdate
        {
            get { return ((UpdateWizardData)WizardData).ModulesToUpdate; }
        }
#endregion
#region UI_Controls
        /// <summary>
        /// Both timers are enabled in InitializeComponent and start ticking once the form's message
        /// loop runs: the window check every 500 ms, the heartbeat every 2000 ms.
        /// </summary>
        private System.Windows.Forms.Timer tmWindowCheck;
        private System.Windows.Forms.Timer tmHeartBeat;
        internal ObteRen.Pages.WelcomePage pgWelcomePage;
        internal ObteRen.Pages.UpdateCheckPage pgUpdateCheckPage;
        internal ObteRen.Pages.PreparationPage pgPreparationPage;
        internal ObteRen.Pages.SedCheckPage pgSedCheckPage;
        internal ObteRen.Pages.FirmwareCheckPage pgFirmwareCheckPage;
        internal ObteRen.Pages.FirmwareUpdatePage pgFirmwareUpdatePage;
        internal ObteRen.Pages.FirmwareActivatePage pgFirmwareActivatePage;
        internal ObteRen.Pages.NetworkRebuildPage pgNetworkRebuildPage;
        internal ObteRen.Pages.FinishPage pgFinishPage;

        /// <summary>
        /// Owns both timers, so disposing the form also disposes them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmWindowCheck = new System.Windows.Forms.Timer(this.components);
            this.tmHeartBeat = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmWindowCheck
            // 
            this.tmWindowCheck.Enabled = true;
            this.tmWindowCheck.Interval = 500;
            this.tmWindowCheck.Tick += new System.EventHandler(this.tmWindowCheck_Tick);
            // 
            // tmHeartBeat
            // 
            this.tmHeartBeat.Enabled = true;
            this.tmHeartBeat.Interval = 2000;
            this.tmHeartBeat.Tick += new System.EventHandler(this.tmHeartBeat_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(742, 548);
            this.Name = "MainForm";
            this.Text = "{Update Wizard}";
            this.CancelPressed += new System.EventHandler(this.MainForm_CancelPressed);
            this.FinishPressed += new System.EventHandler(this.MainForm_FinishPressed);
            this.HelpPressed += new System.EventHandler(this.MainForm_HelpPressed);
            this.LicenseClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.MainForm_LicenseClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
#endregion

        /// <summary>
        /// Holds only the secondary windows, because the network constructor adds itself and the
        /// parameterless one does not. FormClosing and the failure paths of Count and CloseAll
        /// remove entries.
        /// </summary>
        private static List<MainForm> _instances = new List<MainForm>();
        private static List<PWModule> _allupdatablemodules = new List<PWModule>();
        /// <summary>
        /// Set only by the parameterless constructor; every window compares itself with it to
        /// decide whether it plays the main role.
        /// </summary>
        public static MainForm MainInstance { get; private set; }

        /// <summary>
        /// Counts visible, unfinished secondary windows and also prunes the list as a side effect.
        /// It loops over a copy so entries can be removed during the loop, and any window whose
        /// access throws is dropped. Example: one hidden, one finished and one running window
        /// returns 1 and leaves two entries.
        /// </summary>
        public static int Count
        {
            get
            {
                int result = 0;
                List<MainForm> windows = new List<MainForm>(_instances);
                foreach (MainForm f in windows)
                {
                    try
                    {
                        if (!f.Visible)
                            _instances.Remove(f);
                        else
                            if (!f.Finished)
                                result++;
                    }
                    catch
                    {
                        _instances.Remove(f);
                        continue;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Marks this window finished. The main window with Terminate set closes the others and
        /// itself, then still calls ToLastPage and returns, so ExitApplication is not reached on
        /// that path; without Terminate it only moves to its last page. A secondary window closes,
        /// and if Terminate is set, also exits the application. Exceptions are swallowed and fall
        /// through to the Terminate check.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                Finished = true;

                if (this == MainInstance)
                {
                    if (Terminate)
                    {
                        CloseAll();
                        Close();
                    }
                    ToLastPage();
                    return;
                }
                else
                    Close();
            }
            catch
            {
            }

            if (Terminate)
                ExitApplication();
        }

        public static void CloseAll()
        {
            // A copy is needed because Close raises FormClosing, which removes the form from
            // _instances. A window whose Close throws is removed directly.
            List<MainForm> windows = new List<MainForm>(_instances);
            foreach (MainForm f in windows)
            {
                try
                {
                    f.Close();
                }
                catch
                {
                    _instances.Remove(f);
                }
            }
        }

#region Application thread
        /// <summary>
        /// Public entry to create a separate application thread
        /// </summary>
        /// <param name="netw">PWNetwork as the parameter</param>
        internal static void CreateThread(PWNetwork netw)
        {
            // A background thread does not keep the process alive after the main loop ends. The
            // 100 ms pause after Start is a fixed delay only; it does not wait for the window.
            Thread _appthread = new Thread(new ParameterizedThreadStart(_parameterizedThread));
            _appthread.IsBackground = true;
            _appthread.Start(new object[] { netw });

            Thread.Sleep(100);
        }

        /// <summary>
        /// Private entry
        /// </summary>
        /// <param name="data">Object array of 1 parameter, which should be of type PWNetwork</param>
        protected static void _parameterizedThread(object data)
        {
            // The thread expects an object[] with exactly one PWNetwork. Any other argument, or a
            // network whose Id is 0, ends the thread without creating a window.
            if (!(data is object[]) || (((object[])data).Length != 1))
                return;

            PWNetwork netw = (PWNetwork)((object[])data)[0];

            if (netw.Id == 0)
                return;

            Thread.Sleep(500);

            // Application.Run gives this window its own message loop on this thread and returns
            // when the window closes, which ends the thread.
            MainForm main = new MainForm(netw);
            Application.Run(main);
        }
#endregion

        /// <summary>
        /// MainInstance must be set before CreatePages runs, because CreatePages tests this ==
        /// MainInstance to add the welcome, check, preparation and finish pages. The designer path
        /// returns before any wizard data exists. If PWCore.Init fails, the error is shown and
        /// Close is requested, but CreatePages still runs.
        /// </summary>
        public MainForm()
        {
            MainInstance = this;
            InitializeComponent();

            if (DesignMode)
                return;

            WizardData = new UpdateWizardData() { Owner = this };

            Util.Init(this);

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            try
            {
                PWCore.Init(false, true);
            }
            catch (PWException e)
            {
                PWMessageBox.Show(null, e.Message);
                Close();
            }

            CreatePages();
        }

        /// <summary>
        /// This constructor does not touch MainInstance, so CreatePages builds only the network
        /// pages. The window registers in _instances under a lock after its pages exist.
        /// </summary>
        public MainForm(PWNetwork netw)
        {
            InitializeComponent();
            WizardData = new UpdateWizardData() { Owner = this };
            Network = netw;
            PortName = PWCore.GetPortName(netw);

            CreatePages();

            lock (_instances) { _instances.Add(this); }
        }

        /// <summary>
        /// Releases Util and PWCore once when the application's message loops end.
        /// </summary>
        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Util.Exit();
            PWCore.Exit();
        }

        /// <summary>
        /// The version label is filled only on the first initialisation.
        /// </summary>
        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            if (!firsttime)
                return;

            lbVersion.Text = Valnelix.Settings.PWSettings.ApplicationVersion;
        }

        private void CreatePages()
        {
            // Page indices come from one running counter. The main window gets Welcome 0,
            // UpdateCheck 1, Preparation 2, SedCheck 3 through NetworkRebuild 7, and Finish 8. A
            // secondary window gets SedCheck 0 through NetworkRebuild 4, and its welcome, check,
            // preparation and finish page fields stay null.
            int pageindex = 0;

            // Following pages are created dynamically ...
            if (this == MainInstance)
            {
                #region Create pages

                pgWelcomePage = new ObteRen.Pages.WelcomePage();
                pgWelcomePage.IndicatorText = "{Welcome}";
                pgWelcomePage.Name = "WelcomePage";
                pgWelcomePage.PageIndex = pageindex++;
                AddPage(pgWelcomePage);
                pgUpdateCheckPage = new ObteRen.Pages.UpdateCheckPage();
                pgUpdateCheckPage.IndicatorText = "{Update software}";
                pgUpdateCheckPage.Name = "UpdateCheckPage";
                pgUpdateCheckPage.PageIndex = pageindex++;
                AddPage(pgUpdateCheckPage);
                pgPreparationPage = new ObteRen.Pages.PreparationPage();
                pgPreparationPage.IndicatorText = "{Preparation}";
                pgPreparationPage.Name = "PreparationPage";
                pgPreparationPage.PageIndex = pageindex++;
                AddPage(pgPreparationPage);
            }

            pgSedCheckPage = new ObteRen.Pages.SedCheckPage();
            pgSedCheckPage.IndicatorText = "{Switches check}";
            pgSedCheckPage.Name = "SedCheckPage";
            pgSedCheckPage.PageIndex = pageindex++;
            AddPage(pgSedCheckPage);

            pgFirmwareCheckPage = new ObteRen.Pages.FirmwareCheckPage();
            pgFirmwareCheckPage.IndicatorText = "{Modules check}";
            pgFirmwareCheckPage.Name = "FirmwareCheckPage";
            pgFirmwareCheckPage.PageIndex = pageindex++;
            AddPage(pgFirmwareCheckPage);
            pgFirmwareUpdatePage = new ObteRen.Pages.FirmwareUpdatePage();
            pgFirmwareUpdatePage.IndicatorText = "{Update firmware}";
            pgFirmwareUpdatePage.Name = "FirmwareUpdatePage";
            pgFirmwareUpdatePage.PageIndex = pageindex++;
            AddPage(pgFirmwareUpdatePage);
            pgFirmwareActivatePage = new ObteRen.Pages.FirmwareActivatePage();
            pgFirmwareActivatePage.IndicatorText = "{Activate firmware}";
            pgFirmwareActivatePage.Name = "FirmwareActivatePage";
            pgFirmwareActivatePage.PageIndex = pageindex++;
            AddPage(pgFirmwareActivatePage);
            pgNetworkRebuildPage = new ObteRen.Pages.NetworkRebuildPage();
            pgNetworkRebuildPage.IndicatorText = "{Rebuild network}";
            pgNetworkRebuildPage.Name = "NetworkRebuildPage";
            pgNetworkRebuildPage.PageIndex = pageindex++;
            AddPage(pgNetworkRebuildPage);
            if (this == MainInstance)
            {
                pgFinishPage = new ObteRen.Pages.FinishPage();
                pgFinishPage.IndicatorText = "{Finish}";
                pgFinishPage.Name = "FinishPage";
                pgFinishPage.PageIndex = pageindex++;
                AddPage(pgFinishPage);

                #endregion
            }
        }

#region WizardUI
        /// <summary>
        /// Only the main window closes the splash and subscribes to the static core events, so each
        /// handler is attached once. Every window comes to the front unless the settings ask for
        /// minimised windows.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (this == MainInstance)
            {
                SplashForm.Kill();
                PWCore.onIOActivity += new PWCore.IOActivityHandler(PWCore_onIOActivity); //  show I/O activity
                Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            }

            if (!Valnelix.Settings.PWSettings.MinimizeWindow)
            {
                BringToFront();
                Activate();
            }
        }
        private int PWCore_onIOActivity(int cntr)
        {
            return ShowActivity(cntr);
        }

        /// <summary>
        /// Delivers a refreshed module to the window whose Network matches the module's network.
        /// The main window is checked first, otherwise every matching secondary window gets it. The
        /// Contains check keeps each list free of duplicates, and the locks guard against the
        /// windows' own threads using the lists.
        /// </summary>
        private static void Util_onModuleInfoUpdate(PWModule mod)
        {
            if (mod.Network == MainInstance.Network)
            {
                lock (MainInstance.RefreshedModules)
                {
                    if (!MainInstance.RefreshedModules.Contains(mod))
                        MainInstance.RefreshedModules.Add(mod);
                }
            }
            else
            {
                lock (_instances)
                {
                    foreach (MainForm f in _instances)
                    {
                        if (mod.Network != f.Network)
                            continue;

                        lock (f.RefreshedModules)
                        {
                            if (!f.RefreshedModules.Contains(mod)) f.RefreshedModules.Add(mod);
                        }
                    }
                }
            }
        }
#endregion
#region WizardEvents
        /// <summary>
        /// On the main window, a confirmation is asked only while Count reports unfinished
        /// secondary windows; declining leaves everything open. Confirming sets Terminate so
        /// CloseWindow ends the run. A secondary window just closes.
        /// </summary>
        private void MainForm_FinishPressed(object sender, EventArgs e)
        {
            if (this == MainInstance)
            {
                if ((Count > 0) && (PWMessageBox.Show(this, "{Not all notworks have finished yet. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes))
                    return;

                Terminate = true;
            }

            CloseWindow();
        }
        /// <summary>
        /// After confirmation the window counts as finished and offers only Finish. Terminate is
        /// set only for the main window when no secondary window is still unfinished; otherwise the
        /// main window stays at its last page.
        /// </summary>
        private void MainForm_CancelPressed(object sender, EventArgs e)
        {
            if (PWMessageBox.Show(this, "{Update not finished. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            //  current network has passed the wizard -or- did not need a wizard at all
            Finished = true;

            EnabledNavigationButtons = NavigationButtons.Finish;

            if ((Count == 0) && (this == MainInstance))
                Terminate = true;

            CloseWindow();
        }

        /// <summary>
        /// Any exception from Application.Exit is discarded.
        /// </summary>
        public static void ExitApplication()
        {
            try
            {
                Application.Exit();
            }
            catch { }
        }

        /// <summary>
        /// The main window closes the whole core, while a secondary window closes only its own
        /// network. Each PWUserControl child then gets Exit(true). Removing the main window from
        /// _instances has no effect, because it was never added.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this == MainInstance)
                PWCore.Close();
            else
                PWCore.CloseNetwork(Network);

            foreach (Control c in Controls)
            {
                PWUserControl cont = c as PWUserControl;
                if (cont == null)
                    continue;

                cont.Exit(true);
            }
            _instances.Remove(this);
        }
        private void MainForm_LicenseClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PWApplication.ShowLicenseAgreement();
        }
        private void MainForm_HelpPressed(object sender, EventArgs e)
        {
            PWApplication.ShowUpdateManual();
        }

        /// <summary>
        /// The timer is stopped during the tick and restarted in finally, so it resumes even after
        /// an exception. Only the finished main window acts. With two secondary windows left, the
        /// status reads "Waiting for other networks: 2 left." With none left, it shows ready and
        /// closes everything if either auto-restart flag is set.
        /// </summary>
        private void tmWindowCheck_Tick(object sender, EventArgs e)
        {
            tmWindowCheck.Stop();

            if (this != MainInstance)
                return;

            try
            {
                if (Finished)
                {
                    if (Count > 0)
                        MainInstance.Status = _F("{Waiting for other networks: {0} left.}", Count);
                    else
                    {
                        MainInstance.Status = _T("{Ready.}");

                        if (AutoRestartSourceAfterPreparation || AutoRestartSource)
                        {
                            Terminate = true;
                            CloseWindow();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                tmWindowCheck.Start();
            }
        }

        /// <summary>
        /// Each window polls the stop request every two seconds, then stops its heartbeat so it
        /// closes only once, minimises and closes itself.
        /// </summary>
        private void tmHeartBeat_Tick(object sender, EventArgs e)
        {
            if (PWApplication.StopRequested)
            {
                tmHeartBeat.Stop();
                WindowState = FormWindowState.Minimized;
                Close();
            }
        }
#endregion
    }
}
