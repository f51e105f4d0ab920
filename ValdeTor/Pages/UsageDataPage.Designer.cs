using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using ValdeTor.Controls;

namespace ValdeTor.Pages
{
    partial class UsageDataPage
    {
        private System.ComponentModel.IContainer components;
        private PersonalInfoPanel ctUsageData;
        private Label lbNoConnection;
        private Timer tmStatus;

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
            this.components = new System.ComponentModel.Container();
            this.ctUsageData = new PersonalInfoPanel();
            this.lbNoConnection = new Label();
            this.tmStatus = new Timer(this.components);
            this.SuspendLayout();
            // 
            // ctUsageData
            // 
            this.ctUsageData.BackColor = Color.Transparent;
            this.ctUsageData.Dock = DockStyle.Fill;
            this.ctUsageData.IsValid = false;
            this.ctUsageData.Location = new Point(4, 0);
            this.ctUsageData.Name = "ctUsageData";
            this.ctUsageData.Padding = new Padding(0, 0, 0, 10);
            this.ctUsageData.Size = new Size(484, 270);
            this.ctUsageData.TabIndex = 0;
            this.ctUsageData.ToolTipText = null;
            this.ctUsageData.CheckChanged += new EventHandler(this.ctUsageData_CheckChanged);
            // 
            // lbNoConnection
            // 
            this.lbNoConnection.Location = new Point(7, 143);
            this.lbNoConnection.Name = "lbNoConnection";
            this.lbNoConnection.Size = new Size(486, 99);
            this.lbNoConnection.TabIndex = 1;
            this.lbNoConnection.Text = "{ConfigWizard: No internet connection. Settings disabled.}";
            this.lbNoConnection.Visible = false;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 200;
            this.tmStatus.Tick += new EventHandler(this.tmStatus_Tick);
            // 
            // UsageDataPage
            // 
            this.Controls.Add(this.lbNoConnection);
            this.Controls.Add(this.ctUsageData);
            this.Name = "UsageDataPage";
            this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.UsageDataPage_BeforeNextPage);
            this.OnShow += new PWWizardPage.PageHandledEventHandler(this.UsageDataPage_OnShow);
            this.ResumeLayout(false);
        }
    }
}
