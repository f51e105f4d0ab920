using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
    partial class StretchSettingsPopup
    {
        private System.ComponentModel.IContainer components = null;
        private Valnelix.UI.Controls.PWPanel pnButtons;
        private Valnelix.UI.Controls.PWPanel pnList;
        protected Valnelix.UI.Controls.PWTextButton btOk;
        protected System.Windows.Forms.Label label1;
        protected Valnelix.UI.Controls.PWTextBox tbType;
        protected Valnelix.UI.Controls.PWTextBox tbMacAddress;
        protected System.Windows.Forms.Label label2;
        protected Valnelix.UI.Controls.PWTextBox tbIpAddress;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.Label lbImage;
        protected System.Windows.Forms.Label label4;
        protected Valnelix.UI.Controls.PWTextBox tbNetwork;
        protected System.Windows.Forms.Label label5;
        protected Valnelix.UI.Controls.PWTextBox tbNcId;
        protected System.Windows.Forms.Label label6;
        protected Valnelix.UI.Controls.PWTextBox tbStatus;
        protected System.Windows.Forms.Label label8;
        protected Valnelix.UI.Controls.PWTextBox tbPassword;
        protected System.Windows.Forms.Label label7;
        protected Valnelix.UI.Controls.PWTextBox tbConnection;
        protected Valnelix.UI.Controls.PWTextButton btCancel;
        private PWCheckBox ckIgnore;
        private System.Windows.Forms.Label label9;
        private Valnelix.UI.Controls.PWTextBox tbName;
        protected System.Windows.Forms.Label label10;
        protected Valnelix.UI.Controls.PWTextBox tbCustomInfo;
        protected Valnelix.UI.Controls.PWTextButton btTest;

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

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StretchSettingsPopup));
            this.pnButtons = new Valnelix.UI.Controls.PWPanel();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btOk = new Valnelix.UI.Controls.PWTextButton();
            this.pnList = new Valnelix.UI.Controls.PWPanel();
            this.btTest = new Valnelix.UI.Controls.PWTextButton();
            this.label10 = new System.Windows.Forms.Label();
            this.tbCustomInfo = new Valnelix.UI.Controls.PWTextBox();
            this.ckIgnore = new PWCheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbPassword = new Valnelix.UI.Controls.PWTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbConnection = new Valnelix.UI.Controls.PWTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbStatus = new Valnelix.UI.Controls.PWTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbNcId = new Valnelix.UI.Controls.PWTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbNetwork = new Valnelix.UI.Controls.PWTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbType = new Valnelix.UI.Controls.PWTextBox();
            this.tbMacAddress = new Valnelix.UI.Controls.PWTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbIpAddress = new Valnelix.UI.Controls.PWTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lbImage = new System.Windows.Forms.Label();
            this.pnMain.SuspendLayout();
            this.pnButtons.SuspendLayout();
            this.pnList.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.pnList);
            this.pnMain.Controls.Add(this.pnButtons);
            this.pnMain.Size = new System.Drawing.Size(428, 328);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(158, 19);
            this._lbTitle.Text = "{Stretch settings}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(428, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(417, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 355);
            this.bbBottom.Size = new System.Drawing.Size(428, 10);
            // 
            // pnButtons
            // 
            this.pnButtons.Controls.Add(this.btCancel);
            this.pnButtons.Controls.Add(this.btOk);
            this.pnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnButtons.Location = new System.Drawing.Point(0, 290);
            this.pnButtons.Name = "pnButtons";
            this.pnButtons.Size = new System.Drawing.Size(428, 38);
            this.pnButtons.TabIndex = 0;
            //
            // btCancel
            //
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.ForeColor = System.Drawing.Color.Black;
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btCancel.Location = new System.Drawing.Point(220, 10);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(90, 21);
            this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 4;
            this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.ToolTipText = null;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            //
            // btOk
            //
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.BackColor = System.Drawing.Color.Transparent;
            this.btOk.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btOk.ForeColor = System.Drawing.Color.Black;
            this.btOk.Image = ((System.Drawing.Image)(resources.GetObject("btOk.Image")));
            this.btOk.ImageInflation = 0;
            this.btOk.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btOk.Location = new System.Drawing.Point(329, 10);
            this.btOk.Margin = new System.Windows.Forms.Padding(0);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(90, 21);
            this.btOk.StatusLocation = new System.Drawing.Point(0, 0);
            this.btOk.StatusSize = 0;
            this.btOk.TabIndex = 3;
            this.btOk.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btOk.TextTop = 0;
            this.btOk.Title = "{Ok}";
            this.btOk.ToolTipText = null;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // pnList
            // 
            this.pnList.Controls.Add(this.btTest);
            this.pnList.Controls.Add(this.label10);
            this.pnList.Controls.Add(this.tbCustomInfo);
            this.pnList.Controls.Add(this.ckIgnore);
            this.pnList.Controls.Add(this.label9);
            this.pnList.Controls.Add(this.tbName);
            this.pnList.Controls.Add(this.label8);
            this.pnList.Controls.Add(this.tbPassword);
            this.pnList.Controls.Add(this.label7);
            this.pnList.Controls.Add(this.tbConnection);
            this.pnList.Controls.Add(this.label6);
            this.pnList.Controls.Add(this.tbStatus);
            this.pnList.Controls.Add(this.label5);
            this.pnList.Controls.Add(this.tbNcId);
            this.pnList.Controls.Add(this.label4);
            this.pnList.Controls.Add(this.tbNetwork);
            this.pnList.Controls.Add(this.label1);
            this.pnList.Controls.Add(this.tbType);
            this.pnList.Controls.Add(this.tbMacAddress);
            this.pnList.Controls.Add(this.label2);
            this.pnList.Controls.Add(this.tbIpAddress);
            this.pnList.Controls.Add(this.label3);
            this.pnList.Controls.Add(this.lbImage);
            this.pnList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnList.Location = new System.Drawing.Point(0, 0);
            this.pnList.Name = "pnList";
            this.pnList.Size = new System.Drawing.Size(428, 290);
            this.pnList.TabIndex = 1;
            //
            // btTest
            //
            this.btTest.BackColor = System.Drawing.Color.Transparent;
            this.btTest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btTest.ForeColor = System.Drawing.Color.Black;
            this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
            this.btTest.ImageInflation = 0;
            this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btTest.Location = new System.Drawing.Point(329, 85);
            this.btTest.Margin = new System.Windows.Forms.Padding(0);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(90, 21);
            this.btTest.StatusLocation = new System.Drawing.Point(0, 0);
            this.btTest.StatusSize = 0;
            this.btTest.TabIndex = 93;
            this.btTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btTest.TextTop = 0;
            this.btTest.Title = "{Test}";
            this.btTest.ToolTipText = null;
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(4, 204);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(37, 13);
            this.label10.TabIndex = 92;
            this.label10.Text = "{Info}";
            // 
            // tbCustomInfo
            // 
            this.tbCustomInfo.Location = new System.Drawing.Point(7, 220);
            this.tbCustomInfo.Multiline = true;
            this.tbCustomInfo.Name = "tbCustomInfo";
            this.tbCustomInfo.Size = new System.Drawing.Size(412, 64);
            this.tbCustomInfo.TabIndex = 91;
            //
            // ckIgnore
            //
            this.ckIgnore.AutoSize = true;
            this.ckIgnore.Location = new System.Drawing.Point(316, 38);
            this.ckIgnore.Name = "ckIgnore";
            this.ckIgnore.Size = new System.Drawing.Size(68, 17);
            this.ckIgnore.TabIndex = 90;
            this.ckIgnore.Text = "{Ignore}";
            this.ckIgnore.UseVisualStyleBackColor = true;
            this.ckIgnore.CheckedChanged += new System.EventHandler(this.ckIgnore_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(134, 20);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(44, 13);
            this.label9.TabIndex = 89;
            this.label9.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(137, 36);
            this.tbName.Name = "tbName";
            this.tbName.ReadOnly = true;
            this.tbName.Size = new System.Drawing.Size(173, 21);
            this.tbName.TabIndex = 88;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(223, 69);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(63, 13);
            this.label8.TabIndex = 87;
            this.label8.Text = "{Password}";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(226, 85);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(89, 21);
            this.tbPassword.TabIndex = 86;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 159);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(71, 13);
            this.label7.TabIndex = 85;
            this.label7.Text = "{Connection}";
            // 
            // tbConnection
            // 
            this.tbConnection.Location = new System.Drawing.Point(7, 175);
            this.tbConnection.Name = "tbConnection";
            this.tbConnection.ReadOnly = true;
            this.tbConnection.Size = new System.Drawing.Size(412, 21);
            this.tbConnection.TabIndex = 84;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(204, 113);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 13);
            this.label6.TabIndex = 83;
            this.label6.Text = "{Status}";
            // 
            // tbStatus
            // 
            this.tbStatus.Location = new System.Drawing.Point(207, 129);
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.ReadOnly = true;
            this.tbStatus.Size = new System.Drawing.Size(212, 21);
            this.tbStatus.TabIndex = 82;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(99, 113);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(31, 13);
            this.label5.TabIndex = 81;
            this.label5.Text = "{NC}";
            // 
            // tbNcId
            // 
            this.tbNcId.Location = new System.Drawing.Point(102, 129);
            this.tbNcId.Name = "tbNcId";
            this.tbNcId.ReadOnly = true;
            this.tbNcId.Size = new System.Drawing.Size(99, 21);
            this.tbNcId.TabIndex = 80;
            this.tbNcId.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 113);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 79;
            this.label4.Text = "{MC}";
            // 
            // tbNetwork
            // 
            this.tbNetwork.Location = new System.Drawing.Point(7, 129);
            this.tbNetwork.Name = "tbNetwork";
            this.tbNetwork.ReadOnly = true;
            this.tbNetwork.Size = new System.Drawing.Size(89, 21);
            this.tbNetwork.TabIndex = 78;
            this.tbNetwork.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 75;
            this.label1.Text = "{IP address}";
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(63, 37);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(65, 21);
            this.tbType.TabIndex = 71;
            // 
            // tbMacAddress
            // 
            this.tbMacAddress.Location = new System.Drawing.Point(102, 85);
            this.tbMacAddress.Name = "tbMacAddress";
            this.tbMacAddress.ReadOnly = true;
            this.tbMacAddress.Size = new System.Drawing.Size(118, 21);
            this.tbMacAddress.TabIndex = 73;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(99, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 13);
            this.label2.TabIndex = 77;
            this.label2.Text = "{MAC address}";
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Location = new System.Drawing.Point(7, 85);
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.ReadOnly = true;
            this.tbIpAddress.Size = new System.Drawing.Size(89, 21);
            this.tbIpAddress.TabIndex = 72;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(60, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 76;
            this.label3.Text = "{Type}";
            //
            // lbImage
            //
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.router;
            this.lbImage.Location = new System.Drawing.Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 74;
            // 
            // StretchSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(432, 367);
            this.IsSizable = true;
            this.Name = "StretchSettingsPopup";
            this.Text = "{Stretch settings}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StretchSettingsPopup_FormClosing);
            this.Load += new System.EventHandler(this.StretchSettingsPopup_Load);
            this.VisibleChanged += new System.EventHandler(this.StretchSettingsPopup_VisibleChanged);
            this.pnMain.ResumeLayout(false);
            this.pnButtons.ResumeLayout(false);
            this.pnList.ResumeLayout(false);
            this.pnList.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
