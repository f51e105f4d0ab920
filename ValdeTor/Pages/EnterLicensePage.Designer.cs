namespace ValdeTor.Pages
{
    partial class EnterLicensePage
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterLicensePage));
            this.pwRtfBox2 = new Valnelix.UI.Controls.PWRtfBox();
            this.tbLicense5 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbLicense4 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbLicense3 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbLicense2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbLicense1 = new System.Windows.Forms.TextBox();
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.btManually = new Valnelix.UI.Controls.PWImageControl();
            this.lbChecking = new System.Windows.Forms.Label();
            this.btProxy = new Valnelix.UI.Controls.PWImageControl();
            this.btFeature = new Valnelix.UI.Controls.PWImageControl();
            this.ckUseFreeLicense = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pwRtfBox2
            // 
            this.pwRtfBox2.Location = new System.Drawing.Point(10, 129);
            this.pwRtfBox2.Name = "pwRtfBox2";
            this.pwRtfBox2.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
                "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Internet connection required\\}\\fs17\\par" +
                "\r\n}\r\n";
            this.pwRtfBox2.Size = new System.Drawing.Size(482, 74);
            this.pwRtfBox2.TabIndex = 34;
            this.pwRtfBox2.ToolTipText = null;
            // 
            // tbLicense5
            // 
            this.tbLicense5.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbLicense5.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLicense5.Location = new System.Drawing.Point(345, 94);
            this.tbLicense5.MaxLength = 5;
            this.tbLicense5.Name = "tbLicense5";
            this.tbLicense5.Size = new System.Drawing.Size(64, 29);
            this.tbLicense5.TabIndex = 30;
            this.tbLicense5.Text = "XXXXX";
            this.tbLicense5.TextChanged += new System.EventHandler(this.tbLicense_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(328, 98);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(18, 18);
            this.label4.TabIndex = 32;
            this.label4.Text = "-";
            // 
            // tbLicense4
            // 
            this.tbLicense4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbLicense4.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLicense4.Location = new System.Drawing.Point(262, 94);
            this.tbLicense4.MaxLength = 5;
            this.tbLicense4.Name = "tbLicense4";
            this.tbLicense4.Size = new System.Drawing.Size(64, 29);
            this.tbLicense4.TabIndex = 28;
            this.tbLicense4.Text = "XXXXX";
            this.tbLicense4.TextChanged += new System.EventHandler(this.tbLicense_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(244, 98);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(18, 18);
            this.label3.TabIndex = 31;
            this.label3.Text = "-";
            // 
            // tbLicense3
            // 
            this.tbLicense3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbLicense3.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLicense3.Location = new System.Drawing.Point(178, 94);
            this.tbLicense3.MaxLength = 5;
            this.tbLicense3.Name = "tbLicense3";
            this.tbLicense3.Size = new System.Drawing.Size(64, 29);
            this.tbLicense3.TabIndex = 26;
            this.tbLicense3.Text = "XXXXX";
            this.tbLicense3.TextChanged += new System.EventHandler(this.tbLicense_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(160, 98);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 18);
            this.label2.TabIndex = 29;
            this.label2.Text = "-";
            // 
            // tbLicense2
            // 
            this.tbLicense2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbLicense2.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLicense2.Location = new System.Drawing.Point(94, 94);
            this.tbLicense2.MaxLength = 5;
            this.tbLicense2.Name = "tbLicense2";
            this.tbLicense2.Size = new System.Drawing.Size(64, 29);
            this.tbLicense2.TabIndex = 25;
            this.tbLicense2.Text = "XXXXX";
            this.tbLicense2.TextChanged += new System.EventHandler(this.tbLicense_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(76, 98);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(18, 18);
            this.label1.TabIndex = 27;
            this.label1.Text = "-";
            // 
            // tbLicense1
            // 
            this.tbLicense1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbLicense1.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLicense1.Location = new System.Drawing.Point(10, 94);
            this.tbLicense1.MaxLength = 30;
            this.tbLicense1.Name = "tbLicense1";
            this.tbLicense1.Size = new System.Drawing.Size(64, 29);
            this.tbLicense1.TabIndex = 24;
            this.tbLicense1.Text = "XXXXX";
            this.tbLicense1.TextChanged += new System.EventHandler(this.tbLicense_TextChanged);
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
                "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter license code here\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 73);
            this.pwRtfBox1.TabIndex = 20;
            this.pwRtfBox1.ToolTipText = null;
            // 
            // btManually
            // 
            this.btManually.BackColor = System.Drawing.Color.Transparent;
            this.btManually.Enabled = false;
            this.btManually.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btManually.ForeColor = System.Drawing.Color.Black;
            this.btManually.Image = ((System.Drawing.Image)(resources.GetObject("btManually.Image")));
            this.btManually.ImageInflation = 0;
            this.btManually.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btManually.Location = new System.Drawing.Point(109, 237);
            this.btManually.Name = "btManually";
            this.btManually.Size = new System.Drawing.Size(90, 21);
            this.btManually.StatusLocation = new System.Drawing.Point(0, 0);
            this.btManually.StatusSize = 0;
            this.btManually.TabIndex = 33;
            this.btManually.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btManually.TextTop = 0;
            this.btManually.Title = "{Manually}";
            this.btManually.ToolTipText = null;
            this.btManually.Click += new System.EventHandler(this.btManually_Click);
            // 
            // lbChecking
            // 
            this.lbChecking.Location = new System.Drawing.Point(14, 206);
            this.lbChecking.Name = "lbChecking";
            this.lbChecking.Size = new System.Drawing.Size(471, 28);
            this.lbChecking.TabIndex = 36;
            this.lbChecking.Text = "{}";
            // 
            // btProxy
            // 
            this.btProxy.BackColor = System.Drawing.Color.Transparent;
            this.btProxy.Enabled = false;
            this.btProxy.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btProxy.ForeColor = System.Drawing.Color.Black;
            this.btProxy.Image = ((System.Drawing.Image)(resources.GetObject("btProxy.Image")));
            this.btProxy.ImageInflation = 0;
            this.btProxy.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btProxy.Location = new System.Drawing.Point(10, 237);
            this.btProxy.Name = "btProxy";
            this.btProxy.Size = new System.Drawing.Size(90, 21);
            this.btProxy.StatusLocation = new System.Drawing.Point(0, 0);
            this.btProxy.StatusSize = 0;
            this.btProxy.TabIndex = 37;
            this.btProxy.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btProxy.TextTop = 0;
            this.btProxy.Title = "{Use Proxy}";
            this.btProxy.ToolTipText = null;
            this.btProxy.Click += new System.EventHandler(this.btProxy_Click);
            // 
            // btFeature
            // 
            this.btFeature.BackColor = System.Drawing.Color.Transparent;
            this.btFeature.Enabled = false;
            this.btFeature.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.btFeature.ForeColor = System.Drawing.Color.Black;
            this.btFeature.Image = ((System.Drawing.Image)(resources.GetObject("btFeature.Image")));
            this.btFeature.ImageInflation = 0;
            this.btFeature.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btFeature.Location = new System.Drawing.Point(395, 237);
            this.btFeature.Name = "btFeature";
            this.btFeature.Size = new System.Drawing.Size(90, 21);
            this.btFeature.StatusLocation = new System.Drawing.Point(0, 0);
            this.btFeature.StatusSize = 0;
            this.btFeature.TabIndex = 38;
            this.btFeature.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btFeature.TextTop = 0;
            this.btFeature.Title = "{Feature}";
            this.btFeature.ToolTipText = null;
            this.btFeature.Click += new System.EventHandler(this.btFeature_Click);
            // 
            // ckUseFreeLicense
            // 
            this.ckUseFreeLicense.AutoSize = true;
            this.ckUseFreeLicense.Location = new System.Drawing.Point(10, 73);
            this.ckUseFreeLicense.Name = "ckUseFreeLicense";
            this.ckUseFreeLicense.Size = new System.Drawing.Size(111, 17);
            this.ckUseFreeLicense.TabIndex = 39;
            this.ckUseFreeLicense.Text = "{Get free license}";
            this.ckUseFreeLicense.UseVisualStyleBackColor = true;
            this.ckUseFreeLicense.Visible = false;
            this.ckUseFreeLicense.CheckedChanged += new System.EventHandler(this.ckUseFreeLicense_CheckedChanged);
            // 
            // EnterLicensePage
            // 
            this.Controls.Add(this.ckUseFreeLicense);
            this.Controls.Add(this.btFeature);
            this.Controls.Add(this.btManually);
            this.Controls.Add(this.btProxy);
            this.Controls.Add(this.lbChecking);
            this.Controls.Add(this.pwRtfBox2);
            this.Controls.Add(this.tbLicense5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbLicense4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbLicense3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbLicense2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbLicense1);
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "EnterLicensePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.EnterLicenseKeyPage_BeforeNextPage);
            this.BeforePreviousPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.EnterLicenseKeyPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EnterLicenseKey_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox2;
        private Valnelix.UI.Controls.PWImageControl btManually;
        private System.Windows.Forms.TextBox tbLicense5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbLicense4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbLicense3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbLicense2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbLicense1;
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        private System.Windows.Forms.Label lbChecking;
        private Valnelix.UI.Controls.PWImageControl btProxy;
        private Valnelix.UI.Controls.PWImageControl btFeature;
        private System.Windows.Forms.CheckBox ckUseFreeLicense;
    }
}
