/*
 * Builds a wizard page holding one rich-text box that fills the page and shows RTF text read from
 * the page's embedded resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using Valnelix.UI.Wizard.Controls;

namespace LanmeNex.Pages
{
    public class WelcomePage : MeterWizardPage
    {
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;

        private System.ComponentModel.IContainer components = null;

        public WelcomePage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The RTF text comes from the "pwRtfBox1.Rtf" entry in WelcomePage's resources; with Dock
        /// set to Fill, the box resizes to the page.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = resources.GetString("pwRtfBox1.Rtf");
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 270);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // WelcomePage
            // 
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "WelcomePage";
            this.OnShow += new PWWizardPage.PageHandledEventHandler(this.WelcomePage_OnShow);
            this.ResumeLayout(false);
        }

        private void WelcomePage_OnShow(object sender, PageHandledEventArgs e)
        {

        }
    }
}
