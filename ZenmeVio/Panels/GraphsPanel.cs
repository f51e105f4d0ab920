/*
 * Shows a usage chart for the node selected in a tree of rooms, groups and appliances, over a
 * period set by a combo box and a date. Tree selection, period, date and the previous and next
 * buttons all lead to RefreshGraph. RefreshGraph turns the date into a range and resolution
 * through GetPeriod, picks one tariff type, then fetches, formats and draws the log data with its
 * total. The selected tree path and the date range are kept in Util's MainTreePath, MainFromDate
 * and MainUntilDate, so Init can restore the last view when the page is shown again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using Valnelix.Util;
using ZenmeVio.Controls;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Reports page: the usage chart of the appliance, room or group picked in the tree, per day
    /// (hours), week or month (days) or year (months).
    /// </summary>
    public class GraphsPanel : PWSplitPanel
    {
        private System.ComponentModel.IContainer components;
        private PWLevelTreeView tvAppliances;
        private PWPanel pwPanel6;
        private PWImageControl btRefreshTree;
        private PWPanel pnPeriod;
        private PWComboBox cbPeriod;
        private PWImageControl btPrevious;
        private PWDateTimePicker dtDate;
        private PWImageControl btNext;
        private GraphControl grUsage;
        private Label lbTotal;

        public GraphsPanel()
        {
            InitializeComponent();
            // Tree icons use the 32-pixel image list.
            tvAppliances.ImageList = Valnelix.Images.Util.GetImageList(32);
            tvAppliances.ReadOnlyPopups = true;
        }

        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                // The period choices are filled once, before base.Init, with LogPeriodType values
                // that GetPeriod and Step read back from SelectedValue.
                cbPeriod.Data = new List<PWItem> {
                    new PWItem(PWEnum.LogPeriodType.Day, _T("{Day}")),
                    new PWItem(PWEnum.LogPeriodType.Week, _T("{Week}")),
                    new PWItem(PWEnum.LogPeriodType.Month, _T("{Month}")),
                    new PWItem(PWEnum.LogPeriodType.Year, _T("{Year}")) };
                GetTabOrder().AddToTabOrder(tvAppliances, cbPeriod, btPrevious, dtDate, btNext);
            }
            base.Init(firsttime);
            if (firsttime)
            {
                // Day is chosen and the tree loaded only on first show; later Init calls keep
                // both.
                cbPeriod.SelectedIndex = 0;
                RefreshApplianceTree();
            }
            // MainUntilDate holds the end of the last period drawn, so the date lands inside that
            // period again. For example, a month view of the 14th comes back on that month's last
            // day, still in the same month.
            dtDate.Value = Util.MainUntilDate.Date;
            // An empty MainTreePath means no node was stored, and the tree keeps its own
            // selection.
            if (Util.MainTreePath != "")
                Util.RestorePath(tvAppliances, Util.MainTreePath);
            RefreshGraph();
        }

        public override void OnHide()
        {
            // Leaving the page stores the picked date itself, replacing the period end that
            // RefreshGraph stored.
            Util.MainUntilDate = dtDate.Value.Date;
        }

        /// <summary>
        /// Reloads rooms, groups and appliances and keeps the selection.
        /// </summary>
        internal void RefreshApplianceTree()
        {
            // The selection is saved as a list of strings before Clear, because every node is
            // rebuilt.
            List<string> path = tvAppliances.SelectedNode != null ? PWLevelTreeView.GetPath(tvAppliances.SelectedNode) : null;
            tvAppliances.Clear();
            tvAppliances.HasTrunk = true;
            tvAppliances.LoadRooms(PWRoom.List, "Rooms", true);
            tvAppliances.LoadGroups(PWGroup.List, "Groups", true);
            tvAppliances.LoadAppliances(PWAppliance.List, "Appliances");
            if (path != null)
                tvAppliances.SelectedNode = PWLevelTreeView.FindNode(tvAppliances, path);
            // If no node is selected afterwards, for example because the saved path was not found,
            // the first top node is chosen; an empty tree stays unselected.
            if (tvAppliances.SelectedNode == null && tvAppliances.Nodes.Count > 0)
                tvAppliances.SelectedNode = tvAppliances.Nodes[0];
        }

        /// <summary>
        /// The period holding the picked date and the resolution its chart is drawn in.
        /// </summary>
        private PWEnum.LogPeriodType GetPeriod(out DateTime from, out DateTime to)
        {
            // Only the date part is used, so from and to are always midnight values.
            DateTime date = dtDate.Value.Date;
            // Falls back to Day when nothing usable is selected.
            PWEnum.LogPeriodType period = cbPeriod.SelectedValue is PWEnum.LogPeriodType ? (PWEnum.LogPeriodType)cbPeriod.SelectedValue : PWEnum.LogPeriodType.Day;
            switch (period)
            {
                case PWEnum.LogPeriodType.Week:
                    // DayOfWeek counts Sunday as 0, so a Wednesday (3) goes back three days to
                    // Sunday, and the week ends six days later on Saturday, drawn by the day.
                    from = date.AddDays(-(int)date.DayOfWeek);
                    to = from.AddDays(6);
                    return PWEnum.LogPeriodType.Day;
                case PWEnum.LogPeriodType.Month:
                    from = new DateTime(date.Year, date.Month, 1);
                    // The day before the first of the next month is the month's last day, so a
                    // 30-day month runs from the 1st to the 30th.
                    to = from.AddMonths(1).AddDays(-1);
                    return PWEnum.LogPeriodType.Day;
                case PWEnum.LogPeriodType.Year:
                    from = new DateTime(date.Year, 1, 1);
                    // A whole calendar year, drawn as twelve months.
                    to = from.AddYears(1).AddDays(-1);
                    return PWEnum.LogPeriodType.Month;
                default:
                    // A single day, drawn by the hour, with from equal to to.
                    from = to = date;
                    return PWEnum.LogPeriodType.Hour;
            }
        }

        /// <summary>
        /// Draws the usage of the selected node's appliances in the chosen period.
        /// </summary>
        internal void RefreshGraph()
        {
            // Skipped while initializing or hidden; Init calls it at its end, so changes made in
            // the meantime are drawn then.
            if (Initializing || !Visible) return;
            // Without a selected node the list is empty, and the chart comes out empty.
            IList<PWAppliance> appls = tvAppliances.SelectedNode != null ? tvAppliances.GetAppliances(tvAppliances.SelectedNode) : new List<PWAppliance>();
            DateTime from, to;
            PWEnum.LogPeriodType resolution = GetPeriod(out from, out to);
            // The range is stored so Init can put the date back inside it.
            Util.MainFromDate = from;
            Util.MainUntilDate = to;

            // appliances of different tariff types are shown as electricity
            PWEnum.LogDataType tariffType = PWEnum.LogDataType.ElectricityUsage;
            if (appls.Count > 0)
            {
                // For example, appliances with tariff types 2, 2 and 3 mismatch at the third and
                // fall back to electricity usage.
                tariffType = (PWEnum.LogDataType)appls[0].TariffType;
                foreach (PWAppliance a in appls)
                    if (a.TariffType != (int)tariffType)
                    {
                        tariffType = PWEnum.LogDataType.ElectricityUsage;
                        break;
                    }
            }
            PWFormattedLogDataList data = PWApplianceLog.FormatData(PWApplianceLog.GetData(appls, from, to, (int)tariffType),
                resolution, PWEnum.LogViewType.Usage, tariffType);
            // A null result is replaced by an empty list of the same resolution and type, so the
            // chart and total still update.
            if (data == null)
                data = new PWFormattedLogDataList(resolution, tariffType, 0);
            data.title = tvAppliances.SelectedNode != null ? tvAppliances.SelectedNode.Text : "";
            grUsage.UpdateChart(data, null);
            // The total adds normal and peak usage, shown with three decimals and the translated
            // unit.
            lbTotal.Text = _F("{Total: {0:0.000} {1}}", data.totalusage + data.totalpeakusage, _T(data.unit));
        }

        #region Control callbacks
        private void tvAppliances_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selections made while loading are ignored; Init draws once at its end.
            if (Initializing) return;
            // The full path is stored so Init can select the same node when the page is shown
            // again.
            if (tvAppliances.SelectedNode != null)
                Util.MainTreePath = Util.GetFullPath(tvAppliances.SelectedNode);
            RefreshGraph();
        }

        private void btRefreshTree_Click(object sender, EventArgs e)
        {
            // The graph is redrawn explicitly, because the restored selection may raise no
            // AfterSelect.
            RefreshApplianceTree();
            RefreshGraph();
        }

        private void cbPeriod_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshGraph();
        }

        private void dtDate_ValueChanged(object sender, EventArgs e)
        {
            RefreshGraph();
        }

        /// <summary>
        /// Moves the date one period back or forth.
        /// </summary>
        private void Step(int dir)
        {
            // Keeps the selected period: a week moves seven days, and AddMonths and AddYears move
            // the 31st to the last day of a shorter month and a leap day to the 28th.
            DateTime date = dtDate.Value.Date;
            switch (cbPeriod.SelectedValue is PWEnum.LogPeriodType ? (PWEnum.LogPeriodType)cbPeriod.SelectedValue : PWEnum.LogPeriodType.Day)
            {
                case PWEnum.LogPeriodType.Week: date = date.AddDays(7 * dir); break;
                case PWEnum.LogPeriodType.Month: date = date.AddMonths(dir); break;
                case PWEnum.LogPeriodType.Year: date = date.AddYears(dir); break;
                default: date = date.AddDays(dir); break;
            }
            // Setting the value raises ValueChanged, which redraws the chart for the period
            // holding the new date.
            dtDate.Value = date;
        }

        private void btPrevious_Click(object sender, EventArgs e)
        {
            Step(-1);
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            Step(1);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the tree and its refresh button on the left, the period bar and chart on the
        /// right with the splitter at 250 pixels, and the total label in the bottom panel. Each
        /// control is wired to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tvAppliances = new PWLevelTreeView();
            pwPanel6 = new PWPanel();
            btRefreshTree = new PWImageControl();
            pnPeriod = new PWPanel();
            cbPeriod = new PWComboBox();
            btPrevious = new PWImageControl();
            dtDate = new PWDateTimePicker();
            btNext = new PWImageControl();
            grUsage = new GraphControl();
            lbTotal = new Label();
            spMain.Panel1.SuspendLayout();
            spMain.Panel2.SuspendLayout();
            spMain.SuspendLayout();
            pnBottom.SuspendLayout();
            pwPanel6.SuspendLayout();
            pnPeriod.SuspendLayout();
            SuspendLayout();
            // 
            // spMain
            // 
            spMain.Panel1.Controls.Add(tvAppliances);
            spMain.Panel1.Controls.Add(pwPanel6);
            spMain.Panel2.Controls.Add(grUsage);
            spMain.Panel2.Controls.Add(pnPeriod);
            spMain.Size = new Size(938, 385);
            spMain.SplitterDistance = 250;
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(lbTotal);
            pnBottom.Location = new Point(0, 385);
            pnBottom.Size = new Size(938, 80);
            // 
            // tvAppliances
            // 
            tvAppliances.Dock = DockStyle.Fill;
            tvAppliances.HideSelection = false;
            tvAppliances.Location = new Point(2, 23);
            tvAppliances.Name = "tvAppliances";
            tvAppliances.Size = new Size(246, 358);
            tvAppliances.TabIndex = 0;
            tvAppliances.AfterSelect += tvAppliances_AfterSelect;
            // 
            // pwPanel6
            // 
            pwPanel6.Controls.Add(btRefreshTree);
            pwPanel6.Dock = DockStyle.Top;
            pwPanel6.Location = new Point(2, 2);
            pwPanel6.Name = "pwPanel6";
            pwPanel6.Padding = new Padding(0, 0, 20, 0);
            pwPanel6.Size = new Size(246, 21);
            pwPanel6.TabIndex = 1;
            // 
            // btRefreshTree
            // 
            btRefreshTree.BackColor = Color.Transparent;
            btRefreshTree.Dock = DockStyle.Right;
            btRefreshTree.Image = Properties.Resources.button_refresh_12;
            btRefreshTree.ImageInflation = 1;
            btRefreshTree.ImageOnControl = ImageLayout.Center;
            btRefreshTree.Name = "btRefreshTree";
            btRefreshTree.Size = new Size(14, 21);
            btRefreshTree.TabIndex = 0;
            btRefreshTree.ToolTipText = "{Refresh}";
            btRefreshTree.Click += btRefreshTree_Click;
            // 
            // pnPeriod
            // 
            pnPeriod.Controls.Add(btNext);
            pnPeriod.Controls.Add(dtDate);
            pnPeriod.Controls.Add(btPrevious);
            pnPeriod.Controls.Add(cbPeriod);
            pnPeriod.Dock = DockStyle.Top;
            pnPeriod.Name = "pnPeriod";
            pnPeriod.Size = new Size(680, 27);
            pnPeriod.TabIndex = 0;
            // 
            // cbPeriod
            // 
            cbPeriod.DropDownStyle = ComboBoxStyle.DropDownList;
            cbPeriod.Location = new Point(3, 3);
            cbPeriod.Name = "cbPeriod";
            cbPeriod.Size = new Size(100, 21);
            cbPeriod.TabIndex = 0;
            cbPeriod.SelectedIndexChanged += cbPeriod_SelectedIndexChanged;
            // 
            // btPrevious
            // 
            btPrevious.BackColor = Color.Transparent;
            btPrevious.Image = Properties.Resources.button_arrow_red_left;
            btPrevious.ImageOnControl = ImageLayout.Center;
            btPrevious.Location = new Point(112, 3);
            btPrevious.Name = "btPrevious";
            btPrevious.Size = new Size(21, 21);
            btPrevious.TabIndex = 1;
            btPrevious.ToolTipText = "{Previous}";
            btPrevious.Click += btPrevious_Click;
            // 
            // dtDate
            // 
            dtDate.Format = DateTimePickerFormat.Short;
            dtDate.Location = new Point(137, 3);
            dtDate.MinDate = new DateTime(2007, 6, 1);
            dtDate.Name = "dtDate";
            dtDate.Size = new Size(100, 21);
            dtDate.TabIndex = 2;
            dtDate.ValueChanged += dtDate_ValueChanged;
            // 
            // btNext
            // 
            btNext.BackColor = Color.Transparent;
            btNext.Image = Properties.Resources.button_arrow_green_right;
            btNext.ImageOnControl = ImageLayout.Center;
            btNext.Location = new Point(241, 3);
            btNext.Name = "btNext";
            btNext.Size = new Size(21, 21);
            btNext.TabIndex = 3;
            btNext.ToolTipText = "{Next}";
            btNext.Click += btNext_Click;
            // 
            // grUsage
            // 
            grUsage.BackColor = Color.White;
            grUsage.Dock = DockStyle.Fill;
            grUsage.Name = "grUsage";
            grUsage.Size = new Size(680, 356);
            grUsage.TabIndex = 1;
            // 
            // lbTotal
            // 
            lbTotal.AutoSize = true;
            lbTotal.BackColor = Color.Transparent;
            lbTotal.Location = new Point(12, 18);
            lbTotal.Name = "lbTotal";
            lbTotal.TabIndex = 0;
            // 
            // GraphsPanel
            // 
            Name = "GraphsPanel";
            Size = new Size(938, 465);
            Title = "{Reports}";
            spMain.Panel1.ResumeLayout(false);
            spMain.Panel2.ResumeLayout(false);
            spMain.ResumeLayout(false);
            pnBottom.ResumeLayout(false);
            pnBottom.PerformLayout();
            pwPanel6.ResumeLayout(false);
            pnPeriod.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
