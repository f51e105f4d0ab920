/*
 * Shows the wizard's closing page: when it appears, every navigation button except Cancel is
 * disabled and the text box gets one of two messages. The restart message is chosen when either
 * restart flag in the shared wizard data is set or a restart program path is already stored in the
 * settings; otherwise the closing message is shown.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Settings;

namespace ObteRen.Pages
{
	public class FinishPage:UpdateWizardPage
	{
        #region Fields
        private Valnelix.UI.Controls.PWRtfBox rtfText;
        private IContainer components = null;
        #endregion

        #region NotWizard code
        public FinishPage()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
		}
        #endregion

        #region Wizard code
        private void FinishPage_OnShow(object sender, System.ComponentModel.HandledEventArgs e)
        {
            // With only Cancel enabled, the user cannot step back or forward from this page.
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
            if (UpdateWizardPage.AutoRestartSourceAfterPreparation || UpdateWizardPage.AutoRestartSource || PWSettings.RestartProg != null)
                rtfText.Rtf = this._T("{rtf:Updates ready. Restarting Source.}");
            else
                rtfText.Rtf = this._T("{rtf:Updates ready. Closing wizard.}");
        }

        private void FinishPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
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
            this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
            this.SuspendLayout();
            // 
            // rtfText
            // 
            this.rtfText.Dock = DockStyle.Fill;
            this.rtfText.ForeColor = System.Drawing.Color.Black;
            this.rtfText.Location = new System.Drawing.Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;" +
                "}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Updates ready. Closing wizard.\\}\\b\\fs" +
                "17\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 270);
            this.rtfText.TabIndex = 41;
            // 
            // FinishPage
            // 
            this.Controls.Add(this.rtfText);
            this.Name = "FinishPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FinishPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FinishPage_OnShow);
            this.ResumeLayout(false);
		}
        #endregion
    }
}
