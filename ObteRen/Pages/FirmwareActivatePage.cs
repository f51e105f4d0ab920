/*
 * Drives the firmware activation step of an update wizard for one network as a timer-driven state
 * machine. Each tick of tmStatus polls the over-the-air worker for the network, refreshes list
 * rows and moves _status through the STAGE values: pre-checks, log retrieval, then activation of
 * SEDs, NRs, the NC and finally the MC. Each activation run is normally started only once the
 * previous run is no longer reported running. A timeout or leftover node brings up an Abort, Retry
 * or Ignore prompt, and Retry moves _status back one stage. A second timer drains the shared
 * RefreshedModules queue into the list while the page is visible, and BeforeNextPage blocks
 * leaving the page while NR activation still runs.
 */
namespace ObteRen.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Valnelix.Core;
    using Valnelix.Core.Threads;
    using Valnelix.Dal;
    using Valnelix.IO.DataTypes;
    using Valnelix.Images;
    using Valnelix.UI;
    using Valnelix.UI.Controls;

    /// <summary>
    /// Wizard page that sequences activation through tmStatus_Tick, keeps list rows current through
    /// two timers, and rejects Next while NR activation is still running.
    /// </summary>
    public class FirmwareActivatePage : UpdateWizardPage
    {
        private DateTime _starttime = DateTime.Now;
        /// <summary>
        /// Holds a STAGE value as an int, from 0 (START) to 6 (FINISHED); it is set to 99 when the
        /// page is hidden and to 7 once finished, and neither of those matches any case in
        /// tmStatus_Tick.
        /// </summary>
        private int _status = 0;
        /// <summary>
        /// These four lists are filled in OnShow with the online modules, sorted by type; of the
        /// four, only _nrs is read later, in the ACTIVATE_NC stage.
        /// </summary>
        private List<PWModule> _mcs = new List<PWModule>();
        private List<PWModule> _ncs = new List<PWModule>();
        private List<PWModule> _nrs = new List<PWModule>();
        private List<PWModule> _seds = new List<PWModule>();
        private PWListView lvModules;
        private Timer tmStatus;
        /// <summary>
        /// Row touched by the latest refresh; CheckWorkingModules scrolls it into view.
        /// </summary>
        private ListViewItem _lastupdateditem = null;
        private PWRtfBox rtfText;
        /// <summary>
        /// Earliest time the FINISHED stage may act; it is set to now plus 60 seconds when the MC
        /// run is started.
        /// </summary>
        private DateTime _rebuildDelay = DateTime.Now;
        /// <summary>
        /// Enabled from construction with a 200 ms interval, but its Tick handler is attached only
        /// while the page is shown.
        /// </summary>
        internal Timer tmInfoUpdate;
        private IContainer components = null;

        public FirmwareActivatePage()
        {
            this.InitializeComponent();
            this.lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(0x20);
            this.lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        /// <summary>
        /// Drains OTAThread's current-module reports for this network, refreshing one list row per
        /// report until GetCurrentModule returns null.
        /// </summary>
        private void CheckWorkingModules()
        {
            PWModule currentModule;
            while ((currentModule = OTAThread.GetCurrentModule(base.Network)) != null)
            {
                this.PWCore_onModuleInfoUpdate(currentModule);
                // Auto-scrolling is skipped while any mouse button is held, so the list does not
                // jump while the user is scrolling or dragging.
                if ((this._lastupdateditem != null) && Control.MouseButtons.Equals(MouseButtons.None))
                {
                    this._lastupdateditem.EnsureVisible();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Whenever NR activation is still running (status 4 with a live thread), leaving the page
        /// is cancelled; the user's choice only decides how the state machine continues.
        /// </summary>
        private void FirmwareActivatePage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            if (OTAThread.IsThreadRunning(base.Network) && (this._status == 4))
            {
                // The count shown is two less than the number OTAThread reports as left to do.
                int modulesToLeftToDo = OTAThread.GetModulesToLeftToDo(base.Network) - 2;
                // The extra arguments give the box a 600 timeout value and Ignore as its default
                // result.
                switch (PWMessageBox.Show(this, base._F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { modulesToLeftToDo, base.Network.NC.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, DialogResult.Ignore))
                {
                    case DialogResult.Abort:
                        ((MainForm) base.Wizard).CloseWindow();
                        return;

                    case DialogResult.Retry:
                        // Retry reopens the network, stops the NR run and returns to stage 3, so
                        // the next status tick starts a fresh NR activation after one second.
                        this.ReopenNetwork(5);
                        this.tmStatus.Interval = 0x3e8;
                        this._status = 3;
                        OTAThread.StopThread(base.Network);
                        base.Wizard.Status = "{Retrying failed nodes...}";
                        break;

                    default:
                        // Ignore clears the timeout and stops the NR run but keeps stage 4, so the
                        // next tick takes the not-running path and counts the unfinished NRs.
                        OTAThread.ClearTimeout(base.Network);
                        this._status = 4;
                        OTAThread.StopThread(base.Network);
                        break;
                }
                // Set for every choice except Abort, which has already closed the window and
                // returned.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// OnShow is raised both when the page appears and when it is hidden, so the Visible check
        /// tells the two apart.
        /// </summary>
        private void FirmwareActivatePage_OnShow(object sender, HandledEventArgs e)
        {
            if (!base.Visible)
            {
                // When the page is hidden, the status timer stops and the info handler is
                // detached, so it is attached only once per showing; status 99 matches no stage.
                this.tmStatus.Stop();
                this.tmInfoUpdate.Tick -= new EventHandler(this.tmInfoUpdate_Tick);
                this._status = 0x63;
            }
            else
            {
                // Columns are created only on the first showing; the list keeps them afterwards.
                if (this.lvModules.Columns.Count == 0)
                {
                    this.lvModules.Columns.Add("address", base._T("{Module}"), 0x4b, HorizontalAlignment.Left, null);
                    this.lvModules.Columns.Add("type", base._T("{Type}"), 70, HorizontalAlignment.Left, null);
                    this.lvModules.Columns.Add("appliance", base._T("{Appliance}"), 70, HorizontalAlignment.Left, null);
                    this.lvModules.Columns.Add("status", base._T("{Status}"), 70, HorizontalAlignment.Left, null);
                    this.lvModules.Columns.Add("firmware", base._T("{Firmware}"), 70, HorizontalAlignment.Left, null);
                    this.lvModules.Columns.Add("lastcontact", base._T("{Contact}"), 80, HorizontalAlignment.Right, null);
                    this.lvModules.Columns.Add("room", base._T("{Room}"), 120, HorizontalAlignment.Left, null);
                    // The network column exists only when several networks are supported, so its
                    // presence depends on that flag.
                    if (PWApplication.F_MultipleNetworks)
                    {
                        this.lvModules.Columns.Add("network", base._T("{Network}"), 0x41, HorizontalAlignment.Left, null);
                    }
                }
                this.tmInfoUpdate.Tick += new EventHandler(this.tmInfoUpdate_Tick);
                // A module whose row could not be added is skipped, and so is an offline one; the
                // type lists keep only online modules.
                foreach (PWModule module in base.ModulesToUpdate)
                {
                    ListViewItem item = Valnelix.UI.Util.AddModuleItem(this.lvModules, module);
                    if (item != null)
                    {
                        if (module.Online)
                        {
                            switch (module.Type)
                            {
                                case (int)PWModuleType.MC:
                                    this._mcs.Add(module);
                                    break;

                                case (int)PWModuleType.NC:
                                    this._ncs.Add(module);
                                    break;

                                case (int)PWModuleType.NR:
                                    this._nrs.Add(module);
                                    break;

                                case (int)PWModuleType.SEDUnknown:
                                case (int)PWModuleType.SEDScan:
                                case (int)PWModuleType.SEDSwitch:
                                    this._seds.Add(module);
                                    break;
                            }
                        }
                    }
                }
                // Every showing starts again from START, and the first tick comes after 500 ms.
                this._status = 0;
                this.tmStatus.Interval = 500;
                this.tmStatus.Start();
                // Only Previous is enabled; the page itself moves on through ToNextPage when
                // FINISHED completes.
                base.Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Previous;
            }
        }

        /// <summary>
        /// Designer layout: the text box fills the space above the module list, which is docked at
        /// the bottom. The 400 ms status interval set here is replaced with 500 ms in OnShow before
        /// the timer starts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvModules = new PWListView();
            this.tmStatus = new Timer(this.components);
            this.rtfText = new PWRtfBox();
            this.tmInfoUpdate = new Timer(this.components);
            base.SuspendLayout();
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.Dock = DockStyle.Bottom;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new Point(4, 0x67);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new Size(0x1ec, 0xa7);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 1;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = View.Details;
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new EventHandler(this.tmStatus_Tick);
            this.rtfText.Dock = DockStyle.Fill;
            this.rtfText.ForeColor = Color.Black;
            this.rtfText.Location = new Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Activating new firmware.\\}\\b\\par\r\n}\r\n";
            this.rtfText.Size = new Size(0x1ec, 0x67);
            this.rtfText.TabIndex = 0x2a;
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            base.Controls.Add(this.rtfText);
            base.Controls.Add(this.lvModules);
            base.Name = "FirmwareActivatePage";
            base.BeforeNextPage += new PageCancelEventHandler(this.FirmwareActivatePage_BeforeNextPage);
            base.OnShow += new PageHandledEventHandler(this.FirmwareActivatePage_OnShow);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Refreshes a module's row and colours it by the phase of its firmware update: green for
        /// "online", black for "waiting", and unchanged otherwise. The status cell shows the phase,
        /// wrapped in braces for translation.
        /// </summary>
        private void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            try
            {
                // Stored even when RefreshModuleItem returns null, so CheckWorkingModules only
                // scrolls when a row was actually found.
                ListViewItem item = this._lastupdateditem = Valnelix.UI.Util.RefreshModuleItem(this.lvModules, mod);
                FirmwareUpdate update = PWPortal.GetFirmwareUpdate(mod);
                if ((item != null) && (update != null))
                {
                    if (update.Phase == "online")
                    {
                        item.ForeColor = Color.Green;
                    }
                    else if (update.Phase == "waiting")
                    {
                        item.ForeColor = Color.Black;
                    }
                    // The "status" key matches the column name given in OnShow; any exception in
                    // this method is swallowed, so callers looping over modules continue.
                    item.SubItems["status"].Text = base._T("{" + update.Phase + "}");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs every 200 ms while visible and applies refreshes queued in the shared
        /// RefreshedModules list.
        /// </summary>
        private void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            // The count check is done without the lock as a quick test; an item added just after
            // it is picked up on a later tick.
            if (base.Visible && (RefreshedModules.Count != 0))
            {
                List<PWModule> modules;
                // The list is copied and cleared under the lock, so row updates run without
                // holding it and producers are blocked only briefly.
                lock (RefreshedModules)
                {
                    modules = new List<PWModule>(RefreshedModules);
                    RefreshedModules.Clear();
                }
                foreach (PWModule module in modules)
                {
                    // The queue is shared, so only modules of this page's network are applied.
                    if (module.Network == base.Network)
                    {
                        this.PWCore_onModuleInfoUpdate(module);
                    }
                }
            }
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            int leftToDo;
            bool ignored;
            // While hidden or while a modal box is up, the tick returns without stopping the
            // timer, so it simply tries again next interval.
            if (!base.Visible || PWMessageBox.IsShowingModal)
            {
                return;
            }
            FirmwareUpdate mcUpdate = null,
            ncUpdate = null;
            // The timer is stopped for the whole tick because the message boxes below pump
            // messages and would otherwise let ticks re-enter. It is restarted at the end, so the
            // early returns after CloseWindow leave it stopped.
            this.tmStatus.Stop();
            // One second is the default pace; some stages change it below before the restart.
            this.tmStatus.Interval = 0x3e8;
            PWCore.CheckForClosedPorts();
            this.CheckWorkingModules();
            // The int is cast to STAGE; the values 7 and 99 match no case, so a tick in those
            // states only polls modules.
            switch ((STAGE) this._status)
            {
                case STAGE.START:
                    base.Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Previous;
                    base.Wizard.Status = "{Activating firmware on nodes...}";
                    ncUpdate = PWPortal.GetFirmwareUpdate(base.Network.NC);
                    // The NC and MC each pass if they have no update, are up to date, or are ready
                    // for activation or reset; otherwise the wizard closes.
                    if ((ncUpdate != null) && !ncUpdate.IsUpToDate && !ncUpdate.ReadyForActivate && !ncUpdate.ReadyForReset)
                    {
                        PWMessageBox.Show(this, base._F("{NC '{0}' is not updated. Exit}", new object[] { base.Network.NC.Name }), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ((MainForm) base.Wizard).CloseWindow();
                        return;
                    }
                    mcUpdate = PWPortal.GetFirmwareUpdate(base.Network.MC);
                    if ((mcUpdate != null) && !mcUpdate.IsUpToDate && !mcUpdate.ReadyForActivate && !mcUpdate.ReadyForReset)
                    {
                        PWMessageBox.Show(this, base._F("{MC '{0}' is not updated. Exit}", new object[] { base.Network.MC.Name }), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ((MainForm) base.Wizard).CloseWindow();
                        return;
                    }
                    // The confirmation is skipped when AutoActivate is set; any answer other than
                    // Yes closes the wizard.
                    if (!UpdateWizardPage.AutoActivate && (PWMessageBox.Show(this, "{During activation, the nodes will switch off and on again!}", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes))
                    {
                        ((MainForm) base.Wizard).CloseWindow();
                        return;
                    }
                    this._status = 1;
                    break;

                case STAGE.GET_LOGDATA:
                    base.Wizard.Status = "{Retrieving last log data...}";
                    // The log-data run is started without waiting; the next stage waits until it
                    // is no longer running.
                    OTAThread.StartThread(base.Network, base.ModulesToUpdate, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.GetLogData);
                    this._status = 2;
                    break;

                case STAGE.ACTIVATE_SEDS:
                    if (OTAThread.IsThreadRunning(base.Network))
                    {
                        break;
                    }
                    base.Wizard.Status = "{Activating firmware on nodes...}";
                    OTAThread.StartThread(base.Network, base.ModulesToUpdate, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.UpdateSeds);
                    this._status = 3;
                    break;

                case STAGE.ACTIVATE_NRS:
                    base.Wizard.Status = "{Activating firmware on nodes...}";
                    // The thread still running here is the SED run started in the previous stage.
                    if (OTAThread.IsThreadRunning(base.Network))
                    {
                        if (OTAThread.HasTimedOut(base.Network))
                        {
                            // Unlike the module prompts, this count is shown as OTAThread reports
                            // it, and the box defaults to Retry.
                            leftToDo = OTAThread.GetModulesToLeftToDo(base.Network);
                            OTAThread.StopThread(base.Network);
                            switch (PWMessageBox.Show(this, base._F("{'{0}' SEDs of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { leftToDo, base.Network.NC.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, DialogResult.Retry))
                            {
                                case DialogResult.Abort:
                                    ((MainForm) base.Wizard).CloseWindow();
                                    return;

                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 0x3e8;
                                    // Retry goes back to ACTIVATE_SEDS, which restarts the SED
                                    // run. Ignore matches no case, keeps stage 3 and starts the NR
                                    // run once the thread is no longer running.
                                    this._status = 2;
                                    base.Wizard.Status = "{Retrying failed nodes...}";
                                    break;
                            }
                        }
                        // Any outcome that does not close the window leaves the next tick four
                        // seconds away, since this line runs after the prompt.
                        this.tmStatus.Interval = 0xfa0;
                    }
                    else
                    {
                        OTAThread.StartThread(base.Network, base.ModulesToUpdate, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.UpdateNrs);
                        this._status = 4;
                    }
                    break;

                case STAGE.ACTIVATE_NC:
                    // While the NR run is active, this stage only checks for a timeout; the NC is
                    // started only after Ignore or once the run has ended.
                    if (OTAThread.IsThreadRunning(base.Network))
                    {
                        // ignored becomes true only when the user chooses Ignore; only then does the
                        // code fall through to starting the coordinator.
                        ignored = false;
                        if (OTAThread.HasTimedOut(base.Network))
                        {
                            // A timeout stops the NR run and prompts; Retry returns to stage 3 to
                            // rerun the NRs.
                            leftToDo = OTAThread.GetModulesToLeftToDo(base.Network) - 2;
                            OTAThread.StopThread(base.Network);
                            switch (PWMessageBox.Show(this, base._F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { leftToDo, base.Network.NC.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, DialogResult.Retry))
                            {
                                case DialogResult.Abort:
                                    ((MainForm) base.Wizard).CloseWindow();
                                    return;

                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 0x3e8;
                                    this._status = 3;
                                    base.Wizard.Status = "{Retrying failed nodes...}";
                                    break;

                                default:
                                    ignored = true;
                                    break;
                            }
                        }
                        if (!ignored)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // An NR counts as unfinished if it is ready for activation but not
                        // activated, or ready for reset but not reset. Example: three NRs, one
                        // activated, one ready for reset but not reset, one with no update, gives
                        // leftToDo 1.
                        leftToDo = 0;
                        List<PWModule> list = new List<PWModule>(this._nrs);
                        foreach (PWModule module in list)
                        {
                            FirmwareUpdate update = PWPortal.GetFirmwareUpdate(module);
                            if ((update != null) && ((update.ReadyForActivate && !update.IsActivated) || (update.ReadyForReset && !update.IsReset)))
                            {
                                leftToDo++;
                            }
                        }
                        if (leftToDo > 0)
                        {
                            ignored = false;
                            DialogResult result = DialogResult.Retry;
                            switch (PWMessageBox.Show(this, base._F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { leftToDo, base.Network.NC.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, result))
                            {
                                case DialogResult.Abort:
                                    ((MainForm) base.Wizard).CloseWindow();
                                    return;

                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 0x3e8;
                                    this._status = 3;
                                    base.Wizard.Status = "{Retrying failed nodes...}";
                                    break;

                                default:
                                    // Ignore clears the timeout and falls through to starting the
                                    // NC; Retry breaks out and returns to stage 3.
                                    OTAThread.ClearTimeout(base.Network);
                                    ignored = true;
                                    break;
                            }
                            if (!ignored)
                            {
                                break;
                            }
                        }
                    }
                    // The NC run starts only if its update is ready; either way the stage advances
                    // to 5, so an NC without a pending update skips straight to the MC stage.
                    ncUpdate = PWPortal.GetFirmwareUpdate(base.Network.NC);
                    if ((ncUpdate != null) && (ncUpdate.ReadyForActivate || ncUpdate.ReadyForReset))
                    {
                        OTAThread.StartThread(base.Network, null, null, OTAThread.OTASTAGE.UpdateNc);
                    }
                    this._status = 5;
                    break;

                case STAGE.ACTIVATE_MC:
                    // The thread running here is the NC run; on timeout it is stopped, and the
                    // next tick takes the else path.
                    if (OTAThread.IsThreadRunning(base.Network))
                    {
                        if (OTAThread.HasTimedOut(base.Network))
                        {
                            OTAThread.StopThread(base.Network);
                        }
                    }
                    else
                    {
                        ncUpdate = PWPortal.GetFirmwareUpdate(base.Network.NC);
                        // The prompt appears only if the run timed out and the NC is neither up to
                        // date, activated nor reset; otherwise the MC step proceeds.
                        if ((((ncUpdate != null) && OTAThread.HasTimedOut(base.Network)) && (!ncUpdate.IsUpToDate && !ncUpdate.IsActivated)) && !ncUpdate.IsReset)
                        {
                            switch (PWMessageBox.Show(this, base._F("{NC '{0}' of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { ncUpdate.Module.Name, base.Network.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation))
                            {
                                case DialogResult.Abort:
                                    ((MainForm) base.Wizard).CloseWindow();
                                    return;

                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 0x3e8;
                                    // Retry returns to ACTIVATE_NC, which restarts the NC run.
                                    // Ignore clears the timeout and stays in this stage, and Abort
                                    // closes the window.
                                    this._status = 4;
                                    base.Wizard.Status = "{Retrying failed nodes...}";
                                    break;

                                case DialogResult.Ignore:
                                    OTAThread.ClearTimeout(base.Network);
                                    break;
                            }
                        }
                        else
                        {
                            mcUpdate = PWPortal.GetFirmwareUpdate(base.Network.MC);
                            // The MC run starts only if its update is ready, but the stage
                            // advances either way.
                            if ((mcUpdate != null) && (mcUpdate.ReadyForReset || mcUpdate.ReadyForActivate))
                            {
                                OTAThread.StartThread(base.Network, null, null, OTAThread.OTASTAGE.UpdateMc);
                            }
                            this.tmStatus.Interval = 0x3e8;
                            // FINISHED waits 60 seconds from here; at one-second ticks, that is
                            // about sixty ticks that do nothing but poll modules.
                            this._rebuildDelay = DateTime.Now.AddSeconds(60.0);
                            this._status = 6;
                        }
                    }
                    break;

                case STAGE.FINISHED:
                    // Until the delay has passed, each tick only polls modules.
                    if (this._rebuildDelay <= DateTime.Now)
                    {
                        // The MC run is stopped on timeout; the page never advances while a run is
                        // still reported as running.
                        if (OTAThread.IsThreadRunning(base.Network))
                        {
                            if (OTAThread.HasTimedOut(base.Network))
                            {
                                OTAThread.StopThread(base.Network);
                            }
                            break;
                        }
                        mcUpdate = PWPortal.GetFirmwareUpdate(base.Network.MC);
                        // Same rule as for the NC: the prompt appears only after a timeout with
                        // the MC not up to date, activated or reset; Retry returns to ACTIVATE_MC.
                        if ((((mcUpdate != null) && OTAThread.HasTimedOut(base.Network)) && (!mcUpdate.IsUpToDate && !mcUpdate.IsActivated)) && !mcUpdate.IsReset)
                        {
                            switch (PWMessageBox.Show(this, base._F("{MC '{0}' of network '{1}' not activated or reset. Retry, Ignore or Exit?}", new object[] { mcUpdate.Module.Name, base.Network.Name }), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation))
                            {
                                case DialogResult.Abort:
                                    ((MainForm) base.Wizard).CloseWindow();
                                    return;

                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 0x3e8;
                                    this._status = 5;
                                    base.Wizard.Status = "{Retrying failed nodes...}";
                                    break;

                                case DialogResult.Ignore:
                                    OTAThread.ClearTimeout(base.Network);
                                    break;
                            }
                        }
                        else
                        {
                            base.Wizard.Status = base._T("{Ready.}");
                            base.Wizard.ToNextPage();
                            // Moves _status to 7, which matches no stage, so further ticks only
                            // poll modules until the page is hidden.
                            this._status++;
                        }
                    }
                    break;
            }
            this.tmStatus.Start();
        }

        /// <summary>
        /// The values 0 to 6 are the integers stored in _status and set by the literal assignments
        /// in the tick and BeforeNextPage handlers, so their order must not change.
        /// </summary>
        private enum STAGE
        {
            START,
            GET_LOGDATA,
            ACTIVATE_SEDS,
            ACTIVATE_NRS,
            ACTIVATE_NC,
            ACTIVATE_MC,
            FINISHED
        }
    }
}
