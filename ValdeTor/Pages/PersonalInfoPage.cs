/*
 * Wizard page that shows a personal-information panel and picks the next page from its SendInfo
 * checkbox. When shown, it sets up the panel with the configured field names and applies the
 * checkbox state to the other fields and to DoNotSendInfo. On Next, it saves the panel, then jumps
 * to UsageDataPage if info is not to be sent. Otherwise it copies the postal code into the data
 * postal code, flushes the storage cache and jumps to EmailUpdatePage.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Valnelix.Net;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Wizard page for entering personal information.
    /// </summary>
    public class PersonalInfoPage : ConfigWizardPage
    {
        private System.ComponentModel.IContainer components;
        private ValdeTor.Controls.PersonalInfoPanel ctPersonalInfo;
        private System.Windows.Forms.Timer tmStatus;

        public PersonalInfoPage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        #region Wizard events

        /// <summary>
        /// OnShow fires both when the page appears and when it is hidden; Visible tells the two
        /// apart, so the timer runs only while the page is on screen.
        /// </summary>
        private void PersonalInfoPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                ctPersonalInfo.Setup(0, false, Valnelix.Settings.PWSettings.PersonalInfoNames);
                ctPersonalInfo.Height += 8;
                EnablePersonalInfo();
                tmStatus.Start();
            }
            else
            {
                tmStatus.Stop();
            }
        }

        void EnablePersonalInfo()
        {
            ctPersonalInfo.Enabled = true;
            ctPersonalInfo.InfoControls["EmailAddress"].Visible = true;
            // Without a SendInfo control, the flag and the other fields are left as they are, and
            // only the email field is made visible.
            if (!ctPersonalInfo.InfoControls.ContainsKey("SendInfo")) return;
            // A checked box means send, so every other listed field that exists is enabled only
            // while it is checked.
            Valnelix.Settings.PWSettings.DoNotSendInfo = !ctPersonalInfo.InfoControls["SendInfo"].CheckBox.Checked;
            foreach (string nm in Valnelix.Settings.PWSettings.PersonalInfoNames)
            {
                if (nm == "SendInfo") continue;
                if (ctPersonalInfo.InfoControls.ContainsKey(nm))
                    ctPersonalInfo.InfoControls[nm].Enabled = !Valnelix.Settings.PWSettings.DoNotSendInfo;
            }
            // The email box is emptied when the user opts out or when it holds the NODATAEMAIL
            // placeholder.
            if (Valnelix.Settings.PWSettings.DoNotSendInfo || ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text == Valnelix.Settings.Constants.NODATAEMAIL)
                ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text = "";
        }

        private void ctPersonalInfo_CheckChanged(object sender, EventArgs e)
        {
            ValdeTor.Controls.PersonalInfoTextBox c = (ValdeTor.Controls.PersonalInfoTextBox)sender;
            // The name is lower-cased before the match, so a control named SendInfo in any casing
            // saves itself and then reapplies the enable rules.
            switch (c.Name.ToLower())
            {
                case "sendinfo":
                    c.Save();
                    EnablePersonalInfo();
                    break;
            }
        }

        private void PersonalInfoPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The wizard's own advance is always cancelled, so the page either stays put or moves
            // by an explicit GotoPage.
            e.Cancel = true;
            // A false result from Save keeps the user on this page.
            if (!ctPersonalInfo.Save("SendInfo")) return;
            if (Valnelix.Settings.PWSettings.DoNotSendInfo)
            {
                Wizard.GotoPage("UsageDataPage");
                return;
            }
            Valnelix.Settings.PWSettings.DoNotSendData = false;
            PWPersonalInfo.GetByName("DataPostalCode").Value = PWPersonalInfo.GetByName("PostalCode").Value;
            PWClassObject.FlushStorageCache("PersonalInfoPage");
            Wizard.GotoPage("EmailUpdatePage");
        }
        #endregion

        private void tmStatus_Tick(object sender, EventArgs e)
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The components container owns tmStatus, so disposing it also releases the timer.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region ComponentList
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctPersonalInfo = new ValdeTor.Controls.PersonalInfoPanel();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // ctPersonalInfo
            // 
            this.ctPersonalInfo.BackColor = System.Drawing.Color.Transparent;
            this.ctPersonalInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctPersonalInfo.IsValid = false;
            this.ctPersonalInfo.Location = new System.Drawing.Point(4, 0);
            this.ctPersonalInfo.Name = "ctPersonalInfo";
            this.ctPersonalInfo.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.ctPersonalInfo.Size = new System.Drawing.Size(484, 270);
            this.ctPersonalInfo.TabIndex = 1;
            this.ctPersonalInfo.CheckChanged += new System.EventHandler(this.ctPersonalInfo_CheckChanged);
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 200;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // PersonalInfoPage
            // 
            this.Controls.Add(this.ctPersonalInfo);
            this.Name = "PersonalInfoPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.PersonalInfoPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PersonalInfoPage_OnShow);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
