/*
 * Shows the stick networks above their modules in a horizontal split and fills both lists from
 * PWNetwork.List and PWModule.List. btRefreshList_Click is the one full reload path: it rebuilds
 * the networks, reloads the modules and refreshes the module counter. It runs on every Init, on
 * the refresh button and after modules are removed. Double-clicking opens the settings popup for a
 * network or a module. Delete or the remove button deletes the selected modules and reloads both
 * lists. A 5-second timer keeps the module count current while the panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Special;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Settings page of the system: the stick networks and their modules. Their settings open in
    /// the settings popup; modules can be removed.
    /// </summary>
    public class SystemPanel : PWSplitPanel
    {
        private System.ComponentModel.IContainer components;
        private PWListView lvNetworks;
        private PWObjectListView lvModules;
        private PWPanel pwPanel6;
        private PWImageControl btRefreshList;
        private Label label1;
        private PWPanel pwPanel2;
        private PWImageControl btRemove;
        private PWPanel pwPanel3;
        private Label tbModuleCount;
        private Timer tmCounters;

        /// <summary>
        /// Keys of the network columns after the first, in the order Init adds them. LoadNetworks
        /// appends one subitem per key in this order, so a new column needs its key here at the
        /// same position.
        /// </summary>
        private static readonly string[] _networkColumns = { "port", "mc", "nc", "modules", "online", "quality", "lastcontact" };

        public SystemPanel()
        {
            InitializeComponent();
            // The image lists are set before any load because LoadNetworks passes
            // lvNetworks.SmallImageList to GetNetworkImage.
            lvNetworks.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvModules.KeyUp += lvModules_KeyUp;
            lvModules.DoubleClick += lvModules_DoubleClick;
            lvNetworks.DoubleClick += lvNetworks_DoubleClick;
        }

        public override void Init(bool firsttime)
        {
            // Columns are added only on the first Init, so later calls don't duplicate them. The
            // network column exists only when F_MultipleNetworks is set.
            if (firsttime)
            {
                GetTabOrder().AddToTabOrder(lvNetworks, lvModules, btRemove);
                lvNetworks.Columns.Add("name", _T("{Name}"), 120, HorizontalAlignment.Left, null);
                lvNetworks.Columns.Add("port", _T("{Port}"), 100, HorizontalAlignment.Left, null);
                lvNetworks.Columns.Add("mc", _T("{MC}"), 70, HorizontalAlignment.Left, null);
                lvNetworks.Columns.Add("nc", _T("{NC}"), 70, HorizontalAlignment.Left, null);
                lvNetworks.Columns.Add("modules", _T("{Modules}"), 60, HorizontalAlignment.Right, null);
                lvNetworks.Columns.Add("online", _T("{Online}"), 60, HorizontalAlignment.Right, null);
                lvNetworks.Columns.Add("quality", _T("{Quality}"), 60, HorizontalAlignment.Right, null);
                lvNetworks.Columns.Add("lastcontact", _T("{Contact}"), 100, HorizontalAlignment.Right, null);
                lvModules.Columns.Add("address", _T("{Address}"), 70, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("value", _T("{Value}"), 70, HorizontalAlignment.Right, null);
                lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
                lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("added", _T("{Added}"), 80, HorizontalAlignment.Right, null);
                lvModules.Columns.Add("assigned", _T("{Assigned to}"), 120, HorizontalAlignment.Left, null);
                if (PWApplication.F_MultipleNetworks)
                    lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
            }
            base.Init(firsttime);
            // Runs on every Init, not just the first, so the lists are reloaded each time the
            // panel is initialised.
            btRefreshList_Click(null, null);
        }

        private void LoadNetworks()
        {
            lvNetworks.Items.Clear();
            foreach (PWNetwork netw in PWNetwork.List)
            {
                ListViewItem lvi = lvNetworks.AddItem(netw, netw.TypeName, netw.Name, Valnelix.UI.Util.GetNetworkImage(netw, lvNetworks.SmallImageList));
                // SetNetworkColumn may change the colour through ref, and the last change over all
                // columns colours the whole row. A null column text becomes "" so later subitems
                // keep their column positions.
                Color color = lvi.ForeColor;
                foreach (string col in _networkColumns)
                    lvi.SubItems.Add(Valnelix.UI.Util.SetNetworkColumn(col, netw, ref color) ?? "");
                lvi.ForeColor = color;
            }
        }

        /// <summary>
        /// Returns false and does nothing when no module is selected. Otherwise it deletes the
        /// modules, reloads both lists and returns true. The key and button handlers ignore the
        /// result.
        /// </summary>
        public bool RemoveModules()
        {
            List<PWModule> mods = lvModules.GetSelectedModules();
            if (mods.Count == 0) return false;
            Valnelix.UI.Util.DeleteModules(mods);
            btRefreshList_Click(null, null);
            return true;
        }

        #region Control callbacks
        private void lvModules_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so only plain Delete and exactly Alt+Enter match. Any
            // other key returns before Handled is set and passes on unhandled.
            switch (e.KeyData)
            {
                case Keys.Delete:
                    RemoveModules(); break;
                case Keys.Alt | Keys.Enter:
                    lvModules.ShowSettingsDialog(null); break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void lvModules_DoubleClick(object sender, EventArgs e)
        {
            lvModules.ShowSettingsDialog(null);
        }

        private void lvNetworks_DoubleClick(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one network is selected. The list is rebuilt only
            // when ShowSettings returns true.
            if (lvNetworks.SelectedItems.Count == 0) return;
            if (SettingsPopup.ShowSettings(lvNetworks, lvNetworks.GetObject(lvNetworks.SelectedItems[0])))
                LoadNetworks();
        }

        private void btRefreshList_Click(object sender, EventArgs e)
        {
            LoadNetworks();
            // The modules are cleared before loading so that a reload doesn't add them twice.
            lvModules.ClearItems();
            lvModules.LoadModules(PWModule.List);
            SetCounters();
        }

        private void btRemove_Click(object sender, EventArgs e)
        {
            RemoveModules();
        }
        #endregion

        private void SetCounters()
        {
            // Stopping first restarts the full 5000 ms interval after every call. While the panel
            // is hidden the timer stays stopped, so the count freezes until the next Init or
            // refresh.
            tmCounters.Stop();
            if (!Visible) return;
            // The count comes from PWModule.List, not from the rows in lvModules.
            tbModuleCount.Text = _F("{{0} modules}", PWModule.List.Count);
            tmCounters.Start();
        }

        private void tmCounters_Tick(object sender, EventArgs e)
        {
            SetCounters();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lvNetworks = new PWListView();
            lvModules = new PWObjectListView();
            pwPanel6 = new PWPanel();
            btRefreshList = new PWImageControl();
            label1 = new Label();
            pwPanel2 = new PWPanel();
            btRemove = new PWImageControl();
            pwPanel3 = new PWPanel();
            tbModuleCount = new Label();
            tmCounters = new Timer(components);
            spMain.Panel1.SuspendLayout();
            spMain.Panel2.SuspendLayout();
            spMain.SuspendLayout();
            pnBottom.SuspendLayout();
            pwPanel6.SuspendLayout();
            pwPanel2.SuspendLayout();
            pwPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // spMain
            // 
            spMain.Orientation = Orientation.Horizontal;
            spMain.Panel1.Controls.Add(lvNetworks);
            spMain.Panel1.Controls.Add(pwPanel6);
            spMain.Panel2.Controls.Add(lvModules);
            spMain.Size = new Size(946, 524);
            spMain.SplitterDistance = 150;
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(pwPanel3);
            pnBottom.Controls.Add(pwPanel2);
            pnBottom.Location = new Point(0, 524);
            pnBottom.Size = new Size(946, 80);
            // 
            // lvNetworks
            // 
            lvNetworks.BorderStyle = BorderStyle.FixedSingle;
            lvNetworks.Dock = DockStyle.Fill;
            lvNetworks.FullRowSelect = true;
            lvNetworks.HideSelection = false;
            lvNetworks.MultiSelect = false;
            lvNetworks.Name = "lvNetworks";
            lvNetworks.TabIndex = 0;
            lvNetworks.View = View.Details;
            // 
            // lvModules
            // 
            lvModules.BorderStyle = BorderStyle.FixedSingle;
            lvModules.Dock = DockStyle.Fill;
            lvModules.FullRowSelect = true;
            lvModules.HideSelection = false;
            lvModules.Name = "lvModules";
            lvModules.TabIndex = 1;
            lvModules.View = View.Details;
            // 
            // pwPanel6
            // 
            label1.AutoSize = true;
            label1.Dock = DockStyle.Left;
            label1.Padding = new Padding(0, 3, 0, 0);
            label1.Text = "{Networks and modules}";
            btRefreshList.BackColor = Color.Transparent;
            btRefreshList.Dock = DockStyle.Right;
            btRefreshList.Image = Properties.Resources.button_refresh_12;
            btRefreshList.ImageOnControl = ImageLayout.Center;
            btRefreshList.Name = "btRefreshList";
            btRefreshList.Size = new Size(14, 21);
            btRefreshList.Click += btRefreshList_Click;
            pwPanel6.Controls.Add(label1);
            pwPanel6.Controls.Add(btRefreshList);
            pwPanel6.Dock = DockStyle.Top;
            pwPanel6.Name = "pwPanel6";
            pwPanel6.Padding = new Padding(0, 0, 20, 0);
            pwPanel6.Size = new Size(946, 21);
            // 
            // pwPanel2
            // 
            btRemove.BackColor = Color.Transparent;
            btRemove.Image = Properties.Resources.delete_12;
            btRemove.Location = new Point(14, 28);
            btRemove.Name = "btRemove";
            btRemove.Size = new Size(150, 24);
            btRemove.TextOnImage = TextImageRelation.ImageBeforeText;
            btRemove.Title = "{Remove module}";
            btRemove.Click += btRemove_Click;
            pwPanel2.Controls.Add(btRemove);
            pwPanel2.Dock = DockStyle.Left;
            pwPanel2.Name = "pwPanel2";
            pwPanel2.Size = new Size(172, 80);
            // 
            // pwPanel3
            // 
            tbModuleCount.AutoSize = true;
            tbModuleCount.Location = new Point(5, 31);
            tbModuleCount.Name = "tbModuleCount";
            pwPanel3.Controls.Add(tbModuleCount);
            pwPanel3.Dock = DockStyle.Right;
            pwPanel3.Name = "pwPanel3";
            pwPanel3.Size = new Size(126, 80);
            // 
            // tmCounters
            // 
            tmCounters.Interval = 5000;
            tmCounters.Tick += tmCounters_Tick;
            // 
            // SystemPanel
            // 
            Name = "SystemPanel";
            Size = new Size(946, 604);
            Title = "{Settings / System}";
            spMain.Panel1.ResumeLayout(false);
            spMain.Panel2.ResumeLayout(false);
            spMain.ResumeLayout(false);
            pnBottom.ResumeLayout(false);
            pwPanel6.ResumeLayout(false);
            pwPanel6.PerformLayout();
            pwPanel2.ResumeLayout(false);
            pwPanel3.ResumeLayout(false);
            pwPanel3.PerformLayout();
            ResumeLayout(false);
        }
    }
}
