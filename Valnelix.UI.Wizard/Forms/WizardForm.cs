/*
 * Builds a borderless multi-step wizard window and moves the user through wizard page controls.
 * Init collects the page controls, sorts and renumbers them, and labels the step indicators in
 * pnWizard. ShowPage is the single place that swaps pages and decides between Next and Finish. The
 * button handlers, the GotoPage overloads, GoBack and the To...Page helpers all end up there.
 * Subscribed events can cancel a step or replace the default close. A 50 ms timer drives an
 * activity icon that is switched on by calls to ShowActivity.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Settings;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Controls;
using System.Collections.Generic;

namespace Valnelix.UI.Wizard.Forms {
	/// <summary>
	/// Base class for a PWWizard. Makes it easy to do multiple steps in a configurable form.
	/// </summary>
	public class WizardForm : PWForm {

		/// <summary>Determines which buttons are to be enabled in the user interface and their functionality</summary>
		public enum NavigationButtons {
			/// <summary>No buttons available except for the wait symbol</summary>
			None = 0x0000,
			/// <summary>'Finish' button clicked to do the final step in the wizard</summary>
			Finish = 0x0001,
			/// <summary>'Cancel' button available to cancel the take a step back</summary>
			Cancel = 0x0002,
			/// <summary>'Next' button available to do the next step</summary>
			Next = 0x0004,
			/// <summary>'Previous' button available to return to a previous page</summary>
			Previous = 0x0008,
			/// <summary>Standard buttons layout: wait symbol, 'Previous', 'Next', Cancel</summary>
			Default = Previous | Next | Cancel,
			/// <summary>All buttons layout: wait symbol, 'Previous', 'Finish', 'Cancel'</summary>
			All = Previous | Next | Cancel | Finish,
			/// <summary>'Previous' under its other name</summary>
			Back = Previous,
			/// <summary>'Next' under its other name</summary>
			Forward = Next,
			/// <summary>'Next' that leads on to the end of the wizard</summary>
			MoveToEndPage = Next,
			/// <summary>'Next' that leads on to the activation</summary>
			Activate = Next,
			/// <summary>'Cancel' offered once it is certain to be safe</summary>
			CancelCertain = Cancel,
			/// <summary>The 'Help' button, which is always available</summary>
			Help = 0x0010
		}

		private System.ComponentModel.IContainer components;
		private PWButtonBar bbTop;
		private PWPanel pnBottom;
		private PWPanel pnLogo;
		private PWWizardPanel pnWizard;
		private PWImageControl btPrevious;
		private PWImageControl btNext;
		private PWImageControl btCancel;
		/// <summary>
		/// btFinish sits at the same location as btNext, so the code keeps only one of the two
		/// visible at a time.
		/// </summary>
		private PWImageControl btFinish;
		private System.Windows.Forms.Label lbTitle;
		protected System.Windows.Forms.Label lbStatus;
		private PWPanel pwPanel1;
		private System.Windows.Forms.LinkLabel llLicense;
		private System.Windows.Forms.LinkLabel llValnelix;
		private System.Windows.Forms.Label llCopyrightSpacer;
		private PWImageControl btHelp;
		private PWImageControl imStatus;
		private System.Windows.Forms.Timer tmActivity;
		protected System.Windows.Forms.Label lbVersion;

		/// <summary>Raised when the close button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the close button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event EventHandler CloseForm;

		/// <summary>Raised when the 'Previous' button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the 'Previous' button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event System.ComponentModel.CancelEventHandler PreviousPressed;

		/// <summary>Raised when the 'Next' button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the 'Next' button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event System.ComponentModel.CancelEventHandler NextPressed;

		/// <summary>Raised when the 'Cancel' button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the 'Cancel' button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event EventHandler CancelPressed;

		/// <summary>Raised when the 'Finish' button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the 'Finish' button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event EventHandler FinishPressed;

		/// <summary>Raised when the 'Help' button is pressed.</summary>
		[System.ComponentModel.Description("Raised when the 'Help' button is pressed.")]
		[System.ComponentModel.Category("Action")]
		public event EventHandler HelpPressed;

		/// <summary>Raised when the 'License Agreement' link is clicked.</summary>
		[System.ComponentModel.Description("Raised when the 'License Agreement' link is clicked.")]
		[System.ComponentModel.Category("Action")]
		public event LinkLabelLinkClickedEventHandler LicenseClicked;

		public bool Finished { get; set; }

		#region Designer aanpassingen
		/// <summary>
		/// This property is write-only. The value goes through _T before it is shown in the bottom
		/// status label.
		/// </summary>
		public string Status {
			set { lbStatus.Text = _T(value); }
		}

		/// <summary>
		/// The indicator is found by using the current page's PageIndex as a position in
		/// pnWizard._buttonList. With no current page, get returns an empty string and set does
		/// nothing.
		/// </summary>
		public string CurrentIndicatorTitle {
			get {
				if (currentPage == null) return "";
				return pnWizard._buttonList[currentPage.PageIndex].Title;
			}
			set {
				if (currentPage != null) {
					pnWizard._buttonList[currentPage.PageIndex].Title =_T(value);
				}
			}
		}

		/// <summary>
		/// Opaque black pen for the one-pixel border drawn in WizardForm_Paint.
		/// </summary>
		private Pen borderPen = new Pen(Color.FromArgb(255, 0, 0, 0));

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The activity timer starts enabled here, so ticks begin as soon as the form exists.
		/// pnWizard is added before pnBottom and bbTop, so it is docked last and fills the space
		/// the top bar and bottom panel leave free.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardForm));
			tmActivity = new System.Windows.Forms.Timer(components);
			this.pnBottom = new Valnelix.UI.Controls.PWPanel();
			this.imStatus = new Valnelix.UI.Controls.PWImageControl();
			this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
			this.llLicense = new System.Windows.Forms.LinkLabel();
			this.llCopyrightSpacer = new System.Windows.Forms.Label();
			this.llValnelix = new System.Windows.Forms.LinkLabel();
			this.lbTitle = new System.Windows.Forms.Label();
			this.lbStatus = new System.Windows.Forms.Label();
			this.btHelp = new Valnelix.UI.Controls.PWImageControl();
			this.pnLogo = new Valnelix.UI.Controls.PWPanel();
			this.lbVersion = new System.Windows.Forms.Label();
			this.btNext = new Valnelix.UI.Controls.PWImageControl();
			this.btFinish = new Valnelix.UI.Controls.PWImageControl();
			this.btPrevious = new Valnelix.UI.Controls.PWImageControl();
			this.btCancel = new Valnelix.UI.Controls.PWImageControl();
			this.bbTop = new Valnelix.UI.Controls.PWButtonBar();
			this.pnWizard = new Valnelix.UI.Wizard.Controls.PWWizardPanel();
			this.pnBottom.SuspendLayout();
			this.pwPanel1.SuspendLayout();
			this.pnLogo.SuspendLayout();
			this.SuspendLayout();
			// 
			// tmActivity
			// 
			this.tmActivity.Enabled = true;
			this.tmActivity.Interval = 50;
			this.tmActivity.Tick += new System.EventHandler(this.tmActivity_Tick);
			// 
			// llLicense
			// 
			this.llLicense.AutoSize = true;
			this.llLicense.Dock = System.Windows.Forms.DockStyle.Right;
			this.llLicense.LinkColor = System.Drawing.Color.Black;
			this.llLicense.Location = new System.Drawing.Point(35, 0);
			this.llLicense.Name = "llLicense";
			this.llLicense.Size = new System.Drawing.Size(107, 13);
			this.llLicense.TabIndex = 12;
			this.llLicense.TabStop = true;
			this.llLicense.Text = "{License agreement}";
			this.llLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llLicense_LinkClicked);
			// 
			// llValnelix
			// 
			this.llValnelix.ActiveLinkColor = System.Drawing.Color.Black;
			this.llValnelix.AutoSize = true;
			this.llValnelix.BackColor = System.Drawing.Color.Transparent;
			this.llValnelix.Dock = System.Windows.Forms.DockStyle.Right;
			this.llValnelix.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.llValnelix.LinkColor = System.Drawing.Color.Black;
			this.llValnelix.Location = new System.Drawing.Point(153, 0);
			this.llValnelix.Name = "llValnelix";
			this.llValnelix.Size = new System.Drawing.Size(171, 13);
			this.llValnelix.TabIndex = 11;
			this.llValnelix.TabStop = true;
			this.llValnelix.Text = "{© Copyright 2009 Valnelix B.V.}";
			this.llValnelix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llValnelix.VisitedLinkColor = System.Drawing.Color.Black;
			this.llValnelix.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llValnelix_LinkClicked);
			// 
			// llCopyrightSpacer
			// 
			this.llCopyrightSpacer.AutoSize = true;
			this.llCopyrightSpacer.Dock = System.Windows.Forms.DockStyle.Right;
			this.llCopyrightSpacer.Location = new System.Drawing.Point(142, 0);
			this.llCopyrightSpacer.Name = "llCopyrightSpacer";
			this.llCopyrightSpacer.Size = new System.Drawing.Size(11, 13);
			this.llCopyrightSpacer.TabIndex = 13;
			this.llCopyrightSpacer.Text = "|";
			// 
			// pnBottom
			// 
			this.pnBottom.BackgroundImage = Valnelix.UI.Images.config_bottom_bar;
			this.pnBottom.Controls.Add(this.imStatus);
			this.pnBottom.Controls.Add(this.pwPanel1);
			this.pnBottom.Controls.Add(this.lbTitle);
			this.pnBottom.Controls.Add(this.lbStatus);
			this.pnBottom.Controls.Add(this.btHelp);
			this.pnBottom.Controls.Add(this.pnLogo);
			this.pnBottom.Controls.Add(this.btNext);
			this.pnBottom.Controls.Add(this.btFinish);
			this.pnBottom.Controls.Add(this.btPrevious);
			this.pnBottom.Controls.Add(this.btCancel);
			this.pnBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnBottom.Location = new System.Drawing.Point(1, 414);
			this.pnBottom.Name = "pnBottom";
			this.pnBottom.Size = new System.Drawing.Size(740, 133);
			this.pnBottom.TabIndex = 8;
			// 
			// imStatus
			// 
			this.imStatus.BackColor = System.Drawing.Color.Transparent;
			this.imStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.imStatus.ForeColor = System.Drawing.Color.White;
			this.imStatus.Image = ((System.Drawing.Image)(resources.GetObject("imStatus.Image")));
			this.imStatus.ImageInflation = 0;
			this.imStatus.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.imStatus.Location = new System.Drawing.Point(3, 114);
			this.imStatus.Name = "imStatus";
			this.imStatus.Size = new System.Drawing.Size(15, 15);
			this.imStatus.StatusLocation = new System.Drawing.Point(0, 0);
			this.imStatus.StatusSize = 0;
			this.imStatus.TabIndex = 23;
			this.imStatus.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.imStatus.TextTop = 0;
			this.imStatus.Title = null;
			this.imStatus.ToolTipText = null;
			// 
			// pwPanel1
			// 
			this.pwPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pwPanel1.BackColor = System.Drawing.Color.Transparent;
			this.pwPanel1.Controls.Add(this.llLicense);
			this.pwPanel1.Controls.Add(this.llCopyrightSpacer);
			this.pwPanel1.Controls.Add(this.llValnelix);
			this.pwPanel1.Location = new System.Drawing.Point(414, 115);
			this.pwPanel1.Name = "pwPanel1";
			this.pwPanel1.Size = new System.Drawing.Size(324, 16);
			this.pwPanel1.TabIndex = 22;
			// 
			// lbTitle
			// 
			this.lbTitle.BackColor = System.Drawing.Color.Transparent;
			this.lbTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lbTitle.Location = new System.Drawing.Point(198, 77);
			this.lbTitle.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(129, 15);
			this.lbTitle.TabIndex = 0;
			this.lbTitle.Text = "{Wizard}";
			// 
			// lbStatus
			// 
			this.lbStatus.AutoSize = true;
			this.lbStatus.BackColor = System.Drawing.Color.Transparent;
			this.lbStatus.Location = new System.Drawing.Point(21, 114);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(20, 13);
			this.lbStatus.TabIndex = 21;
			this.lbStatus.Text = "{ }";
			// 
			// btHelp
			// 
			this.btHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btHelp.BackColor = System.Drawing.Color.Transparent;
			this.btHelp.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btHelp.ForeColor = System.Drawing.Color.White;
			this.btHelp.Image = ((System.Drawing.Image)(resources.GetObject("btHelp.Image")));
			this.btHelp.ImageInflation = -1;
			this.btHelp.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btHelp.Location = new System.Drawing.Point(706, 78);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(24, 26);
			this.btHelp.StatusLocation = new System.Drawing.Point(0, 0);
			this.btHelp.StatusSize = 0;
			this.btHelp.TabIndex = 20;
			this.btHelp.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btHelp.TextTop = 0;
			this.btHelp.Title = null;
			this.btHelp.ToolTipText = null;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// pnLogo
			// 
			this.pnLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pnLogo.BackColor = System.Drawing.Color.White;
			this.pnLogo.BackgroundImage = Valnelix.UI.Images.valnelix_LG_RGB_whitebg_h80;
			this.pnLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pnLogo.Controls.Add(this.lbVersion);
			this.pnLogo.Location = new System.Drawing.Point(-1, 2);
			this.pnLogo.Name = "pnLogo";
			this.pnLogo.Size = new System.Drawing.Size(335, 107);
			this.pnLogo.TabIndex = 3;
			// 
			// lbVersion
			// 
			this.lbVersion.AutoSize = true;
			this.lbVersion.BackColor = System.Drawing.Color.Transparent;
			this.lbVersion.ForeColor = System.Drawing.Color.DimGray;
			this.lbVersion.Location = new System.Drawing.Point(46, 89);
			this.lbVersion.Name = "lbVersion";
			this.lbVersion.Size = new System.Drawing.Size(20, 13);
			this.lbVersion.TabIndex = 10;
			this.lbVersion.Text = "{ }";
			// 
			// btNext
			// 
			this.btNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btNext.BackColor = System.Drawing.Color.Transparent;
			this.btNext.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btNext.ForeColor = System.Drawing.Color.Black;
			this.btNext.Image = Valnelix.UI.Images.wizard_button_blue;
			this.btNext.ImageInflation = 0;
			this.btNext.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btNext.Location = new System.Drawing.Point(525, 51);
			this.btNext.Name = "btNext";
			this.btNext.Size = new System.Drawing.Size(90, 21);
			this.btNext.StatusLocation = new System.Drawing.Point(0, 0);
			this.btNext.StatusSize = 0;
			this.btNext.TabIndex = 17;
			this.btNext.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btNext.TextTop = 0;
			this.btNext.Title = "{Next >}";
			this.btNext.ToolTipText = null;
			this.btNext.Click += new System.EventHandler(this.btNext_Click);
			// 
			// btFinish
			// 
			this.btFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btFinish.BackColor = System.Drawing.Color.Transparent;
			this.btFinish.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btFinish.ForeColor = System.Drawing.Color.Black;
			this.btFinish.Image = Valnelix.UI.Images.wizard_button_blue;
			this.btFinish.ImageInflation = 0;
			this.btFinish.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btFinish.Location = new System.Drawing.Point(525, 51);
			this.btFinish.Name = "btFinish";
			this.btFinish.Size = new System.Drawing.Size(90, 21);
			this.btFinish.StatusLocation = new System.Drawing.Point(0, 0);
			this.btFinish.StatusSize = 0;
			this.btFinish.TabIndex = 19;
			this.btFinish.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btFinish.TextTop = 0;
			this.btFinish.Title = "{Finish}";
			this.btFinish.ToolTipText = null;
			this.btFinish.Click += new System.EventHandler(this.btFinish_Click);
			// 
			// btPrevious
			// 
			this.btPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btPrevious.BackColor = System.Drawing.Color.Transparent;
			this.btPrevious.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btPrevious.ForeColor = System.Drawing.Color.Black;
			this.btPrevious.Image = Valnelix.UI.Images.wizard_button_blue;
			this.btPrevious.ImageInflation = 0;
			this.btPrevious.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btPrevious.Location = new System.Drawing.Point(432, 51);
			this.btPrevious.Name = "btPrevious";
			this.btPrevious.Size = new System.Drawing.Size(90, 21);
			this.btPrevious.StatusLocation = new System.Drawing.Point(0, 0);
			this.btPrevious.StatusSize = 0;
			this.btPrevious.TabIndex = 16;
			this.btPrevious.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btPrevious.TextTop = 0;
			this.btPrevious.Title = "{< Previous}";
			this.btPrevious.ToolTipText = null;
			this.btPrevious.Click += new System.EventHandler(this.btPrevious_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.BackColor = System.Drawing.Color.Transparent;
			this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btCancel.ForeColor = System.Drawing.Color.Black;
			this.btCancel.Image = Valnelix.UI.Images.wizard_button_blue;
			this.btCancel.ImageInflation = 0;
			this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btCancel.Location = new System.Drawing.Point(640, 51);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(90, 21);
			this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
			this.btCancel.StatusSize = 0;
			this.btCancel.TabIndex = 18;
			this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btCancel.TextTop = 0;
			this.btCancel.Title = "{Cancel}";
			this.btCancel.ToolTipText = null;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// bbTop
			// 
			this.bbTop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bbTop.BackgroundImage")));
			this.bbTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.bbTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.bbTop.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.bbTop.Location = new System.Drawing.Point(1, 1);
			this.bbTop.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.bbTop.Name = "bbTop";
			this.bbTop.Size = new System.Drawing.Size(740, 100);
			this.bbTop.TabIndex = 1;
			this.bbTop.ToolTipText = null;
			// 
			// pnWizard
			// 
			this.pnWizard.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnWizard.BackgroundImage")));
			this.pnWizard.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pnWizard.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnWizard.Location = new System.Drawing.Point(1, 101);
			this.pnWizard.Name = "pnWizard";
			this.pnWizard.Size = new System.Drawing.Size(740, 313);
			this.pnWizard.TabIndex = 9;
			this.pnWizard.ToolTipText = null;
			this.pnWizard.IndicatorPressed += new System.EventHandler(this.pnWizard_IndicatorPressed);
			// 
			// WizardForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(742, 548);
			this.Controls.Add(this.pnWizard);
			this.Controls.Add(this.pnBottom);
			this.Controls.Add(this.bbTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "WizardForm";
			this.Padding = new System.Windows.Forms.Padding(1);
			this.Text = "Valnelix Wizard Form";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.WizardForm_Paint);
			this.pnBottom.ResumeLayout(false);
			this.pnBottom.PerformLayout();
			this.pwPanel1.ResumeLayout(false);
			this.pwPanel1.PerformLayout();
			this.pnLogo.ResumeLayout(false);
			this.pnLogo.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion Designer aanpassingen

		/// <summary>
		/// A queue of pages. None of the navigation methods here reads or writes it.
		/// </summary>
		protected Queue<PWWizardPage> _History = new Queue<PWWizardPage>();
		/// <summary>
		/// This list stays null until Init(true) runs. GetPage and ShowPage read it, so they need
		/// Init to have run first.
		/// </summary>
		protected List<PWWizardPage> _pageList;
		public WizardData WizardData;

		public WizardForm() {
			InitializeComponent();

			_actImgBlue = Images.Beeldmerk_RGB_15;
			_actImgOn = Images.Beeldmerk_RGB_15_inverted;
		}

		/// <summary>Adds a wizard page to the wizard</summary>
		public void AddPage(PWWizardPage pg) {
			// Init(true) sets the page's size, location and padding again, so these values only
			// hold until then.
			pg.BackColor = Color.FromArgb(212, 212, 212);
			pg.Location = new Point(237, 128);
			pg.Margin = new Padding(0);
			pg.Padding = new Padding(10, 0, 10, 0);
			pg.Size = new Size(400, 220);

			// Pages must be added before Init(true), because _pageList is built only once, from
			// the Controls present at that moment.
			Controls.Add(pg);
			pg.Wizard = this;
		}

		/// <summary>Returns the wizard page with the specified index</summary>
		/// <param name="index">Index of the wizard page to look for</param>
		/// <returns>Wizard page with the specified index (indexes start at 0), null if not found</returns>
		public PWWizardPage GetPage(int index) {
			// Look for the visible page with the given index
			int ix = 0;
			// Hidden pages share a PageIndex with the next visible page, so they are skipped here.
			// Example: for A, hidden B and C, Init numbers them 0, 1 and 1, and GetPage(1) returns
			// C.
			for (; ix < _pageList.Count; ix++) {
				if (_pageList[ix].PageIndex == index && !_pageList[ix].Hidden) break;
			}
			// If no page matched, ix equals Count, so the range check below returns null.
			index = ix;

			if (index >= 0 && index < _pageList.Count) {
				return _pageList[index];
			} else {
				return null;
			}
		}

		/// <summary>Returns the wizard page with the specified name</summary>
		/// <param name="name">Name of the wizard page to look for</param>
		/// <returns>Wizard page with the specified name, null if not found</returns>
		public PWWizardPage GetPage(string name) {
			// Unlike the index lookup, a name match here also returns a hidden page.
			for (int i = 0; i < _pageList.Count; i++) {
				if (_pageList[i].Name == name) return _pageList[i];
			}
			return null;
		}

		/// <summary>Navigates to a certain page within the wizard</summary>
		/// <param name="name">Name of the wizard page to show</param>
		public void GotoPage(string name) {
			PWWizardPage pg = GetPage(name);
			if (pg != null) GotoPage(pg);
		}

		/// <summary>Navigates to a certain page within the wizard</summary>
		/// <param name="pg">Wizard page to show</param>
		public void GotoPage(PWWizardPage pg) {
			if (pg == null) return;
			// The page being left is recorded as the target's PreviousPageShown, which GoBack and
			// ShowPage's CameBack test rely on. Navigating to the page already shown keeps its old
			// record.
			if (currentPage != pg) pg.PreviousPageShown = currentPage;
			ShowPage(pg);
		}

		/// <summary>Navigates to a certain page within the wizard</summary>
		/// <param name="index">Index of the wizard page to show</param>
		public void GotoPage(int index) {
			PWWizardPage pg = GetPage(index);
			GotoPage(pg);
		}

		/// <summary>Shows the specified page</summary>
		/// <param name="pg">Wizard page to show</param>
		private void ShowPage(PWWizardPage pg) {
			// The outgoing page is hidden, gets DoShowEvent, and has its wait cursor cleared.
			// CameBack is true when the target is the page that the outgoing page recorded as its
			// predecessor.
			if (pg == null)	return;

			// Handle the previous page
			if (currentPage != null) {
				currentPage.Visible = false;
				currentPage.DoShowEvent();

				currentPage.UseWaitCursor = false;

				pg.CameBack = (currentPage.PreviousPageShown == pg);
			}

			currentPage = pg;

			// At the last page?
			int ix = _pageList.IndexOf(pg) + 1;
			for (; ix < _pageList.Count; ix++) {
				if (!_pageList[ix].Hidden)
					break;
			}
			// The scan starts after the page itself, so Finish replaces Next only when no visible
			// page follows it in the sorted _pageList.
			bool canFinish = (ix >= _pageList.Count);

			// Update the navigation buttons
			EnabledNavigationButtons =
				(currentPage.PageIndex > 0 ?
				NavigationButtons.Previous | NavigationButtons.Next | NavigationButtons.Cancel :
				NavigationButtons.Next | NavigationButtons.Cancel);

			btNext.Visible = btNext.Enabled = !canFinish;
			btFinish.Visible = btFinish.Enabled = canFinish;
			btCancel.Enabled = !canFinish;

			// Finally ... show the page
			currentPage.Visible = true;
			// The page is made visible before DoShowEvent runs, and the wait cursor stays on until
			// that call returns.
			pnWizard.showPanelStatus(currentPage.PageIndex, canFinish);

			// Show wait mouse
			UseWaitCursor = true;

			// Handle the status 
			Status = currentPage.IndicatorText;

			currentPage.DoShowEvent();

			UseWaitCursor = false;
		}

		/// <summary>Shows the page with the specified index</summary>
		/// <param name="index">Zero-based index of the page to show</param>
		private void ShowPage(int index) {
			PWWizardPage pg = GetPage(index);
			if (pg != null) ShowPage(pg);
		}

		/// <summary>
		/// The base implementation saves nothing and always reports success.
		/// </summary>
		public virtual bool Save() {
			return true;
		}

		/// <summary>Gets or sets which navigation buttons are enabled, visible, etc</summary>
		public NavigationButtons EnabledNavigationButtons {
			get {
				return _navigationButtons;
			}
			// None turns on the wait cursor and disables all four buttons without changing their
			// visibility. Without Finish, Cancel is forced on. With Finish, Cancel and Next are
			// removed. Example: setting All (0x0F) stores Previous|Finish (0x09), so reading the
			// property back does not return All. Help (0x10) never changes a button here.
			set {
				_navigationButtons = value;

				// Hour glass?
				if (_navigationButtons == NavigationButtons.None) {
					UseWaitCursor = true;
				} else {
					UseWaitCursor = false;

					// 'Finish' or 'Cancel'
					if ((_navigationButtons & NavigationButtons.Finish) == 0) {
						_navigationButtons |= NavigationButtons.Cancel;
						btFinish.Visible = false;
						btCancel.Visible = true;
						btNext.Visible = true;
					} else {
						_navigationButtons &= ~(NavigationButtons.Cancel | NavigationButtons.Next);
						btFinish.Visible = true;
						btCancel.Visible = false;
						btNext.Visible = false;
					}
				}

				btNext.Enabled = ((_navigationButtons & NavigationButtons.Next) != 0);
				btPrevious.Enabled = ((_navigationButtons & NavigationButtons.Previous) != 0);
				btFinish.Enabled = ((_navigationButtons & NavigationButtons.Finish) != 0);
				btCancel.Enabled = ((_navigationButtons & NavigationButtons.Cancel) != 0);
			}
		}
		private NavigationButtons _navigationButtons;

		/// <summary>Will go back to the page that came before the current page</summary>
		/// <returns>True if successful, else false</returns>
		public bool GoBack() {
			// This returns false when there is no recorded predecessor. ShowPage is called
			// directly, so the target's own PreviousPageShown is left unchanged.
			if (currentPage == null || currentPage.PreviousPageShown == null) return false;
			currentPage.GoingBack = true;
			ShowPage(currentPage.PreviousPageShown);
			return true;
		}

		/// <summary>
		/// The click handlers run with a null sender, so NextPressed and PreviousPressed
		/// subscribers also receive null.
		/// </summary>
		public void ToPreviousPage() {
			btPrevious_Click(null, null);
		}

		public void ToNextPage() {
			btNext_Click(null, null);
		}

		/// <summary>
		/// This shows the last non-hidden page in sort order without recording a predecessor. If
		/// every page is hidden, it does nothing.
		/// </summary>
		public void ToLastPage() {
			// Navigate to last page
			for (int i = _pageList.Count - 1; i >= 0; i--) {
				if (!_pageList[i].Hidden) { ShowPage(_pageList[i]); return; }
			}
		}

		private void WizardForm_Paint(object sender, PaintEventArgs e) {
			Graphics g = e.Graphics;
			Rectangle r = ClientRectangle;
			// DrawRectangle draws one pixel past the width and height, so both are reduced by one
			// to keep the border inside the client area that Padding(1) reserves.
			r.Width -= 1;
			r.Height -= 1;
			g.DrawRectangle(borderPen, r);
		}

		PWWizardPage currentPage = null;

		/// <summary>
		/// The Comparison for List.Sort orders pages by their PageIndex before Init renumbers them.
		/// List.Sort is not stable, so pages with equal indexes may end up in any order.
		/// </summary>
		private int pageSort(PWWizardPage p1, PWWizardPage p2) {
			return p1.PageIndex - p2.PageIndex;
		}

		/// <summary>
		/// Everything after the firsttime check runs only on the first call.
		/// </summary>
		public override void Init(bool firsttime) {
			base.Init (firsttime);
			if (!firsttime) return;

			lbTitle.Text = this.Text;

			// Add the wizard pages
			if (_pageList == null) {
				// IsSubclassOf is false for the exact type, so only controls of types derived from
				// PWWizardPage are collected.
				_pageList = new List<PWWizardPage>(Controls.Count);
				foreach (Control c in Controls) {
					// Take all the pages on our form
					if (c.GetType().IsSubclassOf(typeof(PWWizardPage))) {
						_pageList.Add((PWWizardPage)c);
					}
				}
				_pageList.TrimExcess();
				_pageList.Sort(pageSort);
			}

			List<PWWizardPage> sortedList = _pageList;
			int page = 0;
			foreach (PWWizardPage pg in sortedList) {
				pg.Wizard = this;
				pg.BringToFront();
				pg.Visible = false;
				pg.Size = new Size(500, 270);
				pg.Location = new Point(235, 128);
				pg.Padding = new Padding(10, 0, 7, 0);
				// The counter advances only for visible pages, so a hidden page takes the index of
				// the next visible one. Example: A, hidden B and C get 0, 1 and 1.
				pg.PageIndex = page;
				if (!pg.Hidden) page++;
			}

			page = 0;
			// Each indicator button gets the text of the next visible page, and any surplus button
			// is hidden. Example: with three buttons and A, hidden B, C, the buttons show A and C,
			// and the third is hidden.
			for (int i = 0; page < pnWizard._buttonList.Count; i++) {
				while (i < _pageList.Count && _pageList[i].Hidden)
					i++;

				if (i < _pageList.Count) {
					pnWizard._buttonList[page].Title = _pageList[i].IndicatorText;
				} else {
					pnWizard._buttonList[page].Visible = false;
				}
				page++;
			}

			currentPage = null;
			if (firsttime) {
				PWTranslator.TranslateControls(this);
				// The separator is hidden when translation leaves either link empty.
				if(string.IsNullOrEmpty(llValnelix.Text) || string.IsNullOrEmpty(llLicense.Text))
					llCopyrightSpacer.Visible = false;
			}

			// Show the first wizard page
			ShowPage(0);
		}

		private void llValnelix_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			Process.Start(Constants.COPYRIGHTLINK);
		}

		private void llClose_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			if (!((Control)sender).Enabled) return;

			if (CloseForm != null)
				CloseForm(sender, e);
			else
				Close();
		}

		private void btPrevious_Click(object sender, EventArgs e) {
			System.ComponentModel.CancelEventArgs cea = new System.ComponentModel.CancelEventArgs(false);
			// A subscriber can set Cancel to stop the move. The wait cursor is shown only while
			// subscribers run.
			if (PreviousPressed != null) {
				UseWaitCursor = true;
				PreviousPressed(sender, cea);
				UseWaitCursor = false;
				if (cea.Cancel) return;
			}

			// Can't go previous?
			if (currentPage != null) {
				currentPage.GoingBack = true;
				if (!currentPage.CanGoPrevious) return;
				if (currentPage._nextPage != null) {
					ShowPage(currentPage._nextPage);
					return;
				}
			}
			// ShowPage(int) resolves the index through GetPage, so hidden pages are skipped.
			// Example: from C (index 1) this shows A (index 0), and no predecessor is recorded.
			int pg = (currentPage == null ? 0 : currentPage.PageIndex - 1);
			ShowPage(pg);
		}

		private void btNext_Click(object sender, EventArgs e) {
			System.ComponentModel.CancelEventArgs cea = new System.ComponentModel.CancelEventArgs(false);
			// A subscriber can set Cancel to stop the move. The wait cursor is shown only while
			// subscribers run.
			if (NextPressed != null) {
				UseWaitCursor = true;
				NextPressed(sender, cea);
				UseWaitCursor = false;
				if (cea.Cancel) return;
			}

			// Can't go next?
			if (currentPage != null) {
				// GoingBack is cleared before CanGoNext is read, and the page can refuse the move.
				currentPage.GoingBack = false;
				if (!currentPage.CanGoNext) return;
				if (currentPage._nextPage != null) {
					GotoPage(currentPage._nextPage);
					return;
				}
			}
			// GotoPage records the current page as the target's predecessor. Past the last visible
			// page, GetPage returns null and nothing happens.
			int pg = (currentPage == null ? 0 : currentPage.PageIndex + 1);
			GotoPage(pg);
		}

		/// <summary>
		/// A CancelPressed subscriber replaces the default Close.
		/// </summary>
		private void btCancel_Click(object sender, EventArgs e) {
			UseWaitCursor = true;

			if (CancelPressed != null) {
				CancelPressed(sender, e);
			} else Close();

			UseWaitCursor = false;
		}

		/// <summary>
		/// Finish does nothing while the current page reports that it cannot go next.
		/// </summary>
		private void btFinish_Click(object sender, EventArgs e) {
			// At the last page?
			if (currentPage != null && !currentPage.CanGoNext) return;
			UseWaitCursor = true;
			if (FinishPressed != null) FinishPressed(sender, e);
			UseWaitCursor = true;
		}


		private void pnWizard_IndicatorPressed(object sender, EventArgs e) {
			// The sender's TabIndex is treated as the visible page index and resolved through
			// GetPage.
			ShowPage(((Control)sender).TabIndex);
		}

		private void btHelp_Click(object sender, EventArgs e) {
			if (HelpPressed != null) 
				HelpPressed(sender, e);
		}

		private void llLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			if (LicenseClicked != null) LicenseClicked(sender, e);
		}

		/// <summary>
		/// On each 50 ms tick, the lit icon is shown if ShowActivity was called since the previous
		/// tick, and the blue icon otherwise. The flag is then reset. The image is assigned only
		/// when it actually changes.
		/// </summary>
		private void tmActivity_Tick(object sender, EventArgs e) {
			Image img = _active ? _actImgOn : _actImgBlue;
			if (imStatus.Image != img)
				imStatus.Image = img;

			_active = false;
		}

		/// <summary>
		/// The flag is set and the argument is returned unchanged, so the call can be placed inside
		/// an expression or loop counter.
		/// </summary>
		public int ShowActivity(int cntr) {
			_active = true;
			return cntr;
		}

		private bool _active = false;

		private Image _actImgBlue;
		private Image _actImgOn;
	}
}
