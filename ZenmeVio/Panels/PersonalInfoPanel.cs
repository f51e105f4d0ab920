/*
 * Shows the personal info fields of a PersonalInfoPanel control on a settings page and stores them
 * when Save is pressed. The fields are set up again on every Init and are read-only when
 * PWSettings.ReadOnly is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Settings page of the personal info: the configuration wizard's personal info fields
    /// (ValdeTor.Controls.PersonalInfoPanel); Save stores them.
    /// </summary>
    public class PersonalInfoPanel : PWSubPanel
    {
        private System.ComponentModel.IContainer components;
        private ValdeTor.Controls.PersonalInfoPanel ctPersonalInfo;
        private PWPanel pnButtons;
        private PWTextButton btSave;

        public PersonalInfoPanel()
        {
            InitializeComponent();
        }

        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            // the fields are read again each time the page is shown
            ctPersonalInfo.Setup(0, PWSettings.ReadOnly, PWSettings.PersonalInfoNames);
            // In read-only mode, Save is disabled as well.
            btSave.Enabled = !PWSettings.ReadOnly;
            if (firsttime)
                GetTabOrder().AddToTabOrder(ctPersonalInfo, btSave);
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // When the control rejects its fields, the user is told and nothing is flushed.
            if (!ctPersonalInfo.Save())
            {
                PWMessageBox.Show(this, "{Please correct the personal info.}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // Flushes the storage cache only after a successful save.
            PWClassObject.FlushStorageCache("PersonalInfoPanel.btSave_Click");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ctPersonalInfo = new ValdeTor.Controls.PersonalInfoPanel();
            pnButtons = new PWPanel();
            btSave = new PWTextButton();
            pnButtons.SuspendLayout();
            SuspendLayout();
            // 
            // ctPersonalInfo
            // 
            ctPersonalInfo.Dock = DockStyle.Fill;
            ctPersonalInfo.Name = "ctPersonalInfo";
            ctPersonalInfo.Padding = new Padding(20, 10, 20, 0);
            ctPersonalInfo.TabIndex = 0;
            // 
            // btSave
            // 
            btSave.Location = new Point(23, 10);
            btSave.Name = "btSave";
            btSave.TabIndex = 0;
            btSave.Title = "{Save}";
            btSave.Click += btSave_Click;
            // 
            // pnButtons
            // 
            pnButtons.Controls.Add(btSave);
            pnButtons.Dock = DockStyle.Bottom;
            pnButtons.Name = "pnButtons";
            pnButtons.Size = new Size(946, 40);
            pnButtons.TabIndex = 1;
            // 
            // PersonalInfoPanel
            // 
            Controls.Add(ctPersonalInfo);
            Controls.Add(pnButtons);
            Name = "PersonalInfoPanel";
            Size = new Size(946, 604);
            Title = "{Settings / Personal info}";
            pnButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
