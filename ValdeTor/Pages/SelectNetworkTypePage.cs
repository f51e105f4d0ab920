/*
 * Wizard page with no content of its own; its setup only creates a component container, which
 * Dispose releases when disposing.
 */
using System.ComponentModel;

namespace ValdeTor.Pages
{
    public class SelectNetworkTypePage : ConfigWizardPage
    {
        private IContainer components;

        public SelectNetworkTypePage()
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

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
