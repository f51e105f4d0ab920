/*
 * Wizard page whose handlers are wired in InitializeComponent: each time it is shown it clears
 * Network, and on Next it cancels the default step and jumps to the page chosen by the checkbox.
 */
using ValdeTor.Properties;

using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI;

namespace ValdeTor.Pages
{
    public partial class PlugInPage : ConfigWizardPage
    {
        public PlugInPage()
        {
            InitializeComponent();
        }

        private void PlugInPage_BeforeNextPage(object sender, Valnelix.UI.Wizard.Controls.PageCancelEventArgs e)
        {
            e.Cancel = true;

            // Checked goes to "EnterStretchSmileId"; unchecked goes to "LinkMC2NC".
            if (this.ckSmileOrStretch.Checked)
            {
                this.Wizard.GotoPage("EnterStretchSmileId");
            }
            else
            {
                this.Wizard.GotoPage("LinkMC2NC");
            }
        }

        private void PlugInPage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
            this.Network = null;
        }
    }
}
