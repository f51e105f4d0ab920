namespace ValdeTor.Pages
{
	partial class PlugInPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pwImageControl2 = new Valnelix.UI.Controls.PWImageControl();
			this.pwImageControl1 = new Valnelix.UI.Controls.PWImageControl();
			this.ckSmileOrStretch = new Valnelix.UI.Controls.PWCheckBox();
			this.SuspendLayout();
			// 
			// pwRtfBox1
			// 
			this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
			this.pwRtfBox1.Name = "pwRtfBox1";
			this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}" +
				"}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Placement instructions.\\}\\par\r\n}\r\n";
			this.pwRtfBox1.Size = new System.Drawing.Size(484, 192);
			this.pwRtfBox1.TabIndex = 2;
			this.pwRtfBox1.ToolTipText = null;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(34, 210);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(246, 49);
			this.label1.TabIndex = 3;
			this.label1.Text = "{Do not add network, but add Smile or Stretch.}";
			// 
			// pwImageControl2
			// 
			this.pwImageControl2.BackColor = System.Drawing.Color.Transparent;
			this.pwImageControl2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwImageControl2.ForeColor = System.Drawing.Color.White;
			this.pwImageControl2.Image = global::ValdeTor.Properties.Resources.stretch_with_label;
			this.pwImageControl2.ImageInflation = 0;
			this.pwImageControl2.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.pwImageControl2.Location = new System.Drawing.Point(373, 167);
			this.pwImageControl2.Name = "pwImageControl2";
			this.pwImageControl2.Size = new System.Drawing.Size(112, 100);
			this.pwImageControl2.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwImageControl2.StatusSize = 0;
			this.pwImageControl2.TabIndex = 5;
			this.pwImageControl2.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwImageControl2.TextTop = 0;
			this.pwImageControl2.Title = null;
			this.pwImageControl2.ToolTipText = null;
			// 
			// pwImageControl1
			// 
			this.pwImageControl1.BackColor = System.Drawing.Color.Transparent;
			this.pwImageControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwImageControl1.ForeColor = System.Drawing.Color.White;
			this.pwImageControl1.Image = global::ValdeTor.Properties.Resources.smile_with_label;
			this.pwImageControl1.ImageInflation = 0;
			this.pwImageControl1.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.pwImageControl1.Location = new System.Drawing.Point(280, 167);
			this.pwImageControl1.Name = "pwImageControl1";
			this.pwImageControl1.Size = new System.Drawing.Size(87, 100);
			this.pwImageControl1.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwImageControl1.StatusSize = 0;
			this.pwImageControl1.TabIndex = 4;
			this.pwImageControl1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwImageControl1.TextTop = 0;
			this.pwImageControl1.Title = null;
			this.pwImageControl1.ToolTipText = null;
			// 
			// ckSmileOrStretch
			// 
			this.ckSmileOrStretch.AutoSize = true;
			this.ckSmileOrStretch.Location = new System.Drawing.Point(7, 210);
			this.ckSmileOrStretch.Name = "ckSmileOrStretch";
			this.ckSmileOrStretch.Size = new System.Drawing.Size(15, 14);
			this.ckSmileOrStretch.TabIndex = 6;
			this.ckSmileOrStretch.UseVisualStyleBackColor = true;
			// 
			// PlugInPage
			// 
			this.Controls.Add(this.pwImageControl2);
			this.Controls.Add(this.pwImageControl1);
			this.Controls.Add(this.ckSmileOrStretch);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pwRtfBox1);
			this.Name = "PlugInPage";
			this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.PlugInPage_BeforeNextPage);
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PlugInPage_OnShow);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		
		private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
		private System.Windows.Forms.Label label1;
		private Valnelix.UI.Controls.PWImageControl pwImageControl1;
		private Valnelix.UI.Controls.PWImageControl pwImageControl2;
		private Valnelix.UI.Controls.PWCheckBox ckSmileOrStretch;
	}
}
