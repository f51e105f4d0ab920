/*
 * A modal dialog that shows and edits the settings of one Stretch Lite gateway and can test its
 * login or add its network. The constructor wraps the given gateway in a StretchLite, and the
 * first fill of the fields happens when the form becomes visible, through ShowInfo and then
 * UpdateInfo. Test copies the form values into a test instance (a "*TMP*" clone for an unsaved
 * gateway, otherwise the gateway itself) and runs the login test on it. OK and Add go through
 * Save, which copies the fields into the edited gateway and flushes it, and Add also scans the
 * port and raises the static AddNetwork event. Load stops the network check thread and subscribes
 * to gateway updates, and FormClosing undoes both, so every way of closing restarts the thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.IO.Remote;
using Valnelix.Core.Threads;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// pnMain, _lbTitle, bbTop, btClose and bbBottom are used in InitializeComponent but not
	/// declared here, so they come from the PWPopupFrm base.
	/// </summary>
	public class StretchLiteSettingsPopup : PWPopupFrm
	{
        /// <summary>
        /// The event is static, so handlers are shared by every instance and stay attached until
        /// they are removed.
        /// </summary>
        public delegate void AddNetworkHandler(PWNetwork netw);
        /// <summary>
        /// Backing delegate for AddNetwork, null while no handler is attached. It is invoked only
        /// in btAdd_Click, with the network that the port scan found.
        /// </summary>
        private static AddNetworkHandler _addNetwork;
        public static event AddNetworkHandler AddNetwork
        {
            add { _addNetwork += value; }
            remove { _addNetwork -= value; }
        }

        private System.ComponentModel.IContainer components;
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
        private Valnelix.UI.Controls.PWCheckBox ckIgnore;
        private System.Windows.Forms.Label label9;
        private Valnelix.UI.Controls.PWTextBox tbName;
        protected System.Windows.Forms.Label label10;
        protected Valnelix.UI.Controls.PWTextBox tbCustomInfo;
        protected Valnelix.UI.Controls.PWTextButton btTest;
        protected Valnelix.UI.Controls.PWTextButton btAdd;
        protected System.Windows.Forms.Label label11;
        protected Valnelix.UI.Controls.PWTextBox tbDevice;
        private Valnelix.UI.Controls.PWImageControl btMCModule;
        private Valnelix.UI.Controls.PWImageControl btNCModule;
        protected System.Windows.Forms.Label label13;
        protected System.Windows.Forms.Label label12;

        /// <summary>
        /// The gateway being edited, set once in the constructor. Save writes the form values into
        /// it, and the Leave handlers of the address and device fields write into it directly.
        /// </summary>
        private StretchLite _stretch;
        /// <summary>
        /// Null until the first test. It then refers either to _stretch itself (stored gateway) or
        /// to a separate "*TMP*" clone (unsaved gateway). OK and Cancel delete only the clone.
        /// </summary>
        private StretchLite _teststretch;
        public bool Manually;

		#region Component Designer generated code

		/// <summary>
		/// Standard dispose pattern: the component container is released only on an explicit
		/// dispose, then the base form cleans up its own parts.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds the controls into pnList (filling the form) and pnButtons (docked at the bottom)
		/// and wires the handlers. Add starts disabled until ShowInfo decides. The address, device
		/// and connection boxes start read-only and get a Click/Leave pair that unlocks and relocks
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StretchLiteSettingsPopup));
            this.pnButtons = new Valnelix.UI.Controls.PWPanel();
            this.btAdd = new Valnelix.UI.Controls.PWTextButton();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btOk = new Valnelix.UI.Controls.PWTextButton();
            this.pnList = new Valnelix.UI.Controls.PWPanel();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.btNCModule = new Valnelix.UI.Controls.PWImageControl();
            this.btMCModule = new Valnelix.UI.Controls.PWImageControl();
            this.label11 = new System.Windows.Forms.Label();
            this.tbDevice = new Valnelix.UI.Controls.PWTextBox();
            this.btTest = new Valnelix.UI.Controls.PWTextButton();
            this.label10 = new System.Windows.Forms.Label();
            this.tbCustomInfo = new Valnelix.UI.Controls.PWTextBox();
            this.ckIgnore = new Valnelix.UI.Controls.PWCheckBox();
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
            this._lbTitle.Size = new System.Drawing.Size(194, 19);
            this._lbTitle.Text = "{Stretch Lite settings}";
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
            this.pnButtons.Controls.Add(this.btAdd);
            this.pnButtons.Controls.Add(this.btCancel);
            this.pnButtons.Controls.Add(this.btOk);
            this.pnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnButtons.Location = new System.Drawing.Point(0, 290);
            this.pnButtons.Name = "pnButtons";
            this.pnButtons.Size = new System.Drawing.Size(428, 38);
            this.pnButtons.TabIndex = 0;
            // 
            // btAdd
            // 
            this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
            this.btAdd.BackColor = System.Drawing.Color.Transparent;
            this.btAdd.Enabled = false;
            this.btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btAdd.ForeColor = System.Drawing.Color.Black;
            this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
            this.btAdd.ImageInflation = 0;
            this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btAdd.Location = new System.Drawing.Point(7, 10);
            this.btAdd.Margin = new System.Windows.Forms.Padding(0);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(90, 21);
            this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
            this.btAdd.StatusSize = 0;
            this.btAdd.TabIndex = 72;
            this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btAdd.TextTop = 0;
            this.btAdd.Title = "{Add}";
            this.btAdd.ToolTipText = null;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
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
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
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
            this.pnList.Controls.Add(this.label13);
            this.pnList.Controls.Add(this.label12);
            this.pnList.Controls.Add(this.btNCModule);
            this.pnList.Controls.Add(this.btMCModule);
            this.pnList.Controls.Add(this.label11);
            this.pnList.Controls.Add(this.tbDevice);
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
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(240, 69);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(11, 13);
            this.label13.TabIndex = 99;
            this.label13.Text = "/";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(249, 69);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(28, 13);
            this.label12.TabIndex = 98;
            this.label12.Text = "{ID}";
            // 
            // btNCModule
            // 
            this.btNCModule.BackColor = System.Drawing.Color.Transparent;
            this.btNCModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btNCModule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btNCModule.ForeColor = System.Drawing.Color.White;
            this.btNCModule.Image = global::Valnelix.UI.Images.module_20;
            this.btNCModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNCModule.Location = new System.Drawing.Point(336, 125);
            this.btNCModule.Name = "btNCModule";
            this.btNCModule.Size = new System.Drawing.Size(22, 22);
            this.btNCModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNCModule.StatusSize = 0;
            this.btNCModule.TabIndex = 97;
            this.btNCModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNCModule.TextTop = 0;
            this.btNCModule.Title = null;
            this.btNCModule.ToolTipText = null;
            this.btNCModule.Click += new System.EventHandler(this.btNCModule_Click);
            // 
            // btMCModule
            // 
            this.btMCModule.BackColor = System.Drawing.Color.Transparent;
            this.btMCModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btMCModule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btMCModule.ForeColor = System.Drawing.Color.White;
            this.btMCModule.Image = global::Valnelix.UI.Images.stick_20;
            this.btMCModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btMCModule.Location = new System.Drawing.Point(220, 125);
            this.btMCModule.Name = "btMCModule";
            this.btMCModule.Size = new System.Drawing.Size(22, 22);
            this.btMCModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btMCModule.StatusSize = 0;
            this.btMCModule.TabIndex = 96;
            this.btMCModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btMCModule.TextTop = 0;
            this.btMCModule.Title = null;
            this.btMCModule.ToolTipText = null;
            this.btMCModule.Click += new System.EventHandler(this.btMCModule_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(188, 69);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(63, 13);
            this.label11.TabIndex = 95;
            this.label11.Text = "{Password}";
            // 
            // tbDevice
            // 
            this.tbDevice.Location = new System.Drawing.Point(108, 85);
            this.tbDevice.Name = "tbDevice";
            this.tbDevice.ReadOnly = true;
            this.tbDevice.Size = new System.Drawing.Size(80, 21);
            this.tbDevice.TabIndex = 94;
            this.tbDevice.Click += new System.EventHandler(this.tbDevice_Click);
            this.tbDevice.Leave += new System.EventHandler(this.tbDevice_Leave);
            // 
            // btTest
            // 
            this.btTest.BackColor = System.Drawing.Color.Transparent;
            this.btTest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btTest.ForeColor = System.Drawing.Color.Black;
            this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
            this.btTest.ImageInflation = 0;
            this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btTest.Location = new System.Drawing.Point(329, 175);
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
            this.tbName.Size = new System.Drawing.Size(173, 21);
            this.tbName.TabIndex = 88;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(105, 69);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 87;
            this.label8.Text = "{TTY port}";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(194, 85);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(70, 21);
            this.tbPassword.TabIndex = 86;
            this.tbPassword.Leave += new System.EventHandler(this.tbPassword_Leave);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(267, 69);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(107, 13);
            this.label7.TabIndex = 85;
            this.label7.Text = "{Connection setting}";
            // 
            // tbConnection
            // 
            this.tbConnection.Location = new System.Drawing.Point(270, 85);
            this.tbConnection.Name = "tbConnection";
            this.tbConnection.ReadOnly = true;
            this.tbConnection.Size = new System.Drawing.Size(149, 21);
            this.tbConnection.TabIndex = 84;
            this.tbConnection.Click += new System.EventHandler(this.tbConnection_Click);
            this.tbConnection.Leave += new System.EventHandler(this.tbConnection_Leave);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 159);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 13);
            this.label6.TabIndex = 83;
            this.label6.Text = "{Status}";
            // 
            // tbStatus
            // 
            this.tbStatus.Location = new System.Drawing.Point(7, 175);
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.ReadOnly = true;
            this.tbStatus.Size = new System.Drawing.Size(310, 21);
            this.tbStatus.TabIndex = 82;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(246, 110);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(31, 13);
            this.label5.TabIndex = 81;
            this.label5.Text = "{NC}";
            // 
            // tbNcId
            // 
            this.tbNcId.Location = new System.Drawing.Point(249, 126);
            this.tbNcId.Name = "tbNcId";
            this.tbNcId.ReadOnly = true;
            this.tbNcId.Size = new System.Drawing.Size(90, 21);
            this.tbNcId.TabIndex = 80;
            this.tbNcId.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(128, 110);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 79;
            this.label4.Text = "{MC}";
            // 
            // tbNetwork
            // 
            this.tbNetwork.Location = new System.Drawing.Point(131, 126);
            this.tbNetwork.Name = "tbNetwork";
            this.tbNetwork.ReadOnly = true;
            this.tbNetwork.Size = new System.Drawing.Size(90, 21);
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
            this.tbMacAddress.Location = new System.Drawing.Point(7, 126);
            this.tbMacAddress.Name = "tbMacAddress";
            this.tbMacAddress.ReadOnly = true;
            this.tbMacAddress.Size = new System.Drawing.Size(118, 21);
            this.tbMacAddress.TabIndex = 73;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 110);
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
            this.tbIpAddress.Size = new System.Drawing.Size(96, 21);
            this.tbIpAddress.TabIndex = 72;
            this.tbIpAddress.Click += new System.EventHandler(this.tbIpAddress_Click);
            this.tbIpAddress.Leave += new System.EventHandler(this.tbIpAddress_Leave);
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
            // StretchLiteSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(432, 367);
            this.IsSizable = true;
            this.Name = "StretchLiteSettingsPopup";
            this.Text = "{Stretch Lite settings}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StretchLiteSettingsPopup_FormClosing);
            this.Load += new System.EventHandler(this.StretchLiteSettingsPopup_Load);
            this.VisibleChanged += new System.EventHandler(this.StretchLiteSettingsPopup_VisibleChanged);
            this.pnMain.ResumeLayout(false);
            this.pnButtons.ResumeLayout(false);
            this.pnList.ResumeLayout(false);
            this.pnList.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		
		#region Initialization

		/// <summary>
		/// ro opens the dialog read-only. Returns true only when the dialog was closed with OK.
		/// </summary>
		public static bool Show(Control parent, PWGateway gway, bool ro)
        {
            // Each call builds a new dialog, so every showing loads the gateway again through
            // StretchLite.Get.
            StretchLiteSettingsPopup form = new StretchLiteSettingsPopup(gway);
            // Read-only mode is set before ShowDialog, so it is already in place when
            // VisibleChanged runs the first ShowInfo.
            if (ro)
                form.SetToReadOnly();
            // ShowDialog blocks until the form closes. Only btOk_Click sets DialogResult.OK, and
            // btAdd_Click reaches it for a new gateway.
            return form.ShowDialog(parent) == DialogResult.OK;
        }

        /// <summary>
        /// Refreshes the form from _stretch. Called when the form becomes visible, on gateway
        /// updates while no test instance exists, and after a network has been added.
        /// </summary>
        public void ShowInfo()
        {
            // The password box shows the stored password in clear; only the connection string
            // shown by UpdateInfo is masked.
            tbPassword.Text = _stretch.UserPassword;
            // A new gateway is never shown as ignored.
            ckIgnore.Checked = ( !_stretch.IsNew && _stretch.Ignore );
            // Every refresh locks the connection field again, even if the user had unlocked it by
            // clicking.
            tbConnection.ReadOnly = true;
            tbCustomInfo.Text = _stretch.CustomInfo;
            PWNetwork.GetByAddress(_stretch.MCMac);
            // Adding is offered only when the gateway has no network and is not ignored.
            btAdd.Enabled = (_stretch.Network == null && !ckIgnore.Checked);
            // The address is editable only for a new gateway or when it is empty. Clicking the
            // field unlocks it and leaving it locks it again.
            tbIpAddress.ReadOnly = !_stretch.IsNew && tbIpAddress.Text != "";
            tbDevice.ReadOnly = !_stretch.IsNew && tbDevice.Text != "";
            // Fills the remaining fields from _stretch; the same method shows the test instance
            // during a test.
            UpdateInfo( _stretch );
        }

        /// <summary>
        /// Fills the display fields from the given instance and reads only from it, so it can show
        /// either _stretch or the test clone without changing saved values.
        /// </summary>
        private void UpdateInfo(StretchLite stretch)
        {
            // When there is no status message, an online MC shows as connected.
            tbStatus.Text = string.IsNullOrEmpty(stretch.StatusMessage) ?
                (stretch.Network != null && stretch.Network.MC.Online ? _T("{Connected}") : "") : _T(stretch.StatusMessage) ;
            // Once the MC is online the Test button is disabled; this class has no code that
            // enables it again.
            if (stretch.Network != null && stretch.Network.MC.Online) {
                btTest.Enabled = false;
            }
            tbName.Text = stretch.Name;
            // The type goes through the translation lookup as a braced key built from its value.
            tbType.Text = _T("{"+stretch.Type+"}");
            tbIpAddress.Text = stretch.Host;
            tbDevice.Text = stretch.Device;
            // The MC and NC boxes show the short forms of the two MAC addresses.
            tbNetwork.Text = stretch.ShortMCMac;
            tbNcId.Text = stretch.ShortNCMac;

            // The module buttons are enabled only when the matching coordinator exists.
            btMCModule.Enabled = ( stretch.Network != null && stretch.Network.MC != null );
            btNCModule.Enabled = ( stretch.Network != null && stretch.Network.NC != null );
            tbMacAddress.Text = stretch.MacAddress;
            // The password is masked in the displayed connection string, for example
            // "user:secret@host" is shown as "user:*****@host".
            tbConnection.Text = stretch.ConnectionString.Replace(":" + stretch.UserPassword + "@", ":*****@");
        }

        private void Util_onStretchInfoUpdate(StretchLite stretch)
        {
        }

		public StretchLiteSettingsPopup(PWGateway gway)
		{
			InitializeComponent();

            // The listed order becomes the keyboard tab order, from the type box down to OK and
            // Cancel.
            TabOrder tabs = GetTabOrder();
            tabs.AddToTabOrder(tbType, tbName, ckIgnore, tbIpAddress, tbDevice, tbPassword, tbConnection,
                tbMacAddress, tbNetwork, tbNcId, tbStatus, 
                btTest, tbCustomInfo, btOk, btCancel);

            // Only the gateway is loaded here; the fields are filled later, when VisibleChanged
            // fires.
            _stretch = StretchLite.Get(gway);
        }

        private void StretchLiteSettingsPopup_Load(object sender, EventArgs e)
        {
            // The network check thread stays stopped while this dialog is open. FormClosing starts
            // it again and removes the update handler.
            CheckNetworkThread.StopThread();
            Util.onGatewayInfoUpdate += new Util.GatewayInfoUpdateHandler(Util_onGatewayInfoUpdate);
        }

        private void Util_onGatewayInfoUpdate(PWGateway gway)
        {
            // Updates that arrive while the dialog is hidden are ignored. VisibleChanged refreshes
            // the fields when it is shown again.
            if ( ! Visible )
                return;
            // While a test instance exists, updates for it refresh only the displayed fields.
            // ShowInfo is not used, because it would reload the password and other fields from
            // _stretch.
            if (_teststretch != null) {
                // Updates for any other gateway, including the edited one, are skipped while a
                // test instance exists.
                if (_teststretch.Gateway == gway)
                    UpdateInfo(_teststretch);
            }
            else if (gway == _stretch.Gateway)
                ShowInfo();
        }

        /// <summary>
        /// This is where the fields are first filled after ShowDialog, and again whenever the form
        /// is shown.
        /// </summary>
        private void StretchLiteSettingsPopup_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
                ShowInfo();
        }

        /// <summary>
        /// Returns false when the name check fails. Nothing has been changed at that point, and
        /// both callers then stop.
        /// </summary>
        private bool Save()
        {
            // Gateways named with a "*TMP" prefix are the temporary clones that btTest_Click
            // creates, so they skip the name uniqueness check.
            if (!_stretch.Name.StartsWith("*TMP")) {
                string name = tbName.Text.Trim();
                // Util.CheckGatewayName gets the gateway Id together with the trimmed name and
                // decides whether the name may be used.
                if ( ! Util.CheckGatewayName(_stretch.Gateway.Id, name) )
                    return false;
                _stretch.Name = name;
            }
            // The network is closed before the new values are written, so nothing keeps running on
            // the old host, device or password.
            PWCore.CloseNetwork(_stretch.Network);
            // GetInfo copies the password, name, ignore flag, host, device and custom info from
            // the form.
            GetInfo(_stretch);
            // After a test on a separate clone, the MAC values it found are carried over to the
            // real gateway before flushing.
            if (_teststretch != null) {
                _stretch.MCMac = _teststretch.MCMac;
                _stretch.NCMac = _teststretch.NCMac;
                _stretch.MacAddress = _teststretch.MacAddress;
            }
            // Called last, after the MAC values from a test have been copied in.
            _stretch.Flush();
            return true;
        }

        /// <summary>
        /// Copies the editable form fields into the given instance. Save uses it on _stretch and
        /// btTest_Click on the test instance. Only the password is trimmed. Example: with "******"
        /// in the box, UserPassword and LastConnectionAttempt stay as they were.
        /// </summary>
        private void GetInfo(StretchLite stretch)
        {
            string pw = tbPassword.Text.Trim();
            // "******" is the placeholder that the address and device Leave handlers put into the
            // connection string. If the field still holds it, the stored password is kept, so a
            // literal six-asterisk password can never be set here.
            if (pw != "******") {
                stretch.UserPassword  = pw;
                // The last attempt time is moved back one hour whenever the password changes.
                stretch.LastConnectionAttempt = DateTime.Now.AddHours(-1);
            }
            stretch.Name = tbName.Text;
            stretch.Ignore = ckIgnore.Checked;
            stretch.Host = tbIpAddress.Text;
            stretch.Device = tbDevice.Text;
            stretch.CustomInfo = tbCustomInfo.Text;
        }

        /// <summary>
        /// Save runs first; if it fails the dialog stays open and no test clone is deleted.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            if (!Save())
                return;
            // Set before Close so that Show returns true.
            DialogResult = DialogResult.OK;
            // For a saved gateway the test instance is _stretch itself, so only a separate
            // temporary clone is deleted.
            if (_teststretch != null && _teststretch != _stretch )
                _teststretch.Delete();
            // The ZigBee threads are restarted with a 2 second gap so they pick up the saved
            // settings. This is skipped while the gateway is in use.
            if (_stretch.Network != null && ! _stretch.InUse) {
                PWCore.StopZigBeeThreads();
                System.Threading.Thread.Sleep(2000);
                PWCore.StartZigBeeThreads();
            }
            Close();
        }

        /// <summary>
        /// Runs for OK, Cancel and the title bar close button alike, so every close undoes what
        /// Load did.
        /// </summary>
        private void StretchLiteSettingsPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removing the handler with a new delegate works because delegates compare equal by
            // target and method.
            Util.onGatewayInfoUpdate -= new Util.GatewayInfoUpdateHandler(Util_onGatewayInfoUpdate);
            CheckNetworkThread.StartThread(true);
        }

        /// <summary>
        /// Cancel does not flush. Values already copied into _stretch by the Leave handlers, or by
        /// a test on a stored gateway, stay in that object.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            if (_teststretch != null && _teststretch != _stretch )
                _teststretch.Delete();
            Close();
        }

        /// <summary>
        /// Also fires when ShowInfo changes Checked. The network is looked up by the MC MAC here,
        /// while ShowInfo checks _stretch.Network.
        /// </summary>
        private void ckIgnore_CheckedChanged(object sender, EventArgs e)
        {
            PWNetwork netw = PWNetwork.GetByAddress(_stretch.MCMac);
            // A network Id of 0 is treated as not yet known, so Add stays available unless Ignore
            // is checked.
            btAdd.Enabled = ( netw.Id == 0 && ! ckIgnore.Checked );
        }

        private void btTest_Click(object sender, EventArgs e)
        {
            // Reset in the finally block, so the cursor returns to normal even if the test throws.
            UseWaitCursor = true;
            try {
                // An Id of 0 means the gateway is not stored yet. Tests then run on a "*TMP*"
                // clone, which is reused by later tests until OK or Cancel deletes it.
                if (_stretch.Gateway.Id == 0) {
                    // Create a tmp gateway
                    if (_teststretch == null) {
                        _stretch.StatusMessage = "";
                        // The clone gives the test its own gateway object, so an unsaved gateway
                        // is not changed by testing.
                        PWGateway tmpgway = _stretch.Gateway.Clone() as PWGateway;
                        tmpgway.Name = "*TMP*";
                        _teststretch = StretchLite.Get(tmpgway);
                    }
                }
                else 
                    _teststretch = _stretch;
                // StatusMessage is reset before the login test sets it. UpdateInfo shows it right
                // away, before TestStretchLiteLogin runs.
                _teststretch.StatusMessage = "";
                // The test runs with the values currently in the form, not the saved ones.
                GetInfo(_teststretch);
                // The last attempt time is moved back one hour before each test, as in GetInfo.
                _teststretch.LastConnectionAttempt = DateTime.Now.AddHours(-1);
                _teststretch.StatusMessage = "Ok";
                PWCore.RequestSlpInfo(_teststretch);
                // Runs after the form values and the info request, so UpdateInfo shows the rebuilt
                // string.
                _teststretch.ResetConnectionString();
                UpdateInfo(_teststretch);
                PWCore.TestStretchLiteLogin(_teststretch);
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Steps: confirm, save, test the login, scan the port, raise AddNetwork, and for a new
        /// gateway finish through OK. Any failure returns with the dialog still open.
        /// </summary>
        private void btAdd_Click(object sender, EventArgs e)
        {
            // tbNetwork holds the short MC MAC, which names the network in the question.
            if ( PWMessageBox.Show(this, _F("{Connect to and add network '{0}'?}", tbNetwork.Text), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            if (!Save())
                return;
            // As in GetInfo, the last attempt time is moved back one hour before the login test.
            _stretch.LastConnectionAttempt = DateTime.Now.AddHours(-1);

            // Connect and check settings
            UseWaitCursor = true;
            try {
                PWCore.TestStretchLiteLogin(_stretch);
                // The wait cursor is cleared before any message box and set again for the scan.
                UseWaitCursor = false;
                // Only the exact status "Success" counts as a good login. Any other text is
                // translated and shown to the user.
                if (_stretch.StatusMessage != "Success") {
                    PWMessageBox.Show( this, _T(_stretch.StatusMessage), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                UseWaitCursor = true;
                PWCore.StopZigBeeThreads();
                // The ZigBee threads are stopped while the port is scanned. A failed scan is
                // retried once after 5 seconds, and the threads are started again before any
                // failure is reported.
                PWNetwork netw = ScanPortsThread.ScanPort(_stretch.ConnectionString, true);
                if (netw == null) {
                    System.Threading.Thread.Sleep(5000);
                    netw = ScanPortsThread.ScanPort(_stretch.ConnectionString, true);
                }
                PWCore.StartZigBeeThreads();
                if (netw == null) {
                    PWMessageBox.Show( this, _T("{Failed adding network.}"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                ShowInfo();

                // The event is static, so every attached handler receives the network, whatever
                // instance attached it.
                if ( _addNetwork != null )
                    _addNetwork(netw);

                // A new gateway is saved and the dialog closed through the OK path once its
                // network has been added.
                if (_stretch.IsNew) {
                    // btOk_Click ignores its arguments, so nulls are enough. It saves again and
                    // closes the dialog.
                    btOk_Click(null, null);
                }
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Acts only after a click has unlocked the field; a read-only field means nothing was
        /// edited.
        /// </summary>
        private void tbConnection_Leave(object sender, EventArgs e)
        {
            if ( tbConnection.ReadOnly )
                return;
            // SSHAddress parses the typed connection string into host, device and password.
            SSHAddress address = new SSHAddress(tbConnection.Text);
            // A null device means the text could not be parsed. The field then stays editable so
            // the user can correct it.
            if (address.device == null) {
                PWMessageBox.Show( this, _F("{'{0}' is invalid or empty.}", _T("{Connection setting}")), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // A valid connection string fills the address, device and password fields, then the
            // field is locked again.
            _stretch.Host = tbIpAddress.Text = address.hostname;
            _stretch.Device = tbDevice.Text = address.device;
            // The parsed password replaces the password box, and GetInfo stores it on the next
            // save or test.
            tbPassword.Text = address.password;
            tbConnection.ReadOnly = true;
        }

        /// <summary>
        /// Acts only after tbIpAddress_Click unlocked the field. It relocks the field and writes
        /// the host into _stretch at once, before any Save.
        /// </summary>
        private void tbIpAddress_Leave(object sender, EventArgs e)
        {
            if ( tbIpAddress.ReadOnly )
                return;
            tbIpAddress.ReadOnly = true;
            _stretch.Host = tbIpAddress.Text;
            // The connection string is rebuilt with the placeholder password, which GetInfo
            // recognises and does not store.
            tbConnection.Text = StretchLite.MakeConnectionString(tbIpAddress.Text, Valnelix.Settings.Constants.SLPUSERNAME, "******", tbDevice.Text);
        }

        private void tbDevice_Leave(object sender, EventArgs e)
        {
            if (tbDevice.ReadOnly)
                return;
            tbDevice.ReadOnly = true;
            _stretch.Device = tbDevice.Text;
            // Same as the address field: the device goes straight into _stretch and the connection
            // string is rebuilt with the placeholder password.
            tbConnection.Text = StretchLite.MakeConnectionString(tbIpAddress.Text, Valnelix.Settings.Constants.SLPUSERNAME, "******", tbDevice.Text);
        }

        private void tbPassword_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unlocks the connection field for editing; Refresh repaints it at once in its editable
        /// state.
        /// </summary>
        private void tbConnection_Click(object sender, EventArgs e)
        {
            tbConnection.ReadOnly = false;
            tbConnection.Refresh();
        }

        /// <summary>
        /// Unlocks the address field; tbIpAddress_Leave locks it again and applies the value.
        /// </summary>
        private void tbIpAddress_Click(object sender, EventArgs e)
        {
            tbIpAddress.ReadOnly = false;
        }

        /// <summary>
        /// Unlocks the device field; tbDevice_Leave locks it again and applies the value.
        /// </summary>
        private void tbDevice_Click(object sender, EventArgs e)
        {
            tbDevice.ReadOnly = false;
        }

        /// <summary>
        /// Opens the settings of the network's MC module. The null checks match the rule that
        /// enables the button in UpdateInfo.
        /// </summary>
        private void btMCModule_Click(object sender, EventArgs e)
        {
            if (_stretch.Network != null && _stretch.Network.MC != null) {
                // The dialog's read-only state is passed on to the module settings.
                SettingsPopup.ShowSettings(this, _stretch.Network.MC, ReadOnly);
            }
        }

        /// <summary>
        /// Same as btMCModule_Click, for the NC module.
        /// </summary>
        private void btNCModule_Click(object sender, EventArgs e)
        {
            if (_stretch.Network != null && _stretch.Network.NC != null) {
                SettingsPopup.ShowSettings(this, _stretch.Network.NC, ReadOnly);
            }
        }
        #endregion
	}
	
}
