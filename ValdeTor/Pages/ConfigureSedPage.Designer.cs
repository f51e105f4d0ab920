namespace ValdeTor.Pages
{
	partial class ConfigureSedPage
	{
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

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label21;
			System.Windows.Forms.Label label17;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureSedPage));
			this.label1 = new System.Windows.Forms.Label();
			this.tbType = new Valnelix.UI.Controls.PWTextBox();
			this.tbName = new Valnelix.UI.Controls.PWTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lbImage = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbRoomType = new Valnelix.UI.Controls.PWComboBox();
			this.cbRoom = new Valnelix.UI.Controls.PWComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.btSave = new Valnelix.UI.Controls.PWImageControl();
			this.label6 = new System.Windows.Forms.Label();
			this.cbGroup = new Valnelix.UI.Controls.PWComboBox();
			this.cbScanSwitchOffDelay = new Valnelix.UI.Controls.PWComboBox();
			this.tbCount = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.pnGroup = new Valnelix.UI.Controls.PWPanel();
			this.pnScan = new Valnelix.UI.Controls.PWPanel();
			this.cbScanSensitivity = new Valnelix.UI.Controls.PWComboBox();
			this.pwHelpIcon3 = new Valnelix.UI.Controls.PWHelpIcon();
			this.tmStatus = new System.Windows.Forms.Timer(this.components);
			this.btSkip = new Valnelix.UI.Controls.PWImageControl();
			label21 = new System.Windows.Forms.Label();
			label17 = new System.Windows.Forms.Label();
			this.pnGroup.SuspendLayout();
			this.pnScan.SuspendLayout();
			this.SuspendLayout();
			// 
			// label21
			// 
			label21.AutoSize = true;
			label21.BackColor = System.Drawing.Color.Transparent;
			label21.Location = new System.Drawing.Point( 1, 11 );
			label21.Name = "label21";
			label21.Size = new System.Drawing.Size( 119, 13 );
			label21.TabIndex = 76;
			label21.Text = "{Scan switch off delay}";
			// 
			// label17
			// 
			label17.AutoSize = true;
			label17.BackColor = System.Drawing.Color.Transparent;
			label17.Location = new System.Drawing.Point( 140, 11 );
			label17.Name = "label17";
			label17.Size = new System.Drawing.Size( 66, 13 );
			label17.TabIndex = 90;
			label17.Text = "{Sensitivity}";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 170, 1 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 44, 13 );
			this.label1.TabIndex = 64;
			this.label1.Text = "{Name}";
			// 
			// tbType
			// 
			this.tbType.Location = new System.Drawing.Point( 63, 20 );
			this.tbType.Name = "tbType";
			this.tbType.ReadOnly = true;
			this.tbType.Size = new System.Drawing.Size( 104, 21 );
			this.tbType.TabIndex = 61;
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point( 173, 20 );
			this.tbName.Name = "tbName";
			this.tbName.ReadOnly = true;
			this.tbName.Size = new System.Drawing.Size( 83, 21 );
			this.tbName.TabIndex = 62;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point( 60, 1 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 41, 13 );
			this.label3.TabIndex = 65;
			this.label3.Text = "{Type}";
			// 
			// lbImage
			// 
			this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbImage.Image = global::ValdeTor.Properties.Resources.icon_48_appliance;
			this.lbImage.Location = new System.Drawing.Point( 7, 0 );
			this.lbImage.Name = "lbImage";
			this.lbImage.Size = new System.Drawing.Size( 50, 50 );
			this.lbImage.TabIndex = 63;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point( 4, 57 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 230, 34 );
			this.label2.TabIndex = 69;
			this.label2.Text = "{Select room type}";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// cbRoomType
			// 
			this.cbRoomType.Data = null;
			this.cbRoomType.DisplayMember = "Title";
			this.cbRoomType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRoomType.FormattingEnabled = true;
			this.cbRoomType.Location = new System.Drawing.Point( 7, 94 );
			this.cbRoomType.Name = "cbRoomType";
			this.cbRoomType.SelectedItem = null;
			this.cbRoomType.Size = new System.Drawing.Size( 227, 21 );
			this.cbRoomType.Sorted = true;
			this.cbRoomType.TabIndex = 68;
			this.cbRoomType.ValueMember = "DataValue";
			this.cbRoomType.SelectedIndexChanged += new System.EventHandler( this.cbRoomType_SelectedIndexChanged );
			// 
			// cbRoom
			// 
			this.cbRoom.Data = null;
			this.cbRoom.DisplayMember = "Title";
			this.cbRoom.FormattingEnabled = true;
			this.cbRoom.Location = new System.Drawing.Point( 249, 94 );
			this.cbRoom.Name = "cbRoom";
			this.cbRoom.SelectedItem = null;
			this.cbRoom.Size = new System.Drawing.Size( 237, 21 );
			this.cbRoom.Sorted = true;
			this.cbRoom.TabIndex = 66;
			this.cbRoom.ValueMember = "DataValue";
			this.cbRoom.SelectedIndexChanged += new System.EventHandler( this.cbRoom_SelectedIndexChanged );
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point( 246, 57 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 240, 34 );
			this.label5.TabIndex = 67;
			this.label5.Text = "{Enter name or select existing room}";
			this.label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label4
			// 
			this.label4.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.label4.Location = new System.Drawing.Point( 4, 204 );
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size( 252, 56 );
			this.label4.TabIndex = 70;
			this.label4.Text = "{Enter SED details.}";
			this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// btSave
			// 
			this.btSave.BackColor = System.Drawing.Color.Transparent;
			this.btSave.Font = Valnelix.UI.Util.Font;
			this.btSave.ForeColor = System.Drawing.Color.Black;
			this.btSave.Image = ( (System.Drawing.Image)( resources.GetObject( "btSave.Image" ) ) );
			this.btSave.ImageInflation = 0;
			this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.Stretch;
			this.btSave.Location = new System.Drawing.Point( 378, 239 );
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size( 110, 21 );
			this.btSave.StatusLocation = new System.Drawing.Point( 0, 0 );
			this.btSave.StatusSize = 0;
			this.btSave.TabIndex = 71;
			this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btSave.TextTop = 0;
			this.btSave.Title = "{Save}";
			this.btSave.Click += new System.EventHandler( this.btSave_Click );
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point( 0, 9 );
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size( 181, 14 );
			this.label6.TabIndex = 74;
			this.label6.Text = "{Select switching group}";
			this.label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// cbGroup
			// 
			this.cbGroup.Data = null;
			this.cbGroup.DisplayMember = "Title";
			this.cbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGroup.FormattingEnabled = true;
			this.cbGroup.Location = new System.Drawing.Point( 3, 25 );
			this.cbGroup.Name = "cbGroup";
			this.cbGroup.SelectedItem = null;
			this.cbGroup.Size = new System.Drawing.Size( 223, 21 );
			this.cbGroup.Sorted = true;
			this.cbGroup.TabIndex = 73;
			this.cbGroup.ValueMember = "DataValue";
			// 
			// cbScanSwitchOffDelay
			// 
			this.cbScanSwitchOffDelay.Data = null;
			this.cbScanSwitchOffDelay.DisplayMember = "Title";
			this.cbScanSwitchOffDelay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbScanSwitchOffDelay.Location = new System.Drawing.Point( 4, 27 );
			this.cbScanSwitchOffDelay.Name = "cbScanSwitchOffDelay";
			this.cbScanSwitchOffDelay.SelectedItem = null;
			this.cbScanSwitchOffDelay.Size = new System.Drawing.Size( 73, 21 );
			this.cbScanSwitchOffDelay.TabIndex = 75;
			this.cbScanSwitchOffDelay.ValueMember = "DataValue";
			// 
			// tbCount
			// 
			this.tbCount.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 212 ) ) ) ), ( (int)( ( (byte)( 212 ) ) ) ), ( (int)( ( (byte)( 212 ) ) ) ) );
			this.tbCount.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tbCount.Location = new System.Drawing.Point( 464, 3 );
			this.tbCount.Name = "tbCount";
			this.tbCount.Size = new System.Drawing.Size( 22, 14 );
			this.tbCount.TabIndex = 79;
			this.tbCount.Text = "000";
			this.tbCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point( 262, 1 );
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size( 196, 39 );
			this.label7.TabIndex = 78;
			this.label7.Text = "{Remaining sensors:}";
			// 
			// pnGroup
			// 
			this.pnGroup.Controls.Add( this.cbGroup );
			this.pnGroup.Controls.Add( this.label6 );
			this.pnGroup.Location = new System.Drawing.Point( 4, 149 );
			this.pnGroup.Name = "pnGroup";
			this.pnGroup.Size = new System.Drawing.Size( 236, 51 );
			this.pnGroup.TabIndex = 80;
			// 
			// pnScan
			// 
			this.pnScan.Controls.Add( label17 );
			this.pnScan.Controls.Add( this.cbScanSensitivity );
			this.pnScan.Controls.Add( this.pwHelpIcon3 );
			this.pnScan.Controls.Add( this.cbScanSwitchOffDelay );
			this.pnScan.Controls.Add( label21 );
			this.pnScan.Location = new System.Drawing.Point( 245, 149 );
			this.pnScan.Name = "pnScan";
			this.pnScan.Size = new System.Drawing.Size( 241, 51 );
			this.pnScan.TabIndex = 81;
			// 
			// cbScanSensitivity
			// 
			this.cbScanSensitivity.Data = null;
			this.cbScanSensitivity.DisplayMember = "Title";
			this.cbScanSensitivity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbScanSensitivity.Location = new System.Drawing.Point( 143, 25 );
			this.cbScanSensitivity.Name = "cbScanSensitivity";
			this.cbScanSensitivity.SelectedItem = null;
			this.cbScanSensitivity.Size = new System.Drawing.Size( 89, 21 );
			this.cbScanSensitivity.TabIndex = 89;
			this.cbScanSensitivity.ValueMember = "DataValue";
			// 
			// pwHelpIcon3
			// 
			this.pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon3.Font = new System.Drawing.Font( Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.pwHelpIcon3.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon3.HelpText = "{rtf:SED, Scan Switch off delay}";
			this.pwHelpIcon3.HelpTitle = "{Scan switch off delay}";
			this.pwHelpIcon3.Image = ( (System.Drawing.Image)( resources.GetObject( "pwHelpIcon3.Image" ) ) );
			this.pwHelpIcon3.ImageInflation = 1;
			this.pwHelpIcon3.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.pwHelpIcon3.Location = new System.Drawing.Point( 225, -1 );
			this.pwHelpIcon3.Name = "pwHelpIcon3";
			this.pwHelpIcon3.Size = new System.Drawing.Size( 18, 18 );
			this.pwHelpIcon3.StatusLocation = new System.Drawing.Point( 0, 0 );
			this.pwHelpIcon3.StatusSize = 0;
			this.pwHelpIcon3.TabIndex = 88;
			this.pwHelpIcon3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwHelpIcon3.TextTop = 0;
			this.pwHelpIcon3.Title = "";
			// 
			// tmStatus
			// 
			this.tmStatus.Interval = 1000;
			this.tmStatus.Tick += new System.EventHandler( this.tmStatus_Tick );
			// 
			// btSkip
			// 
			this.btSkip.BackColor = System.Drawing.Color.Transparent;
			this.btSkip.Font = Valnelix.UI.Util.Font;
			this.btSkip.ForeColor = System.Drawing.Color.Black;
			this.btSkip.Image = ( (System.Drawing.Image)( resources.GetObject( "btSkip.Image" ) ) );
			this.btSkip.ImageInflation = 0;
			this.btSkip.ImageOnControl = System.Windows.Forms.ImageLayout.Stretch;
			this.btSkip.Location = new System.Drawing.Point( 262, 239 );
			this.btSkip.Name = "btSkip";
			this.btSkip.Size = new System.Drawing.Size( 110, 21 );
			this.btSkip.StatusLocation = new System.Drawing.Point( 0, 0 );
			this.btSkip.StatusSize = 0;
			this.btSkip.TabIndex = 82;
			this.btSkip.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btSkip.TextTop = 0;
			this.btSkip.Title = "{Skip}";
			this.btSkip.Click += new System.EventHandler( this.btSkip_Click );
			// 
			// ConfigureSedPage
			// 
			this.Controls.Add( this.btSkip );
			this.Controls.Add( this.pnScan );
			this.Controls.Add( this.pnGroup );
			this.Controls.Add( this.tbCount );
			this.Controls.Add( this.label7 );
			this.Controls.Add( this.btSave );
			this.Controls.Add( this.label4 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.cbRoomType );
			this.Controls.Add( this.cbRoom );
			this.Controls.Add( this.label5 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.tbType );
			this.Controls.Add( this.tbName );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.lbImage );
			this.Name = "ConfigureSedPage";
			this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler( this.ConfigureSedPage_BeforeNextPage );
			this.BeforePreviousPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler( this.ConfigureSedPage_BeforePreviousPage );
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler( this.ConfigureSedPage_OnShow );
			this.pnGroup.ResumeLayout( false );
			this.pnScan.ResumeLayout( false );
			this.pnScan.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private Valnelix.UI.Controls.PWTextBox tbType;
		private Valnelix.UI.Controls.PWTextBox tbName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lbImage;
		private System.Windows.Forms.Label label2;
		private Valnelix.UI.Controls.PWComboBox cbRoomType;
		private Valnelix.UI.Controls.PWComboBox cbRoom;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private Valnelix.UI.Controls.PWImageControl btSave;
		private System.Windows.Forms.Label label6;
		private Valnelix.UI.Controls.PWComboBox cbGroup;
		private Valnelix.UI.Controls.PWComboBox cbScanSwitchOffDelay;
		private System.Windows.Forms.TextBox tbCount;
		private System.Windows.Forms.Label label7;
		private Valnelix.UI.Controls.PWPanel pnGroup;
		private Valnelix.UI.Controls.PWPanel pnScan;
		private System.Windows.Forms.Timer tmStatus;
		private Valnelix.UI.Controls.PWImageControl btSkip;
		private Valnelix.UI.Controls.PWHelpIcon pwHelpIcon3;
		protected Valnelix.UI.Controls.PWComboBox cbScanSensitivity;
	}
}
