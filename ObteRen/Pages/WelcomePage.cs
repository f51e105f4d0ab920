/*
 * First page of the update wizard, offering to restart Source after the update. When shown, the
 * checkbox is forced on and locked if the application has a parent app, otherwise reset to off; in
 * the handler's hidden branch its state is saved to the shared AutoRestartSource flag, and a
 * ticked box also stores the main executable path as the restart program.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using Valnelix.UI.Controls;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;

namespace ObteRen.Pages
{
	public class WelcomePage:UpdateWizardPage
    { private Valnelix.UI.Controls.PWRtfBox pwRtfBox2;
        private IContainer components = null;
        private PWCheckBox ckAutoRestartSource;
        private PWPanel pwPanel1;

		public WelcomePage()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
            this.pwRtfBox2 = new Valnelix.UI.Controls.PWRtfBox();
            this.ckAutoRestartSource = new Valnelix.UI.Controls.PWCheckBox();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.pwPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox2
            // 
            this.pwRtfBox2.Dock = DockStyle.Fill;
            this.pwRtfBox2.ForeColor = System.Drawing.Color.Black;
            this.pwRtfBox2.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox2.Name = "pwRtfBox2";
            this.pwRtfBox2.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microso" +
                "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Welcome to the update wizar" +
                "d.\\}\\par\r\n}\r\n";
            this.pwRtfBox2.Size = new System.Drawing.Size(492, 243);
            this.pwRtfBox2.TabIndex = 40;
            // 
            // ckAutoRestartSource
            // 
            this.ckAutoRestartSource.AutoSize = true;
            this.ckAutoRestartSource.Location = new System.Drawing.Point(4, 3);
            this.ckAutoRestartSource.Name = "ckAutoRestartSource";
            this.ckAutoRestartSource.Size = new System.Drawing.Size(168, 17);
            this.ckAutoRestartSource.TabIndex = 0;
            this.ckAutoRestartSource.Text = "{Restart Source after update.}";
            this.ckAutoRestartSource.UseVisualStyleBackColor = true;
            // 
            // pwPanel1
            // 
            this.pwPanel1.BorderStyle = BorderStyle.FixedSingle;
            this.pwPanel1.Controls.Add(this.ckAutoRestartSource);
            this.pwPanel1.Dock = DockStyle.Bottom;
            this.pwPanel1.Location = new System.Drawing.Point(4, 243);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(492, 27);
            this.pwPanel1.TabIndex = 41;
            // 
            // WelcomePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.pwRtfBox2);
            this.Controls.Add(this.pwPanel1);
            this.Name = "WelcomePage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.WelcomePage_OnShow);
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel1.PerformLayout();
            this.ResumeLayout(false);
		}

        private void WelcomePage_OnShow(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (this.Visible)
            {
                if (PWApplication.HasParentApp)
                {
                    // Disabling the box stops the user from clearing the forced choice.
                    ckAutoRestartSource.Checked = true;
                    ckAutoRestartSource.Enabled = false;
                }
                else
                    ckAutoRestartSource.Checked = false;
            }
            else
            {
                UpdateWizardPage.AutoRestartSource = ckAutoRestartSource.Checked;
                if (UpdateWizardPage.AutoRestartSource)
                    PWSettings.RestartProg = PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName;
            }
        }
    }
}
