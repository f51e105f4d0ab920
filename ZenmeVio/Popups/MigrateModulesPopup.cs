/*
 * Lets the user mark modules for migration between two networks by dragging them between two
 * lists, each showing one network. Picking a left network rebuilds the right combo without that
 * network, and both lists reload from PWModule.List through their filters, which keep modules that
 * belong to the side's network or are headed for it. A drop sets or clears
 * MigrationDestinationNetwork on the other list's selected modules, stores them, and raises their
 * update handler, which recolours the rows in both lists. The storage cache is flushed when the
 * popup opens and again when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI.Forms;
using Valnelix.Dal;
using System.ComponentModel;
using System.Drawing;
using Valnelix.Util;
using Valnelix.Images;

namespace ZenmeVio.Popups
{
    public partial class MigrateModulesPopup : PWPopupFrm
    {
        /// <summary>
        /// Network shown on the left; null until the left combo has a selection. The left filter,
        /// colouring and drops all compare against it.
        /// </summary>
        private PWNetwork _leftnetwork;
        private PWNetwork _rightnetwork;

        /// <summary>
        /// Wires both list views the same way: events on the left go to the left handlers, events
        /// on the right go to the right handlers.
        /// </summary>
        public MigrateModulesPopup()
        {
            InitializeComponent();

            PWClassObject.FlushStorageCache("MigrateModulesPopup.Opening()");

            // Image lists of sizes 32 and 20, and a tile width of 15 font heights with a height of
            // three lines of text plus padding.
            lvLeftModules.LargeImageList = Util.GetImageList(32);
            lvLeftModules.SmallImageList = Util.GetImageList(20);
            lvLeftModules.TileSize = new Size(lvLeftModules.Font.Height * 15, (1 + lvLeftModules.Font.Height) * 3);
            lvLeftModules.OnFilterObject += new Valnelix.UI.Special.PWObjectListView.ObjectFilterHandler(lvLeftModules_OnFilterObject);
            lvLeftModules.OnMenuOpen += new Valnelix.UI.Special.PWObjectListView.MenuOpeningHandler(lvLeftModules_OnMenuOpen);
            lvLeftModules.OnCheckDragItem += new Valnelix.UI.Special.PWObjectListView.DragConditionItemOnListHandler(lvLeftModules_OnCheckDragItem);
            lvLeftModules.OnCheckDropItem += new Valnelix.UI.Special.PWObjectListView.DropConditionItemOnListHandler(lvLeftModules_OnCheckDropItem);
            lvLeftModules.OnDropItem += new Valnelix.UI.Special.PWObjectListView.DropItemOnListHandler(lvLeftModules_OnDropItem);
            lvLeftModules.OnItemUpdated += new Valnelix.UI.Special.PWObjectListView.ItemUpdatedHandler(lvLeftModules_OnItemUpdated);

            lvRightModules.LargeImageList = Util.GetImageList(32);
            lvRightModules.SmallImageList = Util.GetImageList(20);
            lvRightModules.TileSize = new Size(lvRightModules.Font.Height * 15, (1 + lvRightModules.Font.Height) * 3);
            lvRightModules.OnFilterObject += new Valnelix.UI.Special.PWObjectListView.ObjectFilterHandler(lvRightModules_OnFilterObject);
            lvRightModules.OnMenuOpen += new Valnelix.UI.Special.PWObjectListView.MenuOpeningHandler(lvRightModules_OnMenuOpen);
            lvRightModules.OnCheckDragItem += new Valnelix.UI.Special.PWObjectListView.DragConditionItemOnListHandler(lvRightModules_OnCheckDragItem);
            lvRightModules.OnCheckDropItem += new Valnelix.UI.Special.PWObjectListView.DropConditionItemOnListHandler(lvRightModules_OnCheckDropItem);
            lvRightModules.OnDropItem += new Valnelix.UI.Special.PWObjectListView.DropItemOnListHandler(lvRightModules_OnDropItem);
            lvRightModules.OnItemUpdated += new Valnelix.UI.Special.PWObjectListView.ItemUpdatedHandler(lvRightModules_OnItemUpdated);

            // Builds the detail columns for both lists before any items are loaded.
            btLeftModulesListView_Click(null, null);
            btRightModulesListView_Click(null, null);

            // With no networks, both combos are disabled, so _leftnetwork and _rightnetwork stay
            // null and both lists stay empty.
            if (PWNetwork.List.Count > 0)
            {
                // Each label is "MC:NC Name". A side whose Id is 0 or less shows as "000000", e.g.
                // a network named North with no MC reads "000000:Hub North".
                foreach (var it in PWNetwork.List)
                    cbLeftNetworks.Items.Add(new PWItem(it, string.Format("{0}:{1} {2}",
                        it.MC.Id > 0 ? it.MC.Name : "000000",
                        it.NC.Id > 0 ? it.NC.Name : "000000",
                        it.Name)));

                // Selects the first network on the left, which is meant to drive
                // cbLeftNetworks_SelectedIndexChanged and so fill the right combo and the left
                // list.
                cbLeftNetworks.SelectedValue = cbLeftNetworks.Items.Count > 0 ? (PWNetwork)((PWItem)cbLeftNetworks.Items[0]).Key : null;
            }
            else
            {
                cbLeftNetworks.Enabled = cbRightNetworks.Enabled = false;
            }
        }

        /// <summary>
        /// Colours a right-hand row by migration state, judged from the right network. No
        /// destination gives black. A module of the right network marked to stay here is green, and
        /// one marked to leave is red. A module from elsewhere that is coming here is blue. Returns
        /// false for objects that are not modules.
        /// </summary>
        private bool lvRightModules_OnItemUpdated(System.Windows.Forms.ListViewItem lvi, PWClassObject obj)
        {
            PWModule mod = obj as PWModule;
            if (mod == null)
                return false;
            var newnet = mod.MigrationDestinationNetwork;
            if (newnet != null)
            {
                // Example: a module of network A with destination B shows red in A's list and blue
                // in B's list.
                if (mod.Network == _rightnetwork)
                    lvi.ForeColor = mod.MigrationDestinationNetwork == _rightnetwork ? Color.Green : Color.Red;
                else
                    lvi.ForeColor = mod.MigrationDestinationNetwork == _rightnetwork ? Color.Blue : Color.Red;
            }
            else
            {
                lvi.ForeColor = Color.Black;
            }
            return true;
        }

        /// <summary>
        /// Mirror of lvRightModules_OnItemUpdated, judged from the left network.
        /// </summary>
        private bool lvLeftModules_OnItemUpdated(System.Windows.Forms.ListViewItem lvi, PWClassObject obj)
        {
            PWModule mod = obj as PWModule;
            if (mod == null)
                return false;
            var newnet = mod.MigrationDestinationNetwork;
            if (newnet != null)
            {
                if (mod.Network == _leftnetwork)
                    lvi.ForeColor = mod.MigrationDestinationNetwork == _leftnetwork ? Color.Green : Color.Red;
                else
                    lvi.ForeColor = mod.MigrationDestinationNetwork == _leftnetwork ? Color.Blue : Color.Red;
            }
            else
            {
                lvi.ForeColor = Color.Black;
            }
            return true;
        }

        /// <summary>
        /// Refuses the whole drag if any selected module has a Type below TYPE_NR.
        /// </summary>
        private bool lvRightModules_OnCheckDragItem(ItemDragEventArgs e)
        {
            foreach (PWModule it in lvRightModules.GetSelectedModules())
                if (it.Type < PWModule.TYPE_NR)
                    return false;
            return true;
        }

        private bool lvLeftModules_OnCheckDragItem(ItemDragEventArgs e)
        {
            foreach (PWModule it in lvLeftModules.GetSelectedModules())
                if (it.Type < PWModule.TYPE_NR)
                    return false;
            return true;
        }

        /// <summary>
        /// ListView.Clear drops both items and columns, so the columns are rebuilt from scratch.
        /// The keys given here are the column names.
        /// </summary>
        private void btLeftModulesListView_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.SetWaitCursor(true);
            lvLeftModules.Clear();
            lvLeftModules.View = View.Details;
            lvLeftModules.Columns.Add("address", _T("{Address}"), 70, HorizontalAlignment.Left, null);
            lvLeftModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
            lvLeftModules.Columns.Add("appl/room", _T("{Appliance/Room}"), 120, HorizontalAlignment.Left, null);
            lvLeftModules.Columns.Add("migratefrom", _T("{From}"), 120, HorizontalAlignment.Left, null);
            lvLeftModules.Columns.Add("migrateto", _T("{To (destination)}"), 120, HorizontalAlignment.Left, null);
            lvLeftModules.Columns.Add("value", _T("{Value}"), 70, HorizontalAlignment.Right, null);
            lvLeftModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvLeftModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
            Valnelix.UI.Util.SetWaitCursor(false);
        }

        /// <summary>
        /// Empties the list, then reloads it only when a left network is chosen. LoadModules
        /// receives every module, and lvLeftModules_OnFilterObject narrows them to this network.
        /// </summary>
        private void btRefreshLeftModuleList_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.SetWaitCursor(true);
            lvLeftModules.ClearItems();
            if (_leftnetwork != null)
                lvLeftModules.LoadModules(PWModule.List);
            Valnelix.UI.Util.SetWaitCursor(false);
        }

        /// <summary>
        /// Same column layout as the left list, except that the Contact column is left-aligned
        /// here.
        /// </summary>
        private void btRightModulesListView_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.SetWaitCursor(true);
            lvRightModules.Clear();
            lvRightModules.View = View.Details;
            lvRightModules.Columns.Add("address", _T("{Address}"), 70, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("appl/room", _T("{Appliance/Room}"), 120, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("migratefrom", _T("{From}"), 120, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("migrateto", _T("{To (destination)}"), 120, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("value", _T("{Value}"), 70, HorizontalAlignment.Right, null);
            lvRightModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Left, null);
            lvRightModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
            Valnelix.UI.Util.SetWaitCursor(false);
        }

        /// <summary>
        /// Reloading with no right network just leaves the list empty.
        /// </summary>
        private void btRefreshRightModuleList_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.SetWaitCursor(true);
            lvRightModules.ClearItems();
            if (_rightnetwork != null)
                lvRightModules.LoadModules(PWModule.List);
            Valnelix.UI.Util.SetWaitCursor(false);
        }

        private void lvLeftModules_OnMenuOpen(ListViewItem targetitem, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Works on the selection in the right list, not only on draggeditem. A module already in
        /// the left network gets a null destination, which cancels its migration. Any other module
        /// is sent to the left network.
        /// </summary>
        private void lvLeftModules_OnDropItem(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e)
        {
            foreach (PWModule it in lvRightModules.GetSelectedModules())
            {
                it.MigrationDestinationNetwork = it.Network == _leftnetwork ? null : _leftnetwork;
                // Store persists the change. CallUpdateHandler then recolours the module's rows
                // through the OnItemUpdated handlers.
                it.Store(); it.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// Rejects drops whose source is this same list, so only cross-list drags reach
        /// lvLeftModules_OnDropItem.
        /// </summary>
        private bool lvLeftModules_OnCheckDropItem(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e)
        {
            if (draggeditem.ListView == lvLeftModules)
                return false;

            return true;
        }

        /// <summary>
        /// Because modules heading here are kept too, a migrating module appears in both lists
        /// until its migration is cleared.
        /// </summary>
        private bool lvLeftModules_OnFilterObject(Valnelix.UI.Special.PWObjectListView lv, PWClassObject obj)
        {
            PWModule mod = obj as PWModule;
            return mod != null && mod.Type >= PWModule.TYPE_NR &&
                (mod.Network == _leftnetwork ||
                 mod.MigrationDestinationNetwork == _leftnetwork);
        }

        private void lvRightModules_OnMenuOpen(ListViewItem targetitem, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Mirror of lvLeftModules_OnDropItem: the left selection is sent to the right network, or
        /// its migration is cancelled if it already belongs there.
        /// </summary>
        private void lvRightModules_OnDropItem(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e)
        {
            foreach (PWModule it in lvLeftModules.GetSelectedModules())
            {
                it.MigrationDestinationNetwork = it.Network == _rightnetwork ? null : _rightnetwork;
                it.Store(); it.CallUpdateHandler(false);
            }
        }

        /// <summary>
        /// Accepts only drags that come from the left list.
        /// </summary>
        private bool lvRightModules_OnCheckDropItem(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e)
        {
            if (draggeditem.ListView == lvRightModules)
                return false;

            return true;
        }

        /// <summary>
        /// Same rule as the left filter, checked against _rightnetwork.
        /// </summary>
        private bool lvRightModules_OnFilterObject(Valnelix.UI.Special.PWObjectListView lv, PWClassObject obj)
        {
            PWModule mod = obj as PWModule;
            return mod != null && mod.Type >= PWModule.TYPE_NR &&
                (mod.Network == _rightnetwork ||
                 mod.MigrationDestinationNetwork == _rightnetwork);
        }

        private void btSave_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closing raises FormClosing, which flushes the storage cache.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds the right combo from every network except the new left one, so the two sides
        /// can never show the same network.
        /// </summary>
        private void cbLeftNetworks_SelectedIndexChanged(object sender, EventArgs e)
        {
            _leftnetwork = (PWNetwork)cbLeftNetworks.SelectedValue;
            cbRightNetworks.Items.Clear();
            foreach (var it in PWNetwork.List)
            {
                // The else branch is reached only when it is the left network. If that network was
                // also the right one, the right side is reset. Example: with left A and right B,
                // choosing B on the left leaves A and C on the right and clears _rightnetwork.
                if (it != _leftnetwork)
                    cbRightNetworks.Items.Add(new PWItem(it, string.Format("{0}:{1} {2}",
                        it.MC.Id > 0 ? it.MC.Name : "000000",
                        it.NC.Id > 0 ? it.NC.Name : "000000",
                        it.Name)));
                else if (it == _rightnetwork)
                    _rightnetwork = null;
            }
            // Reloads the left list, then restores the right selection: the kept network, or null.
            btRefreshLeftModuleList_Click(null, null);
            cbRightNetworks.SelectedValue = _rightnetwork;
            // When the right side was reset, its list is reloaded explicitly so it empties instead
            // of keeping rows from the previous network.
            if (_rightnetwork == null)
                btRefreshRightModuleList_Click(null, null);
        }

        /// <summary>
        /// Stores the chosen network before reloading, because the right filter reads
        /// _rightnetwork.
        /// </summary>
        private void cbRightNetworks_SelectedIndexChanged(object sender, EventArgs e)
        {
            _rightnetwork = (PWNetwork)cbRightNetworks.SelectedValue;
            btRefreshRightModuleList_Click(null, null);
        }

        private void btClear_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Flushes again on close, matching the flush in the constructor.
        /// </summary>
        private void MigrateModulesPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
            PWClassObject.FlushStorageCache("MigrateModulesPopup.Closing()");
        }
    }
}
