/*
 * Wizard page for picking one open network. When shown, it stops the current network, fills the
 * combo box from Networks (falling back to PWCore.OpenNetworks when empty) and reselects the
 * current network. The selection sets which navigation buttons are enabled, and Next stores the
 * choice and goes back.
 */
using System;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.Dal;

namespace ValdeTor.Pages
{
    public partial class SelectNetworkPage : ConfigWizardPage
    {
        public SelectNetworkPage()
        {
            InitializeComponent();
        }
        private void SelectNetworkPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                if (Network != null)
                {
                    Valnelix.Core.PWCore.StopNetwork(Network);
                }
                if (Networks == null || Networks.Count == 0)
                {
                    Networks = Valnelix.Core.PWCore.OpenNetworks;
                }
                cbNetworks.Items.Clear();
                foreach (PWNetwork network in Networks)
                {
                    cbNetworks.Items.Add(new PWItem(network, network.Name));
                }
                // Called directly so the buttons match the selection even if setting SelectedValue
                // raised no event.
                cbNetworks.SelectedValue = Network;

                cbNetworks_SelectedValueChanged(null, null);
            }
        }

        private void SelectNetworkPage_BeforeNextPage(object sender, PageCancelEventArgs e)
        {
            Network = (PWNetwork)cbNetworks.SelectedValue;
            if (Network != null)
            {
                // With a network chosen, Next becomes a step back; the forward move is cancelled
                // when GoBack returns true.
                e.Cancel = Wizard.GoBack();
                return;
            }
            // With no selection the forward move is always cancelled.
            e.Cancel = true;
        }
        private void cbNetworks_SelectedValueChanged(object sender, System.EventArgs e)
        {
            Wizard.EnabledNavigationButtons = cbNetworks.SelectedValue == null ? WizardForm.NavigationButtons.Cancel : WizardForm.NavigationButtons.Cancel | WizardForm.NavigationButtons.Next;
        }
    }
}
