/*
 * Shows a modal dialog for one PWStretch: read-only fields mirror it, while the password, custom
 * info and ignore flag can be edited. Show assigns _stretch before ShowDialog, so ShowInfo, run
 * when the form becomes visible, already has a stretch to read. Between Load and FormClosing the
 * form listens to Util.onStretchInfoUpdate and refreshes when that same instance changes. OK
 * writes the edits back and calls Flush; Test tries a login with the typed password, then restores
 * the previous one.
 */
using System;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
    public partial class StretchSettingsPopup : PWPopupFrm
    {
        private PWStretch _stretch;

        public static bool Show(Control parent, PWStretch strch)
        {
            var fr = new StretchSettingsPopup { _stretch = strch };

            fr.ShowDialog(parent);

            // The result is the same whether OK, Cancel or the close button ended the dialog.
            return true;
        }

        public void ShowInfo()
        {
            tbType.Text = _stretch.Type;
            tbName.Text = _stretch.Name;
            tbIpAddress.Text = _stretch.HostAddress;
            tbMacAddress.Text = _stretch.MacAddress;

            ckIgnore.Checked = _stretch.Ignore;

            tbStatus.Text = _stretch.StatusMessage == null ? "" : _T(_stretch.StatusMessage);

            tbNetwork.Text = _stretch.ShortMCMac;
            tbNcId.Text = _stretch.ShortNCMac;

            // Six asterisks stand for "unchanged"; OK and Test skip that exact trimmed text.
            if(tbPassword.Text.Length == 0)
            {
                tbPassword.Text = "******";
            }

            // Masks the password inside the connection string, e.g. "u:secret@host" with
            // UserPassword "secret" becomes "u:*****@host".
            tbConnection.Text = _stretch.ConnectionString.Replace(String.Format(":{0}@", _stretch.UserPassword), ":*****@");

            tbCustomInfo.Text = _stretch.CustomInfo;
        }

        private void Util_onStretchInfoUpdate(PWStretch stretch)
        {
            // Reference comparison, so only updates for this very object refresh the form.
            if(stretch == _stretch)
            {
                ShowInfo();
            }
        }

        public StretchSettingsPopup()
        {
            InitializeComponent();
        }

        private void StretchSettingsPopup_Load(object sender, EventArgs e)
        {
            Util.onStretchInfoUpdate += Util_onStretchInfoUpdate;
        }

        private void StretchSettingsPopup_VisibleChanged(object sender, EventArgs e)
        {
            if(Visible)
            {
                ShowInfo();
            }
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            string pass = tbPassword.Text.Trim();

            if(pass != "******")
            {
                _stretch.UserPassword = pass;

                _stretch.LastConnectionAttempt = DateTime.Now.AddHours(-1);
            }

            _stretch.CustomInfo = tbCustomInfo.Text;
            _stretch.Ignore = ckIgnore.Checked;

            _stretch.Flush();

            Close();
        }

        private void StretchSettingsPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribes so the static event no longer calls into the closed form.
            Util.onStretchInfoUpdate -= Util_onStretchInfoUpdate;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ckIgnore_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void btTest_Click(object sender, EventArgs e)
        {
            string oldpass = _stretch.UserPassword;
            string pass = tbPassword.Text.Trim();

            if(pass != "******")
            {
                _stretch.UserPassword = pass;
            }

            _stretch.LastConnectionAttempt = DateTime.Now.AddHours(-1);

            PWCore.TestStretchLogin(_stretch);

            // Puts the stored password back so a test never keeps the typed one.
            _stretch.UserPassword = oldpass;

            ShowInfo();
        }
    }
}
