/*
 * Wizard page that shows and edits the shared proxy settings table. When shown, it copies the
 * stored values into the controls, masks any stored password and enables Save. Save writes the
 * controls back, persists them through PWPortal.SaveProxySettings and returns to the previous
 * page. The checkbox decides whether the field panel can be edited.
 */
using Valnelix.Core;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI;

namespace ValdeTor.Pages
{
    public partial class ProxySettingsPage : ConfigWizardPage
    {
        public ProxySettingsPage()
        {
            InitializeComponent();
        }

        private void PWProxySettingsPage_OnShow(object sender, PageHandledEventArgs e)
        {
            // OnShow can fire while the page is hidden; nothing is loaded then.
            if (!Visible) { return; }

            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back;

            ckManualProxy.Checked = (bool)Valnelix.Settings.PWSettings.ProxySettings["manual"];
            tbProxyServerAddress.Text = Valnelix.Settings.PWSettings.ProxySettings["address"].ToString();
            tbProxyServerPort.Text = Valnelix.Settings.PWSettings.ProxySettings["port"].ToString();
            tbProxyServerUser.Text = Valnelix.Settings.PWSettings.ProxySettings["user"].ToString();
            // The stored password is never put in the box: a non-empty value shows as "******", an
            // empty one as blank.
            tbProxyServerPassword.Text = Valnelix.Settings.PWSettings.ProxySettings["password"].ToString().Length > 0 ? "******" : "";

            // When OverruleProxySettings is set, the checkbox is disabled, which keeps the panel
            // disabled and makes SaveProxySettings skip writing.
            ckManualProxy.Enabled = !Valnelix.Settings.PWSettings.OverruleProxySettings;
            pnProxySettings.Enabled = ckManualProxy.Enabled && ckManualProxy.Checked;

            btSave.Enabled = true;
        }
        private bool SaveProxySettings()
        {
            // Overruled settings are left untouched, and the call still reports success.
            if (!ckManualProxy.Enabled) { return true; }

            Valnelix.Settings.PWSettings.ProxySettings["manual"] = ckManualProxy.Checked;
            if (ckManualProxy.Checked)
            {
                Valnelix.Settings.PWSettings.ProxySettings["address"] = tbProxyServerAddress.Text;
                // The number box value is truncated to int, so 8080.0 is stored as 8080.
                Valnelix.Settings.PWSettings.ProxySettings["port"] = (int)tbProxyServerPort.Value;
                Valnelix.Settings.PWSettings.ProxySettings["user"] = tbProxyServerUser.Text;
                // An unchanged mask keeps the stored password; any other text, including an empty
                // box, replaces it.
                if (tbProxyServerPassword.Text != "******")
                {
                    Valnelix.Settings.PWSettings.ProxySettings["password"] = tbProxyServerPassword.Text;
                }
                tbProxyServerPassword.Text = Valnelix.Settings.PWSettings.ProxySettings["password"].ToString().Length > 0 ? "******" : "";
            }
            PWPortal.SaveProxySettings();
            return true;
        }

        # region Events
        private void btSave_Click(object sender, System.EventArgs e)
        {
            SaveProxySettings();
            Wizard.GoBack();
        }
        private void ckManualProxy_CheckedChanged(object sender, System.EventArgs e)
        {
            pnProxySettings.Enabled = ckManualProxy.Checked;
        }
        # endregion

    }
}
