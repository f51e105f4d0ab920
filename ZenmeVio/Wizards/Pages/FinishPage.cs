/*
 * Shows one fixed RTF text, docked at the top of a wizard page, telling the user the modules have
 * been added. The class holds no logic beyond building that text box and disposing its container.
 */
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;

namespace ZenmeVio.Wizards.Pages
{
    /// <summary>
    /// Last page of the add-modules wizard: tells that the modules have been added; Finish closes
    /// the wizard.
    /// </summary>
    public class FinishPage : PWWizardPage
    {
        private System.ComponentModel.IContainer components;
        private PWRtfBox pwRtfBox1;

        public FinishPage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pwRtfBox1 = new PWRtfBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = DockStyle.Top;
            this.pwRtfBox1.Location = new Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Modules added\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new Size(392, 200);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // FinishPage
            // 
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "FinishPage";
            this.ResumeLayout(false);
        }
    }
}
