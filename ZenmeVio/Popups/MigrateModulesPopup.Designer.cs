namespace ZenmeVio.Popups
{
    partial class MigrateModulesPopup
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MigrateModulesPopup));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lvLeftModules = new Valnelix.UI.Special.PWObjectListView();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.cbLeftNetworks = new Valnelix.UI.Controls.PWComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lvRightModules = new Valnelix.UI.Special.PWObjectListView();
            this.pwPanel2 = new Valnelix.UI.Controls.PWPanel();
            this.cbRightNetworks = new Valnelix.UI.Controls.PWComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btSave = new Valnelix.UI.Controls.PWTextButton();
            this.btClear = new Valnelix.UI.Controls.PWTextButton();
            this.pnMain.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.pwPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.btClear);
            this.pnMain.Controls.Add(this.btCancel);
            this.pnMain.Controls.Add(this.btSave);
            this.pnMain.Controls.Add(this.splitContainer1);
            this.pnMain.Size = new System.Drawing.Size(802, 438);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(165, 19);
            this._lbTitle.Text = "{Migrate modules}";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(10, 13);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lvLeftModules);
            this.splitContainer1.Panel1.Controls.Add(this.pwPanel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lvRightModules);
            this.splitContainer1.Panel2.Controls.Add(this.pwPanel2);
            this.splitContainer1.Size = new System.Drawing.Size(782, 388);
            this.splitContainer1.SplitterDistance = 380;
            this.splitContainer1.SplitterWidth = 10;
            this.splitContainer1.TabIndex = 0;
            // 
            // lvLeftModules
            // 
            this.lvLeftModules.AllowColumnReorder = true;
            this.lvLeftModules.AllowDrop = true;
            this.lvLeftModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLeftModules.FullRowSelect = true;
            this.lvLeftModules.Location = new System.Drawing.Point(0, 29);
            this.lvLeftModules.Name = "lvLeftModules";
            this.lvLeftModules.NotSelectable = false;
            this.lvLeftModules.ObjectType = null;
            this.lvLeftModules.ReversedOrder = false;
            this.lvLeftModules.Size = new System.Drawing.Size(380, 359);
            this.lvLeftModules.SortColumn = 0;
            this.lvLeftModules.TabIndex = 2;
            this.lvLeftModules.UseCompatibleStateImageBehavior = false;
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.cbLeftNetworks);
            this.pwPanel1.Controls.Add(this.label3);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel1.Location = new System.Drawing.Point(0, 0);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(380, 29);
            this.pwPanel1.TabIndex = 1;
            // 
            // cbLeftNetworks
            // 
            this.cbLeftNetworks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLeftNetworks.Data = null;
            this.cbLeftNetworks.DisplayMember = "Title";
            this.cbLeftNetworks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLeftNetworks.FormattingEnabled = true;
            this.cbLeftNetworks.Location = new System.Drawing.Point(83, 4);
            this.cbLeftNetworks.Name = "cbLeftNetworks";
            this.cbLeftNetworks.SelectedItem = null;
            this.cbLeftNetworks.Size = new System.Drawing.Size(297, 21);
            this.cbLeftNetworks.TabIndex = 1;
            this.cbLeftNetworks.ValueMember = "DataValue";
            this.cbLeftNetworks.SelectedIndexChanged += new System.EventHandler(this.cbLeftNetworks_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(57, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "{Network}";
            // 
            // lvRightModules
            // 
            this.lvRightModules.AllowColumnReorder = true;
            this.lvRightModules.AllowDrop = true;
            this.lvRightModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvRightModules.FullRowSelect = true;
            this.lvRightModules.Location = new System.Drawing.Point(0, 29);
            this.lvRightModules.Name = "lvRightModules";
            this.lvRightModules.NotSelectable = false;
            this.lvRightModules.ObjectType = null;
            this.lvRightModules.ReversedOrder = false;
            this.lvRightModules.Size = new System.Drawing.Size(392, 359);
            this.lvRightModules.SortColumn = 0;
            this.lvRightModules.TabIndex = 4;
            this.lvRightModules.UseCompatibleStateImageBehavior = false;
            // 
            // pwPanel2
            // 
            this.pwPanel2.Controls.Add(this.cbRightNetworks);
            this.pwPanel2.Controls.Add(this.label1);
            this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel2.Location = new System.Drawing.Point(0, 0);
            this.pwPanel2.Name = "pwPanel2";
            this.pwPanel2.Size = new System.Drawing.Size(392, 29);
            this.pwPanel2.TabIndex = 3;
            // 
            // cbRightNetworks
            // 
            this.cbRightNetworks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbRightNetworks.Data = null;
            this.cbRightNetworks.DisplayMember = "Title";
            this.cbRightNetworks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRightNetworks.FormattingEnabled = true;
            this.cbRightNetworks.Location = new System.Drawing.Point(95, 4);
            this.cbRightNetworks.Name = "cbRightNetworks";
            this.cbRightNetworks.SelectedItem = null;
            this.cbRightNetworks.Size = new System.Drawing.Size(297, 21);
            this.cbRightNetworks.TabIndex = 1;
            this.cbRightNetworks.ValueMember = "DataValue";
            this.cbRightNetworks.SelectedIndexChanged += new System.EventHandler(this.cbRightNetworks_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "{Network}";
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.ForeColor = System.Drawing.Color.Black;
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btCancel.Location = new System.Drawing.Point(702, 409);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(90, 21);
            this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 4;
            this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btSave
            // 
            this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(600, 409);
            this.btSave.Margin = new System.Windows.Forms.Padding(0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 3;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btClear
            // 
            this.btClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClear.BackColor = System.Drawing.Color.Transparent;
            this.btClear.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClear.ForeColor = System.Drawing.Color.Black;
            this.btClear.Image = ((System.Drawing.Image)(resources.GetObject("btClear.Image")));
            this.btClear.ImageInflation = 0;
            this.btClear.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btClear.Location = new System.Drawing.Point(10, 409);
            this.btClear.Margin = new System.Windows.Forms.Padding(0);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(90, 21);
            this.btClear.StatusLocation = new System.Drawing.Point(0, 0);
            this.btClear.StatusSize = 0;
            this.btClear.TabIndex = 5;
            this.btClear.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btClear.TextTop = 0;
            this.btClear.Title = "{Clear}";
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // MigrateModulesPopup
            // 
            this.ClientSize = new System.Drawing.Size(806, 465);
            this.Name = "MigrateModulesPopup";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "{Migrate modules}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MigrateModulesPopup_FormClosing);
            this.pnMain.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel1.PerformLayout();
            this.pwPanel2.ResumeLayout(false);
            this.pwPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private Valnelix.UI.Special.PWObjectListView lvLeftModules;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private Valnelix.UI.Controls.PWComboBox cbLeftNetworks;
        private System.Windows.Forms.Label label3;
        private Valnelix.UI.Controls.PWTextButton btCancel;
        private Valnelix.UI.Controls.PWTextButton btSave;
        private Valnelix.UI.Special.PWObjectListView lvRightModules;
        private Valnelix.UI.Controls.PWPanel pwPanel2;
        private Valnelix.UI.Controls.PWComboBox cbRightNetworks;
        private System.Windows.Forms.Label label1;
        private Valnelix.UI.Controls.PWTextButton btClear;
    }
}
