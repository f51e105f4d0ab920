/*
 * Main window of the desktop program. The constructor restores the stored window geometry, builds
 * the screens the settings enable and shows the reports screen. Load starts the core and the web
 * server and schedules the daily backup. Screens are switched by name through GotoScreen and
 * ShowScreen, which share static state with the back stack and the Ctrl+Tab order. Form timers
 * handle the heartbeat and stop requests, the two-phase update check and schedule sending. Closing
 * stores the window geometry, shows a closing splash unless the "Stop" register value is 1, and
 * then shuts the core down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.Util;
using ZenmeVio.Popups;
using Valnelix.Dal;
using Valnelix.Settings;
using ZenmeVio.Screens;
using ZenmeVio.Controls;
using Valnelix.Debug;
using LanmeNex;
using System.Timers;
using System.Threading;
using ZenmeVio.Wizards;

namespace ZenmeVio
{
    public partial class MainForm : PWForm
    {
        /// <summary>
        /// Set first thing in the constructor. ContextMenu, GotoScreen, EnableUpdateButton and
        /// CheckFeatureExpiration are static and reach the form through this field, so they can
        /// only be used once a MainForm has been built.
        /// </summary>
        public static MainForm Instance;

        /// <summary>
        /// The program's own file: the entry assembly, since under Mono Process.MainModule is the
        /// mono binary.
        /// </summary>
        private static string ProgramFile
        {
            get
            {
                System.Reflection.Assembly a = System.Reflection.Assembly.GetEntryAssembly();
                // GetEntryAssembly returns null when the process was not started from a managed
                // entry point. The process's main module file is then used instead.
                return a != null ? a.Location : Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        public static ContextMenuStrip ContextMenu
        {
            get { return Instance.cmPanels; }
        }

        /// <summary>
        /// Tracing can raise this from any thread, and the clipboard can only be set from the UI
        /// thread. So a call from another thread re-posts itself with BeginInvoke and returns.
        /// Clipboard.SetText can throw when the clipboard is held elsewhere, and that failure is
        /// ignored.
        /// </summary>
        void Tracing_OnSetClipboard(string data)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Tracing.SetClipboardHandler(Tracing_OnSetClipboard), new object[] { data });
                return;
            }
            try
            {
                Clipboard.SetText(data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static, like the name below, so the static GotoScreen can read them. The name is the
        /// toolbar button name that ShowScreen switched to, for example "btReports".
        /// </summary>
        private static PWMainPanel currentScreen = null;
        private static string currentScreenName = null;
        private Pen borderPen = new Pen(Color.FromArgb(255, 26, 72, 106));
        /// <summary>
        /// Handed to CheckForUpdate by each tmUpdateCheck tick. CheckForUpdate overwrites it, so a
        /// check the user starts is only non-silent for its own two phases.
        /// </summary>
        bool _silentUpdateCheck = true;

        public PWNetwork Network;

        private System.Timers.Timer _backupTimer;
        private GraphsScreen graphsScreen;
        private SchedulesScreen schedulesScreen;
        private ExtraScreen extraScreen;
        /// <summary>
        /// True between the phase that asks the portal thread to check and the later phase that
        /// reads the result (see CheckForUpdate).
        /// </summary>
        private bool _updatecheckstarted;
        /// <summary>
        /// The first schedules-check tick after the core is running checks tariffs instead of
        /// sending. This flag makes that happen only once.
        /// </summary>
        private bool _inithandled;
        /// <summary>
        /// Order used by Ctrl+Tab cycling. SetUpScreens appends to it in this order: reports,
        /// schedules, extra, settings, each only when that screen is enabled.
        /// </summary>
        private static List<string> _screens = new List<string>();
        /// <summary>
        /// Names of earlier screens, pushed by GotoScreen and popped by GoBack.
        /// </summary>
        private static Stack<string> _screenStack = new Stack<string>();

        public MainForm()
        {
            Instance = this;
            InitializeComponent();

            Tracing.OnSetClipboard += new Tracing.SetClipboardHandler(Tracing_OnSetClipboard);
            Util.Init(this);

            // Limits maximizing to the working area, so a maximized window leaves the taskbar
            // free.
            this.MaximizedBounds = SystemInformation.WorkingArea;

            // limit minimum size to initial size, this is the minimum usable size.
            this.MinimumSize = this.Size;
            if (!DesignMode)
            {
                if (PWSettings.MaximizeWindow)
                {
                    this.WindowState = FormWindowState.Maximized;
                }
                else if (PWSettings.MinimizeWindow)
                {
                    this.WindowState = FormWindowState.Minimized;
                }
                else if (this.WindowState == FormWindowState.Normal && (Control.ModifierKeys & Keys.Shift) == 0)
                {
                    // The setting keys start with the executable's file name, so each program
                    // sharing the database keeps its own geometry. StoreWindowPosition writes the
                    // same keys.
                    string thisapp = Path.GetFileName(ProgramFile);
                    int width = PWSetting.GetByName(thisapp + "WindowWidth").Int;
                    int height = PWSetting.GetByName(thisapp + "WindowHeight").Int;
                    // Sums the widths of all monitors to bound the stored X. Example: two
                    // 1920-wide screens and width 1000 give 3840, so X is clamped to at most 2830.
                    // A negative stored X becomes 0.
                    int totalwidth = 0;
                    foreach (Screen s in Screen.AllScreens)
                    {
                        totalwidth += s.Bounds.Width;
                    }
                    int left = Math.Min(totalwidth - width - 10, Math.Max(0, PWSetting.GetByName(thisapp + "WindowX").Int));
                    int top = Math.Max(0, PWSetting.GetByName(thisapp + "WindowY").Int);
                    // All four must pass; otherwise the designer size and position stay. If the
                    // width exceeds the total screen width minus 10, left turns negative and the
                    // stored values are rejected.
                    if (width > 0 && height > 0 && left >= 0 && top >= 0)
                    {
                        this.Height = height;
                        this.Width = width;
                        this.Left = left;
                        this.Top = top;
                    }
                }
                // Screens must exist before they are added to the tab order below.
                SetUpScreens();
                GetTabOrder().AddToTabOrder(topToolBar1, graphsScreen,
                    schedulesScreen, settingsScreen,
                    bottomToolBar1);
            }
            AddTopKeyDownHandler(MainForm_KeyDown);

            // If the reports screen is disabled, ShowScreen returns at once and no screen is made
            // visible here.
            ShowScreen("btReports");
        }

        internal void RefreshApplianceTree()
        {
            graphsScreen.RefreshApplianceTree();
        }

        /// <summary>
        /// The core is initialised before the web server starts. The transparent image lists are
        /// set up only when StartWebServer reports success. The backup runs last, after the form
        /// has been activated.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            PWCore.Init(true, true);
            if (PWCore.StartWebServer())
            {
                Util.InitTransparentImageLists();
            }
            if (!PWSettings.MinimizeWindow)
            {
                BringToFront();
                Activate();
            }
            CreateDailyBackup();
        }

        /// <summary>
        /// The inner try catches a failed backup so the next day's timer is still set. The outer
        /// try covers reading settings and handling the timer. Both report the error in a warning
        /// box given a timeout of 10.
        /// </summary>
        public void CreateDailyBackup()
        {
            try
            {
                if (!PWSettings.ReadOnly && PWSetting.GetByName("BackupAtStartup").Bool)
                {
                    try
                    {
                        string backupFile = PWBackup.CreateFilename();
                        string backupDir = PWSetting.GetByName("StartupBackupPath").String + "\\";
                        PWFile.CreatePath(backupDir);
                        // A backup is started only if no file in the directory shares the first
                        // nine characters of the new name with the backup extension. The popup is
                        // shown modelessly with this form as its owner.
                        if (Directory.GetFiles(backupDir, backupFile.Substring(0, 9) + "*" + PWBackup.SYTERIO_FILE_EXTENTION).Length == 0)
                        {
                            (new BackupProgressPopup(PWSettings.DatabasePath, backupDir + backupFile)).Show(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        PWMessageBox.Show(this, this._F("{Automatic backup failed:\n{0}}", ex.Message),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, 10, DialogResult.OK);
                    }

                    // set timer for next day
                    if (PWSetting.GetByName("BackupRepeatHour").Int >= 0)
                    {
                        if (_backupTimer != null)
                        {
                            _backupTimer.Stop();
                        }
                        else
                        {
                            _backupTimer = new System.Timers.Timer();
                            _backupTimer.Elapsed += new ElapsedEventHandler(_backupTimer_Elapsed);
                            // AutoReset is false, so the timer fires once. Each run of
                            // CreateDailyBackup sets it again for the following day.
                            _backupTimer.AutoReset = false;
                        }
                        // Time from now to tomorrow's midnight plus the repeat hour. Example: at
                        // 14:30 with hour 2 the target is 02:00 tomorrow, an interval of 11.5 h,
                        // or 41,400,000 ms.
                        _backupTimer.Interval = DateTime.Now.Date.AddDays(1).AddHours(PWSetting.GetByName("BackupRepeatHour").Int).Subtract(DateTime.Now).TotalMilliseconds;
                        _backupTimer.Start();
                        // Returning here skips the stop below, which is reached only when
                        // read-only is on, startup backup is off, or no repeat hour is set.
                        return;
                    }
                }
                if (_backupTimer != null)
                {
                    _backupTimer.Stop();
                }
            }
            catch (Exception ex2)
            {
                PWMessageBox.Show(this, this._F("{Automatic backup failed:\n{0}}", ex2.Message),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, 10, DialogResult.OK);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. The backup shows a popup and
        /// message boxes, so the call is re-posted to the UI thread.
        /// </summary>
        void _backupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ElapsedEventHandler(_backupTimer_Elapsed), new object[] { sender, e });
                return;
            }
            CreateDailyBackup();
        }

        private static int WM_QUERYENDSESSION = 0x11; //Sent when the user is trying to logoff or shutdown system
        private static DateTime _featureExpirationWarning = DateTime.MinValue;

        protected override void WndProc(ref Message m)
        {
            // Sets Program.IsShuttingDown and stops the watchdog before default handling of the
            // session-end query. Closing the window is left to the normal close path.
            if (m.Msg == WM_QUERYENDSESSION)
            {
                // Shutting down right now.
                Program.IsShuttingDown = true;
                PWApplication.StopWatchDog();
            }
            base.WndProc(ref m);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // StoreWindowPosition runs here, before PWCore.Exit below, because it returns without
            // saving once the core is no longer open. When Stop is 1, as CheckForUpdate sets after
            // starting an installer, the position is not saved and no splash is shown. The
            // shutdown steps after this block always run.
            if ((int)PWApplication.GetRegisterValue("Stop", 0) != 1)
            { // 1=stop disabled
                StoreWindowPosition();
                SplashForm.Create("{ValnelixSource}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);
                SplashForm.UpdateText(PWTranslate.F("{Closing {0}...}", PWTranslate.T("{ValnelixSource}")));
            }

            Util.Exit();
            PWCore.Exit();
            PWApplication.StopWatchDog();
        }

        /// <summary>
        /// Pops the previous screen name and shows it through ShowScreen, not GotoScreen, so going
        /// back does not push again. Returns false when the stack is empty.
        /// </summary>
        private bool GoBack()
        {
            if (_screenStack.Count > 0)
            {
                ShowScreen(_screenStack.Pop());
                return true;
            }
            return false;
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored while the form is hidden or any popup is active.
            if (!Visible || PWPopupFrm.IsAnyActive) return;
            switch (e.KeyData)
            {
                case Keys.F1: GotoScreen("btHelp"); break;
                case Keys.R | Keys.Alt: GotoScreen("btReports"); break;
                case Keys.S | Keys.Alt: GotoScreen("btSettings"); break;
                case Keys.Tab | Keys.Control: NextScreen(1); break;
                case Keys.Tab | Keys.Control | Keys.Shift: NextScreen(-1); break;
                // Other keys return before Handled is set, so they reach the focused control.
                default: return;
            }
            e.Handled = true;
        }

        void MainForm_Paint(object sender, PaintEventArgs e)
        {
            Graphics gfx = e.Graphics;
            // The width and height are reduced by one because DrawRectangle with a 1-pixel pen
            // covers width+1 by height+1 pixels. Without this, the right and bottom edges would
            // fall outside the client area.
            Rectangle rc = new Rectangle(ClientRectangle.Location, ClientRectangle.Size);
            rc.Width -= 1;
            rc.Height -= 1;
            gfx.DrawRectangle(borderPen, rc);
        }

        public void SetUpScreens()
        {
            SuspendLayout();
            // A null EnabledScreens list enables everything. Each enabled screen is added hidden
            // and filling the form, its button name goes into the cycling order, and its toolbar
            // button is shown.
            if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("report"))
            {
                graphsScreen = new GraphsScreen();
                graphsScreen.BackColor = System.Drawing.Color.White;
                graphsScreen.Dock = DockStyle.Fill;
                graphsScreen.Location = new System.Drawing.Point(1, 81);
                graphsScreen.Name = "graphsScreen";
                graphsScreen.Size = new System.Drawing.Size(943, 585);
                graphsScreen.TabIndex = 3;
                graphsScreen.Visible = false;
                Controls.Add(graphsScreen);
                _screens.Add("btReports");
                topToolBar1.ShowButton("reports", true);
            }
            else
            {
                topToolBar1.ShowButton("reports", false);
            }
            if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("schedules"))
            {
                // 
                // schedulesScreen
                // 
                schedulesScreen = new SchedulesScreen();
                schedulesScreen.BackColor = System.Drawing.Color.White;
                schedulesScreen.Dock = DockStyle.Fill;
                schedulesScreen.Location = new System.Drawing.Point(1, 81);
                schedulesScreen.Name = "schedulesScreen";
                schedulesScreen.Size = new System.Drawing.Size(943, 585);
                schedulesScreen.TabIndex = 3;
                schedulesScreen.Visible = false;
                Controls.Add(schedulesScreen);
                _screens.Add("btSchedules");
                topToolBar1.ShowButton("schedules", true);
            }
            else
            {
                topToolBar1.ShowButton("schedules", false);
            }
            // check for trend setup and dirs
            if (PWSettings.F_AlertAndNotification)
            {
                // The extraview folder under the web server's root (ApplicationPath + "www" when
                // server.root is not set) can supply the extra button's image and title text.
                string trenddir = PWSettings.WebServerSetting("server.root", PWSettings.ApplicationPath + "www") + "\\extraview";
                if (Directory.Exists(trenddir))
                {
                    if (File.Exists(trenddir + @"\bt_top_extra.png"))
                    {
                        PWSettings.ExtraScreenImage = trenddir + @"\bt_top_extra.png";
                    }
                    if (File.Exists(trenddir + @"\bt_top_extra.txt"))
                    {
                        PWSettings.ExtraScreenTitle = File.ReadAllText(trenddir + @"\bt_top_extra.txt").Trim();
                    }
                }
                topToolBar1.SetExtraButton(PWSettings.ExtraScreenTitle, PWSettings.ExtraScreenImage);
            }
            // The extra screen is built only when a title exists, so a missing bt_top_extra.txt
            // and an unset title hide it.
            if (PWSettings.ExtraScreenTitle != null && (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("extra")))
            {
                extraScreen = new ExtraScreen();
                extraScreen.BackColor = System.Drawing.Color.White;
                extraScreen.Dock = DockStyle.Fill;
                extraScreen.Location = new System.Drawing.Point(1, 81);
                extraScreen.Name = "extraScreen";
                extraScreen.Size = new System.Drawing.Size(943, 585);
                extraScreen.TabIndex = 3;
                extraScreen.Visible = false;
                extraScreen.SetTitle(PWSettings.ExtraScreenTitle);
                Controls.Add(extraScreen);
                _screens.Add("btExtra");
                topToolBar1.ShowButton("extra", true);
            }
            else
            {
                topToolBar1.ShowButton("extra", false);
            }

            // Help and update are actions, not screens, so they only get buttons and are not added
            // to the cycling order.
            if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("help"))
            {
                bottomToolBar1.ShowButton("help", true);
            }
            else
            {
                bottomToolBar1.ShowButton("help", false);
            }
            if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("update"))
            {
                bottomToolBar1.ShowButton("update", true);
            }
            else
            {
                bottomToolBar1.ShowButton("update", false);
                // Setting IgnoreUpdate makes later silent update checks return early in
                // CheckForUpdate.
                PWSettings.IgnoreUpdate = true;
            }
            // The settings screen itself comes from the designer. Only its button and its place in
            // the cycling order depend on the setting.
            if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings"))
            {
                bottomToolBar1.ShowButton("settings", true);
                _screens.Add("btSettings");
            }
            else
            {
                bottomToolBar1.ShowButton("settings", false);
            }
            ResumeLayout(false);
        }

        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            // Focusing and bringing the form to the front happen only on the first initialisation.
            if (!firsttime) return;

            Focus(); // set focus to mainform
            BringToFront();
        }

        /// <summary>
        /// Runs a non-silent update check. On an error the periodic check timer is stopped. Error
        /// code 4 also opens the support panel of the settings screen.
        /// </summary>
        private void ValidateAndCheckForUpdate()
        {
            if (PWSettings.ReadOnly) return;
            try
            {
                CheckForUpdate(false);
            }
            catch (PWPortalException pex)
            {
                tmUpdateCheck.Stop();
                PWMessageBox.Show(this, this._F("Error code {0}\n'{1}'", pex.ErrorCode, pex.Message),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (pex.ErrorCode == 4)
                {
                    GotoScreen("btSettings");
                    SettingsScreen.ShowPanel("support");
                }
            }
            catch (Exception ex)
            {
                tmUpdateCheck.Stop();
                PWMessageBox.Show(this, this._T(ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Screen names pick a panel and return at once if it was not built. Action names
        /// (btUpdates, btHelp, the USB buttons) do their work and leave newscreen null, so the
        /// current screen stays visible.
        /// </summary>
        private void ShowScreen(string name)
        {
            PWMainPanel newscreen = null;
            switch (name)
            {
                case "btReports":
                    if (graphsScreen == null) return;
                    newscreen = graphsScreen;
                    break;
                case "btSettings":
                    if (settingsScreen == null) return;
                    newscreen = settingsScreen;
                    break;
                case "btSchedules":
                    if (schedulesScreen == null) return;
                    newscreen = schedulesScreen;
                    break;
                case "btExtra":
                    if (extraScreen == null) return;
                    if (PWSettings.ExtraScreenTitle != null) newscreen = extraScreen;
                    break;
                case "btUpdates":
                    ValidateAndCheckForUpdate();
                    break;
                case "btHelp":
                    FileInfo mfile = PWApplication.GetManual();
                    if (mfile.Exists)
                    {
                        PWApplication.StartProgram(mfile);
                    }
                    else
                    {
                        PWMessageBox.Show(this, this._F("Could not find file '{0}'", mfile.FullName),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                case "btUSB":
                case "btUSBon":
                case "btUSBoff":
                    // With Shift held, the core threads are stopped and started again. Otherwise
                    // only the ports are checked. Both paths then flush the work file.
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        Valnelix.Core.PWCore.StopThreads();
                        Valnelix.Core.PWCore.StartThreads();
                    }
                    else
                    {
                        Valnelix.Core.PWCore.CheckPorts();
                    }
                    PWCore.FlushWorkFile();
                    break;
            }
            if (newscreen != null && currentScreen != null)
            {
                // The current screen's MayLeave handlers can veto the switch. The old screen then
                // stays shown.
                if (!currentScreen.CheckMayLeave())
                {
                    return;
                }
            }
            if (newscreen != null)
            {
                if (currentScreen != null)
                {
                    // The old screen is exited before it is hidden. The new screen takes over the
                    // old screen's bounds before it docks and comes to the front.
                    currentScreen.Exit(false);
                    newscreen.Location = currentScreen.Location;
                    newscreen.Size = currentScreen.Size;
                    currentScreen.Visible = false;
                }
                newscreen.Dock = DockStyle.Fill;
                newscreen.BringToFront();
                newscreen.Visible = true;
                newscreen.Invalidate();
                newscreen.Focus();
                currentScreen = newscreen;
                currentScreenName = name;
                // The back button is only usable while there is an earlier screen to return to.
                currentScreen.btBack.Enabled = _screenStack.Count > 0;
            }
        }

        /// <summary>
        /// Searches from the end for the current name, leaving pos at -1 if it is not found, then
        /// steps and wraps around. Example with [btReports, btSchedules, btSettings]: from
        /// btSettings, +1 gives 3, which wraps to btReports. From an unlisted screen, -1 gives -2,
        /// which wraps to btSettings.
        /// </summary>
        private void NextScreen(int dir)
        {
            int pos = _screens.Count - 1;
            for (; pos >= 0; pos--)
            {
                if (_screens[pos].CompareTo(currentScreenName) == 0)
                {
                    break;
                }
            }
            pos += dir;
            if (pos < 0) pos = _screens.Count - 1;
            else if (pos >= _screens.Count) pos = 0;
            ShowScreen(_screens[pos]);
        }


        private void topToolBar1_ButtonPressed(object sender, EventArgs e)
        {
            string name;
            // A PictureBox sender always leads to the reports screen. A PWImageControl's Name must
            // match a case in ShowScreen. Any other sender is ignored.
            if (sender is PictureBox)
            {
                name = "btReports";
            }
            else if (sender is PWImageControl)
            {
                name = ((PWImageControl)sender).Name;
            }
            else return;
            GotoScreen(name);
        }

        public static void GotoScreen(string name)
        {
            // create stack
            if (currentScreen != null && currentScreenName != name)
            {
                _screenStack.Push(currentScreenName);
            }
            Instance.ShowScreen(name);
        }

        private void bottomToolBar1_ButtonPressed(object sender, EventArgs e)
        {
            topToolBar1_ButtonPressed(sender, e);
        }

        internal void StartBackupWizard()
        {
            // The form closes only when the wizard process was started, that is when a non-null
            // result came back.
            if (PWApplication.StartProgramAndRestart(PWApplication.Paths.BackupWizardExe(null),
                PWSettings.DatabasePath, PWApplication.Paths.MainApplicationExe(null)) != null)
            {
                this.Close();
            }
        }

        internal void StartMeterWizard()
        {
            // The form stays disabled while the meter wizard runs modally. Afterwards the ModBus
            // threads are started again, the form is brought to the front, and the window state
            // saved before the wizard is restored.
            Enabled = false;
            FormWindowState ow = this.WindowState;
            LanmeNex.MainForm.ShowModal(this);
            Valnelix.Core.PWCore.StartModBusThreads(); // reload
            // this seems to cause the app to lose track of the order of the windows
            PWWin32.BringWindowToFront(Instance.Handle);
            this.WindowState = ow;
            Enabled = true;
        }

        internal void StartAddGatewayWizard()
        {
            // Any exception from the wizard or the reload is swallowed so the form is always
            // enabled again. After the threads restart, every module's update handler is called
            // with false.
            try
            {
                Enabled = false;
                FormWindowState ow = this.WindowState;
                AddModuleWizardForm.ShowModal(this); // does not implement IModalDialog interface
                PWCore.StartThreads(); // reload
                foreach (PWModule gw in PWModule.List)
                {
                    gw.CallUpdateHandler(false);
                }
                // this seems to cause the app to lose track of the order of the windows
                PWWin32.BringWindowToFront(Instance.Handle);
                this.WindowState = ow;
            }
            catch (Exception) { }
            Enabled = true;
        }

        internal void StartAddModuleWizard(PWNetwork netw)
        {
            try
            {
                // With no network given, the wizard opens only if at least one network is open.
                // The enumeration is used just to count them.
                if (netw == null)
                {
                    int count = 0;
                    foreach (PWNetwork nw in PWCore.OpenNetworks)
                    {
                        count++;
                    }
                    if (count == 0) return;
                }
                Enabled = false;
                FormWindowState ow = this.WindowState;
                AddModuleWizardForm.ShowModal(this, netw); // does not implement IModalDialog interface
                PWCore.StartThreads(); // reload
                foreach (PWModule m in PWModule.List)
                {
                    m.CallUpdateHandler(false);
                }
                // this seems to cause the app to lose track of the order of the windows
                PWWin32.BringWindowToFront(Instance.Handle);
                this.WindowState = ow;
            }
            catch (Exception) { }
            Enabled = true;
        }

        public static void EnableUpdateButton(bool enable)
        {
            Instance.bottomToolBar1.EnableUpdate(enable);
        }

        private bool CheckForUpdate(bool silent)
        {
            // With background firmware preparation on, the update button is disabled and no check
            // is made.
            if (PWSetting.GetByName("BackgroundFirmwarePreparation").Bool)
            { // don't request silent if full background firmware handling requested
                EnableUpdateButton(false);
                return false;
            }
            bool autostart = false;
            // While the add-module wizard is open, the check runs silently and only reports
            // whether an update exists, without asking anything.
            if (AddModuleWizardForm.Instance != null) { autostart = silent = true; }
            _silentUpdateCheck = silent;
            // A check the user starts clears an earlier "ignore", so declining once does not block
            // manual checks.
            if (!silent) { PWSettings.IgnoreUpdate = false; }
            if (PWSettings.ReadOnly || PWSettings.IgnoreUpdate) return false;
            bottomToolBar1.SetUpdate(false);
            bottomToolBar1.EnableUpdate(false);
            tmUpdateCheck.Stop();
            // Phase 1 of 2. While the portal thread is still checking, or right after it has been
            // asked to check, the method polls again in 5000 ms. The next tick enters with
            // _updatecheckstarted true and goes on to read the result.
            if (Valnelix.Core.Threads.PortalUpdateThread.IsCheckingForUpdate)
            {
                tmUpdateCheck.Interval = 5000;
                tmUpdateCheck.Start();
                return false; // already in progress
            }
            if (!_updatecheckstarted)
            {
                if (!silent) UseWaitCursor = true;
                _updatecheckstarted = true;
                Valnelix.Core.Threads.PortalUpdateThread.SetCheckUpdate();
                tmUpdateCheck.Interval = 5000;
                tmUpdateCheck.Start();
                return false;
            }
            _silentUpdateCheck = true; // we will restart timer here, so set this back to silent.
            // Phase 2: the timer is set to the next daily check, 86,400,000 ms, and that check
            // will be silent.
            tmUpdateCheck.Interval = 24 * 60 * 60 * 1000; // restart timer for next check
            tmUpdateCheck.Start();
            try
            {
                UseWaitCursor = true;
                bool start = false;
                PWEnum.UpdateType updatetype = PWPortal.AvailableUpdateType;

                bottomToolBar1.SetUpdate(updatetype != PWEnum.UpdateType.None);
                if (autostart)
                {
                    return updatetype != PWEnum.UpdateType.None;
                }

                int readmeindex = PWPortal.GetReadMeIndex();
                string question;
                if (readmeindex >= 0)
                {
                    question = updatetype == PWEnum.UpdateType.Software ? "{Source update available. Read Information?}" : "{Firmware update available. Read Information?}";
                    // In silent mode the dialog is given a timeout of 20 with Cancel as the
                    // default result. Cancel ends the check. Yes downloads the readme into a temp
                    // file and opens it. On a failure, Retry goes on to the update question and
                    // Cancel ends the check.
                    switch (PWMessageBox.Show(this, question, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information, silent ? 20 : 0, DialogResult.Cancel))
                    {
                        case DialogResult.Cancel: return false;
                        case DialogResult.Yes:
                            silent = false;
                            try
                            {
                                string tempfile = PWSettings.GetTempFileName("readme.rtf");
                                PWPortal.DownloadFile(PWPortal.GetFileUrl(readmeindex), tempfile);
                                if (Process.Start(tempfile) != null)
                                {
                                    MainForm.Instance.SendToBack();
                                    // Blocks the UI thread for 5 s after sending the form back,
                                    // while the readme opens.
                                    Thread.Sleep(5000);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (PWMessageBox.Show(this, this._F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), 
                                    MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry) break;
                                return false;
                            }
                            break;
                    }
                }
                switch (updatetype)
                {
                    case PWEnum.UpdateType.Software:
                        // Declining sets IgnoreUpdate, which makes later silent checks return
                        // early until the user asks again.
                        question = readmeindex >= 0 ? "{Start application update?}" : "{Source update available. Start application update?}";
                        start = PWMessageBox.Show(this, question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, silent ? 20 : 0, DialogResult.No) == DialogResult.Yes;
                        if (!start)
                        {
                            PWSettings.IgnoreUpdate = true;
                        }
                        else
                        {
                            string destfile = PWSettings.GetTempFileName(string.Format("{0}_Update.exe",
                            this._T("{Valnelix Source}").Replace(" ", "")));
                            // The update file's index follows the readme's. Example: readmeindex 0
                            // gives file 1; no readme (-1) gives file 0.
                            DownloadProgressPopup popup = new DownloadProgressPopup(
                                PWPortal.GetFileUrl(1 + readmeindex), destfile);
                            if (popup.ShowDialog(this) == DialogResult.OK)
                            {
                                PWClassObject.DisableLazyWrite = true;
                                string args = string.Format("/instpath=\"{0}\" /start=\"{1}\"",
                                    new FileInfo(ProgramFile).DirectoryName,
                                    new FileInfo(ProgramFile).FullName  );
                                Process p = PWApplication.StartProgram(new FileInfo(destfile), args);
                                if (p != null && !p.HasExited)
                                {
                                    // The "Stop" register value 1 makes FormClosing skip saving
                                    // the position and the closing splash while the installer
                                    // runs.
                                    PWProcess.SetRegisterValue(PWApplication.ApplicationId, "Stop", 1);
                                }
                            }
                            else if (popup.LastExeption != null)
                            {
                                PWMessageBox.Show(this, popup.LastExeption.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // Resetting start keeps a software update from also reaching the
                            // update-wizard launch below.
                            silent = true;
                            start = false;
                        }
                        break;
                    case PWEnum.UpdateType.Firmware:
                        question = readmeindex >= 0 ? "{Start update wizard?}" : "{Firmware update available. Start update wizard?}";
                        start = PWMessageBox.Show(this, question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, silent ? 20 : 0, DialogResult.No) == DialogResult.Yes;
                        if (!start)
                        {
                            PWSettings.IgnoreUpdate = true;
                        }
                        else
                        {
                            silent = false;
                        }
                        break;
                    default:
                        // The result is shown only when the check is non-silent, with a different
                        // message when there is no internet connection.
                        if (!silent)
                        {
                            if (PWPortal.HasInternetConnection)
                            {
                                PWMessageBox.Show(this, "{No updates.}");
                            }
                            else
                            {
                                PWMessageBox.Show(this, "{No internet. Check firewall.}");
                            }
                        }
                        return false;
                }

                if (start)
                {
                    Enabled = false;
                    // When the update wizard started, the method returns false. When it did not,
                    // the process error is shown and the form is enabled again.
                    if (PWApplication.StartProgramAndRestart(PWApplication.Paths.UpdateWizardExe(PWSettings.ApplicationPath),
                        PWSettings.DatabasePath, new FileInfo(ProgramFile)) == null)
                    {
                        PWMessageBox.Show(this, PWApplication.ProcessError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Enabled = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    PWMessageBox.Show(this, this._F("{Can not start Update:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early returns inside it. The next
                // call therefore starts again at phase 1, with the button enabled and the wait
                // cursor cleared.
                _updatecheckstarted = false;
                bottomToolBar1.EnableUpdate(true);
                UseWaitCursor = false;
            }
            return true;
        }

        private void tmUpdateCheck_Tick(object sender, EventArgs e)
        {
            CheckForUpdate(_silentUpdateCheck);
        }

        private void StoreWindowPosition()
        {
            // Only a visible window in Normal state with an open core is stored, so maximized or
            // minimized bounds never replace the restored size.
            if (!this.Visible || this.WindowState != FormWindowState.Normal || !PWCore.IsOpen)
            {
                return;
            }
            string thisapp = Path.GetFileName(ProgramFile);
            PWSetting.GetByName(thisapp + "WindowWidth").Int = this.Width;
            PWSetting.GetByName(thisapp + "WindowHeight").Int = this.Height;
            PWSetting.GetByName(thisapp + "WindowX").Int = this.Left;
            PWSetting.GetByName(thisapp + "WindowY").Int = this.Top;
        }

        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            StoreWindowPosition();
        }

        private void tmPorts_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Same stop protocol as the web server's window. The position is stored before minimizing,
        /// because StoreWindowPosition ignores any state other than Normal.
        /// </summary>
        private void tmHeartBeat_Tick(object sender, EventArgs e)
        {
            PWApplication.SetHeartBeat();
            if (PWApplication.StopRequested)
            {
                tmHeartBeat.Stop();
                this.StoreWindowPosition();
                this.WindowState = FormWindowState.Minimized;
                this.Close();
            }
        }

        private void tmSchedulesCheck_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped while the tick runs and restarted in finally. Ticks
                // therefore never overlap, even while a message box waits, and exceptions are
                // swallowed so checking never stops.
                tmSchedulesCheck.Stop();
                if (!PWCore.IsUpAndRunning || PWCore.IsInitializing) return;
                // The first tick after start-up only checks tariffs. The first online appliance
                // with no tariff for today gets a message with a timeout of 120, the settings
                // screen opens, and the loop stops there.
                if (!_inithandled)
                {
                    _inithandled = true;
                    foreach (PWAppliance app in PWAppliance.List)
                    {
                        if (app.Online)
                        {
                            PWTariff tariff = PWTariff.GetByDate(DateTime.Now, ((PWEnum.LogDataType)app.TariffType));
                            if (tariff == null || tariff.Id <= 0)
                            {
                                PWMessageBox.Show(this, this._F("{No '{0}' tariff for date {1}.}",
                                    PWTariff.TypeList[app.TariffType.ToString()].Title, DateTime.Now.ToShortDateString()),
                                    MessageBoxButtons.OK, MessageBoxIcon.Information, 120, DialogResult.No);
                                GotoScreen("btSettings");
                                break;
                            }
                        }
                    }
                    return;
                }

                // Later ticks do one of three things. If modules are waiting, they are flushed. If
                // a send was started, its result is reported. Otherwise changed schedules are
                // sent, unless automatic sending is off.
                if (SendScheduleThread.ModulesToSendCount > 0)
                { // flush waiting modules
                    SendScheduleThread.FlushWaitingModules();
                }
                else
                {
                    if (SendScheduleThread.WasSendingStarted)
                    {
                        SendScheduleThread.WasSendingStarted = false;
                        // The failed list is copied before it is cleared, so the report below
                        // still has it.
                        List<PWModule> faileds = new List<PWModule>(SendScheduleThread.FailedModules);
                        if (faileds.Count == 0)
                        {
                            PWMessageBox.Show(this, "{Finished sending schedules.}", MessageBoxButtons.OK, MessageBoxIcon.Information, 10, DialogResult.No);
                        }
                        else
                        {
                            SendScheduleThread.ClearFailedModules();
                            List<PWAppliance> failed = new List<PWAppliance>();
                            StringBuilder result = new StringBuilder();
                            StringBuilder line = new StringBuilder();
                            foreach (PWModule m in faileds)
                            {
                                if (m.Appliance == null) { continue; }
                                line.Append(m.Appliance.Name).Append(", ");
                                // Names are joined with ", ", and a line break is added once a
                                // line passes 80 characters. Modules without an appliance are
                                // skipped.
                                if (line.Length > 80)
                                {
                                    result.Append(line.ToString()).Append("\n");
                                    line = new StringBuilder();
                                }
                                failed.Add(m.Appliance);
                            }
                            if (line.Length > 0)
                            {
                                result.Append(line.ToString());
                            }
                            string failedappliances = result.ToString().Trim();
                            if (failed.Count > 0)
                            {
                                // After Trim, only the last comma is left over and Substring
                                // removes it. Example: "A, B, " trims to "A, B," and prints as "A,
                                // B".
                                if (PWMessageBox.Show(this, this._F("{Schedules sending failed for appliances\n{0}.\nResend?}", failedappliances.Substring(0,failedappliances.Length-1)),
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                {
                                    // Marking sending as started makes the next tick report the
                                    // result of the resend.
                                    SendScheduleThread.WasSendingStarted = true;
                                    SendScheduleThread.SendSchedules(failed);
                                }
                            }
                        }
                    }
                    else
                    {
                        List<PWAppliance> appliances = PWCore.GetChangedScheduleAppliances();
                        if (appliances.Count != 0 && !SendScheduleThread.NoAutoUpdateSchedules)
                        {
                            SendScheduleThread.WasSendingStarted = true;
                            SendScheduleThread.SendSchedules(appliances);
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                tmSchedulesCheck.Start();
            }
        }

        internal static void CheckFeatureExpiration()
        {
            // Runs at most once per calendar day, the date of the last run being kept in
            // _featureExpirationWarning.
            if (_featureExpirationWarning != DateTime.Now.Date)
            {
                // parse from string
                PWSettings.ProcessFeatures(PWSettings.ApplicationLicense, PWSettings.ApplicationFeatures);
                Dictionary<string, int> featurewarnings = PWSettings.FeatureExpirationWarnings;
                string available = PWSettings.AllowedFeatures;
                int ix = -1;
                foreach (char c in PWSettings.AllowedFeatures)
                {
                    ix++;
                    string s = c.ToString();
                    string featurename;
                    if (!PWSettings.ApplicationFeatureNames.TryGetValue(s, out featurename)) { continue; }
                    DateTime expires;
                    // The expiry key is the feature letter plus its two-digit position in
                    // AllowedFeatures; for example, 'B' at index 3 gives "B03". Eternal features,
                    // features without a date, and DateTime.MaxValue count as not expiring, and
                    // their warning entry is set to 0.
                    if (!PWSettings.EternalFeatures.Contains(s) && PWSettings.ApplicationFeatureExpirationDates.TryGetValue(string.Format("{0}{1:00}", s, ix), out expires) && expires != DateTime.MaxValue)
                    {
                        if (expires < DateTime.Now.Date)
                        {
                            // A warning is shown only while the letter has no entry in the
                            // warnings dictionary. The entry set to 1 then suppresses repeats.
                            if (!featurewarnings.ContainsKey(s))
                            {
                                PWMessageBox.Show(Form.ActiveForm, Instance._F("{License feature '{0}' is expired since {1}.}", featurename, PWFormat.ISODateString(expires)), 
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning, 20, DialogResult.OK);
                                featurewarnings[s] = 1;
                            }
                        }
                        else
                        {
                            DateTime now = DateTime.Now;
                            // Whole days between today and the expiry date. Example: an expiry 9
                            // days ahead gives 9, which is below 10, so a warning is shown. 10 or
                            // more days sets the entry to 0.
                            int days = (int)expires.Subtract(now.Date).TotalDays;
                            if (days < 10)
                            {
                                if (!featurewarnings.ContainsKey(s))
                                {
                                    PWMessageBox.Show(Instance, Instance._F("{License feature '{0}' expires after {1}.}", featurename, PWFormat.ISODateString(expires)), 
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning, 20, DialogResult.OK);
                                    featurewarnings[s] = 1;
                                }
                            }
                            else
                            {
                                featurewarnings[s] = 0;
                            }
                        }
                    }
                    else
                    {
                        featurewarnings[s] = 0;
                    }
                }
                // The updated warnings are written back to the settings and today is recorded, so
                // later calls on the same day do nothing.
                PWSettings.FeatureExpirationWarnings = featurewarnings;
                _featureExpirationWarning = DateTime.Now.Date;
            }            
        }
    }
}
