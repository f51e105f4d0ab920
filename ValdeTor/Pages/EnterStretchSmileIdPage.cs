/*
 * Wizard page where the user enters a gateway ID and, optionally, an address. On Next it resolves
 * the gateway through PWCore.ResolveGateway, records the ID, starts the gateway's thread and jumps
 * to ConfigureModulePage. Every failure is reported in lbStatus and keeps the user on the page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Takes a gateway's id (and, for a gateway the announce service does not know, its address as
    /// host[:port]), finds and stores the gateway through PWCore.ResolveGateway, starts its thread
    /// and goes on to the module page.
    /// </summary>
    public class EnterStretchSmileIdPage : ConfigWizardPage
    {
        private IContainer components;
        private PWRtfBox pwRtfBox1;
        private Label lbGatewayId;
        private PWTextBox tbGatewayId;
        private Label lbIpAddress;
        private PWTextBox tbIpAddress;
        private Label lbStatus;

        public EnterStretchSmileIdPage()
        {
            InitializeComponent();
        }

        private void EnterStretchSmileIdPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (!Visible) return;
            // Clears any message left from a previous visit.
            lbStatus.Text = "";
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Next;
        }

        private void EnterStretchSmileIdPage_BeforeNextPage(object sender, PageCancelEventArgs e)
        {
            // The page moves on by itself once the gateway is added.
            e.Cancel = true;
            string id = tbGatewayId.Text.Trim();
            // Only surrounding spaces are trimmed, so an ID made of blanks alone is rejected here.
            if (id.Length == 0)
            {
                lbStatus.Text = _T("{Enter the ID of the Smile or Stretch.}");
                return;
            }
            PWGateway gway = null;
            // The wait cursor is reset in finally, so it is cleared even if ResolveGateway throws.
            UseWaitCursor = true;
            try
            {
                gway = PWCore.ResolveGateway(id, tbIpAddress.Text.Trim());
            }
            catch (FormatException)
            {
            }
            finally
            {
                UseWaitCursor = false;
            }
            // A FormatException from ResolveGateway leaves gway null, so it gives the same
            // not-found message as an unknown gateway.
            if (gway == null)
            {
                lbStatus.Text = _T("{Gateway not found.}");
                return;
            }
            // GatewayId is set only after a successful lookup, and before the thread starts and
            // the page jumps.
            GatewayId = id;
            PWCore.StartSmileThread(gway);
            lbStatus.Text = _F("{Gateway '{0}' added.}", gway.Name);
            Wizard.GotoPage("ConfigureModulePage");
        }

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
            this.lbGatewayId = new Label();
            this.tbGatewayId = new PWTextBox();
            this.lbIpAddress = new Label();
            this.tbIpAddress = new PWTextBox();
            this.lbStatus = new Label();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = DockStyle.Top;
            this.pwRtfBox1.Location = new Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Enter the ID of the Smile or Stretch.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new Size(492, 98);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // lbGatewayId
            // 
            this.lbGatewayId.AutoSize = true;
            this.lbGatewayId.Location = new Point(7, 113);
            this.lbGatewayId.Name = "lbGatewayId";
            this.lbGatewayId.Text = "{ID}";
            // 
            // tbGatewayId
            // 
            this.tbGatewayId.Location = new Point(120, 110);
            this.tbGatewayId.MaxLength = 20;
            this.tbGatewayId.Name = "tbGatewayId";
            this.tbGatewayId.Size = new Size(149, 20);
            this.tbGatewayId.TabIndex = 2;
            // 
            // lbIpAddress
            // 
            this.lbIpAddress.AutoSize = true;
            this.lbIpAddress.Location = new Point(7, 141);
            this.lbIpAddress.Name = "lbIpAddress";
            this.lbIpAddress.Text = "{IP address (optional)}";
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Location = new Point(120, 138);
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.Size = new Size(149, 20);
            this.tbIpAddress.TabIndex = 3;
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new Point(7, 170);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new Size(486, 40);
            this.lbStatus.Text = "";
            // 
            // EnterStretchSmileIdPage
            // 
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.tbIpAddress);
            this.Controls.Add(this.lbIpAddress);
            this.Controls.Add(this.tbGatewayId);
            this.Controls.Add(this.lbGatewayId);
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "EnterStretchSmileIdPage";
            this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.EnterStretchSmileIdPage_BeforeNextPage);
            this.OnShow += new PWWizardPage.PageHandledEventHandler(this.EnterStretchSmileIdPage_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
