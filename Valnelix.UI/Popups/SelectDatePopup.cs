/*
 * Shows a modal date-picker popup with a calendar, a prompt label and OK and Cancel buttons, and
 * returns the picked day or null. ShowModal builds the form, sets the prompt, selects a single
 * starting day and hooks Enter and Escape to close with OK or Cancel. The Load handler widens the
 * form to fit the calendar and the label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Popups
{
	public class SelectDatePopup : PWPopupFrm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MonthCalendar dpDate;
		private Valnelix.UI.Controls.PWTextButton btOk;
		private Valnelix.UI.Controls.PWTextButton btCancel;
		private System.Windows.Forms.Label lbText;

		public SelectDatePopup()
			: base()
		{
			InitializeComponent();
		}

		private void btOk_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void btNow_Click(object sender, EventArgs e)
		{
			dpDate.SelectionStart = dpDate.SelectionEnd = DateTime.Today;
		}

		/// <summary>
		/// Returns the chosen date with no time part, or null when the dialog closes other than
		/// with OK.
		/// </summary>
		public static DateTime? ShowModal(string text, DateTime datetime)
		{
			SelectDatePopup frm = new SelectDatePopup();
			Point loc  = frm.PointToClient(MousePosition);
			frm.Left = loc.X;
			frm.Top = loc.Y;

			frm.lbText.Text = frm._T(text);
			// Both selection ends get the same day, so only a single date is selected.
			frm.dpDate.SelectionStart = frm.dpDate.SelectionEnd = datetime.Date;

			// The handler is static and reads the form from sender, so one method serves every
			// popup instance.
			frm.KeyPress += new KeyPressEventHandler(frm_KeyPress);

			// ShowDialog blocks until a button or key sets DialogResult and closes the form; only
			// OK reads the selection.
			if (frm.ShowDialog() == DialogResult.OK)
				return frm.dpDate.SelectionStart.Date;
			return null;
		}

		private static void frm_KeyPress(object sender, KeyPressEventArgs e)
		{
			switch (e.KeyChar)
			{
				case (char)Keys.Escape:
					((Form)sender).DialogResult = DialogResult.Cancel;
					((Form)sender).Close();
					break;
				case (char)Keys.Enter:
					((Form)sender).DialogResult = DialogResult.OK;
					((Form)sender).Close();
					break;
				// Other keys stay unhandled, so the calendar still receives them.
				default:
					return;
			}
			// Reached only for Escape or Enter, so only those two keys are marked handled.
			e.Handled = true;
		}

		private void SelectDatePopup_Load(object sender, EventArgs e)
		{
			// Fits the calendar's right edge, a 15-pixel gap, the label and a 10-pixel margin.
			this.Width = dpDate.Left + dpDate.Width + 15 + lbText.Width + 10;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds the controls to the inherited pnMain panel, with layout suspended until all
		/// settings are applied.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDatePopup));
			this.dpDate = new System.Windows.Forms.MonthCalendar();
			this.btOk = new Valnelix.UI.Controls.PWTextButton();
			this.btCancel = new Valnelix.UI.Controls.PWTextButton();
			this.lbText = new System.Windows.Forms.Label();
			this.pnMain.SuspendLayout();
			this.SuspendLayout();
			// pnMain
			this.pnMain.Controls.Add(this.lbText);
			this.pnMain.Controls.Add(this.btCancel);
			this.pnMain.Controls.Add(this.btOk);
			this.pnMain.Controls.Add(this.dpDate);
			this.pnMain.Size = new System.Drawing.Size(419, 180);
			// _lbTitle
			this._lbTitle.Size = new System.Drawing.Size(146, 19);
			this._lbTitle.Text = "{Date selection}";
			this._lbTitle.Visible = false;
			// bbTop
			this.bbTop.Size = new System.Drawing.Size(419, 25);
			// bbBottom
			this.bbBottom.Location = new System.Drawing.Point(2, 207);
			this.bbBottom.Size = new System.Drawing.Size(419, 10);
			// dpDate
			this.dpDate.Location = new System.Drawing.Point(9, 7);
			this.dpDate.Name = "dpDate";
			this.dpDate.ShowWeekNumbers = true;
			this.dpDate.TabIndex = 1;
			// btOk
			this.btOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btOk.BackColor = System.Drawing.Color.Transparent;
			this.btOk.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btOk.ForeColor = System.Drawing.Color.Black;
			this.btOk.Image = ((System.Drawing.Image)(resources.GetObject("btOk.Image")));
			this.btOk.ImageInflation = 0;
			this.btOk.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btOk.Location = new System.Drawing.Point(211, 147);
			this.btOk.Margin = new System.Windows.Forms.Padding(0);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(90, 21);
			this.btOk.StatusLocation = new System.Drawing.Point(0, 0);
			this.btOk.StatusSize = 0;
			this.btOk.TabIndex = 2;
			this.btOk.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btOk.TextTop = 0;
			this.btOk.Title = "{Ok}";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// btCancel
			this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btCancel.BackColor = System.Drawing.Color.Transparent;
			this.btCancel.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btCancel.ForeColor = System.Drawing.Color.Black;
			this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
			this.btCancel.ImageInflation = 0;
			this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btCancel.Location = new System.Drawing.Point(319, 148);
			this.btCancel.Margin = new System.Windows.Forms.Padding(0);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(90, 21);
			this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
			this.btCancel.StatusSize = 0;
			this.btCancel.TabIndex = 3;
			this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btCancel.TextTop = 0;
			this.btCancel.Title = "{Cancel}";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// lbText
			this.lbText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.lbText.Location = new System.Drawing.Point(211, 7);
			this.lbText.Name = "lbText";
			this.lbText.Size = new System.Drawing.Size(198, 125);
			this.lbText.TabIndex = 6;
			this.lbText.Text = "Text";
			// SelectDatePopup
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(423, 219);
			this.Name = "SelectDatePopup";
			this.Text = "{Date selection}";
			this.Load += new System.EventHandler(this.SelectDatePopup_Load);
			this.pnMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
