/*
 * Wizard page asking whether anonymous usage data may be sent. OnShow builds the panel from
 * AnonymousWizardInfoNames, presets the SendData2 opt-in from server reachability and starts
 * tmStatus. CheckChanged copies SendData2 into the hidden SendData control, saves it and refreshes
 * the other fields through EnableUsageData. BeforeNextPage turns SendData2 into DoNotSendData and
 * uses _violationShown to decide whether an opt-out is accepted or bounced back once.
 * _violationShown and _usageDataNames are shared by all these handlers and are reset on each
 * OnShow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;
using ValdeTor.Controls;
using Valnelix.Dal;
using Valnelix.Core;

namespace ValdeTor.Pages
{
    public partial class UsageDataPage : ConfigWizardPage
    {
        /// <summary>
        /// When false, an opt-out on Next re-checks SendData2 and keeps the page open; OnShow and
        /// CheckChanged set it to true to let an opt-out through.
        /// </summary>
        private bool _violationShown = false;
        private List<string> _usageDataNames = new List<string>();
        public UsageDataPage()
        {
            InitializeComponent();
        }

        private void UsageDataPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                _violationShown = true;

                // A copy, so removing NoConnection_text below leaves the settings list untouched.
                _usageDataNames = new List<string>(PWSettings.AnonymousWizardInfoNames);
                ctUsageData.Setup(0, false, _usageDataNames);

                // Without a SendData2 control among the names set up there is nothing to ask, so
                // the wizard moves on, but the rest of this handler still runs.
                if (!ctUsageData.InfoControls.ContainsKey("SendData2"))
                {
                    Wizard.ToNextPage();
                }

                // SendData is not shown; its checkbox only mirrors SendData2 through CheckChanged.
                ctUsageData.InfoControls["SendData"].Visible = false;

                // No server: the opt-in starts off and an opt-out is accepted at once. Server
                // reachable: the opt-in starts on, the first opt-out is bounced, and
                // NoConnection_text leaves the name list.
                if (!PWPortal.CheckServerConnection())
                {
                    if (ctUsageData.InfoControls.ContainsKey("SendData2")) ctUsageData.InfoControls["SendData2"].CheckBox.Checked = false;
                    _violationShown = true;
                }
                else
                {
                    if (ctUsageData.InfoControls.ContainsKey("SendData2")) ctUsageData.InfoControls["SendData2"].CheckBox.Checked = true;
                    _violationShown = false;
                    _usageDataNames.Remove("NoConnection_text");
                }
                
                    EnableUsageData();
                tmStatus.Enabled = true;
            }
            else
            {
                tmStatus.Enabled = false;
            }
        }

        private void llLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            
        }

        private void EnableUsageData()
        {
            // DoNotSendData is the inverse of SendData2, or false without that control; for
            // example, SendData2 unchecked gives DoNotSendData true and disables every listed
            // field except SendData2 and EmailAddress entries.
            PWSettings.DoNotSendData = (ctUsageData.InfoControls.ContainsKey("SendData2") ? !ctUsageData.InfoControls["SendData2"].CheckBox.Checked : false);
            foreach (string name in _usageDataNames)
            {
                if (name != "SendData2" && !name.StartsWith("EmailAddress") && ctUsageData.InfoControls.ContainsKey(name))
                    ctUsageData.InfoControls[name].Enabled = !PWSettings.DoNotSendData;
            }

            // The postal code is cleared on every refresh.
            if (ctUsageData.InfoControls.ContainsKey("DataPostalCode")) ctUsageData.InfoControls["DataPostalCode"].TextBox.Text = "";

            // Shown and enabled only when there is no internet connection, regardless of the loop
            // above.
            if (ctUsageData.InfoControls.ContainsKey("NoConnection_text")) ctUsageData.InfoControls["NoConnection_text"].Enabled = ctUsageData.InfoControls["NoConnection_text"].Visible = !PWPortal.HasInternetConnection;
        }

        private void ctUsageData_CheckChanged(object sender, EventArgs e)
        {
            if (!Visible) return;

            PersonalInfoTextBox cb = (PersonalInfoTextBox)sender;
            // Only a sender named senddata2, in any letter case, is handled.
            switch (cb.Name.ToLower())
            {
                case "senddata2":
                    cb = ctUsageData.InfoControls["SendData"];

                    if (ctUsageData.InfoControls.ContainsKey("SendData2"))
                        cb.CheckBox.Checked = ctUsageData.InfoControls["SendData2"].CheckBox.Checked;

                    // DoNotSendData still holds the state from before this click, since
                    // EnableUsageData updates it below, so unticking a previously ticked box
                    // permits the opt-out on Next.
                    if (!PWSettings.DoNotSendData && !cb.CheckBox.Checked)
                        _violationShown = true;

                    cb.Save();

                    EnableUsageData();
                    break;
            }
        }

        private void UsageDataPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // Navigation is cancelled unless the server is reachable; without it the page jumps to
            // FinishPage itself.
            e.Cancel = true;
            PWSettings.DoNotSendData = (ctUsageData.InfoControls.ContainsKey("SendData2") ? !ctUsageData.InfoControls["SendData2"].CheckBox.Checked : false);

            if (PWSettings.DoNotSendData && !_violationShown)
            {
                PWSettings.DoNotSendData = true;
                if (ctUsageData.InfoControls.ContainsKey("SendData2")) ctUsageData.InfoControls["SendData2"].CheckBox.Checked = true;
                return;
            }
            else
            {
                if (ctUsageData.InfoControls.ContainsKey("SendData2")) ctUsageData.InfoControls["SendData2"].Save();
                if (PWSettings.DoNotSendData)
                {
                    // An opt-out also turns off personal info sending.
                    PWSettings.DoNotSendInfo = true;
                    PWPersonalInfo.GetByName("SendInfo").Value = "False";
                }
            }

            if (!PWPortal.CheckServerConnection())
            {
                try
                {
                    PWSetting.GetByName("LicenseConfirmed").Bool = true;
                    PWSetting.GetByName("ConfirmedV2").Bool = true;
                }
                catch { }

                Wizard.GotoPage("FinishPage");                
            }
            else
            {
                e.Cancel = false;
                
            }
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            if (Visible)
            {
                // Re-enables Back and Next every 200 ms while visible, and the timer stops itself
                // once the page is hidden.
                Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
            }
            else
            {
                tmStatus.Stop();
            }
        }
    }
}
