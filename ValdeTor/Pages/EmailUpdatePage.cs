/*
 * Wizard page that gathers an email address and an update opt-in and sends them to the portal
 * before the wizard moves on. Two settings, DoNotSendInfo and DoNotSendData, decide which fields
 * the panel shows and what they are reset to each time the page is shown. EnableEmailUpdate ties
 * whether the email box is enabled to the ReceiveUpdate checkbox, and it runs again whenever that
 * checkbox changes. On leaving, the two fields are saved and the personal info is sent; a failed
 * save or send cancels the move to the next page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valnelix.Images;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Net;
using Valnelix.IO.Remote;
using System.Windows.Forms;
using ValdeTor.Controls;

namespace ValdeTor.Pages
{
    public class EmailUpdatePage : ConfigWizardPage
    {
        private IContainer components;
        private PersonalInfoPanel ctEmailUpdate;

        /// <summary>
        /// Field names passed to the panel's Setup; chosen again from the settings each time the
        /// page is shown.
        /// </summary>
        List<string> _eufldnames;
        public EmailUpdatePage()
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
            this.ctEmailUpdate = new PersonalInfoPanel();
            this.SuspendLayout();
            // 
            // ctEmailUpdate
            // 
            this.ctEmailUpdate.BackColor = Color.Transparent;
            this.ctEmailUpdate.Dock = DockStyle.Fill;
            this.ctEmailUpdate.IsValid = false;
            this.ctEmailUpdate.Location = new Point(4, 0);
            this.ctEmailUpdate.Name = "ctEmailUpdate";
            this.ctEmailUpdate.Padding = new Padding(0, 0, 0, 10);
            this.ctEmailUpdate.Size = new Size(492, 270);
            this.ctEmailUpdate.TabIndex = 1;
            this.ctEmailUpdate.CheckChanged += new EventHandler(this.ctEmailUpdate_CheckChanged);
            // 
            // EmailUpdatePage
            // 
            this.Controls.Add(this.ctEmailUpdate);
            this.Name = "EmailUpdatePage";
            this.BeforeNextPage += new PWWizardPage.PageCancelEventHandler(this.EmailUpdatePage_BeforeNextPage);
            this.OnShow += new PWWizardPage.PageHandledEventHandler(this.EmailUpdatePage_OnShow);
            this.ResumeLayout(false);
        }

        private void EmailUpdatePage_OnShow(object sender, PageHandledEventArgs e)
        {
            // The handler does nothing unless the page is visible.
            if (Visible)
            {
                if (PWSettings.DoNotSendData)
                {
                    Wizard.CurrentIndicatorTitle = _T("{Activate}");
                }
                else
                {
                    Wizard.CurrentIndicatorTitle = _T("{Email}");
                }
                // DoNotSendInfo and DoNotSendData both true gives NoDataNames, DoNotSendInfo alone
                // gives NoInfoNames, and DoNotSendInfo false gives WithInfoNames whatever
                // DoNotSendData is.
                _eufldnames = PWSettings.DoNotSendInfo ? (PWSettings.DoNotSendData ? PWSettings.NoDataNames : PWSettings.NoInfoNames) : PWSettings.WithInfoNames;
                ctEmailUpdate.Setup(0,false,_eufldnames);
                // Runs after Setup, so it acts on the controls built from the chosen names.
                EnableEmailUpdate();

                if (PWSettings.DoNotSendInfo)
                {
                    if (PWSettings.DoNotSendData)
                    {
                        // With nothing to send, the email is cleared and the opt-in unchecked;
                        // both keys must be in NoDataNames or the indexer lookup fails.
                        ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                        ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked = false;
                    }
                    else 
                    {
                        // Clears a Constants.NODATAEMAIL value written by an earlier
                        // BeforeNextPage and checks the opt-in by default; the key checks allow a
                        // name list that lacks these fields.
                        if (ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL) ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                        if (ctEmailUpdate.InfoControls.ContainsKey("ReceiveUpdate")) ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked = true;
                        if (ctEmailUpdate.InfoControls.ContainsKey("EmailAddress_text")) ctEmailUpdate.InfoControls["EmailAddress_text"].Visible = true;
                    }
                }
            }
        }
        private void EnableEmailUpdate()
        {
            // When no data is sent, the fields keep the state OnShow gave them.
            if (PWSettings.DoNotSendData) return;
            if (ctEmailUpdate.InfoControls.ContainsKey("EmailAddress"))
            {
                
                    ctEmailUpdate.InfoControls["EmailAddress"].Visible = true;
                    // The email box is enabled only when ReceiveUpdate exists and is checked; for
                    // example, an unchecked box disables the email field and sets its Text to
                    // empty.
                    if (ctEmailUpdate.InfoControls.ContainsKey("ReceiveUpdate") && ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked)
                    {
                        if (ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL) // no email, empty it
                        {
                            ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                        }
                        ctEmailUpdate.InfoControls["EmailAddress"].Enabled = true;
                    }
                    else 
                    {
                        ctEmailUpdate.InfoControls["EmailAddress"].Text = "";
                        ctEmailUpdate.InfoControls["EmailAddress"].Enabled = false;
                    }
            }

        }
        #region control events
        private void ctEmailUpdate_CheckChanged(object sender, EventArgs e)
        {
            // Events raised while the page is hidden are ignored.
            if (!Visible) return;
            PersonalInfoTextBox c = (PersonalInfoTextBox)sender;
            // The name is compared in lower case, so only the ReceiveUpdate control reaches the
            // save-then-enable step.
            switch (c.Name.ToLower())
            {
                case "receiveupdate":
                    ((PersonalInfoTextBox)sender).Save();
                    EnableEmailUpdate();
                    break;
            }
        }
        #endregion

        private void EmailUpdatePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When no data is sent, or info is withheld and the opt-in is unchecked,
            // Constants.NODATAEMAIL is written into the email box, so that is the value saved.
            if (PWSettings.DoNotSendData || (PWSettings.DoNotSendInfo && !ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked))
                ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = Constants.NODATAEMAIL;

            // A false result from saving these two fields cancels the page change and skips the
            // send.
            if (!ctEmailUpdate.Save("ReceiveUpdate", "EmailAddress")) e.Cancel = true;

            if (!e.Cancel)
            {
                try
                {
                    PWPortal.SendPersonalInfo(false);
                }
                catch (PWPortalException pe)
                {
                    // Portal errors show their error code and translated message; any error
                    // cancels navigation.
                    PWMessageBox.Show(this, string.Format("{0}\n{1}: {2}", _T("{An error occured}"), pe.ErrorCode, _T(pe.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                }
            }
            try
            {
                // Runs whether or not the page change was cancelled; any exception here is
                // swallowed.
                PWSetting ps = PWSetting.GetByName("LicenseConfirmed");
                ps.Bool = true;

                ps = PWSetting.GetByName("ConfirmedV2");
                ps.Bool = true;
            }
            catch { }
        }
    }
}
