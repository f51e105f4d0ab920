/*
 * Shows one gateway's details in a settings popup and lets the user edit its name, info text and
 * ignore flag. The constructor keeps the gateway, builds the controls and sets the tab order.
 * FillForm loads the fields through ShowInfo. Save writes the edited values back, stores and
 * refreshes the gateway, then stops or starts its thread according to the ignore flag. Model,
 * serial, host, port and MAC are shown read-only.
 */
namespace Valnelix.UI.Popups
{
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;
    using Valnelix.Core;
    using Valnelix.Dal;
    using Valnelix.UI.Controls;

    public class SmileSettingsPopup : SettingsPopup
    {
        /// <summary>
        /// Holds designer components, disposed in Dispose only when non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        protected PWTextBox tbMacAddress;
        protected Label label2;
        protected PWTextButton btWebInterface;
        protected Label label10;
        protected PWTextBox tbCustomInfo;
        private PWCheckBox ckIgnore;
        private Label label9;
        private PWTextBox tbName;
        protected Label label3;
        protected PWTextBox tbIpAddress;
        protected Label lbImage;
        protected PWTextBox tbSerial;
        protected Label label5;
        protected PWTextBox tbModel;
        protected Label label4;
        protected PWTextBox tbPort;
        protected Label label6;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmileSettingsPopup));
            this.tbMacAddress = new Valnelix.UI.Controls.PWTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btWebInterface = new Valnelix.UI.Controls.PWTextButton();
            this.label10 = new System.Windows.Forms.Label();
            this.tbCustomInfo = new Valnelix.UI.Controls.PWTextBox();
            this.ckIgnore = new Valnelix.UI.Controls.PWCheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbIpAddress = new Valnelix.UI.Controls.PWTextBox();
            this.lbImage = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbModel = new Valnelix.UI.Controls.PWTextBox();
            this.tbSerial = new Valnelix.UI.Controls.PWTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbPort = new Valnelix.UI.Controls.PWTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.tbPort);
            this.pnSettingsMain.Controls.Add(this.label6);
            this.pnSettingsMain.Controls.Add(this.tbSerial);
            this.pnSettingsMain.Controls.Add(this.label5);
            this.pnSettingsMain.Controls.Add(this.tbMacAddress);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.btWebInterface);
            this.pnSettingsMain.Controls.Add(this.label10);
            this.pnSettingsMain.Controls.Add(this.tbCustomInfo);
            this.pnSettingsMain.Controls.Add(this.ckIgnore);
            this.pnSettingsMain.Controls.Add(this.label9);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Controls.Add(this.label3);
            this.pnSettingsMain.Controls.Add(this.tbModel);
            this.pnSettingsMain.Controls.Add(this.tbIpAddress);
            this.pnSettingsMain.Controls.Add(this.label4);
            this.pnSettingsMain.Controls.Add(this.lbImage);
            this.pnSettingsMain.Size = new System.Drawing.Size(385, 209);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(295, 10);
            // 
            // btSave
            // 
            this.btSave.Location = new System.Drawing.Point(193, 10);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(385, 360);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(144, 19);
            this._lbTitle.Text = "{Smile settings}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(385, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(374, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 387);
            this.bbBottom.Size = new System.Drawing.Size(385, 10);
            // 
            // tbMacAddress
            // 
            this.tbMacAddress.Location = new System.Drawing.Point(6, 82);
            this.tbMacAddress.Name = "tbMacAddress";
            this.tbMacAddress.ReadOnly = true;
            this.tbMacAddress.Size = new System.Drawing.Size(118, 21);
            this.tbMacAddress.TabIndex = 116;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 13);
            this.label2.TabIndex = 117;
            this.label2.Text = "{MAC address}";
            // 
            // btWebInterface
            // 
            this.btWebInterface.BackColor = System.Drawing.Color.Transparent;
            this.btWebInterface.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btWebInterface.ForeColor = System.Drawing.Color.Black;
            this.btWebInterface.Image = ((System.Drawing.Image)(resources.GetObject("btWebInterface.Image")));
            this.btWebInterface.ImageInflation = 0;
            this.btWebInterface.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btWebInterface.Location = new System.Drawing.Point(289, 82);
            this.btWebInterface.Margin = new System.Windows.Forms.Padding(0);
            this.btWebInterface.Name = "btWebInterface";
            this.btWebInterface.Size = new System.Drawing.Size(90, 21);
            this.btWebInterface.StatusLocation = new System.Drawing.Point(0, 0);
            this.btWebInterface.StatusSize = 0;
            this.btWebInterface.TabIndex = 115;
            this.btWebInterface.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btWebInterface.TextTop = 0;
            this.btWebInterface.Title = "{Web interface}";
            this.btWebInterface.ToolTipText = null;
            this.btWebInterface.Click += new System.EventHandler(this.btWebInterface_Click);
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 129);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(37, 13);
            this.label10.TabIndex = 114;
            this.label10.Text = "{Info}";
            // 
            // tbCustomInfo
            // 
            this.tbCustomInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCustomInfo.Location = new System.Drawing.Point(6, 145);
            this.tbCustomInfo.Multiline = true;
            this.tbCustomInfo.Name = "tbCustomInfo";
            this.tbCustomInfo.Size = new System.Drawing.Size(373, 61);
            this.tbCustomInfo.TabIndex = 113;
            // 
            // ckIgnore
            // 
            this.ckIgnore.AutoSize = true;
            this.ckIgnore.Location = new System.Drawing.Point(292, 5);
            this.ckIgnore.Name = "ckIgnore";
            this.ckIgnore.Size = new System.Drawing.Size(68, 17);
            this.ckIgnore.TabIndex = 112;
            this.ckIgnore.Text = "{Ignore}";
            this.ckIgnore.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(201, 18);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(44, 13);
            this.label9.TabIndex = 111;
            this.label9.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(204, 34);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(175, 21);
            this.tbName.TabIndex = 110;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(127, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 13);
            this.label3.TabIndex = 108;
            this.label3.Text = "{IP address}";
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Location = new System.Drawing.Point(130, 82);
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.ReadOnly = true;
            this.tbIpAddress.Size = new System.Drawing.Size(102, 21);
            this.tbIpAddress.TabIndex = 106;
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.smile_universal1;
            this.lbImage.Location = new System.Drawing.Point(6, 5);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 107;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(59, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 109;
            this.label4.Text = "{Model}";
            // 
            // tbModel
            // 
            this.tbModel.Location = new System.Drawing.Point(62, 34);
            this.tbModel.Name = "tbModel";
            this.tbModel.ReadOnly = true;
            this.tbModel.Size = new System.Drawing.Size(65, 21);
            this.tbModel.TabIndex = 105;
            // 
            // tbSerial
            // 
            this.tbSerial.Location = new System.Drawing.Point(133, 34);
            this.tbSerial.Name = "tbSerial";
            this.tbSerial.ReadOnly = true;
            this.tbSerial.Size = new System.Drawing.Size(65, 21);
            this.tbSerial.TabIndex = 118;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(130, 18);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(28, 13);
            this.label5.TabIndex = 119;
            this.label5.Text = "{ID}";
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(238, 82);
            this.tbPort.Name = "tbPort";
            this.tbPort.ReadOnly = true;
            this.tbPort.Size = new System.Drawing.Size(45, 21);
            this.tbPort.TabIndex = 120;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(235, 66);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(37, 13);
            this.label6.TabIndex = 121;
            this.label6.Text = "{Port}";
            // 
            // SmileSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(389, 399);
            this.DefaultButtonVisible = true;
            this.Name = "SmileSettingsPopup";
            this.Text = "{Smile settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private PWGateway _gateway;

        public SmileSettingsPopup(PWGateway gway)
        {
            _gateway = gway;
            // Must run before the tab order is built, because the controls do not exist until
            // then.
            InitializeComponent();
            TabOrder order = GetTabOrder();
            order.AddToTabOrder(new Control[] { tbName, ckIgnore, btWebInterface, tbCustomInfo, btDefaults, btSave, btCancel });
        }

        public override void Exit()
        {
            base.Exit();
        }

        public void ShowInfo()
        {
            tbModel.Text = _gateway.Type;
            tbSerial.Text = _gateway.Serial;
            tbName.Text = _gateway.Name;
            tbIpAddress.Text = _gateway.Host;
            // A port of zero or less is shown as 80, the same default the web button uses.
            tbPort.Text = _gateway.Port > 0 ? _gateway.Port.ToString() : "80";
            tbMacAddress.Text = _gateway.MacAddress;
            ckIgnore.Checked = _gateway.Ignore;
            tbCustomInfo.Text = _gateway.CustomInfo;
        }

        public override void EnableEventScript()
        {
            SetEventScript(_gateway);
        }

        protected override void FillForm()
        {
            ShowInfo();
        }

        protected override bool Save()
        {
            // When the base check fails, the gateway is left unchanged and its thread is not
            // touched.
            if (!base.Save())
            {
                return false;
            }
            
            _gateway.Name = tbName.Text;
            _gateway.CustomInfo = tbCustomInfo.Text;
            _gateway.Ignore = ckIgnore.Checked;
            _gateway.Store();
            _gateway.Refresh();
            // Runs on every save, even when the flag did not change, so Start or Stop is always
            // called once.
            if (_gateway.Ignore)
            {
                PWCore.StopGatewayThread(_gateway);
            }
            else
            {
                PWCore.StartGatewayThread(_gateway);
            }

            return true;
        }

        private void btWebInterface_Click(object sender, EventArgs e)
        {
            string str = string.Format("http://{1}:{2}@{0}:{3}/", _gateway.Host, "smile", _gateway.Serial, _gateway.Port > 0 ? _gateway.Port : 80);
            Process.Start(str);
        }

    }
}
