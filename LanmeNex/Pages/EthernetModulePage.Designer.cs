namespace LanmeNex.Pages
{
    partial class EthernetModulePage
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetModulePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.btEditTypes = new Valnelix.UI.Controls.PWImageControl();
            this.btTest = new Valnelix.UI.Controls.PWImageControl();
            this.tbPort = new Valnelix.UI.Controls.PWNumberBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTimeOut = new Valnelix.UI.Controls.PWNumberBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbModel = new System.Windows.Forms.ComboBox();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.tbRemarks = new System.Windows.Forms.TextBox();
            this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
            this.externalDeviceLabel = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tmTestTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Ethernet module settings.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 59);
            this.pwRtfBox1.TabIndex = 2;
            // 
            // btEditTypes
            // 
            this.btEditTypes.BackColor = System.Drawing.Color.Transparent;
            this.btEditTypes.Font = Valnelix.UI.Util.Font;
            this.btEditTypes.ForeColor = System.Drawing.Color.Black;
            this.btEditTypes.Image = LanmeNex.Properties.Resources.button_37;
            this.btEditTypes.ImageInflation = 0;
            this.btEditTypes.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btEditTypes.Location = new System.Drawing.Point(434, 91);
            this.btEditTypes.Name = "btEditTypes";
            this.btEditTypes.Size = new System.Drawing.Size(37, 21);
            this.btEditTypes.StatusLocation = new System.Drawing.Point(0, 0);
            this.btEditTypes.StatusSize = 0;
            this.btEditTypes.TabIndex = 2;
            this.btEditTypes.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btEditTypes.TextTop = 0;
            this.btEditTypes.Title = "{...}";
            this.btEditTypes.Click += new System.EventHandler(this.btEditTypes_Click);
            // 
            // btTest
            // 
            this.btTest.BackColor = System.Drawing.Color.Transparent;
            this.btTest.Font = Valnelix.UI.Util.Font;
            this.btTest.ForeColor = System.Drawing.Color.Black;
            this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
            this.btTest.ImageInflation = 0;
            this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btTest.Location = new System.Drawing.Point(164, 243);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(90, 21);
            this.btTest.StatusLocation = new System.Drawing.Point(0, 0);
            this.btTest.StatusSize = 0;
            this.btTest.TabIndex = 8;
            this.btTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btTest.TextTop = 0;
            this.btTest.Title = "{Test}";
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // tbPort
            // 
            this.tbPort.AcceptNegative = false;
            this.tbPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPort.FormatString = "0";
            this.tbPort.Location = new System.Drawing.Point(325, 119);
            this.tbPort.MaxLength = 12;
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(37, 21);
            this.tbPort.TabIndex = 4;
            this.tbPort.Text = "502";
            this.tbPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbPort.Value = 502D;
            this.tbPort.Leave += new System.EventHandler(this.tbHost_Leave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(413, 122);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "{minutes}";
            // 
            // tbTimeOut
            // 
            this.tbTimeOut.AcceptNegative = false;
            this.tbTimeOut.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTimeOut.FormatString = "0";
            this.tbTimeOut.Location = new System.Drawing.Point(374, 119);
            this.tbTimeOut.MaxLength = 12;
            this.tbTimeOut.Name = "tbTimeOut";
            this.tbTimeOut.Size = new System.Drawing.Size(37, 21);
            this.tbTimeOut.TabIndex = 5;
            this.tbTimeOut.Text = "10";
            this.tbTimeOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTimeOut.Value = 10D;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 126;
            this.label1.Text = "{Host/IP, Port, Time out}";
            // 
            // cbModel
            // 
            this.cbModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbModel.FormattingEnabled = true;
            this.cbModel.Location = new System.Drawing.Point(164, 91);
            this.cbModel.Name = "cbModel";
            this.cbModel.Size = new System.Drawing.Size(247, 21);
            this.cbModel.TabIndex = 1;
            this.cbModel.SelectedIndexChanged += new System.EventHandler(this.cbModel_SelectedIndexChanged);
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
            this.btSave.TabIndex = 9;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // tbRemarks
            // 
            this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbRemarks.Location = new System.Drawing.Point(164, 145);
            this.tbRemarks.Multiline = true;
            this.tbRemarks.Name = "tbRemarks";
            this.tbRemarks.Size = new System.Drawing.Size(307, 76);
            this.tbRemarks.TabIndex = 7;
            // 
            // externalDeviceRemarksLabel
            // 
            this.externalDeviceRemarksLabel.AutoSize = true;
            this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 147);
            this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
            this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
            this.externalDeviceRemarksLabel.TabIndex = 65;
            this.externalDeviceRemarksLabel.Text = "{Remarks}";
            // 
            // tbHost
            // 
            this.tbHost.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbHost.Location = new System.Drawing.Point(164, 119);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(148, 21);
            this.tbHost.TabIndex = 3;
            this.tbHost.Leave += new System.EventHandler(this.tbHost_Leave);
            // 
            // externalDeviceBrandLabel
            // 
            this.externalDeviceBrandLabel.AutoSize = true;
            this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 94);
            this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
            this.externalDeviceBrandLabel.Size = new System.Drawing.Size(79, 13);
            this.externalDeviceBrandLabel.TabIndex = 61;
            this.externalDeviceBrandLabel.Text = "{Model / Type}";
            // 
            // externalDeviceLabel
            // 
            this.externalDeviceLabel.AutoSize = true;
            this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
            this.externalDeviceLabel.Name = "externalDeviceLabel";
            this.externalDeviceLabel.Size = new System.Drawing.Size(44, 13);
            this.externalDeviceLabel.TabIndex = 79;
            this.externalDeviceLabel.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbName.Location = new System.Drawing.Point(164, 63);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(307, 21);
            this.tbName.TabIndex = 0;
            // 
            // tmTestTimer
            // 
            this.tmTestTimer.Interval = 3000;
            this.tmTestTimer.Tick += new System.EventHandler(this.tmTestTimer_Tick);
            // 
            // EthernetModulePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.btEditTypes);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.btTest);
            this.Controls.Add(this.externalDeviceLabel);
            this.Controls.Add(this.tbPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbTimeOut);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.cbModel);
            this.Controls.Add(this.externalDeviceBrandLabel);
            this.Controls.Add(this.tbHost);
            this.Controls.Add(this.tbRemarks);
            this.Controls.Add(this.externalDeviceRemarksLabel);
            this.Name = "EthernetModulePage";
            this.BeforePreviousPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.EthernetModulePage_BeforePreviousPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EthernetModulePage_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        private Valnelix.UI.Controls.PWImageControl btSave;
        private System.Windows.Forms.TextBox tbRemarks;
        private System.Windows.Forms.Label externalDeviceRemarksLabel;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.Label externalDeviceBrandLabel;
        private System.Windows.Forms.Label externalDeviceLabel;
        private System.Windows.Forms.Label label2;
        private Valnelix.UI.Controls.PWNumberBox tbTimeOut;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbModel;
        private Valnelix.UI.Controls.PWImageControl btTest;
        private Valnelix.UI.Controls.PWNumberBox tbPort;
        private Valnelix.UI.Controls.PWImageControl btEditTypes;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Timer tmTestTimer;
    }
}
