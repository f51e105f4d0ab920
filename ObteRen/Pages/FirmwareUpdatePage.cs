/*
 * Walks a set of network modules through a firmware update, shown as one wizard page with a row
 * per module. A timer drives a state machine (_status 0 to 7): it starts OTAThread to read stored
 * firmware versions, then to send firmware to modules that need an image, retries failures, and
 * finally closes the window, moves to the next page or leaves activation to the user. The
 * PWPortal.FirmwareUpdates record of each module is the shared state. The thread updates it, and
 * PWCore_onModuleInfoUpdate repaints the row from it. A second timer copies modules queued in
 * RefreshedModules into the list. Leaving the page is blocked while the MC or NC is still
 * unprepared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using PWU = Valnelix.UI.Util;
using Valnelix.Dal;
using Valnelix.IO.DataTypes;
using Valnelix.Util;
using Valnelix.Core.Threads;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.UI;

namespace ObteRen.Pages
{
    public partial class FirmwareUpdatePage : UpdateWizardPage
    {
        /// <summary>
        /// Modules keyed by Name, so one name is listed once. ResetList fills them by module type,
        /// and their values are joined into _updatemods.
        /// </summary>
        private SortedList<string, PWModule> _updatemcs = new SortedList<string, PWModule>();
        private SortedList<string, PWModule> _updatencs = new SortedList<string, PWModule>();
        private SortedList<string, PWModule> _updatenrs = new SortedList<string, PWModule>();
        private SortedList<string, PWModule> _updateseds = new SortedList<string, PWModule>();

        /// <summary>
        /// Modules handed to OTAThread. ResetList orders them as the _updatenrs values, then
        /// _updatencs, then _updatemcs. The retry step and BeforeNextPage can narrow it.
        /// </summary>
        private List<PWModule> _updatemods = new List<PWModule>();

        /// <summary>
        /// Step of the tmStatus state machine, 0 to 7. Reset to 0 on each show and on a retry. Set
        /// back to 2 to resend firmware.
        /// </summary>
        private int _status = 0;
        /// <summary>
        /// Set each time state 0 begins a round.
        /// </summary>
        private DateTime _starttime = DateTime.Now;
        /// <summary>
        /// Row last added or refreshed by PWCore_onModuleInfoUpdate. CheckWorkingModules scrolls it
        /// into view.
        /// </summary>
        private ListViewItem _lastupdateditem = null;
        /// <summary>
        /// Counts automatic retries in state 5. After four of them the user is asked instead.
        /// </summary>
        private int _failedretrycnt = 0;

        public FirmwareUpdatePage()
        {
            InitializeComponent();

            // The 32 and 20 pixel lists serve the large and small icon views.
            // PWCore_onModuleInfoUpdate also draws status icons into the small list.
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            // Count is read outside the lock, only as a cheap early exit.
            if (!Visible || RefreshedModules.Count <= 0) return;

            List<PWModule> l;
            // The queue is copied and emptied under the lock, so rows are repainted without
            // holding it.
            lock (RefreshedModules)
            {
                l = new List<PWModule>(RefreshedModules);
                RefreshedModules.Clear();
            }

            foreach (PWModule mod in l)
            {
                // The queue can hold modules of other networks. Only this page's network gets
                // rows.
                if (mod.Network != Network) continue;

                PWCore_onModuleInfoUpdate(mod);
            }
        }

        /// <summary>
        /// Runs both when the page appears and when it goes away. Visible tells the two apart.
        /// </summary>
        void FirmwareUpdatePage_OnShow(object sender, HandledEventArgs e)
        {
            _status = 0;
            if (!Visible)
            {
                tmStatus.Stop();
                // Unhooking on hide balances the += on every show, so the handler is never
                // attached twice.
                tmInfoUpdate.Tick -= tmInfoUpdate_Tick;
            }
            else
            {
                // Columns are created only once. Their names are the keys used by SubItems["..."]
                // in PWCore_onModuleInfoUpdate.
                if (lvModules.Columns.Count == 0)
                {
                    lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("status", _T("{Status}"), 120, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("newfirmware", _T("{New}"), 70, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
                    lvModules.Columns.Add("time", _T("{Time}"), 80, HorizontalAlignment.Right, null);
                    if (PWApplication.F_MultipleNetworks)
                        lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
                }

                tmInfoUpdate.Tick += new EventHandler(tmInfoUpdate_Tick);
                // The loop works on a copy because ModulesToUpdate is changed inside it. An
                // offline module with no session info after VALNELIX_FW2EPOCH is marked as not in
                // the network and dropped from the update.
                foreach (PWModule item in new List<PWModule>(ModulesToUpdate))
                {
                    if (!item.Online && item.LastSessionInfoDate <= Constant.VALNELIX_FW2EPOCH)
                    {
                        item.NotInNetWork = true;
                        ModulesToUpdate.Remove(item);

                        PWPortal.FirmwareUpdates.Remove(item);
                    }
                }
                // Builds the per-type lists and the OTAThread module list from what is left after
                // the removals above.
                ResetList();

                // The first tick comes after 500 ms and runs state 0.
                tmStatus.Interval = 500;
                tmStatus.Start();

                Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
            }
        }

        /// <summary>
        /// Rebuilds the OTAThread module list and resets each module's update record, so a retry
        /// starts from a clean state. Any module without a record gets a new one in
        /// PWPortal.FirmwareUpdates.
        /// </summary>
        private void ResetList()
        {
            _updatemcs.Clear();
            _updatencs.Clear();
            // _updateseds is not touched here.
            _updatenrs.Clear();
            
            List<PWModule> mods = new List<PWModule>(ModulesToUpdate);
            foreach (PWModule mod in mods)
            {
                FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                if (firmwareupdate == null)
                {
                    PWPortal.FirmwareUpdates.Add(mod, firmwareupdate = new FirmwareUpdate(mod));
                }
                // Remembers whether the relay was open before the update.
                firmwareupdate.WasSwitchedOff = !mod.RelayClosed;
                firmwareupdate.ReadyForActivate = firmwareupdate.ReadyForReset = false;
                // Every module starts as needing an image. The version check in states 0 and 1 can
                // later change the flag.
                firmwareupdate.NeedsImage = true;

                // NR and NC go to _updatemcs, MC to _updatencs, and the SED types to _updatenrs.
                // Other types are not put into any of these lists.
                switch (mod.Type)
                {
                    case (int)PWModuleType.NR:
                    case (int)PWModuleType.NC:
                        if (!_updatemcs.ContainsKey(mod.Name)) _updatemcs.Add(mod.Name, mod);
                        break;
                    case (int)PWModuleType.MC:
                        if (!_updatencs.ContainsKey(mod.Name)) _updatencs.Add(mod.Name, mod);
                        break;
                    case (int)PWModuleType.SEDScan:
                    case (int)PWModuleType.SEDSense:
                    case (int)PWModuleType.SEDSwitch:
                    case (int)PWModuleType.SEDUnknown:
                        if (!_updatenrs.ContainsKey(mod.Name)) _updatenrs.Add(mod.Name, mod);
                        break;
                }
                PWCore_onModuleInfoUpdate(mod);
            }

            // Resulting order: SED modules, then MC, then NR and NC. Within each group, modules
            // are sorted by name.
            _updatemods = new List<PWModule>(_updatenrs.Values);
            _updatemods.AddRange(_updatencs.Values);
            _updatemods.AddRange(_updatemcs.Values);
        }

        /// <summary>
        /// Adds or refreshes the list row of one module from its firmware record and colours it.
        /// Any exception is swallowed, so a row refresh never interrupts the caller.
        /// </summary>
        private void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            try
            {
                // Modules with no session info after VALNELIX_FW2EPOCH get no list row.
                if (mod.LastSessionInfoDate <= Constant.VALNELIX_FW2EPOCH) return;

                // AddModuleItem returns the row the module's cells are written to, which is
                // remembered for scrolling.
                ListViewItem item = _lastupdateditem = PWU.AddModuleItem(lvModules, mod);

                FirmwareUpdate fwudate = PWPortal.GetFirmwareUpdate(mod);
                if (fwudate == null)
                {
                    // A module with no update record is shown greyed out with an Off icon.
                    item.ForeColor = Color.LightGray;
                    item.ImageKey = Valnelix.Images.Util.MakeStatusIcon(lvModules.SmallImageList, mod.ImageName, PWEnum.SwitchState.Off, false);
                    return;
                }
                item.SubItems["newfirmware"].Text = fwudate.FirmwareDate;
                // A running step shows its phase and percentage, for example "{sending}" at 42
                // gives the translated phase followed by "42%". At 0 or 100 only the phase is
                // shown.
                item.SubItems["status"].Text = (fwudate.Progress > 0 && fwudate.Progress < 100) ? string.Format("{0} {1}%", _T("{" + fwudate.Phase + "}"), fwudate.Progress) : _T("{" + fwudate.Phase + "}");
                // Duration is written as minutes:seconds, for example 125 s gives "2:05".
                if (fwudate.Duration.TotalSeconds > 0) item.SubItems["time"].Text = string.Format("{0}:{1:00}", fwudate.Duration.Minutes, fwudate.Duration.Seconds);

                // Green means the module is idle (progress 0 or 100) and is either ready for reset
                // or activation, or already has the new firmware with a matching firmware date.
                // Otherwise red marks "failed", blue an online module still needing an image,
                // black an online module and light grey an offline one.
                if ((fwudate.Progress == 0 || fwudate.Progress == 100) && !(!fwudate.ReadyForReset && (mod.FirmwareDate != fwudate.FirmwareDate || !fwudate.IsUpToDate) && !fwudate.ReadyForActivate)) 
                    item.ForeColor = Color.Green;
                else if (fwudate.Phase == "failed") 
                    item.ForeColor = Color.Red;
                else if (mod.Online) 
                    item.ForeColor = fwudate.NeedsImage ? Color.Blue : Color.Black;
                else
                    item.ForeColor = Color.LightGray;
            }
            catch { }
        }
        /// <summary>
        /// Refreshes the row of each module OTAThread reports as current, until it reports none.
        /// </summary>
        void CheckWorkingModules()
        {
            PWModule working;
            while ((working = OTAThread.GetCurrentModule(Network)) != null)
            {
                PWCore_onModuleInfoUpdate(working);
                // Scrolling is skipped while a mouse button is held, so the list does not jump
                // under the user.
                if (_lastupdateditem != null && MouseButtons == MouseButtons.None)
                    _lastupdateditem.EnsureVisible();
            }
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // Ticks are ignored while a modal message box is up.
            if (!Visible || PWMessageBox.IsShowingModal) return;

            // The timer is stopped while the tick works, since a message box can be shown inside
            // it. It is restarted at the end. A return skips the restart, and the timer then stays
            // off.
            tmStatus.Stop();

            PWCore.CheckForClosedPorts();

            CheckWorkingModules();
            // A network that OTAThread flags for reopening is reopened before the state step runs.
            if (OTAThread.NetworkNeedsReopend(Network))
            {
                ReopenNetwork(10);
            }

            switch (_status)
            {
                case 0:
                    _starttime = DateTime.Now;

                    Wizard.Status = "{Checking stored firmware on nodes...}";
                    OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.GetVersions);
                    _status++;

                    // The next tick comes 30 s later, giving the version check time to run before
                    // polling starts.
                    tmStatus.Interval = 30000;
                    break;
                case 1:
                    tmStatus.Interval = 1000;
                    // State 1 polls every second until the version thread ends.
                    if (OTAThread.IsThreadRunning(Network))
                    {
                        Wizard.Status = _F("{Checking stored firmware on nodes: {0} left.}", OTAThread.GetModulesToLeftToDo(Network));
                    }
                    else 
                        _status++;
                    break;
                case 2: 
                    // State 2 counts modules still needing an image. Only if there are any is
                    // firmware sending started. Otherwise the thread is stopped.
                    int cnt = 0;
                    // Check modules to prepare
                    foreach (PWModule mod in ModulesToUpdate)
                    {
                        FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                        if (firmwareupdate == null)
                            continue;
                        if (firmwareupdate.NeedsImage) 
                            cnt++;
                    }

                    if (cnt > 0)
                    {
                        Wizard.Status = "{Sending firmware to nodes...}";
                        OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.SendFirmware);
                        OTAThread.KickThread(Network);
                    }
                    else
                        OTAThread.StopThread(Network);
                    _status++;
                    break;
                case 3:
                    if (OTAThread.IsThreadRunning(Network))
                    {
                        OTAThread.KickThread(Network);
                        Wizard.Status = _F("{Sending firmware to nodes: {0} left.}", OTAThread.GetModulesToLeftToDo(Network));
                    }
                    else
                    {
                        // Once sending ends, an offline MC makes the user reconnect. The network
                        // is reopened and state 2 sends again.
                        if (!Network.MC.Online)
                        {
                            PWMessageBox.Show(this, _F("{Problems with MC '{0}' of network '{1}', please reconnect.}", Network.MC.Name, Network.Name), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, 720, DialogResult.None);
                            ReopenNetwork(10);

                            _status = 2;
                        }
                        else
                            _status++;
                    }
                        
                    break;
                // State 4 only moves on, adding one tick before the retry check.
                case 4: _status++;
                    break;
                case 5:
                    // State 5 retries modules that failed, or that still need an image and are not
                    // ready. Their records are cleared before the retry.
                    List<PWModule> retrymods = new List<PWModule>();
                    foreach (PWModule mod in ModulesToUpdate)
                    {
                        FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                        if (firmwareupdate == null)
                            continue;
                        if (firmwareupdate.FailedCount > 0 || (firmwareupdate.NeedsImage && !firmwareupdate.ReadyForReset && !firmwareupdate.ReadyForActivate))
                        {
                            retrymods.Add(mod);

                            firmwareupdate.Phase = "";
                            firmwareupdate.ReadyForActivate = firmwareupdate.ReadyForReset = false;
                            firmwareupdate.FailedCount = 0;
                        }
                    }
                    if (retrymods.Count > 0)
                    {
                        // With any of the auto flags set, up to four retries start again at state
                        // 0 with only the failed modules. The fifth time, the user is asked.
                        if ((++_failedretrycnt < 5) && (AutoRestartSourceAfterPreparation || AutoActivate || AutoUpdate))
                        {
                            _updatemods = retrymods;
                            _status = 0;
                            break;
                        }

                        // 600 is passed when one of these auto flags is set and 0 otherwise, with
                        // Retry as the default result.
                        int milli = (AutoUpdate || AutoRestartSourceAfterPreparation || AutoRestartSource) ? 600 : 0;
                        switch (PWMessageBox.Show(this, "{Not all nodes updated. Retry?}", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Asterisk, milli, DialogResult.Retry))
                        {
                            case DialogResult.Retry:
                                ReopenNetwork(5);
                                // A manual retry rebuilds the lists from all of ModulesToUpdate,
                                // not only the failed modules.
                                ResetList();
                                _status = 0;
                                break;
                            case DialogResult.Ignore:
                                _status++;
                                break;
                            default:
                                ((MainForm)Wizard).CloseWindow();
                                return;
                        }
                    }
                    else
                        _status++;
                    break;
                case 6:
                    // State 6 counts modules ready for reset or activation and refreshes their
                    // rows on the way.
                    int readyCount = 0;
                    foreach (PWModule mod in ModulesToUpdate)
                    {
                        PWCore_onModuleInfoUpdate(mod);

                        FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                        if (firmwareupdate == null || (!firmwareupdate.ReadyForReset && !firmwareupdate.ReadyForActivate))
                            continue;
                        readyCount++;
                    }
                    tmStatus.Interval = 1000;
                    if (readyCount == 0)
                    {
                        Wizard.Status = "{No update required.}";

                        // Parsed as (MainForm.Count == 0 && !AutoRestartSourceAfterPreparation) ||
                        // AutoRestartSource. Only then is the user told before the window closes.
                        if (MainForm.Count == 0 && !AutoRestartSourceAfterPreparation || AutoRestartSource)
                        {
                            PWMessageBox.Show(this, "{No need for update. Exit.}", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            Terminate = true;
                        }

                        ((MainForm)Wizard).CloseWindow();
                        return;
                    }
                    else
                    {
                        Wizard.Status = "{All nodes prepared.}";

                        FirmwareUpdate fwudate = PWPortal.GetFirmwareUpdate(Network.NC);
                        // If the network's NC is still not up to date and not ready to activate,
                        // or is waiting for reset, versions are read again. State 7 waits for
                        // that.
                        if (fwudate != null && ((!fwudate.IsUpToDate && !fwudate.ReadyForActivate) || fwudate.ReadyForReset))
                            OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.GetVersions);
                    }
                    _status++;
                    break;
                case 7:
                    // State 7 keeps ticking, and the timer keeps restarting, until any version
                    // read has finished.
                    if (OTAThread.IsThreadRunning(Network))
                    {
                        break;
                    }
                    else
                        _status++;

                    // The window is closed here when preparing was all that was asked, or when the
                    // wizard is finished.
                    if (AutoRestartSourceAfterPreparation || Finished)
                    {
                        ((MainForm)Wizard).CloseWindow();
                        return;
                    }
                    if (AutoActivate) 
                        Wizard.ToNextPage();
                    else
                        NodeInfoThread.StartThread(Network, true, false);
                    // Activation is enabled in addition to the buttons already on.
                    Wizard.EnabledNavigationButtons |= Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Activate;
                    break;
            }
            tmStatus.Start();
        }

        /// <summary>
        /// Runs when the user leaves the page. It offers to drop modules that were not prepared,
        /// and cancels leaving while the MC or NC still needs its image.
        /// </summary>
        private void FirmwareUpdatePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int cnt = 0;

            bool mc = false, nc = false;
            List<PWModule> remove = new List<PWModule>();

            foreach (PWModule mod in ModulesToUpdate)
            {
                PWCore_onModuleInfoUpdate(mod);

                FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                // An unprepared MC (stick) or NC that is not the module being sent right now is not
                // offered for removal. Instead it sets a flag that blocks leaving the page.
                if (firmwareupdate.NeedsImage && !firmwareupdate.ReadyForReset && !firmwareupdate.ReadyForActivate && mod != OTAThread.CurrentModule(Network))
                {
                    switch (mod.Type)
                    {
                        case (int)PWModuleType.MC:
                            mc = true;
                            continue;
                        case (int)PWModuleType.NC:
                            nc = true;
                            continue;
                    }
                }
                // Modules without a record, not needing an image, or already ready are kept.
                if (firmwareupdate == null || !firmwareupdate.NeedsImage || firmwareupdate.ReadyForReset || firmwareupdate.ReadyForActivate)
                    continue;
                remove.Add(mod);
                cnt++;
            }
            if (cnt > 0 || mc || nc)
            {
                // Declining the question cancels leaving and changes nothing.
                if (cnt > 0 && PWMessageBox.Show(this, "{Not all nodes updated. Continue?}", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }

                // Dropped modules leave both module lists, are marked failed with progress 0, and
                // their rows turn grey.
                foreach (PWModule mod in remove)
                {
                    _updatemods.Remove(mod);
                    ModulesToUpdate.Remove(mod);
                    FirmwareUpdate firmwareupdate = PWPortal.GetFirmwareUpdate(mod);
                    firmwareupdate.Phase = "failed";
                    firmwareupdate.Progress = 0;
                    PWCore_onModuleInfoUpdate(mod);
                    ListViewItem item = PWU.GetItem(lvModules, mod);
                    if (item != null) item.ForeColor = Color.Gray;
                }
                if (mc || nc)
                {
                    OTAThread.StopThread(Network);
                    PWMessageBox.Show(this, "{Please wait until the MC and/or NC have been updated.}", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    // Dropped modules stay dropped, but the page stays open. State 2 sends
                    // firmware again to the MC and NC.
                    _status = 2;
                    e.Cancel = true;
                }
            }
        }
    }
}
