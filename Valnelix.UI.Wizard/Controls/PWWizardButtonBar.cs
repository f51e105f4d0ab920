/*
 * Gives the wizard a button bar with its indicator set up.
 */
namespace Valnelix.UI.Wizard.Controls
{
    public partial class PWWizardButtonBar : Valnelix.UI.Controls.PWButtonBar
    {
        public PWWizardButtonBar()
        {
            InitializeComponent();
        }
    }
}
