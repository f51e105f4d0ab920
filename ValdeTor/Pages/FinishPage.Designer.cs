using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    partial class FinishPage
    {
        private System.ComponentModel.IContainer components;
        private PWRtfBox pwRtfBox1;
        private PWCheckBox ckStartSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pwRtfBox1 = new PWRtfBox();
            this.ckStartSource = new PWCheckBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = DockStyle.Top;
            this.pwRtfBox1.Location = new Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}{\\f1\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Configuration wizard finished\\}\\f1\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new Size(492, 244);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // ckStartSource
            // 
            this.ckStartSource.AutoSize = true;
            this.ckStartSource.Checked = true;
            this.ckStartSource.CheckState = CheckState.Checked;
            this.ckStartSource.Location = new Point(7, 250);
            this.ckStartSource.Name = "ckStartSource";
            this.ckStartSource.Size = new Size(96, 17);
            this.ckStartSource.TabIndex = 2;
            this.ckStartSource.Text = "{Start Source.}";
            this.ckStartSource.UseVisualStyleBackColor = true;
            // 
            // FinishPage
            // 
            this.Controls.Add(this.ckStartSource);
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "FinishPage";
            this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.FinishPage_BeforeNextPage);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
