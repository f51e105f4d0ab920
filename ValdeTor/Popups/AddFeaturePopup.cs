/*
 * Runs a modal dialog where the user types a three-part license feature code into three boxes and
 * registers it. Show walks up to the top-level control, builds the dialog through
 * CreateAddFeaturePopup and returns true only when the dialog ends with OK. Each time the form
 * becomes visible it disables its main panel and starts a timer, whose first tick calls FillForm
 * and re-enables input. While the form is visible, text reaching five characters in one box spills
 * into the next box, with a busy flag guarding against reentry. Save joins the boxes with dashes
 * and registers the key through PWPortal.License, and the dialog closes only when no error message
 * comes back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using Valnelix.Core;

namespace ValdeTor.Popups
{
	public class AddFeaturePopup : PWPopupFrm
    {
		private System.ComponentModel.IContainer components;
		private Valnelix.UI.Controls.PWPanel pnGenericButtons;
		protected Valnelix.UI.Controls.PWPanel pnSettingsMain;
		private System.Windows.Forms.Timer tmOpener;
		protected Valnelix.UI.Controls.PWTextButton btCancel;
		protected Valnelix.UI.Controls.PWTextButton btSave;
		private System.Windows.Forms.TextBox tbLicense3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbLicense2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbLicense1;
		private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
		private System.Windows.Forms.Label lbChecking;
		private Valnelix.UI.Controls.PWPanel pwPanel1;
		private Valnelix.UI.Controls.PWRtfBox pwRtfBox2;

		/// <summary>
		/// Load reads this control's location and size to centre the dialog, so it must be set
		/// before the form is shown; CreateAddFeaturePopup and Show both set it.
		/// </summary>
		internal Control _parent;

		private License _license;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddFeaturePopup));
            this.pnGenericButtons = new Valnelix.UI.Controls.PWPanel();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btSave = new Valnelix.UI.Controls.PWTextButton();
            this.pnSettingsMain = new Valnelix.UI.Controls.PWPanel();
            this.pwRtfBox2 = new Valnelix.UI.Controls.PWRtfBox();
            this.lbChecking = new System.Windows.Forms.Label();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.tbLicense2 = new System.Windows.Forms.TextBox();
            this.tbLicense1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbLicense3 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.tmOpener = new System.Windows.Forms.Timer(this.components);
            this.pnMain.SuspendLayout();
            this.pnGenericButtons.SuspendLayout();
            this.pnSettingsMain.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.pnSettingsMain);
            this.pnMain.Controls.Add(this.pnGenericButtons);
            this.pnMain.Size = new System.Drawing.Size(402, 242);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(187, 19);
            this._lbTitle.Text = "{Add license feature}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(402, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(391, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 269);
            this.bbBottom.Size = new System.Drawing.Size(402, 10);
            // 
            // pnGenericButtons
            // 
            this.pnGenericButtons.Controls.Add(this.btCancel);
            this.pnGenericButtons.Controls.Add(this.btSave);
            this.pnGenericButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnGenericButtons.Location = new System.Drawing.Point(0, 204);
            this.pnGenericButtons.Name = "pnGenericButtons";
            this.pnGenericButtons.Size = new System.Drawing.Size(402, 38);
            this.pnGenericButtons.TabIndex = 0;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btCancel.ForeColor = System.Drawing.Color.Black;
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btCancel.Location = new System.Drawing.Point(303, 10);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(90, 21);
            this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 2;
            this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.ToolTipText = null;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btSave
            // 
            this.btSave.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(201, 10);
            this.btSave.Margin = new System.Windows.Forms.Padding(0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 1;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Add}";
            this.btSave.ToolTipText = null;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.pwRtfBox2);
            this.pnSettingsMain.Controls.Add(this.lbChecking);
            this.pnSettingsMain.Controls.Add(this.pwPanel1);
            this.pnSettingsMain.Controls.Add(this.pwRtfBox1);
            this.pnSettingsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSettingsMain.Location = new System.Drawing.Point(0, 0);
            this.pnSettingsMain.Name = "pnSettingsMain";
            this.pnSettingsMain.Size = new System.Drawing.Size(402, 204);
            this.pnSettingsMain.TabIndex = 0;
            // 
            // pwRtfBox2
            // 
            this.pwRtfBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox2.Location = new System.Drawing.Point(0, 145);
            this.pwRtfBox2.Name = "pwRtfBox2";
            this.pwRtfBox2.Padding = new System.Windows.Forms.Padding(5);
            this.pwRtfBox2.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
                "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter license feature note\\}\\par\r\n}\r\n";
            this.pwRtfBox2.Size = new System.Drawing.Size(402, 56);
            this.pwRtfBox2.TabIndex = 39;
            this.pwRtfBox2.ToolTipText = null;
            // 
            // lbChecking
            // 
            this.lbChecking.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbChecking.Location = new System.Drawing.Point(0, 120);
            this.lbChecking.Name = "lbChecking";
            this.lbChecking.Padding = new System.Windows.Forms.Padding(5);
            this.lbChecking.Size = new System.Drawing.Size(402, 25);
            this.lbChecking.TabIndex = 37;
            this.lbChecking.Text = "{}";
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.tbLicense2);
            this.pwPanel1.Controls.Add(this.tbLicense1);
            this.pwPanel1.Controls.Add(this.label1);
            this.pwPanel1.Controls.Add(this.tbLicense3);
            this.pwPanel1.Controls.Add(this.label2);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel1.Location = new System.Drawing.Point(0, 82);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(402, 38);
            this.pwPanel1.TabIndex = 38;
            // 
            // tbLicense2
            // 
            this.tbLicense2.CharacterCasing = CharacterCasing.Upper;
            this.tbLicense2.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tbLicense2.Location = new System.Drawing.Point(181, 6);
            this.tbLicense2.MaxLength = 40;
            this.tbLicense2.Name = "tbLicense2";
            this.tbLicense2.Size = new System.Drawing.Size(64, 29);
            this.tbLicense2.TabIndex = 31;
            this.tbLicense2.Text = "XXXXX";
            this.tbLicense2.TextChanged += tbLicense_TextChanged;
            // 
            // tbLicense1
            // 
            this.tbLicense1.CharacterCasing = CharacterCasing.Upper;
            this.tbLicense1.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tbLicense1.Location = new System.Drawing.Point(97, 6);
            this.tbLicense1.MaxLength = 40;
            this.tbLicense1.Name = "tbLicense1";
            this.tbLicense1.Size = new System.Drawing.Size(64, 29);
            this.tbLicense1.TabIndex = 30;
            this.tbLicense1.Text = "XXXXX";
            this.tbLicense1.TextChanged += tbLicense_TextChanged;
            this.tbLicense1.KeyPress += AddFeaturePopup_KeyPress;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.Location = new System.Drawing.Point(163, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(18, 18);
            this.label1.TabIndex = 33;
            this.label1.Text = "-";
            // 
            // tbLicense3
            // 
            this.tbLicense3.CharacterCasing = CharacterCasing.Upper;
            this.tbLicense3.Font = new System.Drawing.Font("Courier New", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tbLicense3.Location = new System.Drawing.Point(265, 6);
            this.tbLicense3.MaxLength = 40;
            this.tbLicense3.Name = "tbLicense3";
            this.tbLicense3.Size = new System.Drawing.Size(64, 29);
            this.tbLicense3.TabIndex = 32;
            this.tbLicense3.Text = "XXXXX";
            this.tbLicense3.TextChanged += tbLicense_TextChanged;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label2.Location = new System.Drawing.Point(247, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 18);
            this.label2.TabIndex = 34;
            this.label2.Text = "-";
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(0, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Padding = new System.Windows.Forms.Padding(5);
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
                "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter license feature code here\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(402, 82);
            this.pwRtfBox1.TabIndex = 35;
            this.pwRtfBox1.ToolTipText = null;
            // 
            // tmOpener
            // 
            this.tmOpener.Tick += new System.EventHandler(this.tmOpener_Tick);
            // 
            // AddFeaturePopup
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(406, 281);
            this.IsSizable = true;
            this.Name = "AddFeaturePopup";
            this.Text = "{Add license feature}";
            this.Load += new System.EventHandler(this.AddFeaturePopup_Load);
            this.VisibleChanged += new System.EventHandler(this.AddFeaturePopup_VisibleChanged);
            this.pnMain.ResumeLayout(false);
            this.pnGenericButtons.ResumeLayout(false);
            this.pnSettingsMain.ResumeLayout(false);
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

	    public static bool Show(Control parent, License lic)
		{
			// Walks up to the top-level control, so the dialog is owned by and centred over the
			// main window.
			while (parent.Parent != null)
				parent = parent.Parent;
			
			AddFeaturePopup d = CreateAddFeaturePopup(parent, lic);
			// An exception thrown while the dialog runs is caught and reported as false, the same
			// result as Cancel or Close.
			try {
				// A null here comes from CreateAddFeaturePopup when construction threw.
				if (d == null) return false;
				d._parent = parent;
				bool result = (d.ShowDialog(parent) == DialogResult.OK);

				return result;
			}
			catch (Exception) {
			}

			return false;
		}
		
		
		/// <summary>
		/// Returns null instead of throwing when the constructor fails, and Show checks for that
		/// null.
		/// </summary>
		public static AddFeaturePopup CreateAddFeaturePopup(Control parent, License lic)
		{
			try {
				AddFeaturePopup d = new AddFeaturePopup(lic);
				d._parent = parent;
				return d;
			}
			catch (Exception) {
			}
			
			return null;
		}

        /// <summary>
        /// Ordered boxes; the box at index i+1 receives the overflow from the box at index i.
        /// </summary>
        private List<TextBox> _licensetbs = new List<TextBox>();
		
		
		public AddFeaturePopup(License lic)
		{
			InitializeComponent();

            // Clears the designer's placeholder text. The order of the list sets which box
            // receives overflow next.
            tbLicense1.Text = tbLicense2.Text = tbLicense3.Text = "";
            _licensetbs.Add(tbLicense1);
            _licensetbs.Add(tbLicense2);
            _licensetbs.Add(tbLicense3);
            
            this.KeyPress += AddFeaturePopup_KeyPress;
		    _license = lic;
		}

        /// <summary>
        /// Stops the timer so a late tick cannot run FillForm or re-enable the panel after exit.
        /// </summary>
        public override void Exit()
        {
            tmOpener.Stop();
            this.KeyPress -= AddFeaturePopup_KeyPress;
            base.Exit();
        }

		private void AddFeaturePopup_KeyPress(object sender, KeyPressEventArgs e)
		{
            // An already handled keystroke is skipped, so a key that reaches this handler through
            // both the form and tbLicense1 subscriptions acts only once.
            if(e.Handled == true)
                return;
			switch(e.KeyChar)
            {
                case (char)Keys.Escape:
                    // Escape goes to the base close handler, not btCancel_Click, so Cancel() is
                    // not consulted.
                    this.btClose_Click(null, null);
                    break;
                case (char)Keys.Enter:
                    // Enter follows the same path as the Add button and closes with OK only if
                    // Save succeeds.
                    btSave_Click(null, null);
                    break;
                default:
                    return;
            }
            // Marking the key handled keeps Enter and Escape from also reaching the focused box.
            e.Handled = true;
		}

		/// <summary>
		/// Empty hook that the timer's first tick calls once per showing, before input is enabled.
		/// </summary>
		protected virtual void FillForm()
		{
		}

		protected virtual bool Save()
		{
		    // The key always contains two dashes, even when every box is empty.
		    string licenseKey = GetKey();

		    PWPortal.License.RegisterFeature(licenseKey);
            // A non-empty ErrorMessage is the only failure signal here. Only success closes the
            // dialog and reloads the feature list.
            if (!string.IsNullOrEmpty(PWPortal.License.ErrorMessage))
            {
                PWMessageBox.Show(this, "{"+PWPortal.License.ErrorMessage+"}", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else {
                PWMessageBox.Show(this, "{Feature license registered succesfuly.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
                PWPortal.GetLicenseFeatures(PWPortal.License);
                return true;
            }
            return false;
		}

		/// <summary>
		/// Always true, so the Cancel button always closes; DialogResult is not set to OK, so Show
		/// returns false.
		/// </summary>
		protected virtual bool Cancel()
		{
			return true;
		}

		protected virtual void AddFeaturePopup_Load(object sender, EventArgs e)
		{
			if (DesignMode) return;
			Point p = _parent.Location;
			// Example: a parent at (100,100) with size 800x600 and a 406x281 dialog gives
			// (100+197, 100+159) = (297,259), because integer division drops the half pixel.
			Location = new Point(p.X + (_parent.Size.Width - Size.Width)/2,p.Y + (_parent.Size.Height - Size.Height)/2);

			// Offsets a popup opened from another one so the two do not sit exactly on top of each
			// other.
			if (_parent is AddFeaturePopup)
				Location = new Point(Location.X+30, Location.Y+10);
		}


		private void AddFeaturePopup_VisibleChanged(object sender, EventArgs e)
		{
			if (DesignMode) return;
			if (Visible) 
			{
				// Input stays disabled until the timer's first tick has run FillForm and restored
				// the cursor.
				pnMain.Enabled = false;
				// No interval is set in the designer, so the timer uses the Windows Forms default
				// of 100 ms.
				tmOpener.Start();
				Valnelix.UI.Util.SetWaitCursor(true);
			}
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			if (Save())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}


		private void btCancel_Click(object sender, EventArgs e)
		{
			if (Cancel())
				Close();
		}

		private void tmOpener_Tick(object sender, EventArgs e)
		{
			if (DesignMode) return;
			// Stopping first makes this tick the only one for this showing.
			tmOpener.Stop();

			FillForm();
			pnMain.Enabled = true;
			Valnelix.UI.Util.SetWaitCursor(false);
		}

		/// <summary>
		/// Stays true for the whole handler, so the TextChanged events raised by its own Text
		/// assignments return at once.
		/// </summary>
		private bool tbLicense_TextChanged_busy = false;

		private void tbLicense_TextChanged(object sender, EventArgs e) {
            // Skipped while hidden, so the constructor's clearing of the boxes does not move
            // focus.
            if(Visible == false || tbLicense_TextChanged_busy == true) return;

			try {
				tbLicense_TextChanged_busy = true;
				TextBox tb = sender as TextBox;

				// Strips dashes so a whole pasted code can be split across the boxes. Setting Text
				// here raises TextChanged again, and the busy flag stops that nested call. For
				// example, pasting "ABCDE-FGHIJ-KLMNO" into the first box leaves "ABCDE", "FGHIJ"
				// and "KLMNO" in the three boxes.
				tb.Text = tb.Text.Replace("-","");

				// Text shorter than five characters ends the loop and stays in its box. Typing the
				// fifth character into the first box moves focus to the second box, which is then
				// set to an empty string.
				while (tb != null && tb.Text.Length >= 5) {
                    string s = tb.Text;
                    int i = _licensetbs.IndexOf(tb);

					tb.Text = s.Substring(0, Math.Min(s.Length, 5));

				    // The last box keeps only its first five characters, and anything beyond
				    // fifteen in total is dropped.
				    if(i+1 < _licensetbs.Count)
				    {
				        tb = _licensetbs[i+1];

				        tb.Focus();
                        tb.Text = (s.Length > 5 ? s.Substring(5) : "");
				    }
				    else
				    {
                        tb = null;
				    }
				}
			}
			finally {
				tbLicense_TextChanged_busy = false;
			}
		}

		internal string GetKey() {
			string key;
			// Joins the parts as "AAAAA-BBBBB-CCCCC".
			key = tbLicense1.Text + '-' + tbLicense2.Text + '-' + tbLicense3.Text;
			return key;
		}

		private bool ValidateLicense()
		{
            new Valnelix.Net.PWFeature();
				return false;
		}


	}
}
