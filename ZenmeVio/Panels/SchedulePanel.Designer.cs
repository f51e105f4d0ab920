namespace ZenmeVio.Panels
{
    partial class SchedulePanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label10;
            System.Windows.Forms.Label label6;
            System.Windows.Forms.Label label9;
            System.Windows.Forms.Label label7;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label16;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedulePanel));
            this.tvAppliances = new Valnelix.UI.Special.PWLevelTreeView();
            this.pwPanel6 = new Valnelix.UI.Controls.PWPanel();
            this.ckFlatTree = new Valnelix.UI.Controls.PWCheckBox();
            this.btRefreshTree = new Valnelix.UI.Controls.PWImageControl();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.btSwitchOff = new Valnelix.UI.Controls.PWImageControl();
            this.btSwitchOn = new Valnelix.UI.Controls.PWImageControl();
            this.pwPanel2 = new Valnelix.UI.Controls.PWPanel();
            this.btSend = new Valnelix.UI.Controls.PWStatusButton();
            this.btSave = new Valnelix.UI.Controls.PWStatusButton();
            this.btRemove = new Valnelix.UI.Controls.PWImageControl();
            this.btAdd = new Valnelix.UI.Controls.PWImageControl();
            this.pnSavings = new Valnelix.UI.Controls.PWPanel();
            this.lbWeekUsage = new System.Windows.Forms.Label();
            this.lbSavingsYear = new System.Windows.Forms.Label();
            this.lbSavings = new System.Windows.Forms.Label();
            this.lvSchedules = new Valnelix.UI.Special.PWObjectListView();
            this.pwPanel4 = new Valnelix.UI.Controls.PWPanel();
            this.btRefreshScheduleList = new Valnelix.UI.Controls.PWImageControl();
            this.label11 = new System.Windows.Forms.Label();
            this.tmRasterUpdate = new System.Windows.Forms.Timer(this.components);
            this.tmAttention = new System.Windows.Forms.Timer(this.components);
            this.pwPanel3 = new Valnelix.UI.Controls.PWPanel();
            this.tbScheduleCount = new System.Windows.Forms.Label();
            this.tmCounters = new System.Windows.Forms.Timer(this.components);
            this.tsSchedule = new ZenmeVio.Controls.TimeScheduleControl();
            this.urControl = new ZenmeVio.Controls.UsageRasterControl();
            label10 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label16 = new System.Windows.Forms.Label();
            this.spMain.Panel1.SuspendLayout();
            this.spMain.Panel2.SuspendLayout();
            this.spMain.SuspendLayout();
            this.pnBottom.SuspendLayout();
            this.pwPanel6.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.pwPanel2.SuspendLayout();
            this.pnSavings.SuspendLayout();
            this.pwPanel4.SuspendLayout();
            this.pwPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // spMain
            // 
            // 
            // spMain.Panel1
            // 
            this.spMain.Panel1.Controls.Add(this.tvAppliances);
            this.spMain.Panel1.Controls.Add(this.pwPanel6);
            // 
            // spMain.Panel2
            // 
            this.spMain.Panel2.Controls.Add(this.lvSchedules);
            this.spMain.Panel2.Controls.Add(this.pwPanel4);
            this.spMain.Panel2.Controls.Add(this.tsSchedule);
            this.spMain.Panel2.Controls.Add(this.urControl);
            this.spMain.Size = new System.Drawing.Size(1074, 586);
            this.spMain.SplitterDistance = 300;
            // 
            // pnBottom
            // 
            this.pnBottom.Controls.Add(this.pnSavings);
            this.pnBottom.Controls.Add(this.pwPanel2);
            this.pnBottom.Controls.Add(this.pwPanel1);
            this.pnBottom.Controls.Add(this.pwPanel3);
            this.pnBottom.Location = new System.Drawing.Point(0, 586);
            this.pnBottom.Size = new System.Drawing.Size(1074, 80);
            // 
            // label10
            // 
            label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            label10.BackColor = System.Drawing.Color.Transparent;
            label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label10.Location = new System.Drawing.Point(0, 6);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(114, 13);
            label10.TabIndex = 57;
            label10.Text = "{Switch now}";
            label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.BackColor = System.Drawing.Color.Transparent;
            label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label6.Location = new System.Drawing.Point(211, 44);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(91, 13);
            label6.TabIndex = 44;
            label6.Text = "{Send schedules}";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.BackColor = System.Drawing.Color.Transparent;
            label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label9.Location = new System.Drawing.Point(211, 20);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(86, 13);
            label9.TabIndex = 42;
            label9.Text = "{Save schedule}";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.BackColor = System.Drawing.Color.Transparent;
            label7.Location = new System.Drawing.Point(44, 44);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(101, 13);
            label7.TabIndex = 15;
            label7.Text = "{Remove schedule}";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.BackColor = System.Drawing.Color.Transparent;
            label4.Location = new System.Drawing.Point(44, 19);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(81, 13);
            label4.TabIndex = 9;
            label4.Text = "{Add schedule}";
            // 
            // label16
            // 
            label16.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            label16.AutoSize = true;
            label16.BackColor = System.Drawing.Color.Transparent;
            label16.Location = new System.Drawing.Point(37, 7);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(65, 13);
            label16.TabIndex = 10;
            label16.Text = "{Schedules}";
            // 
            // tvAppliances
            // 
            this.tvAppliances.AllowDrop = true;
            this.tvAppliances.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvAppliances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvAppliances.Flat = false;
            this.tvAppliances.GroupAppliancesPerType = false;
            this.tvAppliances.HasTrunk = false;
            this.tvAppliances.HideSelection = false;
            this.tvAppliances.Location = new System.Drawing.Point(2, 23);
            this.tvAppliances.Name = "tvAppliances";
            this.tvAppliances.ReadOnlyPopups = false;
            this.tvAppliances.ShowScheduleStatus = false;
            this.tvAppliances.Size = new System.Drawing.Size(298, 561);
            this.tvAppliances.Sorted = true;
            this.tvAppliances.TabIndex = 17;
            this.tvAppliances.Tag = "rooms";
            this.tvAppliances.UpdatePostponed = false;
            this.tvAppliances.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAppliances_AfterSelect);
            this.tvAppliances.Enter += new System.EventHandler(this.tvAppliances_Enter);
            // 
            // pwPanel6
            // 
            this.pwPanel6.Controls.Add(this.ckFlatTree);
            this.pwPanel6.Controls.Add(this.btRefreshTree);
            this.pwPanel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel6.Location = new System.Drawing.Point(2, 2);
            this.pwPanel6.Name = "pwPanel6";
            this.pwPanel6.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            this.pwPanel6.Size = new System.Drawing.Size(298, 21);
            this.pwPanel6.TabIndex = 18;
            // 
            // ckFlatTree
            // 
            this.ckFlatTree.AutoSize = true;
            this.ckFlatTree.Dock = System.Windows.Forms.DockStyle.Right;
            this.ckFlatTree.Location = new System.Drawing.Point(163, 0);
            this.ckFlatTree.Name = "ckFlatTree";
            this.ckFlatTree.Size = new System.Drawing.Size(101, 21);
            this.ckFlatTree.TabIndex = 54;
            this.ckFlatTree.Text = "{Flat structure}";
            this.ckFlatTree.UseVisualStyleBackColor = true;
            this.ckFlatTree.CheckedChanged += new System.EventHandler(this.ckFlatTree_CheckedChanged);
            // 
            // btRefreshTree
            // 
            this.btRefreshTree.BackColor = System.Drawing.Color.Transparent;
            this.btRefreshTree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btRefreshTree.Dock = System.Windows.Forms.DockStyle.Right;
            this.btRefreshTree.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btRefreshTree.ForeColor = System.Drawing.Color.White;
            this.btRefreshTree.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
            this.btRefreshTree.ImageInflation = 1;
            this.btRefreshTree.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btRefreshTree.Location = new System.Drawing.Point(264, 0);
            this.btRefreshTree.Name = "btRefreshTree";
            this.btRefreshTree.Size = new System.Drawing.Size(14, 21);
            this.btRefreshTree.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRefreshTree.StatusSize = 0;
            this.btRefreshTree.TabIndex = 51;
            this.btRefreshTree.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRefreshTree.TextTop = 18;
            this.btRefreshTree.Title = null;
            this.btRefreshTree.ToolTipText = "{Refresh}";
            this.btRefreshTree.Click += new System.EventHandler(this.btRefreshTree_Click);
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.btSwitchOff);
            this.pwPanel1.Controls.Add(this.btSwitchOn);
            this.pwPanel1.Controls.Add(label10);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pwPanel1.Location = new System.Drawing.Point(0, 0);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(114, 80);
            this.pwPanel1.TabIndex = 63;
            // 
            // btSwitchOff
            // 
            this.btSwitchOff.BackColor = System.Drawing.Color.Transparent;
            this.btSwitchOff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSwitchOff.ForeColor = System.Drawing.Color.White;
            this.btSwitchOff.Image = global::ZenmeVio.Properties.Resources.lightbulb_grey;
            this.btSwitchOff.ImageInflation = -1;
            this.btSwitchOff.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSwitchOff.Location = new System.Drawing.Point(63, 18);
            this.btSwitchOff.Name = "btSwitchOff";
            this.btSwitchOff.Size = new System.Drawing.Size(46, 55);
            this.btSwitchOff.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSwitchOff.StatusSize = 0;
            this.btSwitchOff.TabIndex = 59;
            this.btSwitchOff.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btSwitchOff.TextTop = 0;
            this.btSwitchOff.Title = "{Off}";
            this.btSwitchOff.ToolTipText = null;
            this.btSwitchOff.Click += new System.EventHandler(this.btSwitchOff_Click);
            // 
            // btSwitchOn
            // 
            this.btSwitchOn.BackColor = System.Drawing.Color.Transparent;
            this.btSwitchOn.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSwitchOn.ForeColor = System.Drawing.Color.White;
            this.btSwitchOn.Image = global::ZenmeVio.Properties.Resources.lightbulb_blue;
            this.btSwitchOn.ImageInflation = -1;
            this.btSwitchOn.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSwitchOn.Location = new System.Drawing.Point(6, 18);
            this.btSwitchOn.Name = "btSwitchOn";
            this.btSwitchOn.Size = new System.Drawing.Size(46, 55);
            this.btSwitchOn.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSwitchOn.StatusSize = 0;
            this.btSwitchOn.TabIndex = 58;
            this.btSwitchOn.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btSwitchOn.TextTop = 0;
            this.btSwitchOn.Title = "{On}";
            this.btSwitchOn.ToolTipText = null;
            this.btSwitchOn.Click += new System.EventHandler(this.btSwitchOn_Click);
            // 
            // pwPanel2
            // 
            this.pwPanel2.Controls.Add(label6);
            this.pwPanel2.Controls.Add(this.btSend);
            this.pwPanel2.Controls.Add(label9);
            this.pwPanel2.Controls.Add(this.btSave);
            this.pwPanel2.Controls.Add(this.btRemove);
            this.pwPanel2.Controls.Add(this.btAdd);
            this.pwPanel2.Controls.Add(label7);
            this.pwPanel2.Controls.Add(label4);
            this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.pwPanel2.Location = new System.Drawing.Point(606, 0);
            this.pwPanel2.Name = "pwPanel2";
            this.pwPanel2.Size = new System.Drawing.Size(342, 80);
            this.pwPanel2.TabIndex = 64;
            // 
            // btSend
            // 
            this.btSend.BackColor = System.Drawing.Color.Transparent;
            this.btSend.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btSend.BlinkInterval = 100;
            this.btSend.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btSend.ForeColor = System.Drawing.Color.White;
            this.btSend.Image = global::ZenmeVio.Properties.Resources.bt_send_18;
            this.btSend.ImageInflation = 0;
            this.btSend.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btSend.Location = new System.Drawing.Point(181, 39);
            this.btSend.Name = "btSend";
            this.btSend.Size = new System.Drawing.Size(24, 24);
            this.btSend.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSend.StatusSize = 0;
            this.btSend.TabIndex = 43;
            this.btSend.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSend.TextTop = 18;
            this.btSend.Title = null;
            this.btSend.ToolTipText = null;
            this.btSend.Click += new System.EventHandler(this.btSend_Click);
            // 
            // btSave
            // 
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btSave.BlinkInterval = 100;
            this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btSave.ForeColor = System.Drawing.Color.White;
            this.btSave.Image = global::ZenmeVio.Properties.Resources.bt_save_18;
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btSave.Location = new System.Drawing.Point(181, 13);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(24, 24);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 41;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 18;
            this.btSave.Title = null;
            this.btSave.ToolTipText = null;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btRemove
            // 
            this.btRemove.BackColor = System.Drawing.Color.Transparent;
            this.btRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btRemove.ForeColor = System.Drawing.Color.White;
            this.btRemove.Image = ((System.Drawing.Image)(resources.GetObject("btRemove.Image")));
            this.btRemove.ImageInflation = 0;
            this.btRemove.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btRemove.Location = new System.Drawing.Point(14, 39);
            this.btRemove.Name = "btRemove";
            this.btRemove.Size = new System.Drawing.Size(24, 24);
            this.btRemove.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRemove.StatusSize = 0;
            this.btRemove.TabIndex = 14;
            this.btRemove.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRemove.TextTop = 18;
            this.btRemove.Title = null;
            this.btRemove.ToolTipText = null;
            this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
            // 
            // btAdd
            // 
            this.btAdd.BackColor = System.Drawing.Color.Transparent;
            this.btAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btAdd.ForeColor = System.Drawing.Color.White;
            this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
            this.btAdd.ImageInflation = 0;
            this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btAdd.Location = new System.Drawing.Point(14, 13);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(24, 24);
            this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
            this.btAdd.StatusSize = 0;
            this.btAdd.TabIndex = 8;
            this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btAdd.TextTop = 18;
            this.btAdd.Title = null;
            this.btAdd.ToolTipText = null;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // pnSavings
            // 
            this.pnSavings.BackColor = System.Drawing.Color.Transparent;
            this.pnSavings.Controls.Add(this.lbWeekUsage);
            this.pnSavings.Controls.Add(this.lbSavingsYear);
            this.pnSavings.Controls.Add(this.lbSavings);
            this.pnSavings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSavings.Location = new System.Drawing.Point(114, 0);
            this.pnSavings.Name = "pnSavings";
            this.pnSavings.Size = new System.Drawing.Size(492, 80);
            this.pnSavings.TabIndex = 66;
            // 
            // lbWeekUsage
            // 
            this.lbWeekUsage.AutoSize = true;
            this.lbWeekUsage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbWeekUsage.ForeColor = System.Drawing.Color.White;
            this.lbWeekUsage.Location = new System.Drawing.Point(1, 12);
            this.lbWeekUsage.Name = "lbWeekUsage";
            this.lbWeekUsage.Size = new System.Drawing.Size(73, 14);
            this.lbWeekUsage.TabIndex = 49;
            this.lbWeekUsage.Text = "week usage";
            this.lbWeekUsage.Visible = false;
            // 
            // lbSavingsYear
            // 
            this.lbSavingsYear.AutoSize = true;
            this.lbSavingsYear.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbSavingsYear.ForeColor = System.Drawing.Color.White;
            this.lbSavingsYear.Location = new System.Drawing.Point(1, 52);
            this.lbSavingsYear.Name = "lbSavingsYear";
            this.lbSavingsYear.Size = new System.Drawing.Size(72, 14);
            this.lbSavingsYear.TabIndex = 48;
            this.lbSavingsYear.Text = "year savings";
            this.lbSavingsYear.Visible = false;
            // 
            // lbSavings
            // 
            this.lbSavings.AutoSize = true;
            this.lbSavings.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbSavings.ForeColor = System.Drawing.Color.White;
            this.lbSavings.Location = new System.Drawing.Point(1, 32);
            this.lbSavings.Name = "lbSavings";
            this.lbSavings.Size = new System.Drawing.Size(79, 14);
            this.lbSavings.TabIndex = 47;
            this.lbSavings.Text = "week savings";
            this.lbSavings.Visible = false;
            // 
            // lvSchedules
            // 
            this.lvSchedules.AllowColumnReorder = true;
            this.lvSchedules.AllowDrop = true;
            this.lvSchedules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvSchedules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvSchedules.FullRowSelect = true;
            this.lvSchedules.HideSelection = false;
            this.lvSchedules.Location = new System.Drawing.Point(0, 23);
            this.lvSchedules.MultiSelect = false;
            this.lvSchedules.Name = "lvSchedules";
            this.lvSchedules.NotSelectable = false;
            this.lvSchedules.ObjectType = null;
            this.lvSchedules.PreviousHeight = 0;
            this.lvSchedules.ReadOnlyPopups = false;
            this.lvSchedules.ReversedOrder = false;
            this.lvSchedules.Size = new System.Drawing.Size(768, 224);
            this.lvSchedules.SortColumn = 0;
            this.lvSchedules.TabIndex = 57;
            this.lvSchedules.UseCompatibleStateImageBehavior = false;
            this.lvSchedules.View = System.Windows.Forms.View.Tile;
            this.lvSchedules.SelectedIndexChanged += new System.EventHandler(this.lvSchedules_SelectedIndexChanged);
            // 
            // pwPanel4
            // 
            this.pwPanel4.Controls.Add(this.btRefreshScheduleList);
            this.pwPanel4.Controls.Add(this.label11);
            this.pwPanel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel4.Location = new System.Drawing.Point(0, 2);
            this.pwPanel4.Name = "pwPanel4";
            this.pwPanel4.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            this.pwPanel4.Size = new System.Drawing.Size(768, 21);
            this.pwPanel4.TabIndex = 56;
            // 
            // btRefreshScheduleList
            // 
            this.btRefreshScheduleList.BackColor = System.Drawing.Color.Transparent;
            this.btRefreshScheduleList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btRefreshScheduleList.Dock = System.Windows.Forms.DockStyle.Right;
            this.btRefreshScheduleList.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btRefreshScheduleList.ForeColor = System.Drawing.Color.White;
            this.btRefreshScheduleList.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
            this.btRefreshScheduleList.ImageInflation = 1;
            this.btRefreshScheduleList.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btRefreshScheduleList.Location = new System.Drawing.Point(734, 0);
            this.btRefreshScheduleList.Name = "btRefreshScheduleList";
            this.btRefreshScheduleList.Size = new System.Drawing.Size(14, 21);
            this.btRefreshScheduleList.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRefreshScheduleList.StatusSize = 0;
            this.btRefreshScheduleList.TabIndex = 50;
            this.btRefreshScheduleList.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRefreshScheduleList.TextTop = 18;
            this.btRefreshScheduleList.Title = null;
            this.btRefreshScheduleList.ToolTipText = "{Refresh}";
            this.btRefreshScheduleList.Click += new System.EventHandler(this.btRefreshScheduleList_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Dock = System.Windows.Forms.DockStyle.Left;
            this.label11.Location = new System.Drawing.Point(0, 0);
            this.label11.Name = "label11";
            this.label11.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.label11.Size = new System.Drawing.Size(65, 15);
            this.label11.TabIndex = 6;
            this.label11.Text = "{Schedules}";
            // 
            // tmRasterUpdate
            // 
            this.tmRasterUpdate.Tick += new System.EventHandler(this.tmRasterUpdate_Tick);
            // 
            // tmAttention
            // 
            this.tmAttention.Enabled = true;
            this.tmAttention.Interval = 500;
            this.tmAttention.Tick += new System.EventHandler(this.tmAttention_Tick);
            // 
            // pwPanel3
            // 
            this.pwPanel3.Controls.Add(this.tbScheduleCount);
            this.pwPanel3.Controls.Add(label16);
            this.pwPanel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.pwPanel3.Location = new System.Drawing.Point(948, 0);
            this.pwPanel3.Name = "pwPanel3";
            this.pwPanel3.Size = new System.Drawing.Size(126, 80);
            this.pwPanel3.TabIndex = 67;
            // 
            // tbScheduleCount
            // 
            this.tbScheduleCount.Location = new System.Drawing.Point(3, 6);
            this.tbScheduleCount.Name = "tbScheduleCount";
            this.tbScheduleCount.Size = new System.Drawing.Size(30, 15);
            this.tbScheduleCount.TabIndex = 22;
            this.tbScheduleCount.Text = "0";
            this.tbScheduleCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tmCounters
            // 
            this.tmCounters.Interval = 5000;
            this.tmCounters.Tick += new System.EventHandler(this.tmCounters_Tick);
            // 
            // tsSchedule
            // 
            this.tsSchedule.Changed = false;
            this.tsSchedule.ColorOff = System.Drawing.Color.White;
            this.tsSchedule.ColorOn = System.Drawing.Color.CornflowerBlue;
            this.tsSchedule.ColorRaster = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(17)))), ((int)(((byte)(5)))));
            this.tsSchedule.ColorStandby = System.Drawing.Color.YellowGreen;
            this.tsSchedule.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tsSchedule.Location = new System.Drawing.Point(0, 247);
            this.tsSchedule.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tsSchedule.MaxSwitchesPerDay = 96;
            this.tsSchedule.Name = "tsSchedule";
            this.tsSchedule.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.tsSchedule.ReadOnly = false;
            this.tsSchedule.Resolution = ZenmeVio.Controls.TimeScheduleControl.TimeResolution.Resolution_30;
            this.tsSchedule.SchemaPartsPerBlock = 2;
            this.tsSchedule.Size = new System.Drawing.Size(768, 167);
            this.tsSchedule.TabIndex = 23;
            this.tsSchedule.ToolTipText = null;
            this.tsSchedule.ScheduleCommit += new System.EventHandler(this.tsSchedule_ScheduleCommit);
            // 
            // urControl
            // 
            this.urControl.ColorOn = System.Drawing.Color.CornflowerBlue;
            this.urControl.ColorPartial = System.Drawing.Color.Orange;
            this.urControl.ColorRaster = System.Drawing.Color.Black;
            this.urControl.ColorStandby = System.Drawing.Color.OrangeRed;
            this.urControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.urControl.FromDate = new System.DateTime(2008, 11, 27, 16, 47, 40, 249);
            this.urControl.Location = new System.Drawing.Point(0, 414);
            this.urControl.Name = "urControl";
            this.urControl.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.urControl.Size = new System.Drawing.Size(768, 170);
            this.urControl.SuspendPainting = false;
            this.urControl.TabIndex = 22;
            this.urControl.ToolTipText = null;
            this.urControl.UntilDate = new System.DateTime(2009, 5, 28, 19, 0, 39, 890);
            this.urControl.RasterContentsChanged += new System.EventHandler(this.urControl_RasterContentsChanged);
            // 
            // SchedulePanel
            // 
            this.Name = "SchedulePanel";
            this.Size = new System.Drawing.Size(1074, 666);
            this.Title = "{Switching schedules}";
            this.spMain.Panel1.ResumeLayout(false);
            this.spMain.Panel2.ResumeLayout(false);
            this.spMain.ResumeLayout(false);
            this.pnBottom.ResumeLayout(false);
            this.pwPanel6.ResumeLayout(false);
            this.pwPanel6.PerformLayout();
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel2.ResumeLayout(false);
            this.pwPanel2.PerformLayout();
            this.pnSavings.ResumeLayout(false);
            this.pnSavings.PerformLayout();
            this.pwPanel4.ResumeLayout(false);
            this.pwPanel4.PerformLayout();
            this.pwPanel3.ResumeLayout(false);
            this.pwPanel3.PerformLayout();
            this.ResumeLayout(false);
        }

        private Valnelix.UI.Special.PWLevelTreeView tvAppliances;
        private Valnelix.UI.Controls.PWPanel pwPanel6;
        private Valnelix.UI.Controls.PWImageControl btRefreshTree;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private Valnelix.UI.Controls.PWImageControl btSwitchOff;
        private Valnelix.UI.Controls.PWImageControl btSwitchOn;
        private ZenmeVio.Controls.TimeScheduleControl tsSchedule;
        private ZenmeVio.Controls.UsageRasterControl urControl;
        private Valnelix.UI.Controls.PWPanel pwPanel2;
        private Valnelix.UI.Controls.PWStatusButton btSend;
        private Valnelix.UI.Controls.PWStatusButton btSave;
        private Valnelix.UI.Controls.PWImageControl btRemove;
        private Valnelix.UI.Controls.PWImageControl btAdd;
        private Valnelix.UI.Controls.PWPanel pnSavings;
        private System.Windows.Forms.Label lbWeekUsage;
        private System.Windows.Forms.Label lbSavingsYear;
        private System.Windows.Forms.Label lbSavings;
        private Valnelix.UI.Special.PWObjectListView lvSchedules;
        private Valnelix.UI.Controls.PWPanel pwPanel4;
        private Valnelix.UI.Controls.PWImageControl btRefreshScheduleList;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Timer tmRasterUpdate;
        private System.Windows.Forms.Timer tmAttention;
        private Valnelix.UI.Controls.PWCheckBox ckFlatTree;
        private Valnelix.UI.Controls.PWPanel pwPanel3;
        private System.Windows.Forms.Label tbScheduleCount;
        private System.Windows.Forms.Timer tmCounters;
    }
}
