/*
 * Lets the user attach weekly switching schedules to appliances and groups shown in a tree, edit
 * the selected schedule in a time grid, and queue the results for sending to modules. Selecting a
 * tree node runs SetActiveSchedule, which selects that owner's active schedule in the list; list
 * selection changes start tmRasterUpdate, whose tick loads the schedule's seven day strings into
 * tsSchedule and feeds the usage raster. Drag and drop between the list and the tree assigns or
 * clears schedules, and each change passes the affected appliances through AddToUpdate, which
 * enqueues them on SendScheduleThread. CheckChangedSchedule runs before the selection moves, so
 * unsaved grid edits are offered for saving first. Timers keep the send and save button status and
 * the schedule counter current.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.Core;
using ZenmeVio.Controls;
using Valnelix.UI.Special;
using Valnelix.Core.Threads;

namespace ZenmeVio.Panels
{
    public partial class SchedulePanel : Valnelix.UI.Controls.PWSplitPanel
    {
        /// <summary>
        /// Value of SendScheduleThread.NoAutoUpdateSchedules read in Init and written back in
        /// OnHide.
        /// </summary>
        private bool _savedNoAutoUpdate;
        /// <summary>
        /// True when schedules wait to be sent. AddToUpdate sets it from the enqueue count and
        /// tmAttention_Tick recomputes it every tick; btSend_Click then passes null instead of the
        /// selected node's appliances.
        /// </summary>
        private bool _needToSendSchedules;
        /// <summary>
        /// Guard against a second tmRasterUpdate_Tick starting while one is still in progress.
        /// </summary>
        private bool _updateBlocked;

        /// <summary>
        /// Schedule that the raster tick loaded into tsSchedule. SaveSchedule writes the grid back
        /// into it; it is null while no schedule is selected.
        /// </summary>
        private PWSchedule _currentSchedule;

        //------------------------------------------------------------------------
        public SchedulePanel()
        {
            // Must come first, because every control configured below is created there.
            InitializeComponent();

            tvAppliances.ImageList = Valnelix.Images.Util.GetImageList(32);
            tvAppliances.StateImageList = Valnelix.Images.Util.GetImageList(16);
            tvAppliances.ShowScheduleStatus = true;

            // Dragging a schedule from the list onto the tree: the check decides whether the drop
            // is accepted, and the drop handler assigns the schedule.
            tvAppliances.OnCheckDropItem += new PWLevelTreeView.DropConditionItemOnTreeHandler(tvAppliances_OnCheckDropItem);
            tvAppliances.OnDropItem += new PWLevelTreeView.DropItemOnTreeHandler(tvAppliances_OnDropItem);

            tvAppliances.OnRefreshObject += new PWLevelTreeView.ObjectRefreshHandler(tvAppliances_OnRefreshObject);

            // These are the menu items offered; tvAppliances_OnMenuOpen decides per node which of
            // them are enabled.
            tvAppliances.SetContextMenu(PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Edit);
            tvAppliances.OnMenuOpen += new PWLevelTreeView.MenuOpeningHandler(tvAppliances_OnMenuOpen);
            tvAppliances.KeyUp += new KeyEventHandler(tvAppliances_KeyUp);

            lvSchedules.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left, null);
            lvSchedules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvSchedules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

            lvSchedules.SetContextMenu(
                PWMenu.ContextMenuItem.New |
                PWMenu.ContextMenuItem.Delete |
                PWMenu.ContextMenuItem.Edit |
                PWMenu.ContextMenuItem.Enable |
                PWMenu.ContextMenuItem.Disable |
                PWMenu.ContextMenuItem.Copy);
            // The filter shows only schedules in the list and updates the counter as each one is
            // accepted.
            lvSchedules.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvSchedules_OnFilterObject);
            lvSchedules.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvSchedules_OnMenuOpen);
            lvSchedules.KeyUp += new KeyEventHandler(lvSchedules_KeyUp);
            // The reverse drag, a tree node dropped onto the list, clears that node's schedule.
            lvSchedules.OnCheckDropNode += new PWObjectListView.DropConditionNodeOnListHandler(lvSchedules_OnCheckDropNode);
            lvSchedules.OnDropNode += new PWObjectListView.DropNodeOnListHandler(lvSchedules_OnDropNode);

            // Gives the usage raster direct access to the grid being edited.
            urControl.tsSchedule = tsSchedule;
        }

        /// <summary>
        /// Reloads only the branch of the refreshed group, room or network, and skips null objects
        /// and status-only updates. It returns false in every case.
        /// </summary>
        private bool tvAppliances_OnRefreshObject(PWLevelTreeView tv, PWClassObject obj)
        {
            if (obj == null || obj.IsStatusUpdate) return false;

            if (obj is PWGroup)
            {
                PWGroup up = obj as PWGroup;
                List<PWGroup> l = new List<PWGroup>(1); l.Add(up);
                tvAppliances.LoadGroups(l, "Groups", true);
            }
            else
                if (obj is PWRoom)
                {
                    PWRoom up = obj as PWRoom;
                    List<PWRoom> l = new List<PWRoom>(1); l.Add(up);
                    tvAppliances.LoadRooms(l, "Rooms", true);
                }
                else
                    if (obj is PWNetwork && PWApplication.F_MultipleNetworks && PWNetwork.List.Count > 1)
                    {
                        PWNetwork up = obj as PWNetwork;
                        List<PWNetwork> l = new List<PWNetwork>(1); l.Add(up);
                        tvAppliances.LoadNetworks(l, "Networks", true);
                    }

            return false;
        }

        /// <summary>
        /// Accepts only PWSchedule objects. Each accepted object refreshes the counter, so the
        /// count follows the list while it loads.
        /// </summary>
        private bool lvSchedules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            if (obj is PWSchedule)
            {
                SetCounters();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The timer is stopped first, so every call restarts the 5 second interval. While the
        /// panel is hidden it stays stopped until something calls SetCounters again.
        /// </summary>
        private void SetCounters()
        {
            tmCounters.Stop();
            if (!Visible) return;

            tbScheduleCount.Text = Valnelix.Dal.PWSchedule.Count.ToString();

            tmCounters.Start();
        }

        /// <summary>
        /// Deletes the selected schedule, asking for confirmation only when it has a positive Id.
        /// The assigned appliances are read before Delete and each of them is queued for resending
        /// afterwards.
        /// </summary>
        public bool RemoveSchedule()
        {
            if (lvSchedules.SelectedItems.Count <= 0) return false;
            PWSchedule sc = lvSchedules.SelectedItems[0].Tag as PWSchedule;

            if (sc.Id > 0)
                if (PWMessageBox.Show(this, _F("{Remove schedule {0}?}", sc.Name), MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return false;
            // Clearing Changed stops CheckChangedSchedule from offering to save edits to the
            // schedule being deleted.
            tsSchedule.Changed = false;

            List<PWAppliance> appls = sc.AssignedAppliances;

            sc.Delete();
            lvSchedules.Sort();
            tsSchedule.ClearSchedule(-1);

            foreach (PWAppliance appl in appls)
            {
                SettingsPopup_OnAfterShowSettings(appl, true);
                AddToUpdate(appl);
            }

            return true;
        }

        /// <summary>
        /// Enables or disables selected schedule.
        /// </summary>
        public bool EnableSchedule(bool enable)
        {
            if (lvSchedules.SelectedItems.Count <= 0) return false;
            PWSchedule sc = lvSchedules.SelectedItems[0].Tag as PWSchedule;

            // Stores the Disabled flag. For each assigned appliance it then tries to switch the
            // schedule on its module directly: on success only the update handler runs, and on
            // failure the appliance is queued for a full resend.
            sc.Disabled = !enable;
            sc.Store();

            List<PWAppliance> appls = sc.AssignedAppliances;

            foreach (PWAppliance appl in appls)
            {
                if (Valnelix.Core.PWCore.EnableSchedule(appl.Module, enable))
                    appl.CallUpdateHandler(false);
                else
                    AddToUpdate(appl);
            }

            return true;
        }

        /// <summary>
        /// Copies selected schedule to clipboard.
        /// </summary>
        public bool CopyScheduleToClipboard()
        {
            if (lvSchedules.SelectedItems.Count <= 0) return false;

            // format: 'PWSchedule\n<scheduleName>\n<schedulevalueslist>

            PWSchedule sch = lvSchedules.SelectedItems[0].Tag as PWSchedule;
            if (sch == null) return false;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("PWSchedule\n{0}\n", sch.Name);
            // Each value is followed by a comma, so the list ends with one. For example, 672
            // values produce 672 commas, and splitting on commas in PasteScheduleFromClipboard
            // yields 673 parts with an empty last part.
            foreach (int i in sch.ScheduleValues)
                sb.AppendFormat("{0},", i);

            // A clipboard failure is ignored and the method still returns true.
            try
            {
                Clipboard.SetData("PWSchedule", sb.ToString());
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Pastes schedule from clipboard.
        /// </summary>
        public bool PasteScheduleFromClipboard()
        {
            if (!Clipboard.ContainsData("PWSchedule")) return false;

            string text = Clipboard.GetData("PWSchedule").ToString();

            // Empty lines are dropped, so the text must reduce to exactly three lines: the marker,
            // the schedule name and the value list.
            string[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length != 3) return false;
            if (lines[0] != "PWSchedule") return false;

            // Creates a new schedule with the name from the second line, then fills its seven Day_
            // fields.
            PWSchedule sch = PWCore.AddNewSchedule(lines[1]);

            // size 7 * 96            
            string[] values = lines[2].Split(',');
            // The check requires at least 7 × 96 = 672 parts, so the trailing empty part and any
            // further parts are never read.
            if (values.Length < (7 * 96)) return false;

            // offset runs from 0 to 671 across all days, so day d takes values[d*96] to
            // values[d*96+95]; day 2, for example, starts at index 192.
            int offset = 0;
            for (int day = 0; day < 7; day++)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 96; i++)
                {
                    int j;
                    // Any part that is not an integer aborts the paste and returns false.
                    if (!int.TryParse(values[offset++], out j)) return false;
                    sb.Append(';').Append(j);
                }
                // Drops the leading separator: values 0 and 1 build ";0;1", which is stored as
                // "0;1".
                sb.Remove(0, 1);
                sch.Set("Day_" + day.ToString(), sb.ToString());
            }

            sch.Store();

            return true;
        }

        //----------------------------------

        private void lvSchedules_KeyUp(object sender, KeyEventArgs e)
        {
            // sc may be null. Only Alt+Enter and Ctrl+Shift+D use it, and both check for null; the
            // other commands check the selection themselves.
            PWSchedule sc = lvSchedules.SelectedItems.Count > 0 ? lvSchedules.SelectedItems[0].Tag as PWSchedule : null;

            switch (e.KeyData)
            {
                case Keys.Delete:
                    RemoveSchedule();
                    break;
                case Keys.Control | Keys.Insert:
                    EnableSchedule(true);
                    break;
                case Keys.Control | Keys.Delete:
                    EnableSchedule(false);
                    break;
                case Keys.Alt | Keys.Enter:
                    if (sc != null) SettingsPopup.ShowSettings(this, sc);
                    return;
                // Duplicates the schedule: the clone is shown in the settings popup and
                // hard-deleted if that call returns false.
                case Keys.Control | Keys.Shift | Keys.D:
                    if (sc != null)
                    {
                        PWSchedule scnew = sc.Clone() as PWSchedule;
                        if (!SettingsPopup.ShowSettings(this, scnew))
                            scnew.HardDelete(false);
                    }
                    break;
                case Keys.Control | Keys.N:
                    AddSchedule();
                    break;
                case Keys.Control | Keys.C:
                    CopyScheduleToClipboard();
                    break;
                case Keys.Control | Keys.V:
                    PasteScheduleFromClipboard();
                    break;
                // Keys not listed return without setting Handled.
                default:
                    return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// New is always enabled. A read-only schedule adds only Edit and Copy; any other schedule
        /// also gets Delete, plus Enable or Disable depending on its current state.
        /// </summary>
        private void lvSchedules_OnMenuOpen(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e)
        {
            PWSchedule sch = targetitem != null ? targetitem.Tag as PWSchedule : null;

            PWMenu.SetTitle(lvSchedules, "{Schedule}");

            PWMenu.ContextMenuItem flags = PWMenu.ContextMenuItem.New;
            if (sch != null)
            {
                if (sch.IsReadOnly) flags |= PWMenu.ContextMenuItem.Edit | PWMenu.ContextMenuItem.Copy;
                else
                    flags |=
                        PWMenu.ContextMenuItem.Edit | PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Copy |
                        (sch.Disabled ? PWMenu.ContextMenuItem.Enable : PWMenu.ContextMenuItem.Disable);
            }

            PWMenu.EnableItems(lvSchedules, flags);
        }

        /// <summary>
        /// Creates an unnamed schedule and opens its settings. If confirmed, its list item is
        /// selected and scrolled into view; if not, the schedule is hard-deleted and any list item
        /// for it is removed. Returns true in both cases.
        /// </summary>
        public bool AddSchedule()
        {
            PWSchedule sch = PWCore.AddNewSchedule(null);
            if (SettingsPopup.ShowSettings(this, sch))
            {
                SettingsPopup_OnAfterShowSettings(sch, true);

                ListViewItem lvi = lvSchedules.GetItem(sch);
                if (lvi != null)
                {
                    lvi.Selected = true;
                    lvi.EnsureVisible();
                }
            }
            else
            {
                sch.HardDelete(false);

                ListViewItem lvi = lvSchedules.GetItem(sch);
                if (lvi != null)
                    lvi.Remove();
            }

            return true;
        }

        // remove schedule from a item on the tree: appliance or group
        private IList<PWAppliance> RemoveSchedule(PWClassObject obj)
        {
            // Objects that cannot own a schedule get an empty list. Owners are cleared and queued
            // through AddToUpdate, which returns null if a hazard prompt is cancelled.
            if (!(obj is PWScheduleItem.IOwner))
                return new List<PWAppliance>(0);                        
            
            PWScheduleItem.Clear((PWScheduleItem.IOwner)obj);
            return AddToUpdate(obj);
        }

        //---------------------------- tree view events

        private void tvAppliances_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete removes the schedule from the selected appliance or group after a Yes, and
            // skips owners whose active schedule has Id 0. Alt+Enter opens the node's settings.
            if (tvAppliances.SelectedNode == null) return;
            PWClassObject cur = tvAppliances.SelectedNode.Tag as PWClassObject;
            if (cur == null) return;

            IList<PWAppliance> changed = null;

            switch (e.KeyData)
            {
                case Keys.Delete:
                    if (!(cur is PWScheduleItem.IOwner)) return;
                    if (((PWScheduleItem.IOwner)cur).ActiveSchedule.Id == 0) return;
                    // The type name is wrapped in braces to form a translation key, so a TypeName
                    // of "Group" is looked up as "{Group}".
                    if (PWMessageBox.Show(MainForm.Instance, _F("{Remove schedule from {0} '{1}'?}", _T("{" + cur.TypeName + "}"), cur.Name),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                    changed = RemoveSchedule(cur);
                    break;
                case Keys.Alt | Keys.Enter:
                    SettingsPopup.ShowSettings(this, cur);
                    return;
                default:
                    return;
            }

            // changed stays null for Alt+Enter and when AddToUpdate returned null.
            if (changed != null)
                foreach (PWAppliance tappl in changed)
                    SettingsPopup_OnAfterShowSettings(tappl, true);

            e.Handled = true;
        }

        private void tvAppliances_OnMenuOpen(TreeNode targetNode, System.ComponentModel.CancelEventArgs e)
        {
            PWAppliance appl = targetNode != null ? targetNode.Tag as PWAppliance : null;
            PWGroup grp = targetNode != null ? targetNode.Tag as PWGroup : null;

            PWMenu.SetTitle(tvAppliances, "{Schedule}");

            // Delete and Edit are enabled for an appliance or group whose active schedule Id is
            // above 0, Edit alone for any other appliance or group, and nothing for other nodes.
            PWMenu.EnableItems(tvAppliances,
                appl != null && appl.ActiveSchedule.Id > 0 || grp != null && grp.ActiveSchedule.Id > 0
                ? PWMenu.ContextMenuItem.Delete |
                    PWMenu.ContextMenuItem.Edit
                : ((appl == null && grp == null
                    ? PWMenu.ContextMenuItem.None
                    : PWMenu.ContextMenuItem.Edit)));
        }

        private bool tvAppliances_OnFilterModule(PWLevelTreeView tv, PWModule mod)
        {
            return false; // show all app 
        }

        private bool tvAppliances_OnFilterRoom(PWLevelTreeView tv, PWRoom room)
        {
            return false; // show all rooms
        }

        private bool tvAppliances_OnCheckDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
        {
            PWSchedule sch = draggeditem.Tag as PWSchedule;

            // Under the regulations setting, appliances whose hazard state is "Y" never accept a
            // schedule.
            if (PWSettings.JpFollowRegulations
                && targetnd.Tag is PWAppliance && (((PWAppliance)targetnd.Tag).JpHazardousState == "Y"))
                return false;

            // Accepts only schedules that are not events-only, dropped on a group or on an
            // appliance that has no module or whose module has a clock.
            return sch != null && !sch.EventsOnly
                    && 
                    ((targetnd.Tag is PWAppliance && (((PWAppliance)targetnd.Tag).Module == null || ((PWAppliance)targetnd.Tag).Module.HasClock))
                    || targetnd.Tag is PWGroup);
        }

        /// <summary>
        /// Any appliance or group node is accepted, whatever list item it lands on.
        /// </summary>
        private bool lvSchedules_OnCheckDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            return draggednode.Tag is PWAppliance || draggednode.Tag is PWGroup;
        }

        private void tvAppliances_OnDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
        {
            // prevent saving if Schedule cannot be saved
            PWSchedule sel = draggeditem.Tag as PWSchedule;
            // Repeats the events-only test from the drop check before anything is written.
            if (sel != null && sel.EventsOnly) return;
            
            PWScheduleItem.IOwner target = targetnd.Tag as PWScheduleItem.IOwner;

            // check for hazardous appliances
            PWAppliance a;
            // Under the regulations setting, an appliance with an empty hazard state prompts the
            // user: No continues the drop, while Yes and Cancel abort it.
            if (PWSettings.JpFollowRegulations
                && (target is PWAppliance)
                && (((a = (PWAppliance)target).JpHazardousState == ""))
                )
                switch (Util.JpAskIsHazardous(a))
                {
                    case DialogResult.No: break;
                    case DialogResult.Yes: return;
                    case DialogResult.Cancel: return;
                }

            int scheduleid = ((PWSchedule)draggeditem.Tag).Id;

            // Assigns the dragged schedule's Id to the target, then queues the target's
            // appliances.
            PWScheduleItem.Set(target, scheduleid, 50);            
            AddToUpdate(target as PWClassObject);

            // Rebuilds the tree so the new assignment is shown, keeping the current selection.
            btRefreshTree_Click(null, null);
        }

        /// <summary>
        /// Clears the schedule of the dropped node and queues its appliances; nodes without a
        /// schedule item are ignored.
        /// </summary>
        private void lvSchedules_OnDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            PWScheduleItem.IOwner who = draggednode.Tag as PWScheduleItem.IOwner;
            if (who == null || who.ScheduleItem == null) return;
            PWScheduleItem.Clear(who);
            AddToUpdate(who as PWClassObject);
            btRefreshTree_Click(null, null);
        }

        //----------------------------------

        public override void Init(bool firsttime)
        {
            // Under the regulations setting, any answer except No switches to the reports screen,
            // but the rest of Init still runs.
            if (PWSettings.JpFollowRegulations && Util.JpAskIsHazardous("jpHazardSchedules") != DialogResult.No)
                MainForm.GotoScreen("btReports");

            _savedNoAutoUpdate = SendScheduleThread.NoAutoUpdateSchedules;

            if (firsttime)
            {
                ckFlatTree.Checked = Valnelix.Dal.PWSetting.GetByName("SchedulesShowFlatTree").Bool;

                // The end date is clamped to today. If the range is shorter than six days, the
                // start is set six days before Util.MainUntilDate itself, not before the clamped
                // end; for example, a range from the 8th to the 10th becomes the 4th to the 10th.
                urControl.UntilDate = Util.MainUntilDate;
                if (urControl.UntilDate.Date > DateTime.Today) urControl.UntilDate = DateTime.Today;

                if ((urControl.UntilDate - Util.MainFromDate).TotalDays < 6)
                    urControl.FromDate = Util.MainUntilDate.AddDays(-6);
                else
                    urControl.FromDate = Util.MainFromDate;
            }

            // The tree and the schedule list are filled only on the first Init.
            if (firsttime)
            {
                btRefreshTree_Click(null, null);
                btRefreshScheduleList_Click(null, null);
            }

            tvAppliances.Focus();
            // Restores the last selected tree path and selects that owner's schedule; an empty
            // path skips this.
            if (Util.MainTreePath != "")
            {
                Util.RestorePath(tvAppliances, Util.MainTreePath);
                SetActiveSchedule();
            }

            // Falls back to the first root node, which requires the tree to have at least one
            // node.
            if (tvAppliances.SelectedNode == null)
            {
                tvAppliances.SelectedNode = tvAppliances.Nodes[0];
                tvAppliances.SelectedNode.Expand();
            }
        }

        /// <summary>
        /// Puts the send flag back and saves the raster date range, which Init reads when the panel
        /// is shown again.
        /// </summary>
        public override void OnHide()
        {
            SendScheduleThread.NoAutoUpdateSchedules = _savedNoAutoUpdate;

            Util.MainUntilDate = urControl.UntilDate;
            Util.MainFromDate = urControl.FromDate;
        }
        
        /// <summary>
        /// When the application is closing, sending is mandatory; otherwise the user may decline.
        /// </summary>
        public override void Exit(bool closing)
        {
            SendSchemas(!closing);
        }

        /// <summary>
        /// Offers to save pending grid edits first. If modules are waiting, the optional mode asks
        /// Yes/No, while the mandatory mode shows a warning and disables the main form during the
        /// flush. Inactive-network appliances are reported before sending, and the main form is
        /// re-enabled in both modes.
        /// </summary>
        public void SendSchemas(bool optional)
        {
            // start to send - save current schedule first
            CheckChangedSchedule();

            // need to send            
            if (SendScheduleThread.ModulesWaitingCount > 0)
            {
                PWMessageBox pwmsg = null;

                // ask for sending
                if (optional)
                {
                    if (PWMessageBox.Show(this, "{Do you want to send the schedules?}", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        return;
                }
                else
                {

                    pwmsg = PWMessageBox.Open("{Schedules have to be sent.}", MessageBoxIcon.Warning);
                    MainForm.Instance.Enabled = false;
                }

                
                CheckForInactiveAppliances(null, true);

                SendScheduleThread.WasSendingStarted = true;
                SendScheduleThread.FlushWaitingModules();

                if (pwmsg != null)
                    pwmsg.Close();

                MainForm.Instance.Enabled = true;
            }
        }

        #region Update status events
        /// <summary>
        /// Maps the object to its appliances: a schedule to its assigned ones, a room or group to
        /// its members, an appliance to itself. Other types leave the list null. Inactive-network
        /// appliances are recorded without a prompt, the list is enqueued, and _needToSendSchedules
        /// is set when the enqueue reports more than zero.
        /// </summary>
        private IList<PWAppliance> AddToUpdate(PWClassObject obj)
        {
            // append to waiting
            IList<PWAppliance> u = null;

            if (obj is PWSchedule)
                u = ((PWSchedule)obj).AssignedAppliances;
            else if (obj is PWRoom)
                u = ((PWRoom)obj).Appliances;
            else if (obj is PWGroup)
                u = ((PWGroup)obj).Appliances;
            else if (obj is PWAppliance)
            {
                // An appliance with Id 0 selects the whole appliance list.
                if (obj.Id == 0) u = PWAppliance.List;
                else
                {
                    u = new List<PWAppliance>(1);
                    ((IList<PWAppliance>)u).Add(obj as PWAppliance);
                }
            }

            // The list is copied so removals do not touch PWAppliance.List. Appliances with an
            // empty hazard state prompt the user: Yes drops the appliance and clears its schedule,
            // and Cancel returns null before anything is enqueued.
            if (PWSettings.JpFollowRegulations)
            {
                // don't filter PWApliance.List
                List<PWAppliance> n = new List<PWAppliance>(u);
                foreach (PWAppliance ha in u)
                    if (ha.JpHazardousState == "")
                        switch (Util.JpAskIsHazardous(ha))
                        {
                            case DialogResult.No: break;
                            case DialogResult.Yes:
                                n.Remove(ha);
                                PWScheduleItem.Clear(ha);
                                break; 
                            case DialogResult.Cancel: return null;
                        }
                u = n;
            }

            CheckForInactiveAppliances(u, false);
            
            _needToSendSchedules = SendScheduleThread.EnqueueSchedules(u) > 0;

            return u;
        }
        #endregion

        #region Schedule edit events
        /// <summary>
        /// Writes the grid into the current schedule, stores it, queues its assigned appliances,
        /// clears Changed and starts the schedule thread. Events-only schedules stop there; others
        /// warn when unassigned (unless read-only) and restart the raster update.
        /// </summary>
        private void SaveSchedule()
        {
            if (_currentSchedule == null) return;

            _currentSchedule.ScheduleValues = tsSchedule.GetSchedule();
            _currentSchedule.Store();

            AddToUpdate(_currentSchedule);

            tsSchedule.Changed = false;

            PWCore.StartScheduleThread(_currentSchedule);
            if (_currentSchedule.EventsOnly) return;

            if (!PWSettings.ReadOnly && _currentSchedule.AssignedAppliances.Count == 0)
                PWMessageBox.Show(this, "{Schedule is not assigned. Drag to appliance, room or group to assign.}", MessageBoxButtons.OK);

            tmRasterUpdate.Start();
        }

        private void CheckChangedSchedule()
        {
            // Prompts only when a schedule is loaded and the grid changed. On No, or when nothing
            // changed, Changed is reset so the same edits are not offered again; the grid is
            // editable only while a schedule is loaded.
            if (_currentSchedule != null && tsSchedule.Changed
                && PWMessageBox.Show(this, "{Schema changed. Save?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                SaveSchedule();
            else
                tsSchedule.Changed = false;

            tsSchedule.Enabled = _currentSchedule != null;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Copies the result texts from the raster's labels, then widens the panel to at least 400
        /// pixels or to the right edge of the widest label; labels ending at 320, 410 and 380 give
        /// a width of 410.
        /// </summary>
        private void urControl_RasterContentsChanged(object sender, EventArgs e)
        {
            lbSavings.Text = urControl.lbResults.Text;
            lbSavings.Refresh();
            lbSavingsYear.Text = urControl.lbResultYear.Text;
            lbSavingsYear.Refresh();
            lbWeekUsage.Text = urControl.lbResultsSchedule.Text;

            int max = Math.Max(Math.Max(lbSavings.Left + lbSavings.Width, lbSavingsYear.Left + lbSavingsYear.Width), lbWeekUsage.Left + lbWeekUsage.Width);
            pnSavings.Width = Math.Max(400, max);

            lbSavingsYear.Visible = lbSavings.Visible = lbWeekUsage.Visible = true;
        }

        private void tsSchedule_ScheduleCommit(object sender, EventArgs e)
        {
            List<PWAppliance> appls = tvAppliances.GetAppliances(tvAppliances.SelectedNode);
            // The usage preview uses the edited schedule only for ValnelixZigBee modules or
            // appliances without a module; for other modules, preview is turned off.
            if (appls.Count > 0 && appls[0].Module != null && !appls[0].Module.IsValnelixZigBee)
                urControl.activeSchedule = null;
            else
                urControl.activeSchedule = tsSchedule.GetSchedule();

            urControl.RefreshValues();
        }
        #endregion

        private void btSwitchOn_Click(object sender, EventArgs e)
        {
            Util.Trigger(tvAppliances, true);
        }

        private void btSwitchOff_Click(object sender, EventArgs e)
        {
            Util.Trigger(tvAppliances, false);
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            AddSchedule();
        }

        private void btRemove_Click(object sender, EventArgs e)
        {
            RemoveSchedule();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            SaveSchedule();
        }

        /// <summary>
        /// Collects inactive-network appliances across calls made with prompt false; the list is
        /// emptied only after a call with prompt true has reported them.
        /// </summary>
        private List<PWAppliance> _inactiveappliances = new List<PWAppliance>(0);
        private void CheckForInactiveAppliances(IList<PWAppliance> appls, bool prompt)
        {
            if (appls != null)
                foreach (PWAppliance appl in appls)
                    if (appl.Module != null && appl.Module.Network != null && !appl.Module.Network.Active)
                        _inactiveappliances.Add(appl);

            // Shows one message per appliance until the user holds Shift as a message closes; the
            // rest are then skipped, and the list is emptied either way.
            if (prompt && _inactiveappliances.Count > 0)
            {
                bool shiftpressed = false;
                foreach (PWAppliance appl in _inactiveappliances)
                {
                    if (!shiftpressed)
                    {
                        PWMessageBox.Show(null, _F("{Cannot send schedule to appliance in offline network: {0}}", appl.Name), 
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        shiftpressed = (ModifierKeys == Keys.Shift);
                    }
                }
                _inactiveappliances.Clear();
            }            
        }

        private void btSend_Click(object sender, EventArgs e)
        {
            // Shift-click sends to every appliance. A plain click passes null while sends are
            // pending, and otherwise the appliances under the selected tree node.
            bool global = ModifierKeys == Keys.Shift;
            IList<PWAppliance> appls = !global
                ? (_needToSendSchedules ? null : tvAppliances.GetAppliances(tvAppliances.SelectedNode))
                : PWAppliance.List;

            CheckForInactiveAppliances(appls, true);

            SendScheduleThread.WasSendingStarted = true;
            SendScheduleThread.SendSchedules(appls);
        }

        /// <summary>
        /// Offers to save the previous schedule, then suspends raster painting and lets the timer
        /// tick load the newly selected one.
        /// </summary>
        private void lvSchedules_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckChangedSchedule();

            urControl.SuspendPainting = true;
            tmRasterUpdate.Start();
        }

        private void btRefreshTree_Click(object sender, EventArgs e)
        {
            // The path and the object are both kept so the selection can be found again after the
            // rebuild, first by path and then by object; if neither matches, the first root node
            // is expanded.
            List<string> path = tvAppliances.SelectedNode != null ? PWLevelTreeView.GetPath(tvAppliances.SelectedNode) : null;
            PWClassObject sel = tvAppliances.SelectedNode != null ? tvAppliances.SelectedNode.Tag as PWClassObject : null;

            tvAppliances.Clear();

            tvAppliances.HasTrunk = true;
            tvAppliances.LoadRooms(PWRoom.List, "Room", true);
            tvAppliances.LoadGroups(PWGroup.List, "Groups", true);
            tvAppliances.LoadAppliances(PWAppliance.List, "Appliances");

            if (path != null)
                tvAppliances.SelectedNode = PWLevelTreeView.FindNode(tvAppliances, path);

            if (tvAppliances.SelectedNode == null && sel != null)
                tvAppliances.SelectedNode = PWLevelTreeView.FindNode(tvAppliances, sel);

            if (tvAppliances.SelectedNode != null)
                tvAppliances.SelectedNode.EnsureVisible();
            else tvAppliances.Nodes[0].Expand();
        }
        
        private void btRefreshScheduleList_Click(object sender, EventArgs e)
        {
            lvSchedules.LoadSchedules(PWSchedule.List);
        }

        //----------------
        private PWScheduleItem.IOwner GetScheduleOwner(TreeNode nd)
        {
            Util.GetId(nd);
            // Only appliance and group nodes own schedules; any other node yields null.
            if (nd.Tag is PWAppliance)
                return nd.Tag as PWAppliance;
            else
                if (nd.Tag is PWGroup)
                    return nd.Tag as PWGroup;
            return null;            
        }

        /// <summary>
        /// Producers are left out of the raster's appliance Ids, and the raster is disabled when
        /// none remain. The list selection is cleared and, if the node's owner has an active
        /// schedule, that schedule's item is selected; the timer tick then loads it.
        /// </summary>
        private void SetActiveSchedule()
        {
            PWSchedule sch = null;

            TreeNode nd = tvAppliances.SelectedNode;
            
            // prepare list of applids
            List< PWAppliance > appls = tvAppliances.GetAppliances(nd);
            List<int> appids = new List<int>(appls.Count);
            foreach (PWAppliance a in appls) if (!a.IsProducer) appids.Add(a.Id);
            urControl.SelectedApps = appids;
            urControl.Enabled = appids.Count > 0;

            if (nd != null)
            {
                PWScheduleItem.IOwner who = GetScheduleOwner(nd);
                if (who != null)
                    sch = who.ActiveSchedule.Schedule;
            }

            lvSchedules.SelectedItems.Clear();
            if (sch != null)
            {
                ListViewItem lvi = lvSchedules.GetItem(sch);
                if (lvi != null)
                    lvi.Selected = true;                
            }

            tmRasterUpdate.Start();
        }

        private void tvAppliances_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Runs only when the tree has focus, so selections made in code, such as in Init, do
            // not trigger it here; Init calls SetActiveSchedule itself.
            if (Initializing) return;
            if (!((Control) sender).Focused) return;

            CheckChangedSchedule();

            if (tvAppliances.SelectedNode != null)
                Util.MainTreePath = Util.GetFullPath(tvAppliances.SelectedNode);

            SetActiveSchedule();
        }

        // update the raster if no update was done before (to improve speed)
        private void tmRasterUpdate_Tick(object sender, EventArgs e)
        {
            // The finally block always resumes raster painting and refreshes both controls,
            // including on the early return for an empty selection.
            if (_updateBlocked) return;
            _updateBlocked = true;
            try
            {
                urControl.SuspendPainting = true;
                tmRasterUpdate.Stop();

                ListView lv = lvSchedules;
                if (lv.SelectedItems.Count <= 0 || !(lv.SelectedItems[0].Tag is PWSchedule))
                {
                    urControl.activeSchedule = null;
                    _currentSchedule = null;
                    tsSchedule.ClearSchedule(-1);
                    _updateBlocked = false;
                    return;
                }

                PWSchedule sche = lv.SelectedItems[0].Tag as PWSchedule;

                // A schedule with Id 0 has its list item removed, but it is still loaded below.
                if (sche.Id == 0) lv.SelectedItems[0].Remove();

                _currentSchedule = sche;

                // Holds 672 slots, and day i is copied to offset i*96, so day 2 starts at 192. A
                // day string that parses to more than 96 values would not fit in its slot.
                int[] sv = new int[7 * 96];
                for (int i = 0; i < 7; i++)
                {
                    int[] tt = TimeScheduleControl.ParseScheduleString(((PWDataObject)sche)["Day_" + i.ToString()].ToString());
                    tt.CopyTo(sv, i * 96);
                }


                tsSchedule.SetSchedule(sv);
                // The grid's block size is set from tsSchedule.SmallesPartUsed after the values
                // are loaded.
                tsSchedule.SchemaPartsPerBlock = tsSchedule.SmallesPartUsed;

                List<PWAppliance> appls = tvAppliances.GetAppliances(tvAppliances.SelectedNode);
                // Same rule as in tsSchedule_ScheduleCommit: the raster previews the grid only
                // when the first appliance has no module or a ValnelixZigBee module.
                if (appls.Count > 0 && appls[0].Module != null && !appls[0].Module.IsValnelixZigBee)
                    urControl.activeSchedule = null;
                else
                    urControl.activeSchedule = tsSchedule.GetSchedule();

                _updateBlocked = false;
            }
            finally
            {
                urControl.SuspendPainting = false;
                urControl.RefreshValues();
                tsSchedule.Invalidate();
            }
        }

        /// <summary>
        /// Runs every 500 ms. btSend shows Attention while modules are waiting, and btSave while
        /// the loaded schedule has unsaved edits. Status is assigned only when it differs, so
        /// blinking is not restarted on every tick.
        /// </summary>
        private void tmAttention_Tick(object sender, EventArgs e)
        {
            _needToSendSchedules = (SendScheduleThread.ModulesWaitingCount > 0);

            PWStatusButton.ButtonStatus requestedstatus =
                _needToSendSchedules ? PWStatusButton.ButtonStatus.Attention : PWStatusButton.ButtonStatus.None;
            if (btSend.Status != requestedstatus)
            {
                btSend.Status = requestedstatus;
                btSend.BlinkInterval = 500;
            }

            requestedstatus =
                _currentSchedule != null && tsSchedule.Changed ? PWStatusButton.ButtonStatus.Attention : PWStatusButton.ButtonStatus.None;
            if (btSave.Status != requestedstatus)
            {
                btSave.Status = requestedstatus;
                btSave.BlinkInterval = 500;
            }
        }

        private void tvAppliances_Enter(object sender, EventArgs e)
        {
            // Entering the tree offers to save pending edits and reselects the focused node's
            // schedule.
            CheckChangedSchedule();
            SetActiveSchedule();
        }

        private void ckFlatTree_CheckedChanged(object sender, EventArgs e)
        {
            // Flat is applied before the Initializing check, so the setting restored in Init takes
            // effect without being written back or reloading the tree.
            tvAppliances.Flat = ckFlatTree.Checked;
            if (Initializing) return;
            Valnelix.Dal.PWSetting.GetByName("SchedulesShowFlatTree").Bool = tvAppliances.Flat;
            btRefreshTree_Click(null, null);
        }

        private void SettingsPopup_OnAfterShowSettings(PWClassObject obj, bool saved)
        {
        }

        /// <summary>
        /// Fires every 5 seconds while the counter timer runs.
        /// </summary>
        private void tmCounters_Tick(object sender, EventArgs e)
        {
            SetCounters();
        }
    }
}
