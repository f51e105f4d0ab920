/*
 * Collects the preparation choices and readies the first network before the update goes on. Two
 * checkboxes exclude each other: ticking restart unticks and disables rebuild, and ticking rebuild
 * unticks restart. When the handler runs while the page is hidden, the three choices are copied
 * into the shared static flags, and a restart choice also stores the main executable path as the
 * restart program. Moving on with rebuild ticked needs a Yes to a warning, or navigation is
 * cancelled.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Util;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.Settings;

namespace ObteRen.Pages
{
    public class PreparationPage : UpdateWizardPage
    {
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox2;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private Valnelix.UI.Controls.PWCheckBox ckAutoUpdate;
        private Valnelix.UI.Controls.PWCheckBox ckRebuild;
        private Valnelix.UI.Controls.PWCheckBox ckAutoStartSource;

        private IContainer components = null;
        #region NotWizard code
        public PreparationPage()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }
        #endregion
        #region Wizard code
        private void PreparationPage_OnShow(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (!Visible)
            {
                UpdateWizardPage.AutoUpdate = this.ckAutoUpdate.Checked;
                UpdateWizardPage.AutoActivate = this.ckRebuild.Checked;
                UpdateWizardPage.AutoRestartSourceAfterPreparation = this.ckAutoStartSource.Checked;
                // The path is set whenever the restart box is checked, whether or not RestartProg
                // already has a value.
                if (UpdateWizardPage.AutoRestartSourceAfterPreparation)
                    PWSettings.RestartProg = PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName;
            }
        }
        /// <summary>
        /// The Focused check lets only a change made on this box act; when the other handler sets
        /// Checked in code, this box is not focused, so the two handlers do not trigger each other.
        /// </summary>
        private void ckAutoStartSource_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!ckAutoStartSource.Focused) // otherwise Wizard Page is loaded twice
                return;
            // Rebuild stays disabled as long as restart is ticked; unticking restart enables it
            // again.
            this.ckRebuild.Enabled = !ckAutoStartSource.Checked;
            if (this.ckAutoStartSource.Checked)
                this.ckRebuild.Checked = false;
        }
        private void ckRebuild_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!ckRebuild.Focused) // otherwise Wizard Page is loaded twice
                return;
            if (this.ckRebuild.Checked) 
                this.ckAutoStartSource.Checked = false;
        }
        private void PreparationPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any answer other than Yes unticks rebuild and keeps the wizard on this page.
            if (this.ckRebuild.Checked &&
                PWMessageBox.Show(this, "{During activation, the nodes will switch off and on again!}",
                               MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                this.ckRebuild.Checked = false;
                e.Cancel = true;
            }
            else
            {
                // The first open network becomes the wizard's network and its port name is stored
                // for later pages; with multiple networks enabled, each further network from index
                // 1 gets its own thread through the main form.
                Network = PWCore.OpenNetworks[0];
                PortName = PWCore.GetPortName(Network);

                if (PWApplication.F_MultipleNetworks)
                {
                    for (int i = 1; i < PWCore.OpenNetworks.Count; i++)
                        MainForm.CreateThread(PWCore.OpenNetworks[i]);
                }
            }
        }
        #endregion
        #region ScholarShipCode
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
            this.pwRtfBox2 = new Valnelix.UI.Controls.PWRtfBox();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.ckAutoStartSource = new Valnelix.UI.Controls.PWCheckBox();
            this.ckRebuild = new Valnelix.UI.Controls.PWCheckBox();
            this.ckAutoUpdate = new Valnelix.UI.Controls.PWCheckBox();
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
                "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Prepare the update.\\}\\par" +
                "\r\n}\r\n";
            this.pwRtfBox2.Size = new System.Drawing.Size(492, 199);
            this.pwRtfBox2.TabIndex = 40;
            // 
            // pwPanel1
            // 
            this.pwPanel1.BorderStyle = BorderStyle.FixedSingle;
            this.pwPanel1.Controls.Add(this.ckAutoStartSource);
            this.pwPanel1.Controls.Add(this.ckRebuild);
            this.pwPanel1.Controls.Add(this.ckAutoUpdate);
            this.pwPanel1.Dock = DockStyle.Bottom;
            this.pwPanel1.Location = new System.Drawing.Point(4, 199);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(492, 71);
            this.pwPanel1.TabIndex = 41;
            // 
            // ckAutoStartSource
            // 
            this.ckAutoStartSource.AutoSize = true;
            this.ckAutoStartSource.Location = new System.Drawing.Point(23, 22);
            this.ckAutoStartSource.Name = "ckAutoStartSource";
            this.ckAutoStartSource.Size = new System.Drawing.Size(208, 17);
            this.ckAutoStartSource.TabIndex = 3;
            this.ckAutoStartSource.Text = "{Automatically exit and restart Source.}";
            this.ckAutoStartSource.UseVisualStyleBackColor = true;
            this.ckAutoStartSource.CheckedChanged += new System.EventHandler(this.ckAutoStartSource_CheckedChanged);
            // 
            // ckRebuild
            // 
            this.ckRebuild.AutoSize = true;
            this.ckRebuild.Checked = true;
            this.ckRebuild.CheckState = CheckState.Checked;
            this.ckRebuild.Location = new System.Drawing.Point(2, 45);
            this.ckRebuild.Name = "ckRebuild";
            this.ckRebuild.Size = new System.Drawing.Size(195, 17);
            this.ckRebuild.TabIndex = 1;
            this.ckRebuild.Text = "{Automatically activate and rebuild.}";
            this.ckRebuild.UseVisualStyleBackColor = true;
            this.ckRebuild.CheckedChanged += new System.EventHandler(this.ckRebuild_CheckedChanged);
            // 
            // ckAutoUpdate
            // 
            this.ckAutoUpdate.AutoSize = true;
            this.ckAutoUpdate.Checked = true;
            this.ckAutoUpdate.CheckState = CheckState.Checked;
            this.ckAutoUpdate.Location = new System.Drawing.Point(3, 3);
            this.ckAutoUpdate.Name = "ckAutoUpdate";
            this.ckAutoUpdate.Size = new System.Drawing.Size(198, 17);
            this.ckAutoUpdate.TabIndex = 0;
            this.ckAutoUpdate.Text = "{Automatically download and install.}";
            this.ckAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // PreparationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.pwRtfBox2);
            this.Controls.Add(this.pwPanel1);
            this.Name = "PreparationPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.PreparationPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PreparationPage_OnShow);
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
