/*
 * Wizard page that shows a fixed rich-text welcome message docked at the top of the page.
 */
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Valnelix.Images;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using ValdeTor;


namespace ValdeTor.Pages
{
    public class WelcomePage : ConfigWizardPage
    {
        private IContainer components;
        private PWRtfBox pwRtfBox1;

        public WelcomePage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Empty handler, so showing the page changes nothing beyond the designer setup.
        /// </summary>
        private void WelcomePage_OnShow(object sender, PageHandledEventArgs e)
        {

        }

        /// <summary>
        /// Empty, so leaving this page is never cancelled.
        /// </summary>
        private void WelcomePage_BeforeNextPage(object sender, PageCancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Releases components only when disposing and when it is set; InitializeComponent here
        /// does not set it.
        /// </summary>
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
            this.pwRtfBox1 = new PWRtfBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = DockStyle.Top;
            this.pwRtfBox1.Location = new Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Welcome to the configuration wizard.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new Size(484, 200);
            this.pwRtfBox1.TabIndex = 1;
            this.pwRtfBox1.ToolTipText = null;
            // 
            // WelcomePage
            // 
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "WelcomePage";
            this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.WelcomePage_BeforeNextPage);
            this.OnShow += new PWWizardPage.PageHandledEventHandler(this.WelcomePage_OnShow);
            this.ResumeLayout(false);
        }

    }
}
