namespace Valnelix.UI.Popups
{
	partial class EnoceanSensorSettingsPopup
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected Valnelix.UI.Controls.PWPanel pnModule;
		protected System.Windows.Forms.Label lbRoomDate;
		protected Valnelix.UI.Controls.PWImageControl btRoom;
		protected Valnelix.UI.Controls.PWComboBox cbRoom;
		protected System.Windows.Forms.Label label5;
		protected System.Windows.Forms.Label label4;
		protected System.Windows.Forms.Label label2;
		protected Valnelix.UI.Controls.PWTextBox tbName;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Label lbImage;
		
		protected Valnelix.UI.Controls.PWComboBox cbSensorType;
		protected System.Windows.Forms.Label label6;
		protected Valnelix.UI.Controls.PWTextBox tbAddress;
    private Controls.PWImageControl btModule;
    private Controls.PWTextBox tbModule;
    protected System.Windows.Forms.Label lbMeasuredValue;
		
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
      this.pnModule = new Valnelix.UI.Controls.PWPanel();
      this.btModule = new Valnelix.UI.Controls.PWImageControl();
      this.tbModule = new Valnelix.UI.Controls.PWTextBox();
      this.label6 = new System.Windows.Forms.Label();
      this.tbAddress = new Valnelix.UI.Controls.PWTextBox();
      this.cbSensorType = new Valnelix.UI.Controls.PWComboBox();
      this.lbRoomDate = new System.Windows.Forms.Label();
      this.btRoom = new Valnelix.UI.Controls.PWImageControl();
      this.cbRoom = new Valnelix.UI.Controls.PWComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.tbName = new Valnelix.UI.Controls.PWTextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.lbImage = new System.Windows.Forms.Label();
      this.lbMeasuredValue = new System.Windows.Forms.Label();
      this.pnSettingsMain.SuspendLayout();
      this.pnMain.SuspendLayout();
      this.pnModule.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnSettingsMain
      // 
      this.pnSettingsMain.Controls.Add(this.pnModule);
      this.pnSettingsMain.Size = new System.Drawing.Size(382, 153);
      // 
      // pnMain
      // 
      this.pnMain.Size = new System.Drawing.Size(382, 304);
      // 
      // bbBottom
      // 
      this.bbBottom.Location = new System.Drawing.Point(2, 331);
      // 
      // pnModule
      // 
      this.pnModule.Controls.Add(this.btModule);
      this.pnModule.Controls.Add(this.tbModule);
      this.pnModule.Controls.Add(this.label6);
      this.pnModule.Controls.Add(this.tbAddress);
      this.pnModule.Controls.Add(this.cbSensorType);
      this.pnModule.Controls.Add(this.lbRoomDate);
      this.pnModule.Controls.Add(this.lbMeasuredValue);
      this.pnModule.Controls.Add(this.btRoom);
      this.pnModule.Controls.Add(this.cbRoom);
      this.pnModule.Controls.Add(this.label5);
      this.pnModule.Controls.Add(this.label4);
      this.pnModule.Controls.Add(this.label2);
      this.pnModule.Controls.Add(this.tbName);
      this.pnModule.Controls.Add(this.label3);
      this.pnModule.Controls.Add(this.lbImage);
      this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnModule.Location = new System.Drawing.Point(0, 0);
      this.pnModule.Name = "pnModule";
      this.pnModule.Size = new System.Drawing.Size(382, 153);
      this.pnModule.TabIndex = 7;
      // 
      // btModule
      // 
      this.btModule.BackColor = System.Drawing.Color.Transparent;
      this.btModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.btModule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btModule.ForeColor = System.Drawing.Color.White;
      this.btModule.Image = global::Valnelix.UI.Images.module_20;
      this.btModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btModule.Location = new System.Drawing.Point(284, 87);
      this.btModule.Name = "btModule";
      this.btModule.Size = new System.Drawing.Size(22, 22);
      this.btModule.StatusLocation = new System.Drawing.Point(0, 0);
      this.btModule.StatusSize = 0;
      this.btModule.TabIndex = 79;
      this.btModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btModule.TextTop = 0;
      this.btModule.Title = null;
      this.btModule.ToolTipText = null;
      this.btModule.Click += new System.EventHandler(this.btModule_Click);
      // 
      // tbModule
      // 
      this.tbModule.Location = new System.Drawing.Point(165, 88);
      this.tbModule.Name = "tbModule";
      this.tbModule.ReadOnly = true;
      this.tbModule.Size = new System.Drawing.Size(113, 21);
      this.tbModule.TabIndex = 78;
      this.tbModule.Text = "DDDDDD";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(6, 72);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(56, 13);
      this.label6.TabIndex = 76;
      this.label6.Text = "{Address}";
      // 
      // tbAddress
      // 
      this.tbAddress.Location = new System.Drawing.Point(9, 88);
      this.tbAddress.Name = "tbAddress";
      this.tbAddress.ReadOnly = true;
      this.tbAddress.Size = new System.Drawing.Size(138, 21);
      this.tbAddress.TabIndex = 75;
      // 
      // cbSensorType
      // 
      this.cbSensorType.Data = null;
      this.cbSensorType.DisplayMember = "Title";
      this.cbSensorType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbSensorType.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.cbSensorType.FormattingEnabled = true;
      this.cbSensorType.Location = new System.Drawing.Point(234, 37);
      this.cbSensorType.Name = "cbSensorType";
      this.cbSensorType.SelectedItem = null;
      this.cbSensorType.Size = new System.Drawing.Size(137, 21);
      this.cbSensorType.TabIndex = 74;
      this.cbSensorType.ValueMember = "DataValue";
      this.cbSensorType.SelectedIndexChanged += new System.EventHandler(this.cbSensorType_SelectedIndexChanged);
      // 
      // lbRoomDate
      // 
      this.lbRoomDate.Location = new System.Drawing.Point(231, 112);
      this.lbRoomDate.Name = "lbRoomDate";
      this.lbRoomDate.Size = new System.Drawing.Size(118, 13);
      this.lbRoomDate.TabIndex = 73;
      this.lbRoomDate.Text = "2007-06-01 00:00";
      this.lbRoomDate.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.lbRoomDate.Visible = false;
      // 
      // btRoom
      // 
      this.btRoom.BackColor = System.Drawing.Color.Transparent;
      this.btRoom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.btRoom.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btRoom.ForeColor = System.Drawing.Color.White;
      this.btRoom.Image = global::Valnelix.UI.Images.room;
      this.btRoom.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btRoom.Location = new System.Drawing.Point(351, 126);
      this.btRoom.Name = "btRoom";
      this.btRoom.Size = new System.Drawing.Size(22, 22);
      this.btRoom.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRoom.StatusSize = 0;
      this.btRoom.TabIndex = 69;
      this.btRoom.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btRoom.TextTop = 0;
      this.btRoom.Title = null;
      this.btRoom.ToolTipText = null;
      this.btRoom.Click += new System.EventHandler(this.btRoom_Click);
      // 
      // cbRoom
      // 
      this.cbRoom.Data = null;
      this.cbRoom.DisplayMember = "Title";
      this.cbRoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbRoom.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.cbRoom.FormattingEnabled = true;
      this.cbRoom.Location = new System.Drawing.Point(143, 127);
      this.cbRoom.Name = "cbRoom";
      this.cbRoom.SelectedItem = null;
      this.cbRoom.Size = new System.Drawing.Size(203, 21);
      this.cbRoom.TabIndex = 68;
      this.cbRoom.ValueMember = "DataValue";
      this.cbRoom.SelectedIndexChanged += new System.EventHandler(this.cbRoom_SelectedIndexChanged);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(139, 112);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(44, 13);
      this.label5.TabIndex = 67;
      this.label5.Text = "{Room}";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(162, 72);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(49, 13);
      this.label4.TabIndex = 65;
      this.label4.Text = "{Parent}";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(231, 21);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(41, 13);
      this.label2.TabIndex = 63;
      this.label2.Text = "{Type}";
      // 
      // tbName
      // 
      this.tbName.Location = new System.Drawing.Point(63, 37);
      this.tbName.Name = "tbName";
      this.tbName.Size = new System.Drawing.Size(159, 21);
      this.tbName.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(60, 21);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(44, 13);
      this.label3.TabIndex = 60;
      this.label3.Text = "{Name}";
      // 
      // lbImage
      // 
      this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
      this.lbImage.Location = new System.Drawing.Point(7, 8);
      this.lbImage.Name = "lbImage";
      this.lbImage.Size = new System.Drawing.Size(50, 50);
      this.lbImage.TabIndex = 26;
      // 
      // lbMeasuredValue
      // 
      this.lbMeasuredValue.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbMeasuredValue.Location = new System.Drawing.Point(4, 58);
      this.lbMeasuredValue.Name = "lbMeasuredValue";
      this.lbMeasuredValue.Size = new System.Drawing.Size(56, 13);
      this.lbMeasuredValue.TabIndex = 71;
      this.lbMeasuredValue.Text = "{}";
      this.lbMeasuredValue.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.lbMeasuredValue.Visible = false;
      // 
      // EnoceanSensorSettingsPopup
      // 
      this.ClientSize = new System.Drawing.Size(386, 343);
      this.DefaultButtonVisible = true;
      this.Name = "EnoceanSensorSettingsPopup";
      this.pnSettingsMain.ResumeLayout(false);
      this.pnMain.ResumeLayout(false);
      this.pnModule.ResumeLayout(false);
      this.pnModule.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}

    #endregion
  }
}
