namespace ValdeTor.Pages
{
    partial class ProxySettingsPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySettingsPage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.ckManualProxy = new Valnelix.UI.Controls.PWCheckBox();
            this.pnProxySettings = new Valnelix.UI.Controls.PWPanel();
            this.tbProxyServerPassword = new Valnelix.UI.Controls.PWTextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tbProxyServerPort = new Valnelix.UI.Controls.PWNumberBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.tbProxyServerUser = new Valnelix.UI.Controls.PWTextBox();
            this.tbProxyServerAddress = new Valnelix.UI.Controls.PWTextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.pnProxySettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter proxy settings.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(492, 98);
            this.pwRtfBox1.TabIndex = 25;
            // 
            // btSave
            // 
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Enabled = false;
            this.btSave.Font = Valnelix.UI.Util.Font;
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(403, 246);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 35;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // ckManualProxy
            // 
            this.ckManualProxy.AutoSize = true;
            this.ckManualProxy.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ckManualProxy.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ckManualProxy.Location = new System.Drawing.Point(0, 104);
            this.ckManualProxy.Name = "ckManualProxy";
            this.ckManualProxy.Size = new System.Drawing.Size(136, 17);
            this.ckManualProxy.TabIndex = 36;
            this.ckManualProxy.Text = "{Manual proxy settings}";
            this.ckManualProxy.UseVisualStyleBackColor = true;
            this.ckManualProxy.CheckedChanged += new System.EventHandler(this.ckManualProxy_CheckedChanged);
            // 
            // pnProxySettings
            // 
            this.pnProxySettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnProxySettings.Controls.Add(this.tbProxyServerPassword);
            this.pnProxySettings.Controls.Add(this.label17);
            this.pnProxySettings.Controls.Add(this.tbProxyServerPort);
            this.pnProxySettings.Controls.Add(this.label14);
            this.pnProxySettings.Controls.Add(this.label15);
            this.pnProxySettings.Controls.Add(this.tbProxyServerUser);
            this.pnProxySettings.Controls.Add(this.tbProxyServerAddress);
            this.pnProxySettings.Controls.Add(this.label13);
            this.pnProxySettings.Controls.Add(this.label16);
            this.pnProxySettings.Location = new System.Drawing.Point(33, 127);
            this.pnProxySettings.Name = "pnProxySettings";
            this.pnProxySettings.Size = new System.Drawing.Size(460, 113);
            this.pnProxySettings.TabIndex = 44;
            // 
            // tbProxyServerPassword
            // 
            this.tbProxyServerPassword.Location = new System.Drawing.Point(112, 85);
            this.tbProxyServerPassword.Name = "tbProxyServerPassword";
            this.tbProxyServerPassword.Size = new System.Drawing.Size(149, 20);
            this.tbProxyServerPassword.TabIndex = 37;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(169, 32);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(105, 13);
            this.label17.TabIndex = 42;
            this.label17.Text = "{(For Secure HTTP)}";
            // 
            // tbProxyServerPort
            // 
            this.tbProxyServerPort.AcceptNegative = false;
            this.tbProxyServerPort.FormatString = "0";
            this.tbProxyServerPort.Location = new System.Drawing.Point(112, 29);
            this.tbProxyServerPort.MaxLength = 12;
            this.tbProxyServerPort.Name = "tbProxyServerPort";
            this.tbProxyServerPort.Size = new System.Drawing.Size(44, 20);
            this.tbProxyServerPort.TabIndex = 41;
            this.tbProxyServerPort.Text = "0";
            this.tbProxyServerPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbProxyServerPort.Value = 0D;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(3, 60);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(66, 13);
            this.label14.TabIndex = 34;
            this.label14.Text = "{User name}";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(3, 32);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(62, 13);
            this.label15.TabIndex = 40;
            this.label15.Text = "{Proxy port}";
            // 
            // tbProxyServerUser
            // 
            this.tbProxyServerUser.Location = new System.Drawing.Point(112, 57);
            this.tbProxyServerUser.Name = "tbProxyServerUser";
            this.tbProxyServerUser.Size = new System.Drawing.Size(149, 20);
            this.tbProxyServerUser.TabIndex = 35;
            // 
            // tbProxyServerAddress
            // 
            this.tbProxyServerAddress.Location = new System.Drawing.Point(112, 3);
            this.tbProxyServerAddress.Name = "tbProxyServerAddress";
            this.tbProxyServerAddress.Size = new System.Drawing.Size(149, 20);
            this.tbProxyServerAddress.TabIndex = 39;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(3, 88);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(61, 13);
            this.label13.TabIndex = 36;
            this.label13.Text = "{Password}";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(3, 6);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(73, 13);
            this.label16.TabIndex = 38;
            this.label16.Text = "{Proxy server}";
            // 
            // ProxySettingsPage
            // 
            this.Controls.Add(this.pnProxySettings);
            this.Controls.Add(this.ckManualProxy);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "ProxySettingsPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PWProxySettingsPage_OnShow);
            this.pnProxySettings.ResumeLayout(false);
            this.pnProxySettings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        private Valnelix.UI.Controls.PWImageControl btSave;
        private Valnelix.UI.Controls.PWCheckBox ckManualProxy;
        private Valnelix.UI.Controls.PWPanel pnProxySettings;
        private Valnelix.UI.Controls.PWTextBox tbProxyServerPassword;
        private System.Windows.Forms.Label label17;
        private Valnelix.UI.Controls.PWNumberBox tbProxyServerPort;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private Valnelix.UI.Controls.PWTextBox tbProxyServerUser;
        private Valnelix.UI.Controls.PWTextBox tbProxyServerAddress;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label16;
    }
}
