/*
 * Wizard page with three labelled status buttons stacked vertically; their layout and default
 * status come entirely from the designer.
 */
using System;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;

namespace ZenmeVio.Wizards.Pages
{
    public partial class CheckNetworkPage : PWWizardPage
    {
        public CheckNetworkPage()
        {
            InitializeComponent();
        }

        private void CheckNetworkPage_Load(object sender, EventArgs e)
        {
            
        }
    }
}
