/*
 * Image-based button control that starts with a blue wizard button image, a 90 by 21 size and a
 * placeholder title.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
	public class PWTextButton : PWImageControl
	{
		private System.ComponentModel.IContainer components;

		public PWTextButton()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// The container is released only on explicit disposal, not during finalization.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// PWTextButton
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			Image = Images.wizard_button_blue;
			ImageInflation = 0;
			this.Name = "PWTextButton";
			this.Size = new System.Drawing.Size(90, 21);
			Title = "Title";
			this.ResumeLayout(false);

		}
	}
}
