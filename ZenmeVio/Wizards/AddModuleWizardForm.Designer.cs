namespace ZenmeVio.Wizards
{
    partial class AddModuleWizardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AddModuleWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(742, 548);
            this.Name = "AddModuleWizardForm";
            this.Text = "{Add modules}";
            this.CancelPressed += new System.EventHandler(this.AddModuleWizardForm_CancelPressed);
            this.FinishPressed += new System.EventHandler(this.AddModuleWizardForm_FinishPressed);
            this.HelpPressed += new System.EventHandler(this.AddModuleWizardForm_HelpPressed);
            this.LicenseClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddModuleWizardForm_LicenseClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddModuleWizardForm_FormClosing);
            this.Load += new System.EventHandler(this.AddModuleWizardForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        internal ValdeTor.Pages.SelectNetworkPage pgSelectNetworkPage;
        internal ValdeTor.Pages.EnterStretchSmileIdPage pgEnterStretchSmileIdPage;
        internal ValdeTor.Pages.EnterIDsPage pgEnterIDsPage;
        internal ValdeTor.Pages.UnknownModulesPage pgUnknownModulesPage;
        internal ValdeTor.Pages.ConfigureModulePage pgConfigureModulePage;
        internal ValdeTor.Pages.ConfigureSedPage pgConfigureSedPage;
        internal ZenmeVio.Wizards.Pages.FinishPage pgFinishPage;
    }
}
