namespace LanmeNex.Pages
{
  partial class ModbusMeterTypePage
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModbusMeterTypePage));
      this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
      this.btDelete = new Valnelix.UI.Controls.PWImageControl();
      this.btNew = new Valnelix.UI.Controls.PWImageControl();
      this.btSave = new Valnelix.UI.Controls.PWImageControl();
      this.cbTotalProductionType = new System.Windows.Forms.ComboBox();
      this.cbCurrentProductionType = new System.Windows.Forms.ComboBox();
      this.cbTotalUsageType = new System.Windows.Forms.ComboBox();
      this.cbCurrentUsageType = new System.Windows.Forms.ComboBox();
      this.externalDeviceRegisterDataTypeLabel = new System.Windows.Forms.Label();
      this.tbTotalProductionMultiplier = new System.Windows.Forms.TextBox();
      this.tbTotalProductionLength = new System.Windows.Forms.TextBox();
      this.tbCurrentProductionMultiplier = new System.Windows.Forms.TextBox();
      this.tbCurrentProductionLength = new System.Windows.Forms.TextBox();
      this.tbTotalUsageMultiplier = new System.Windows.Forms.TextBox();
      this.tbTotalUsageLength = new System.Windows.Forms.TextBox();
      this.tbCurrentUsageMultiplier = new System.Windows.Forms.TextBox();
      this.tbCurrentUsageLength = new System.Windows.Forms.TextBox();
      this.externalDeviceRegisterMulitplierLabel = new System.Windows.Forms.Label();
      this.externalDeviceRegisterLengthLabel = new System.Windows.Forms.Label();
      this.tbTotalProductionAddress = new System.Windows.Forms.TextBox();
      this.energyProductionLabel = new System.Windows.Forms.Label();
      this.tbCurrentProductionAddress = new System.Windows.Forms.TextBox();
      this.powerProductionLabel = new System.Windows.Forms.Label();
      this.tbTotalUsageAddress = new System.Windows.Forms.TextBox();
      this.energyUsageLabel = new System.Windows.Forms.Label();
      this.tbCurrentUsageAddress = new System.Windows.Forms.TextBox();
      this.powerUsageLabel = new System.Windows.Forms.Label();
      this.externalDeviceRegisterAddressLabel = new System.Windows.Forms.Label();
      this.cbBrandName = new System.Windows.Forms.ComboBox();
      this.tbRemarks = new System.Windows.Forms.TextBox();
      this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
      this.tbModelType = new System.Windows.Forms.TextBox();
      this.externalDeviceModelLabel = new System.Windows.Forms.Label();
      this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
      this.energyProductionAddressLabel = new System.Windows.Forms.Label();
      this.powerProductionAddressLabel = new System.Windows.Forms.Label();
      this.energyUsageAddressLabel = new System.Windows.Forms.Label();
      this.externalDeviceLabel = new System.Windows.Forms.Label();
      this.cbMeterTypeDefinition = new System.Windows.Forms.ComboBox();
      this.btLoadFile = new Valnelix.UI.Controls.PWImageControl();
      this.ckHex = new System.Windows.Forms.CheckBox();
      this.powerUsageAddressLabel = new System.Windows.Forms.Label();
      this.pnCurrentUsage = new Valnelix.UI.Controls.PWPanel();
      this.pnTotalUsage = new Valnelix.UI.Controls.PWPanel();
      this.pnCurrentProduction = new Valnelix.UI.Controls.PWPanel();
      this.pnTotalProduction = new Valnelix.UI.Controls.PWPanel();
      this.pnCurrentUsage.SuspendLayout();
      this.pnTotalUsage.SuspendLayout();
      this.pnCurrentProduction.SuspendLayout();
      this.pnTotalProduction.SuspendLayout();
      this.SuspendLayout();
      // 
      // pwRtfBox1
      // 
      this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
      this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
      this.pwRtfBox1.Name = "pwRtfBox1";
      this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microso" +
          "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Modbus meter type configur" +
          "ations.\\}\\par\r\n}\r\n";
      this.pwRtfBox1.Size = new System.Drawing.Size(484, 58);
      this.pwRtfBox1.TabIndex = 1;
      // 
      // btDelete
      // 
      this.btDelete.BackColor = System.Drawing.Color.Transparent;
      this.btDelete.Font = Valnelix.UI.Util.Font;
      this.btDelete.ForeColor = System.Drawing.Color.Black;
      this.btDelete.Image = ((System.Drawing.Image)(resources.GetObject("btDelete.Image")));
      this.btDelete.ImageInflation = 0;
      this.btDelete.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btDelete.Location = new System.Drawing.Point(260, 243);
      this.btDelete.Name = "btDelete";
      this.btDelete.Size = new System.Drawing.Size(90, 21);
      this.btDelete.StatusLocation = new System.Drawing.Point(0, 0);
      this.btDelete.StatusSize = 0;
      this.btDelete.TabIndex = 22;
      this.btDelete.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btDelete.TextTop = 0;
      this.btDelete.Title = "{Delete}";
      this.btDelete.Click += new System.EventHandler(this.btDeleteTypeDefinition_Click);
      // 
      // btNew
      // 
      this.btNew.BackColor = System.Drawing.Color.Transparent;
      this.btNew.Font = Valnelix.UI.Util.Font;
      this.btNew.ForeColor = System.Drawing.Color.Black;
      this.btNew.Image = ((System.Drawing.Image)(resources.GetObject("btNew.Image")));
      this.btNew.ImageInflation = 0;
      this.btNew.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btNew.Location = new System.Drawing.Point(164, 243);
      this.btNew.Name = "btNew";
      this.btNew.Size = new System.Drawing.Size(90, 21);
      this.btNew.StatusLocation = new System.Drawing.Point(0, 0);
      this.btNew.StatusSize = 0;
      this.btNew.TabIndex = 21;
      this.btNew.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btNew.TextTop = 0;
      this.btNew.Title = "{New}";
      this.btNew.Click += new System.EventHandler(this.btNew_Click);
      // 
      // btSave
      // 
      this.btSave.BackColor = System.Drawing.Color.Transparent;
      this.btSave.Font = Valnelix.UI.Util.Font;
      this.btSave.ForeColor = System.Drawing.Color.Black;
      this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
      this.btSave.ImageInflation = 0;
      this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSave.Location = new System.Drawing.Point(381, 243);
      this.btSave.Name = "btSave";
      this.btSave.Size = new System.Drawing.Size(90, 21);
      this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSave.StatusSize = 0;
      this.btSave.TabIndex = 23;
      this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btSave.TextTop = 0;
      this.btSave.Title = "{Save}";
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      // 
      // cbTotalProductionType
      // 
      this.cbTotalProductionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbTotalProductionType.FormattingEnabled = true;
      this.cbTotalProductionType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
      this.cbTotalProductionType.Location = new System.Drawing.Point(238, 0);
      this.cbTotalProductionType.Name = "cbTotalProductionType";
      this.cbTotalProductionType.Size = new System.Drawing.Size(71, 21);
      this.cbTotalProductionType.TabIndex = 20;
      // 
      // cbCurrentProductionType
      // 
      this.cbCurrentProductionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbCurrentProductionType.FormattingEnabled = true;
      this.cbCurrentProductionType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
      this.cbCurrentProductionType.Location = new System.Drawing.Point(238, 0);
      this.cbCurrentProductionType.Name = "cbCurrentProductionType";
      this.cbCurrentProductionType.Size = new System.Drawing.Size(71, 21);
      this.cbCurrentProductionType.TabIndex = 16;
      // 
      // cbTotalUsageType
      // 
      this.cbTotalUsageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbTotalUsageType.FormattingEnabled = true;
      this.cbTotalUsageType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
      this.cbTotalUsageType.Location = new System.Drawing.Point(239, 0);
      this.cbTotalUsageType.Name = "cbTotalUsageType";
      this.cbTotalUsageType.Size = new System.Drawing.Size(71, 21);
      this.cbTotalUsageType.TabIndex = 12;
      // 
      // cbCurrentUsageType
      // 
      this.cbCurrentUsageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbCurrentUsageType.FormattingEnabled = true;
      this.cbCurrentUsageType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
      this.cbCurrentUsageType.Location = new System.Drawing.Point(239, 0);
      this.cbCurrentUsageType.Name = "cbCurrentUsageType";
      this.cbCurrentUsageType.Size = new System.Drawing.Size(71, 21);
      this.cbCurrentUsageType.TabIndex = 8;
      // 
      // externalDeviceRegisterDataTypeLabel
      // 
      this.externalDeviceRegisterDataTypeLabel.AutoSize = true;
      this.externalDeviceRegisterDataTypeLabel.Location = new System.Drawing.Point(397, 102);
      this.externalDeviceRegisterDataTypeLabel.Name = "externalDeviceRegisterDataTypeLabel";
      this.externalDeviceRegisterDataTypeLabel.Size = new System.Drawing.Size(41, 13);
      this.externalDeviceRegisterDataTypeLabel.TabIndex = 118;
      this.externalDeviceRegisterDataTypeLabel.Text = "{Type}";
      // 
      // tbTotalProductionMultiplier
      // 
      this.tbTotalProductionMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalProductionMultiplier.Location = new System.Drawing.Point(194, 1);
      this.tbTotalProductionMultiplier.Name = "tbTotalProductionMultiplier";
      this.tbTotalProductionMultiplier.Size = new System.Drawing.Size(38, 21);
      this.tbTotalProductionMultiplier.TabIndex = 19;
      this.tbTotalProductionMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbTotalProductionLength
      // 
      this.tbTotalProductionLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalProductionLength.Location = new System.Drawing.Point(168, 1);
      this.tbTotalProductionLength.Name = "tbTotalProductionLength";
      this.tbTotalProductionLength.Size = new System.Drawing.Size(20, 21);
      this.tbTotalProductionLength.TabIndex = 18;
      this.tbTotalProductionLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbCurrentProductionMultiplier
      // 
      this.tbCurrentProductionMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentProductionMultiplier.Location = new System.Drawing.Point(194, 1);
      this.tbCurrentProductionMultiplier.Name = "tbCurrentProductionMultiplier";
      this.tbCurrentProductionMultiplier.Size = new System.Drawing.Size(38, 21);
      this.tbCurrentProductionMultiplier.TabIndex = 15;
      this.tbCurrentProductionMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbCurrentProductionLength
      // 
      this.tbCurrentProductionLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentProductionLength.Location = new System.Drawing.Point(168, 1);
      this.tbCurrentProductionLength.Name = "tbCurrentProductionLength";
      this.tbCurrentProductionLength.Size = new System.Drawing.Size(20, 21);
      this.tbCurrentProductionLength.TabIndex = 14;
      this.tbCurrentProductionLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbTotalUsageMultiplier
      // 
      this.tbTotalUsageMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalUsageMultiplier.Location = new System.Drawing.Point(195, 1);
      this.tbTotalUsageMultiplier.Name = "tbTotalUsageMultiplier";
      this.tbTotalUsageMultiplier.Size = new System.Drawing.Size(38, 21);
      this.tbTotalUsageMultiplier.TabIndex = 11;
      this.tbTotalUsageMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbTotalUsageLength
      // 
      this.tbTotalUsageLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalUsageLength.Location = new System.Drawing.Point(169, 1);
      this.tbTotalUsageLength.Name = "tbTotalUsageLength";
      this.tbTotalUsageLength.Size = new System.Drawing.Size(20, 21);
      this.tbTotalUsageLength.TabIndex = 10;
      this.tbTotalUsageLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbCurrentUsageMultiplier
      // 
      this.tbCurrentUsageMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentUsageMultiplier.Location = new System.Drawing.Point(195, 1);
      this.tbCurrentUsageMultiplier.Name = "tbCurrentUsageMultiplier";
      this.tbCurrentUsageMultiplier.Size = new System.Drawing.Size(38, 21);
      this.tbCurrentUsageMultiplier.TabIndex = 7;
      this.tbCurrentUsageMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // tbCurrentUsageLength
      // 
      this.tbCurrentUsageLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentUsageLength.Location = new System.Drawing.Point(169, 1);
      this.tbCurrentUsageLength.Name = "tbCurrentUsageLength";
      this.tbCurrentUsageLength.Size = new System.Drawing.Size(20, 21);
      this.tbCurrentUsageLength.TabIndex = 6;
      this.tbCurrentUsageLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // externalDeviceRegisterMulitplierLabel
      // 
      this.externalDeviceRegisterMulitplierLabel.AutoSize = true;
      this.externalDeviceRegisterMulitplierLabel.Location = new System.Drawing.Point(353, 87);
      this.externalDeviceRegisterMulitplierLabel.Name = "externalDeviceRegisterMulitplierLabel";
      this.externalDeviceRegisterMulitplierLabel.Size = new System.Drawing.Size(59, 13);
      this.externalDeviceRegisterMulitplierLabel.TabIndex = 109;
      this.externalDeviceRegisterMulitplierLabel.Text = "{Multiplier}";
      // 
      // externalDeviceRegisterLengthLabel
      // 
      this.externalDeviceRegisterLengthLabel.AutoSize = true;
      this.externalDeviceRegisterLengthLabel.Location = new System.Drawing.Point(327, 103);
      this.externalDeviceRegisterLengthLabel.Name = "externalDeviceRegisterLengthLabel";
      this.externalDeviceRegisterLengthLabel.Size = new System.Drawing.Size(50, 13);
      this.externalDeviceRegisterLengthLabel.TabIndex = 108;
      this.externalDeviceRegisterLengthLabel.Text = "{Length}";
      // 
      // tbTotalProductionAddress
      // 
      this.tbTotalProductionAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalProductionAddress.Location = new System.Drawing.Point(126, 1);
      this.tbTotalProductionAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
      this.tbTotalProductionAddress.Name = "tbTotalProductionAddress";
      this.tbTotalProductionAddress.Size = new System.Drawing.Size(36, 21);
      this.tbTotalProductionAddress.TabIndex = 17;
      this.tbTotalProductionAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // energyProductionLabel
      // 
      this.energyProductionLabel.AutoSize = true;
      this.energyProductionLabel.Location = new System.Drawing.Point(-1, 3);
      this.energyProductionLabel.Name = "energyProductionLabel";
      this.energyProductionLabel.Size = new System.Drawing.Size(95, 13);
      this.energyProductionLabel.TabIndex = 102;
      this.energyProductionLabel.Text = "{Total production}";
      // 
      // tbCurrentProductionAddress
      // 
      this.tbCurrentProductionAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentProductionAddress.Location = new System.Drawing.Point(126, 1);
      this.tbCurrentProductionAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
      this.tbCurrentProductionAddress.Name = "tbCurrentProductionAddress";
      this.tbCurrentProductionAddress.Size = new System.Drawing.Size(36, 21);
      this.tbCurrentProductionAddress.TabIndex = 13;
      this.tbCurrentProductionAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // powerProductionLabel
      // 
      this.powerProductionLabel.AutoSize = true;
      this.powerProductionLabel.Location = new System.Drawing.Point(-1, 3);
      this.powerProductionLabel.Name = "powerProductionLabel";
      this.powerProductionLabel.Size = new System.Drawing.Size(108, 13);
      this.powerProductionLabel.TabIndex = 100;
      this.powerProductionLabel.Text = "{Current production}";
      // 
      // tbTotalUsageAddress
      // 
      this.tbTotalUsageAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbTotalUsageAddress.Location = new System.Drawing.Point(127, 1);
      this.tbTotalUsageAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
      this.tbTotalUsageAddress.Name = "tbTotalUsageAddress";
      this.tbTotalUsageAddress.Size = new System.Drawing.Size(36, 21);
      this.tbTotalUsageAddress.TabIndex = 9;
      this.tbTotalUsageAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // energyUsageLabel
      // 
      this.energyUsageLabel.AutoSize = true;
      this.energyUsageLabel.Location = new System.Drawing.Point(0, 3);
      this.energyUsageLabel.Name = "energyUsageLabel";
      this.energyUsageLabel.Size = new System.Drawing.Size(73, 13);
      this.energyUsageLabel.TabIndex = 98;
      this.energyUsageLabel.Text = "{Total usage}";
      // 
      // tbCurrentUsageAddress
      // 
      this.tbCurrentUsageAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbCurrentUsageAddress.Location = new System.Drawing.Point(127, 1);
      this.tbCurrentUsageAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
      this.tbCurrentUsageAddress.Name = "tbCurrentUsageAddress";
      this.tbCurrentUsageAddress.Size = new System.Drawing.Size(36, 21);
      this.tbCurrentUsageAddress.TabIndex = 5;
      this.tbCurrentUsageAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // powerUsageLabel
      // 
      this.powerUsageLabel.AutoSize = true;
      this.powerUsageLabel.Location = new System.Drawing.Point(0, 3);
      this.powerUsageLabel.Name = "powerUsageLabel";
      this.powerUsageLabel.Size = new System.Drawing.Size(86, 13);
      this.powerUsageLabel.TabIndex = 96;
      this.powerUsageLabel.Text = "{Current usage}";
      // 
      // externalDeviceRegisterAddressLabel
      // 
      this.externalDeviceRegisterAddressLabel.AutoSize = true;
      this.externalDeviceRegisterAddressLabel.Location = new System.Drawing.Point(270, 87);
      this.externalDeviceRegisterAddressLabel.Name = "externalDeviceRegisterAddressLabel";
      this.externalDeviceRegisterAddressLabel.Size = new System.Drawing.Size(56, 13);
      this.externalDeviceRegisterAddressLabel.TabIndex = 95;
      this.externalDeviceRegisterAddressLabel.Text = "{Address}";
      // 
      // cbBrandName
      // 
      this.cbBrandName.FormattingEnabled = true;
      this.cbBrandName.Location = new System.Drawing.Point(7, 103);
      this.cbBrandName.Name = "cbBrandName";
      this.cbBrandName.Size = new System.Drawing.Size(141, 21);
      this.cbBrandName.TabIndex = 2;
      this.cbBrandName.SelectedIndexChanged += new System.EventHandler(this.tbModelType_TextChanged);
      this.cbBrandName.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
      // 
      // tbRemarks
      // 
      this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbRemarks.Location = new System.Drawing.Point(7, 193);
      this.tbRemarks.Multiline = true;
      this.tbRemarks.Name = "tbRemarks";
      this.tbRemarks.Size = new System.Drawing.Size(141, 62);
      this.tbRemarks.TabIndex = 4;
      // 
      // externalDeviceRemarksLabel
      // 
      this.externalDeviceRemarksLabel.AutoSize = true;
      this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 177);
      this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
      this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
      this.externalDeviceRemarksLabel.TabIndex = 65;
      this.externalDeviceRemarksLabel.Text = "{Remarks}";
      // 
      // tbModelType
      // 
      this.tbModelType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbModelType.Location = new System.Drawing.Point(7, 148);
      this.tbModelType.Name = "tbModelType";
      this.tbModelType.Size = new System.Drawing.Size(141, 21);
      this.tbModelType.TabIndex = 3;
      this.tbModelType.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
      // 
      // externalDeviceModelLabel
      // 
      this.externalDeviceModelLabel.AutoSize = true;
      this.externalDeviceModelLabel.Location = new System.Drawing.Point(1, 132);
      this.externalDeviceModelLabel.Name = "externalDeviceModelLabel";
      this.externalDeviceModelLabel.Size = new System.Drawing.Size(79, 13);
      this.externalDeviceModelLabel.TabIndex = 63;
      this.externalDeviceModelLabel.Text = "{Model / Type}";
      // 
      // externalDeviceBrandLabel
      // 
      this.externalDeviceBrandLabel.AutoSize = true;
      this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 87);
      this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
      this.externalDeviceBrandLabel.Size = new System.Drawing.Size(45, 13);
      this.externalDeviceBrandLabel.TabIndex = 61;
      this.externalDeviceBrandLabel.Text = "{Brand}";
      // 
      // energyProductionAddressLabel
      // 
      this.energyProductionAddressLabel.AutoSize = true;
      this.energyProductionAddressLabel.Location = new System.Drawing.Point(106, 3);
      this.energyProductionAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.energyProductionAddressLabel.Name = "energyProductionAddressLabel";
      this.energyProductionAddressLabel.Size = new System.Drawing.Size(19, 13);
      this.energyProductionAddressLabel.TabIndex = 107;
      this.energyProductionAddressLabel.Text = "0x";
      // 
      // powerProductionAddressLabel
      // 
      this.powerProductionAddressLabel.AutoSize = true;
      this.powerProductionAddressLabel.Location = new System.Drawing.Point(106, 3);
      this.powerProductionAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.powerProductionAddressLabel.Name = "powerProductionAddressLabel";
      this.powerProductionAddressLabel.Size = new System.Drawing.Size(19, 13);
      this.powerProductionAddressLabel.TabIndex = 106;
      this.powerProductionAddressLabel.Text = "0x";
      // 
      // energyUsageAddressLabel
      // 
      this.energyUsageAddressLabel.AutoSize = true;
      this.energyUsageAddressLabel.Location = new System.Drawing.Point(107, 3);
      this.energyUsageAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.energyUsageAddressLabel.Name = "energyUsageAddressLabel";
      this.energyUsageAddressLabel.Size = new System.Drawing.Size(19, 13);
      this.energyUsageAddressLabel.TabIndex = 105;
      this.energyUsageAddressLabel.Text = "0x";
      // 
      // externalDeviceLabel
      // 
      this.externalDeviceLabel.AutoSize = true;
      this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
      this.externalDeviceLabel.Name = "externalDeviceLabel";
      this.externalDeviceLabel.Size = new System.Drawing.Size(111, 13);
      this.externalDeviceLabel.TabIndex = 71;
      this.externalDeviceLabel.Text = "{Meter type settings}";
      // 
      // cbMeterTypeDefinition
      // 
      this.cbMeterTypeDefinition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.cbMeterTypeDefinition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbMeterTypeDefinition.FormattingEnabled = true;
      this.cbMeterTypeDefinition.Location = new System.Drawing.Point(164, 62);
      this.cbMeterTypeDefinition.Name = "cbMeterTypeDefinition";
      this.cbMeterTypeDefinition.Size = new System.Drawing.Size(202, 21);
      this.cbMeterTypeDefinition.TabIndex = 0;
      this.cbMeterTypeDefinition.SelectedIndexChanged += new System.EventHandler(this.cbMeterTypeDefinition_SelectedIndexChanged);
      // 
      // btLoadFile
      // 
      this.btLoadFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btLoadFile.BackColor = System.Drawing.Color.Transparent;
      this.btLoadFile.Font = Valnelix.UI.Util.Font;
      this.btLoadFile.ForeColor = System.Drawing.Color.Black;
      this.btLoadFile.Image = ((System.Drawing.Image)(resources.GetObject("btLoadFile.Image")));
      this.btLoadFile.ImageInflation = 0;
      this.btLoadFile.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btLoadFile.Location = new System.Drawing.Point(381, 62);
      this.btLoadFile.Name = "btLoadFile";
      this.btLoadFile.Size = new System.Drawing.Size(90, 21);
      this.btLoadFile.StatusLocation = new System.Drawing.Point(0, 0);
      this.btLoadFile.StatusSize = 0;
      this.btLoadFile.TabIndex = 1;
      this.btLoadFile.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btLoadFile.TextTop = 0;
      this.btLoadFile.Title = "{File}";
      this.btLoadFile.Click += new System.EventHandler(this.btLoadFile_Click);
      // 
      // ckHex
      // 
      this.ckHex.AutoSize = true;
      this.ckHex.Checked = true;
      this.ckHex.CheckState = System.Windows.Forms.CheckState.Checked;
      this.ckHex.Location = new System.Drawing.Point(271, 222);
      this.ckHex.Name = "ckHex";
      this.ckHex.Size = new System.Drawing.Size(139, 17);
      this.ckHex.TabIndex = 119;
      this.ckHex.Text = "{Hexadecimal notation}";
      this.ckHex.UseVisualStyleBackColor = true;
      this.ckHex.CheckedChanged += new System.EventHandler(this.ckHex_CheckedChanged);
      // 
      // powerUsageAddressLabel
      // 
      this.powerUsageAddressLabel.AutoSize = true;
      this.powerUsageAddressLabel.Location = new System.Drawing.Point(107, 3);
      this.powerUsageAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.powerUsageAddressLabel.Name = "powerUsageAddressLabel";
      this.powerUsageAddressLabel.Size = new System.Drawing.Size(19, 13);
      this.powerUsageAddressLabel.TabIndex = 104;
      this.powerUsageAddressLabel.Text = "0x";
      // 
      // pnCurrentUsage
      // 
      this.pnCurrentUsage.Controls.Add(this.cbCurrentUsageType);
      this.pnCurrentUsage.Controls.Add(this.powerUsageAddressLabel);
      this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageAddress);
      this.pnCurrentUsage.Controls.Add(this.powerUsageLabel);
      this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageLength);
      this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageMultiplier);
      this.pnCurrentUsage.Location = new System.Drawing.Point(161, 120);
      this.pnCurrentUsage.Name = "pnCurrentUsage";
      this.pnCurrentUsage.Size = new System.Drawing.Size(326, 23);
      this.pnCurrentUsage.TabIndex = 120;
      // 
      // pnTotalUsage
      // 
      this.pnTotalUsage.Controls.Add(this.cbTotalUsageType);
      this.pnTotalUsage.Controls.Add(this.energyUsageAddressLabel);
      this.pnTotalUsage.Controls.Add(this.tbTotalUsageAddress);
      this.pnTotalUsage.Controls.Add(this.energyUsageLabel);
      this.pnTotalUsage.Controls.Add(this.tbTotalUsageLength);
      this.pnTotalUsage.Controls.Add(this.tbTotalUsageMultiplier);
      this.pnTotalUsage.Location = new System.Drawing.Point(161, 147);
      this.pnTotalUsage.Name = "pnTotalUsage";
      this.pnTotalUsage.Size = new System.Drawing.Size(325, 22);
      this.pnTotalUsage.TabIndex = 121;
      // 
      // pnCurrentProduction
      // 
      this.pnCurrentProduction.Controls.Add(this.cbCurrentProductionType);
      this.pnCurrentProduction.Controls.Add(this.powerProductionAddressLabel);
      this.pnCurrentProduction.Controls.Add(this.powerProductionLabel);
      this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionAddress);
      this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionLength);
      this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionMultiplier);
      this.pnCurrentProduction.Location = new System.Drawing.Point(162, 173);
      this.pnCurrentProduction.Name = "pnCurrentProduction";
      this.pnCurrentProduction.Size = new System.Drawing.Size(325, 22);
      this.pnCurrentProduction.TabIndex = 123;
      // 
      // pnTotalProduction
      // 
      this.pnTotalProduction.Controls.Add(this.cbTotalProductionType);
      this.pnTotalProduction.Controls.Add(this.energyProductionAddressLabel);
      this.pnTotalProduction.Controls.Add(this.energyProductionLabel);
      this.pnTotalProduction.Controls.Add(this.tbTotalProductionAddress);
      this.pnTotalProduction.Controls.Add(this.tbTotalProductionLength);
      this.pnTotalProduction.Controls.Add(this.tbTotalProductionMultiplier);
      this.pnTotalProduction.Location = new System.Drawing.Point(162, 199);
      this.pnTotalProduction.Name = "pnTotalProduction";
      this.pnTotalProduction.Size = new System.Drawing.Size(325, 22);
      this.pnTotalProduction.TabIndex = 123;
      // 
      // ModbusMeterTypePage
      // 
      this.Controls.Add(this.pnTotalProduction);
      this.Controls.Add(this.pnCurrentProduction);
      this.Controls.Add(this.pnTotalUsage);
      this.Controls.Add(this.pnCurrentUsage);
      this.Controls.Add(this.ckHex);
      this.Controls.Add(this.btDelete);
      this.Controls.Add(this.btLoadFile);
      this.Controls.Add(this.btNew);
      this.Controls.Add(this.btSave);
      this.Controls.Add(this.externalDeviceLabel);
      this.Controls.Add(this.cbMeterTypeDefinition);
      this.Controls.Add(this.pwRtfBox1);
      this.Controls.Add(this.externalDeviceRegisterDataTypeLabel);
      this.Controls.Add(this.externalDeviceBrandLabel);
      this.Controls.Add(this.externalDeviceModelLabel);
      this.Controls.Add(this.tbModelType);
      this.Controls.Add(this.externalDeviceRemarksLabel);
      this.Controls.Add(this.tbRemarks);
      this.Controls.Add(this.cbBrandName);
      this.Controls.Add(this.externalDeviceRegisterMulitplierLabel);
      this.Controls.Add(this.externalDeviceRegisterAddressLabel);
      this.Controls.Add(this.externalDeviceRegisterLengthLabel);
      this.Name = "ModbusMeterTypePage";
      this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ModbusMeterTypePage_OnShow);
      this.pnCurrentUsage.ResumeLayout(false);
      this.pnCurrentUsage.PerformLayout();
      this.pnTotalUsage.ResumeLayout(false);
      this.pnTotalUsage.PerformLayout();
      this.pnCurrentProduction.ResumeLayout(false);
      this.pnCurrentProduction.PerformLayout();
      this.pnTotalProduction.ResumeLayout(false);
      this.pnTotalProduction.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
    private System.Windows.Forms.ComboBox cbBrandName;
    private System.Windows.Forms.TextBox tbRemarks;
    private System.Windows.Forms.Label externalDeviceRemarksLabel;
    private System.Windows.Forms.TextBox tbModelType;
    private System.Windows.Forms.Label externalDeviceModelLabel;
    private System.Windows.Forms.Label externalDeviceBrandLabel;
    private System.Windows.Forms.Label externalDeviceLabel;
    private System.Windows.Forms.ComboBox cbMeterTypeDefinition;
    private System.Windows.Forms.Label energyProductionAddressLabel;
    private System.Windows.Forms.Label powerProductionAddressLabel;
    private System.Windows.Forms.Label energyUsageAddressLabel;
    private System.Windows.Forms.TextBox tbTotalProductionAddress;
    private System.Windows.Forms.Label energyProductionLabel;
    private System.Windows.Forms.TextBox tbCurrentProductionAddress;
    private System.Windows.Forms.Label powerProductionLabel;
    private System.Windows.Forms.TextBox tbTotalUsageAddress;
    private System.Windows.Forms.Label energyUsageLabel;
    private System.Windows.Forms.TextBox tbCurrentUsageAddress;
    private System.Windows.Forms.Label powerUsageLabel;
    private System.Windows.Forms.Label externalDeviceRegisterAddressLabel;
    private System.Windows.Forms.TextBox tbTotalProductionMultiplier;
    private System.Windows.Forms.TextBox tbTotalProductionLength;
    private System.Windows.Forms.TextBox tbCurrentProductionMultiplier;
    private System.Windows.Forms.TextBox tbCurrentProductionLength;
    private System.Windows.Forms.TextBox tbTotalUsageMultiplier;
    private System.Windows.Forms.TextBox tbTotalUsageLength;
    private System.Windows.Forms.TextBox tbCurrentUsageMultiplier;
    private System.Windows.Forms.TextBox tbCurrentUsageLength;
    private System.Windows.Forms.Label externalDeviceRegisterMulitplierLabel;
    private System.Windows.Forms.Label externalDeviceRegisterLengthLabel;
    private System.Windows.Forms.ComboBox cbTotalProductionType;
    private System.Windows.Forms.ComboBox cbCurrentProductionType;
    private System.Windows.Forms.ComboBox cbTotalUsageType;
    private System.Windows.Forms.ComboBox cbCurrentUsageType;
    private System.Windows.Forms.Label externalDeviceRegisterDataTypeLabel;
    private Valnelix.UI.Controls.PWImageControl btSave;
    private Valnelix.UI.Controls.PWImageControl btLoadFile;
    private Valnelix.UI.Controls.PWImageControl btDelete;
    private Valnelix.UI.Controls.PWImageControl btNew;
    private System.Windows.Forms.Label powerUsageAddressLabel;
    private System.Windows.Forms.CheckBox ckHex;
    private Valnelix.UI.Controls.PWPanel pnCurrentUsage;
    private Valnelix.UI.Controls.PWPanel pnTotalUsage;
    private Valnelix.UI.Controls.PWPanel pnCurrentProduction;
    private Valnelix.UI.Controls.PWPanel pnTotalProduction;
  }
}
