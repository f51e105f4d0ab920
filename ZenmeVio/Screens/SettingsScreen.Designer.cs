namespace ZenmeVio.Screens
{
	partial class SettingsScreen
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
            this.cbNavigation = new Valnelix.UI.Controls.PWComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnGroups = new ZenmeVio.Panels.GroupsPanel();
            this.pnRooms = new ZenmeVio.Panels.RoomsPanel();
            this.pnAppliances = new ZenmeVio.Panels.AppliancesPanel();
            this.pnTariffs = new ZenmeVio.Panels.TariffsPanel();
            this.pnPersonalInfo = new ZenmeVio.Panels.PersonalInfoPanel();
            this.pnProgram = new ZenmeVio.Panels.ProgramPanel();
            this.pnSystem = new ZenmeVio.Panels.SystemPanel();
            this.pnMenu = new ZenmeVio.Panels.SettingsMenuPanel();
            this.sfDlg = new System.Windows.Forms.SaveFileDialog();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.Controls.Add(this.cbNavigation);
            this.pnTop.Controls.Add(this.label1);
            this.pnTop.Size = new System.Drawing.Size(946, 25);
            this.pnTop.Controls.SetChildIndex(this.btBack, 0);
            this.pnTop.Controls.SetChildIndex(this.lbTopTitle, 0);
            this.pnTop.Controls.SetChildIndex(this.label1, 0);
            this.pnTop.Controls.SetChildIndex(this.cbNavigation, 0);
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.Size = new System.Drawing.Size(142, 13);
            this.lbTopTitle.Text = "{Settings / Main menu}";
            // 
            // btBack
            // 
            this.btBack.Click += new System.EventHandler(this.btBack_Click);
            // 
            // cbNavigation
            // 
            this.cbNavigation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbNavigation.Data = null;
            this.cbNavigation.DisplayMember = "Title";
            this.cbNavigation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNavigation.FormattingEnabled = true;
            this.cbNavigation.Location = new System.Drawing.Point(778, 3);
            this.cbNavigation.Name = "cbNavigation";
            this.cbNavigation.SelectedItem = null;
            this.cbNavigation.Size = new System.Drawing.Size(154, 21);
            this.cbNavigation.TabIndex = 0;
            this.cbNavigation.ValueMember = "DataValue";
            this.cbNavigation.SelectedIndexChanged += new System.EventHandler(this.cbNavigation_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(584, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(188, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "{Navigate to}";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pnGroups
            // 
            this.pnGroups.BackColor = System.Drawing.Color.Transparent;
            this.pnGroups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnGroups.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnGroups.Location = new System.Drawing.Point(0, 0);
            this.pnGroups.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnGroups.Name = "pnGroups";
            this.pnGroups.Size = new System.Drawing.Size(946, 655);
            this.pnGroups.TabIndex = 3;
            this.pnGroups.Visible = false;
            // 
            // pnRooms
            // 
            this.pnRooms.BackColor = System.Drawing.Color.Transparent;
            this.pnRooms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnRooms.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnRooms.Location = new System.Drawing.Point(0, 0);
            this.pnRooms.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnRooms.Name = "pnRooms";
            this.pnRooms.Size = new System.Drawing.Size(946, 655);
            this.pnRooms.TabIndex = 3;
            this.pnRooms.Visible = false;
            // 
            // pnAppliances
            // 
            this.pnAppliances.BackColor = System.Drawing.Color.Transparent;
            this.pnAppliances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnAppliances.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnAppliances.Location = new System.Drawing.Point(0, 0);
            this.pnAppliances.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnAppliances.Name = "pnAppliances";
            this.pnAppliances.Size = new System.Drawing.Size(946, 655);
            this.pnAppliances.TabIndex = 3;
            this.pnAppliances.Visible = false;
            // 
            // pnTariffs
            // 
            this.pnTariffs.BackColor = System.Drawing.Color.Transparent;
            this.pnTariffs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnTariffs.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnTariffs.Location = new System.Drawing.Point(0, 0);
            this.pnTariffs.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnTariffs.Name = "pnTariffs";
            this.pnTariffs.Size = new System.Drawing.Size(946, 655);
            this.pnTariffs.TabIndex = 3;
            this.pnTariffs.Visible = false;
            // 
            // pnPersonalInfo
            // 
            this.pnPersonalInfo.BackColor = System.Drawing.Color.Transparent;
            this.pnPersonalInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnPersonalInfo.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnPersonalInfo.Location = new System.Drawing.Point(0, 0);
            this.pnPersonalInfo.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnPersonalInfo.Name = "pnPersonalInfo";
            this.pnPersonalInfo.Size = new System.Drawing.Size(946, 655);
            this.pnPersonalInfo.TabIndex = 3;
            this.pnPersonalInfo.Visible = false;
            // 
            // pnProgram
            // 
            this.pnProgram.BackColor = System.Drawing.Color.Transparent;
            this.pnProgram.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnProgram.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnProgram.Location = new System.Drawing.Point(0, 0);
            this.pnProgram.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnProgram.Name = "pnProgram";
            this.pnProgram.Size = new System.Drawing.Size(946, 655);
            this.pnProgram.TabIndex = 3;
            this.pnProgram.Visible = false;
            // 
            // pnSystem
            // 
            this.pnSystem.BackColor = System.Drawing.Color.Transparent;
            this.pnSystem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSystem.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnSystem.Location = new System.Drawing.Point(0, 0);
            this.pnSystem.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnSystem.Name = "pnSystem";
            this.pnSystem.Size = new System.Drawing.Size(946, 655);
            this.pnSystem.TabIndex = 3;
            this.pnSystem.Visible = false;
            // 
            // pnMenu
            // 
            this.pnMenu.BackColor = System.Drawing.Color.Transparent;
            this.pnMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnMenu.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnMenu.Location = new System.Drawing.Point(0, 0);
            this.pnMenu.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnMenu.Name = "pnMenu";
            this.pnMenu.Size = new System.Drawing.Size(946, 655);
            this.pnMenu.TabIndex = 3;
            // 
            // SettingsScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.pnMenu);
            this.Controls.Add(this.pnGroups);
            this.Controls.Add(this.pnRooms);
            this.Controls.Add(this.pnAppliances);
            this.Controls.Add(this.pnPersonalInfo);
            this.Controls.Add(this.pnTariffs);
            this.Controls.Add(this.pnProgram);
            this.Controls.Add(this.pnSystem);
            this.Name = "SettingsScreen";
            this.Size = new System.Drawing.Size(946, 655);
            this.Controls.SetChildIndex(this.pnTariffs, 0);
            this.Controls.SetChildIndex(this.pnSystem, 0);
            this.Controls.SetChildIndex(this.pnProgram, 0);
            this.Controls.SetChildIndex(this.pnPersonalInfo, 0);
            this.Controls.SetChildIndex(this.pnAppliances, 0);
            this.Controls.SetChildIndex(this.pnRooms, 0);
            this.Controls.SetChildIndex(this.pnGroups, 0);
            this.Controls.SetChildIndex(this.pnMenu, 0);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private ZenmeVio.Panels.SettingsMenuPanel pnMenu;
        private ZenmeVio.Panels.AppliancesPanel pnAppliances;
        private ZenmeVio.Panels.GroupsPanel pnGroups;
        private ZenmeVio.Panels.RoomsPanel pnRooms;
        private ZenmeVio.Panels.TariffsPanel pnTariffs;
        private ZenmeVio.Panels.ProgramPanel pnProgram;
        private ZenmeVio.Panels.SystemPanel pnSystem;
        private ZenmeVio.Panels.PersonalInfoPanel pnPersonalInfo;
        private System.Windows.Forms.SaveFileDialog sfDlg;
        private Valnelix.UI.Controls.PWComboBox cbNavigation;
        private System.Windows.Forms.Label label1;
	}
}
