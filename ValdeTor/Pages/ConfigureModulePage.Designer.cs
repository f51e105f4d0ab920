namespace ValdeTor.Pages
{
    partial class ConfigureModulePage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureModulePage));
            this.cbAppliance = new Valnelix.UI.Controls.PWComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbRoomType = new Valnelix.UI.Controls.PWComboBox();
            this.cbRoom = new Valnelix.UI.Controls.PWComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbCount = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbApplianceType = new Valnelix.UI.Controls.PWComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.label1 = new System.Windows.Forms.Label();
            this.lvModules = new Valnelix.UI.Controls.PWListView();
            this.btSkip = new Valnelix.UI.Controls.PWImageControl();
            this.SuspendLayout();
            // 
            // cbAppliance
            // 
            this.cbAppliance.Data = null;
            this.cbAppliance.DisplayMember = "Title";
            this.cbAppliance.FormattingEnabled = true;
            this.cbAppliance.Location = new System.Drawing.Point(238, 112);
            this.cbAppliance.Name = "cbAppliance";
            this.cbAppliance.SelectedItem = null;
            this.cbAppliance.Size = new System.Drawing.Size(213, 21);
            this.cbAppliance.Sorted = true;
            this.cbAppliance.TabIndex = 61;
            this.cbAppliance.ValueMember = "DataValue";
            this.cbAppliance.SelectedValueChanged += new System.EventHandler(this.cbAppliance_SelectedValueChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 140);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(202, 37);
            this.label3.TabIndex = 60;
            this.label3.Text = "{Select room type}";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // cbRoomType
            // 
            this.cbRoomType.Data = null;
            this.cbRoomType.DisplayMember = "Title";
            this.cbRoomType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRoomType.FormattingEnabled = true;
            this.cbRoomType.Location = new System.Drawing.Point(7, 180);
            this.cbRoomType.Name = "cbRoomType";
            this.cbRoomType.SelectedItem = null;
            this.cbRoomType.Size = new System.Drawing.Size(199, 21);
            this.cbRoomType.Sorted = true;
            this.cbRoomType.TabIndex = 59;
            this.cbRoomType.ValueMember = "DataValue";
            this.cbRoomType.SelectedIndexChanged += new System.EventHandler(this.cbRoomType_SelectedIndexChanged);
            // 
            // cbRoom
            // 
            this.cbRoom.Data = null;
            this.cbRoom.DisplayMember = "Title";
            this.cbRoom.FormattingEnabled = true;
            this.cbRoom.Location = new System.Drawing.Point(238, 180);
            this.cbRoom.Name = "cbRoom";
            this.cbRoom.SelectedItem = null;
            this.cbRoom.Size = new System.Drawing.Size(213, 21);
            this.cbRoom.Sorted = true;
            this.cbRoom.TabIndex = 49;
            this.cbRoom.ValueMember = "DataValue";
            this.cbRoom.SelectedValueChanged += new System.EventHandler(this.cbRoom_SelectedValueChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(235, 53);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(258, 56);
            this.label7.TabIndex = 58;
            this.label7.Text = "{Enter name or select existing appliance}";
            this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // tbCount
            // 
            this.tbCount.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            this.tbCount.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbCount.Location = new System.Drawing.Point(471, 18);
            this.tbCount.Name = "tbCount";
            this.tbCount.Size = new System.Drawing.Size(22, 13);
            this.tbCount.TabIndex = 57;
            this.tbCount.Text = "000";
            this.tbCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(235, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(230, 53);
            this.label6.TabIndex = 56;
            this.label6.Text = "{Remaining meters:}";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(202, 44);
            this.label2.TabIndex = 55;
            this.label2.Text = "{Select appliance type}";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // cbApplianceType
            // 
            this.cbApplianceType.Data = null;
            this.cbApplianceType.DisplayMember = "Title";
            this.cbApplianceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbApplianceType.FormattingEnabled = true;
            this.cbApplianceType.Location = new System.Drawing.Point(7, 112);
            this.cbApplianceType.Name = "cbApplianceType";
            this.cbApplianceType.SelectedItem = null;
            this.cbApplianceType.Size = new System.Drawing.Size(199, 21);
            this.cbApplianceType.Sorted = true;
            this.cbApplianceType.TabIndex = 48;
            this.cbApplianceType.ValueMember = "DataValue";
            this.cbApplianceType.SelectedIndexChanged += new System.EventHandler(this.cbApplianceType_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(235, 147);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(258, 30);
            this.label5.TabIndex = 54;
            this.label5.Text = "{Enter name or select existing room}";
            this.label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.Location = new System.Drawing.Point(4, 204);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(240, 63);
            this.label4.TabIndex = 53;
            this.label4.Text = "{Enter appliance details.}";
            this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // btSave
            // 
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = Valnelix.UI.Util.Font;
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.Stretch;
            this.btSave.Location = new System.Drawing.Point(383, 246);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(110, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 50;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 52;
            this.label1.Text = "{New meter}";
            // 
            // lvModules
            // 
            this.lvModules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvModules.FullRowSelect = true;
            this.lvModules.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new System.Drawing.Point(7, 18);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(199, 26);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 51;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = System.Windows.Forms.View.Details;
            // 
            // btSkip
            // 
            this.btSkip.BackColor = System.Drawing.Color.Transparent;
            this.btSkip.Font = Valnelix.UI.Util.Font;
            this.btSkip.ForeColor = System.Drawing.Color.Black;
            this.btSkip.Image = ((System.Drawing.Image)(resources.GetObject("btSkip.Image")));
            this.btSkip.ImageInflation = 0;
            this.btSkip.ImageOnControl = System.Windows.Forms.ImageLayout.Stretch;
            this.btSkip.Location = new System.Drawing.Point(267, 246);
            this.btSkip.Name = "btSkip";
            this.btSkip.Size = new System.Drawing.Size(110, 21);
            this.btSkip.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSkip.StatusSize = 0;
            this.btSkip.TabIndex = 62;
            this.btSkip.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSkip.TextTop = 0;
            this.btSkip.Title = "{Skip}";
            this.btSkip.Click += new System.EventHandler(this.btSkip_Click);
            // 
            // ConfigureModulePage
            // 
            this.Controls.Add(this.btSkip);
            this.Controls.Add(this.cbAppliance);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbRoomType);
            this.Controls.Add(this.cbRoom);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.tbCount);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbApplianceType);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lvModules);
            this.Name = "ConfigureModulePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.ConfigureModulePage_BeforeNextPage);
            this.BeforePreviousPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.ConfigureModulePage_BeforePreviousPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ConfigureModulePage_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Valnelix.Dal.PWModule _currentModule;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private Valnelix.UI.Controls.PWImageControl btSave;
        private System.Windows.Forms.Label label1;
        private Valnelix.UI.Controls.PWListView lvModules;
        private Valnelix.UI.Controls.PWComboBox cbRoom;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbCount;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label2;
        private Valnelix.UI.Controls.PWComboBox cbApplianceType;
        private Valnelix.UI.Controls.PWComboBox cbRoomType;
        private System.Windows.Forms.Label label3;
        private Valnelix.UI.Controls.PWComboBox cbAppliance;
        private Valnelix.UI.Controls.PWImageControl btSkip;
    }
}
