/*
 * Lists the appliances in a list view that shows either icons or detail columns, filtered by an
 * optional type picked in a combo box. Init builds the detail columns the first time and otherwise
 * just reloads the list. Every column rebuild and every filter change ends in the same refresh,
 * which reloads the items and, when no filter is set, rebuilds the filter choices. The buttons and
 * the Delete, Insert, Ctrl+N and Alt+Enter keys go through AddAppliance and RemoveAppliance, which
 * update the count label. A 5-second timer also updates that label while the panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Special;
using Valnelix.Util;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Settings page of the appliances: lists them, adds, removes and switches them; their
    /// settings open in the settings popup.
    /// </summary>
    public class AppliancesPanel : PWSplitPanel
    {
        private System.ComponentModel.IContainer components;
        private PWObjectListView lvAppliances;
        private PWPanel pwPanel5;
        private PWImageControl btRefreshList;
        private PWImageControl btIconView;
        private PWImageControl btListView;
        private Label label3;
        private PWComboBox cbApplianceFilter;
        private PWPanel pwPanel1;
        private PWImageControl btSwitchOn;
        private PWImageControl btSwitchOff;
        private PWPanel pwPanel2;
        private PWImageControl btAdd;
        private PWImageControl btRemove;
        private PWPanel pwPanel3;
        private Label tbApplianceCount;
        private Timer tmCounters;

        /// <summary>
        /// An empty string means no appliance type filter.
        /// </summary>
        private string _applianceTypeFilter = "";

        public AppliancesPanel()
        {
            InitializeComponent();
            // The icon view uses the 32-pixel images and the detail view the 20-pixel ones.
            lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvAppliances.KeyUp += lvAppliances_KeyUp;
            // Only the first pane of the split is used; the second stays collapsed.
            spMain.Panel2Collapsed = true;
        }

        public override void Init(bool firsttime)
        {
            // The tab order is registered only once; later Init calls keep it.
            if (firsttime)
                GetTabOrder().AddToTabOrder(lvAppliances, btSwitchOn, btSwitchOff, btAdd, btRemove);
            // Columns are built only while the view has none; building them loads the list.
            if (lvAppliances.Columns.Count == 0) btListView_Click(null, null);
            else btRefreshList_Click(null, null);
            // The list is loaded before base.Init. SetCounters then starts the count timer, or
            // leaves it stopped if the panel is not yet visible.
            base.Init(firsttime);
            SetCounters();
        }

        // --------------------------------------------------------------------
        public void AddAppliance()
        {
            // The appliance exists before its settings popup opens, so cancelling the popup has to
            // undo the creation below.
            PWAppliance appl = PWCore.AddNewAppliance();
            // A new appliance whose settings popup is cancelled is deleted outright.
            if (!SettingsPopup.ShowSettings(lvAppliances, appl))
            {
                appl.HardDelete(false);
                return;
            }
            // Reuses the appliance's list item if it is already listed, otherwise adds one; when
            // neither yields an item, the selection is left as it was.
            ListViewItem lvi = lvAppliances.GetItem(appl) ?? lvAppliances.AddItem(appl);
            if (lvi != null)
            {
                // Makes the new appliance the only selected item and scrolls it into view.
                lvAppliances.SelectedItems.Clear();
                lvi.Selected = true;
                lvi.EnsureVisible();
            }
            SetCounters();
        }

        public bool RemoveAppliance()
        {
            List<PWAppliance> appls = lvAppliances.GetSelectedAppliances();
            // Returns false without asking when nothing is selected.
            if (appls.Count == 0) return false;
            // A single read-only appliance in the selection blocks the whole removal before any
            // prompt, and nothing is deleted.
            foreach (PWAppliance appl in appls)
                if (appl.IsReadOnly) return false;
            if (PWMessageBox.Show(this, "{When removed, all appliance settings will be lost.}", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
                != DialogResult.OK) return false;
            // Each appliance is deleted and its item removed one by one; the count is refreshed
            // once at the end.
            foreach (PWAppliance appl in appls)
            {
                appl.Delete();
                lvAppliances.RemoveItem(null, appl);
            }
            SetCounters();
            return true;
        }

        private void lvAppliances_KeyUp(object sender, KeyEventArgs e)
        {
            // Other keys return before e.Handled is set, so the list view handles them as usual.
            switch (e.KeyData)
            {
                case Keys.Delete:
                    RemoveAppliance(); break;
                case Keys.Insert:
                case Keys.Control | Keys.N:
                    AddAppliance(); break;
                case Keys.Alt | Keys.Enter:
                    // Alt+Enter opens the settings of the first selected item only and does
                    // nothing when none is selected.
                    if (lvAppliances.SelectedItems.Count > 0)
                        lvAppliances.ShowSettingsDialog(lvAppliances.SelectedItems[0]);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        #region button callbacks
        private void btAdd_Click(object sender, EventArgs e)
        {
            AddAppliance();
        }

        private void btRemove_Click(object sender, EventArgs e)
        {
            RemoveAppliance();
        }

        private void btSwitchOn_Click(object sender, EventArgs e)
        {
            // With JpFollowRegulations set, the switch goes ahead only when JpAskIsHazardous
            // answers No; any other answer cancels it. The key is built from the panel's Name,
            // "AppliancesPanel".
            if (PWSettings.JpFollowRegulations && Valnelix.UI.Util.JpAskIsHazardous("jpHazard" + Name) != DialogResult.No) return;
            Valnelix.UI.Util.Trigger(lvAppliances, true);
        }

        private void btSwitchOff_Click(object sender, EventArgs e)
        {
            // Same check as for switching on, with the same key.
            if (PWSettings.JpFollowRegulations && Valnelix.UI.Util.JpAskIsHazardous("jpHazard" + Name) != DialogResult.No) return;
            Valnelix.UI.Util.Trigger(lvAppliances, false);
        }

        private void btIconView_Click(object sender, EventArgs e)
        {
            // Clear drops both columns and items. The icon view keeps only the name and usage
            // columns, and the refresh then reloads the items.
            lvAppliances.Clear();
            lvAppliances.View = View.LargeIcon;
            lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
            btRefreshList_Click(null, null);
        }

        private void btListView_Click(object sender, EventArgs e)
        {
            lvAppliances.Clear();
            lvAppliances.View = View.Details;
            lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("address", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("room", _T("{Room}"), 60, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
            lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvAppliances.Columns.Add("created", _T("{Created}"), 80, HorizontalAlignment.Right, null);
            // The network column is added only when F_MultipleNetworks is set, giving eight
            // columns instead of seven.
            if (PWApplication.F_MultipleNetworks)
                lvAppliances.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
            btRefreshList_Click(null, null);
        }

        private void btRefreshList_Click(object sender, EventArgs e)
        {
            // Only the items are cleared, so the current view and columns stay.
            lvAppliances.ClearItems();
            IList<PWAppliance> list = PWAppliance.List;
            if (_applianceTypeFilter.Length > 0)
            {
                // Iterates a copy so that removing from list inside the loop does not alter the
                // collection being enumerated. For example, with filter "Lamp", every appliance of
                // another type is removed before loading.
                foreach (var appl in new List<PWAppliance>(list))
                    if (appl.Type != _applianceTypeFilter) list.Remove(appl);
            }
            else
            {
                // The filter choices are rebuilt only when no filter is set, so the combo box
                // keeps its items while a type is chosen. All is put first with the empty value.
                var data = PWAppliance.GetTypeList(list);
                data.Insert(0, new PWItem("", _T("{All}")));
                cbApplianceFilter.Data = data;
            }
            lvAppliances.LoadAppliances(list);
        }

        private void cbApplianceFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changes made while the combo box lacks focus are ignored. Only a user's choice sets
            // the filter, and reassigning Data during a refresh cannot refresh again through this
            // handler.
            if (!cbApplianceFilter.Focused) return;
            // A null selected value counts as no filter.
            _applianceTypeFilter = cbApplianceFilter.SelectedValue != null ? cbApplianceFilter.SelectedValue.ToString() : "";
            btRefreshList_Click(null, null);
        }
        #endregion

        private void SetCounters()
        {
            // Stopping first means a hidden panel leaves the timer stopped, while a visible one
            // restarts the 5000 ms interval from now.
            tmCounters.Stop();
            if (!Visible) return;
            // Counts all appliances, not only those that pass the type filter.
            tbApplianceCount.Text = _F("{{0} appliances}", PWAppliance.List.Count);
            tmCounters.Start();
        }

        private void tmCounters_Tick(object sender, EventArgs e)
        {
            // Each tick recounts. The first tick after the panel is hidden stops the timer until
            // Init, an add or a removal calls SetCounters again.
            SetCounters();
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the count timer, so the timer is disposed with the panel.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private static PWImageControl NewButton(string name, Image image, string title, int x, int y, int w, int h)
        {
            PWImageControl bt = new PWImageControl();
            bt.BackColor = Color.Transparent;
            bt.Image = image;
            // A button without a title shows its image centred; a titled one places image and
            // title by TextOnImage.
            bt.ImageOnControl = title == null ? ImageLayout.Center : ImageLayout.None;
            bt.Location = new Point(x, y);
            bt.Name = name;
            bt.Size = new Size(w, h);
            bt.TextOnImage = TextImageRelation.ImageAboveText;
            bt.Title = title;
            return bt;
        }

        /// <summary>
        /// Builds and lays out the controls between SuspendLayout and ResumeLayout and wires each
        /// button and the filter combo box to its handler. The count timer is created inside
        /// components and fires every 5000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lvAppliances = new PWObjectListView();
            pwPanel5 = new PWPanel();
            btRefreshList = NewButton("btRefreshList", Properties.Resources.button_refresh_12, null, 0, 0, 14, 21);
            btIconView = NewButton("btIconView", Properties.Resources.iconview_12, null, 0, 0, 14, 21);
            btListView = NewButton("btListView", Properties.Resources.listview_12, null, 0, 0, 14, 21);
            label3 = new Label();
            cbApplianceFilter = new PWComboBox();
            pwPanel1 = new PWPanel();
            btSwitchOn = NewButton("btSwitchOn", Properties.Resources.lightbulb_blue, "{On}", 6, 18, 46, 55);
            btSwitchOff = NewButton("btSwitchOff", Properties.Resources.lightbulb_grey, "{Off}", 63, 18, 45, 55);
            pwPanel2 = new PWPanel();
            btAdd = NewButton("btAdd", Properties.Resources.add_12, "{Add appliance}", 14, 13, 150, 24);
            btRemove = NewButton("btRemove", Properties.Resources.delete_12, "{Remove appliance}", 14, 39, 150, 24);
            pwPanel3 = new PWPanel();
            tbApplianceCount = new Label();
            tmCounters = new Timer(components);
            spMain.Panel1.SuspendLayout();
            spMain.SuspendLayout();
            pnBottom.SuspendLayout();
            pwPanel5.SuspendLayout();
            pwPanel1.SuspendLayout();
            pwPanel2.SuspendLayout();
            pwPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // spMain
            // 
            spMain.Panel1.Controls.Add(lvAppliances);
            spMain.Panel1.Controls.Add(pwPanel5);
            spMain.Size = new Size(946, 524);
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(pwPanel3);
            pnBottom.Controls.Add(pwPanel2);
            pnBottom.Controls.Add(pwPanel1);
            pnBottom.Location = new Point(0, 524);
            pnBottom.Size = new Size(946, 80);
            // 
            // lvAppliances
            // 
            lvAppliances.AllowColumnReorder = true;
            lvAppliances.BorderStyle = BorderStyle.FixedSingle;
            lvAppliances.Dock = DockStyle.Fill;
            lvAppliances.FullRowSelect = true;
            lvAppliances.HideSelection = false;
            lvAppliances.Name = "lvAppliances";
            lvAppliances.TabIndex = 0;
            lvAppliances.UseCompatibleStateImageBehavior = false;
            lvAppliances.View = View.Details;
            // 
            // pwPanel5
            // 
            btRefreshList.Dock = btIconView.Dock = btListView.Dock = DockStyle.Right;
            btRefreshList.Click += btRefreshList_Click;
            btIconView.Click += btIconView_Click;
            btListView.Click += btListView_Click;
            label3.AutoSize = true;
            label3.Dock = DockStyle.Right;
            label3.Padding = new Padding(0, 2, 0, 0);
            label3.Text = "{Filter}";
            cbApplianceFilter.Dock = DockStyle.Right;
            cbApplianceFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            cbApplianceFilter.Name = "cbApplianceFilter";
            cbApplianceFilter.Size = new Size(121, 21);
            cbApplianceFilter.SelectedIndexChanged += cbApplianceFilter_SelectedIndexChanged;
            pwPanel5.Controls.Add(label3);
            pwPanel5.Controls.Add(cbApplianceFilter);
            pwPanel5.Controls.Add(btRefreshList);
            pwPanel5.Controls.Add(btIconView);
            pwPanel5.Controls.Add(btListView);
            pwPanel5.Dock = DockStyle.Top;
            pwPanel5.Name = "pwPanel5";
            pwPanel5.Padding = new Padding(0, 0, 20, 0);
            pwPanel5.Size = new Size(946, 21);
            // 
            // pwPanel1
            // 
            btSwitchOn.Click += btSwitchOn_Click;
            btSwitchOff.Click += btSwitchOff_Click;
            pwPanel1.Controls.Add(btSwitchOff);
            pwPanel1.Controls.Add(btSwitchOn);
            pwPanel1.Dock = DockStyle.Left;
            pwPanel1.Name = "pwPanel1";
            pwPanel1.Size = new Size(114, 80);
            // 
            // pwPanel2
            // 
            btAdd.TextOnImage = btRemove.TextOnImage = TextImageRelation.ImageBeforeText;
            btAdd.Click += btAdd_Click;
            btRemove.Click += btRemove_Click;
            pwPanel2.Controls.Add(btRemove);
            pwPanel2.Controls.Add(btAdd);
            pwPanel2.Dock = DockStyle.Left;
            pwPanel2.Name = "pwPanel2";
            pwPanel2.Size = new Size(172, 80);
            // 
            // pwPanel3
            // 
            tbApplianceCount.AutoSize = true;
            tbApplianceCount.Location = new Point(5, 31);
            tbApplianceCount.Name = "tbApplianceCount";
            pwPanel3.Controls.Add(tbApplianceCount);
            pwPanel3.Dock = DockStyle.Right;
            pwPanel3.Name = "pwPanel3";
            pwPanel3.Size = new Size(126, 80);
            // 
            // tmCounters
            // 
            tmCounters.Interval = 5000;
            tmCounters.Tick += tmCounters_Tick;
            // 
            // AppliancesPanel
            // 
            Name = "AppliancesPanel";
            Size = new Size(946, 604);
            Title = "{Settings / Appliances}";
            spMain.Panel1.ResumeLayout(false);
            spMain.ResumeLayout(false);
            pnBottom.ResumeLayout(false);
            pwPanel5.ResumeLayout(false);
            pwPanel5.PerformLayout();
            pwPanel1.ResumeLayout(false);
            pwPanel2.ResumeLayout(false);
            pwPanel3.ResumeLayout(false);
            pwPanel3.PerformLayout();
            ResumeLayout(false);
        }
    }
}
