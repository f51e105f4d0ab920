/*
 * Collects a five-part license key, validates it through PWPortal and decides which wizard
 * navigation buttons are enabled. Typing in any box runs tbLicense_TextChanged, which moves
 * overflow text into the following boxes and calls ValidateLicense once the joined key is 29
 * characters. ValidateLicense checks the checksum, stores a hash and asks the portal, then updates
 * lbChecking, Next, btManually and btFeature. The tbLicense_TextChanged_busy flag keeps text that
 * the code writes itself from re-entering the handler. The free-license checkbox fetches a key
 * from a web service and sends it through the same validation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Popups;
using Valnelix.Net;
using Valnelix.UI.Wizard.Controls;
using ValdeTor.Popups;

namespace ValdeTor.Pages
{
    public partial class EnterLicensePage : ConfigWizardPage
    {
        public EnterLicensePage()
        {
            InitializeComponent();
            // The boxes are added in on-screen order, and the overflow loop in
            // tbLicense_TextChanged depends on this order to find the next box.
            _licensetbs.Add(tbLicense1);
            _licensetbs.Add(tbLicense2);
            _licensetbs.Add(tbLicense3);
            _licensetbs.Add(tbLicense4);
            _licensetbs.Add(tbLicense5);
            // Clears the designer's "XXXXX" placeholder text.
            tbLicense1.Text = "";
            tbLicense2.Text = "";
            tbLicense3.Text = "";
            tbLicense4.Text = "";
            tbLicense5.Text = "";
        }

        private void EnterLicenseKey_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
          if (!Visible) return;

          tbLicense1.UseSystemPasswordChar = tbLicense2.UseSystemPasswordChar = tbLicense3.UseSystemPasswordChar = tbLicense4.UseSystemPasswordChar = tbLicense5.UseSystemPasswordChar = false;
          // Exceptions from the license check, validation or hash clearing are swallowed, so the
          // button setup below still runs if the portal fails.
          PWPortal.CheckServerConnection();
          try
          {
              PWPortal.CheckLicense(true);
              ValidateLicense();
              if (!ckUseFreeLicense.Checked && PWSettings.ClearLicense)
              {
                  PWPortal.ClearLicenseHash();
                  lbChecking.Text = "";
              }
          }
          catch
          { }
          // Starts with only Cancel enabled; Next is added back only when a 64-character hash is
          // already held or ValidateLicense succeeds.
          Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel;
          tbLicense_TextChanged_busy = false;
          if (Valnelix.Core.PWPortal.License != null && Valnelix.Core.PWPortal.License.hash.Length == 64)
          {
            ckUseFreeLicense.Visible = false;
            // Setting busy before writing "*****" keeps those writes from starting validation; the
            // boxes are then disabled, so the flag stays set.
            tbLicense_TextChanged_busy = true;
            Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel |
                                          Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
            tbLicense1.Enabled = tbLicense2.Enabled = tbLicense3.Enabled = tbLicense4.Enabled = tbLicense5.Enabled = false;
            tbLicense1.Text = tbLicense2.Text = tbLicense3.Text = tbLicense4.Text = tbLicense5.Text = "*****";
            pwRtfBox2.Text = _T("{rtf:License number allready filled in.}");
            lbChecking.Text = "";
          }
          else
          {
              if (Valnelix.Settings.PWSettings.Language != "jp")
              {
                  ckUseFreeLicense.Visible = true;
                  ckUseFreeLicense.Left = tbLicense1.Left;
              }
            // With no stored hash, the SendInfo and SendData entries are reset to "False".
            Valnelix.Dal.PWPersonalInfo.GetByName("SendInfo").Value = "False";
            Valnelix.Dal.PWPersonalInfo.GetByName("SendData").Value = "False";
          }
          btProxy.Enabled = !PWSettings.OverruleProxySettings;
        }

        /// <summary>
        /// Joins the boxes with hyphens, e.g. five 5-character parts give 5*5+4 = 29 characters,
        /// the length that both validation paths require. Also records the key in
        /// Wizard.WizardData.Settings["key"]; returns "" while Initializing.
        /// </summary>
        internal string GetKey()
        {
            if (Initializing) return "";
            string key = tbLicense1.Text + "-" + tbLicense2.Text + "-" + tbLicense3.Text + "-" + tbLicense4.Text + "-" + tbLicense5.Text;
            Wizard.WizardData.Settings["key"] = key;
            return key;
        }

        private bool tbLicense_TextChanged_busy = false;

        /// <summary>
        /// Returns true when the license can be used. Next is removed first and added back only on
        /// success. Any held hash, whatever its length, counts as already confirmed.
        /// </summary>
        private bool ValidateLicense()
        {
          PWLicense l = null;
          if (Wizard == null) return false;
          bool lValid = false;
          Key = GetKey();
          bool valid;
          string msg = null;
          try
          {
            btManually.Enabled = false;
            lbChecking.Text = "";
            Wizard.EnabledNavigationButtons = Wizard.EnabledNavigationButtons & ~Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
            if (Valnelix.Core.PWPortal.License != null && Valnelix.Core.PWPortal.License.hash.Length > 0)
            {
              l = Valnelix.Core.PWPortal.License;

              lbChecking.Text = _T("{License allready confirmed. Click 'Next' to continue.}");
              Wizard.EnabledNavigationButtons = Wizard.EnabledNavigationButtons | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
              btFeature.Enabled = true;
              return true;
            }
            string key = GetKey();
            // Shorter or longer keys return false with no message; the finally block still resets
            // the wait cursor.
            if (key.Length != 29) return false;

            PWPortal.License = null;
            // Only a key that passes the checksum is hashed and stored; l stays null if storing
            // fails, so the success branch below is skipped.
            lValid = PWLicense.CheckSum(key);
            if (lValid)
            {
              string hash = Valnelix.Net.PWLicense.Hash(key);
              l = PWPortal.StoreLicenseHash(hash) ? PWPortal.License : null;
            }
            lbChecking.Text = _T("{Validating license.}");
            Parent.UseWaitCursor = true;
            Valnelix.UI.Util.FriendlySleep(100);

            // DoNotSendInfo is forced off for the portal check and restored afterwards.
            bool doNotSendInfo = PWSettings.DoNotSendInfo;
            PWSettings.DoNotSendInfo = false;
            try
            {
              valid = PWPortal.CheckLicense(l, true);
            }
            catch (Exception ex)
            {
              // A PWPortalException with a code other than 5 supplies the shown message and marks
              // the key invalid. Other failures only make valid false, so a key that passed the
              // checksum falls through to the manual branch.
              if(ex is PWPortalException && (ex as PWPortalException).ErrorCode != 5)
              {
                msg = ex.Message;
                lValid = false;
              }
              valid = false;
            }
            PWSettings.DoNotSendInfo = doNotSendInfo;
            if(!valid) PWPortal.ClearLicenseHash();
            if(l !=null)
            {
              // For this error type and these codes, the result of the feature lookup decides
              // validity.
              if (l.ErrorType == "Validation" && l.ErrorCode != 2 && l.ErrorCode != 9)
              {
                valid = PWPortal.GetLicenseFeatures(l);
              }
              if (valid)
              {
                Wizard.EnabledNavigationButtons = Wizard.EnabledNavigationButtons | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
                btProxy.Enabled = false;

                lbChecking.Text = _T("{Correct license. Click Next.}");
                // In ValidateOnly mode, success marks the license confirmed, starts the backup
                // wizard and exits the application.
                if(PWSettings.ValidateOnly)
                {

                  PWSetting.GetByName("LicenseConfirmed").Bool = true;
                  PWApplication.StartProgram(PWApplication.Paths.BackupWizardExe(null), PWSettings.DatabasePath);
                  System.Windows.Forms.Application.Exit();
                }
                btFeature.Enabled = true;
                return true;
              }
            }
            // A failed checksum or portal error gives an error message. A key that passed the
            // checksum but was not confirmed enables the manual activation button instead.
            if(!lValid)
            {
              if(msg == null) msg = _T("{Invalid licence entered.}");
            }
            else
            {
                btManually.Enabled = true;
                msg = _T("{Use the button to validate.}");
            }
            lbChecking.Text = msg;
            btFeature.Enabled = false;
            return false;
          }finally{
            Parent.UseWaitCursor = false;
          }
        }

        private List<TextBox> _licensetbs = new List<TextBox>() ;

        /// <summary>
        /// Captures five word-character groups separated by hyphens; the first match in the service
        /// response is used.
        /// </summary>
        private readonly Regex _reLic = new Regex(@"(\w+)-(\w+)-(\w+)-(\w+)-(\w+)", RegexOptions.Compiled);

        /// <summary>
        /// Shared by all five boxes. Example: pasting "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" into the
        /// first box leaves 25 characters after the hyphens are removed. The loop keeps "ABCDE" and
        /// moves the rest forward one box at a time until the fifth box gets "UVWXY". The key is
        /// then 29 characters and validation runs. The busy flag stops these assignments from
        /// re-entering the handler.
        /// </summary>
        private void tbLicense_TextChanged(object sender, EventArgs e)
        {
          if(!Visible || tbLicense_TextChanged_busy) return;
          try
          {
              tbLicense_TextChanged_busy = true;
            TextBox b = sender as TextBox;
            b.Text = b.Text.Replace("-", "");
            int i;
            string s;
            while (b != null && b.Text.Length >= 5)
            {
              i = _licensetbs.IndexOf(b);
              // The last box has no successor, so the loop stops there.
              if (i >= _licensetbs.Count - 1) break;
              s = b.Text;
              b.Text = s.Substring(0, Math.Min(s.Length, 5));
              b = _licensetbs[i + 1];
              b.Focus();
              b.Text = s.Length > 5 ? s.Substring(5) : "";
            }
            string key = GetKey();
            if (key.Length == 29)
            {
              ValidateLicense();
            }
          } finally {
              tbLicense_TextChanged_busy = false;
          }
        }

        /// <summary>
        /// Navigation is cancelled unless it is allowed below. Disabled boxes mean a hash is
        /// already held, so the page is passed through. Otherwise the key must validate and its
        /// hash must be stored.
        /// </summary>
        private void EnterLicenseKeyPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
          e.Cancel = true;
          if(tbLicense1.Enabled)
          {
            string key = GetKey();
            if(!ValidateLicense()) return ;
            string hash = Valnelix.Net.PWLicense.Hash(key);
            if(!PWPortal.StoreLicenseHash(hash))
              return;
          }
          e.Cancel = false;
        }

        private void btManually_Click(object sender, EventArgs e)
        {
            Wizard.GotoPage("ManuallyActivate");
        }

        private void btProxy_Click(object sender, EventArgs e)
        {
            Wizard.GotoPage("ProxySettingsPage");
        }

        private void btFeature_Click(object sender, EventArgs e)
        {
            AddFeaturePopup.Show(this, null);
        }

        /// <summary>
        /// Acts only when the box is checked. Each Text assignment passes through
        /// tbLicense_TextChanged, so validation may already run when the fifth box is filled,
        /// before the explicit call.
        /// </summary>
        private void ckUseFreeLicense_CheckedChanged(object sender, EventArgs e)
        {
            if (ckUseFreeLicense.Checked)
            {
                try
                {
                    string s = Http.XMLRequest("https://licensing.example/service/get_free_key.php","");
                    var match = _reLic.Match(s);
                    if (match.Success)
                    {
                        tbLicense1.PasswordChar = tbLicense2.PasswordChar = tbLicense3.PasswordChar = tbLicense4.PasswordChar = tbLicense5.PasswordChar = '*';
                        tbLicense1.UseSystemPasswordChar = tbLicense2.UseSystemPasswordChar = tbLicense3.UseSystemPasswordChar = tbLicense4.UseSystemPasswordChar = tbLicense5.UseSystemPasswordChar = true;
                        tbLicense1.Text = match.Groups[1].Value;
                        tbLicense2.Text = match.Groups[2].Value;
                        tbLicense3.Text = match.Groups[3].Value;
                        tbLicense4.Text = match.Groups[4].Value;
                        tbLicense5.Text = match.Groups[5].Value;
                        if (ValidateLicense())
                        {

                            string key = GetKey();
                            string hash = Valnelix.Net.PWLicense.Hash(key);
                            // If the hash cannot be stored, the method returns without a message.
                            if (!PWPortal.StoreLicenseHash(hash))
                                return;
                            Valnelix.Core.PWPortal.SendPersonalInfo(false);
                            Wizard.ToNextPage();
                            return;
                        }
                        // A fetched key that fails validation is cleared and unmasked.
                        tbLicense1.Text = "";
                        tbLicense2.Text = "";
                        tbLicense3.Text = "";
                        tbLicense4.Text = "";
                        tbLicense5.Text = "";
                        tbLicense1.UseSystemPasswordChar = tbLicense2.UseSystemPasswordChar = tbLicense3.UseSystemPasswordChar = tbLicense4.UseSystemPasswordChar = tbLicense5.UseSystemPasswordChar = false;
                    }
                }
                    catch (Exception)
                {
                }
                // Reached when the response holds no key, the request throws, or the fetched key
                // fails validation.
                lbChecking.Text = _T("{No license available. Please contact helpdesk@support.example}");
            }
        }

    }
}
