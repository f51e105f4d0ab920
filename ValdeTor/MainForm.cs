using System.IO;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Forms;
using ValdeTor.Pages;

namespace ValdeTor {
  public class MainForm : WizardForm {
    #region Designer Generated Code
    internal Pages.WelcomePage pgWelcomePage;
    internal Pages.EnterLicensePage pgEnterLicense;
    internal Pages.ManuallyActivate pgManuallyActivate;
    internal Pages.ProxySettingsPage pgProxySettingsPage;
    internal Pages.PlugInPage pgPlugInPage;
    internal Pages.EnterStretchSmileIdPage pgEnterStretchSmileIdPage;
    internal Pages.LinkMC2NC pgLinkMC2NC;
    internal Pages.SelectNetworkPage pgSelectNetworkPage;
    internal Pages.EnterIDsPage pgEnterIDsPage;
    internal Pages.UnknownModulesPage pgUnknownModulesPage;
    internal Pages.ConfigureModulePage pgConfigureModulePage;
    internal Pages.ConfigureSedPage pgConfigureSedPage;
    internal Pages.TariffSetupPage pgTariffSetupPage;
    internal Pages.EmailUpdatePage pgEmailUpdatePage;
    internal Pages.UsageDataPage pgUsageDataPage;
    internal Pages.FinishPage pgFinishPage;
    private System.ComponentModel.IContainer components;

    public string Portname { get; set; }
    public string NCMac { get; set; }
    public string Key { get; set; }

    public MainForm() {
      InitializeComponent();

      if (DesignMode) {
        return;
      }

      Util.Init(this);

      WizardData = new ConfigWizardData();
      CreatePages();
    }

    private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
      PWCore.onIOActivity -= new PWCore.IOActivityHandler(PWCore_onIOActivity);
      Util.Exit();
      PWCore.Exit();
    }

    /// <summary>
    /// Prepares the wizard pages. It is safe to assume that none of the wizard pages exist yet.
    /// </summary>
    public override void Init(bool firsttime) {
      base.Init(firsttime);

      if (!firsttime) {
        return;
      }
 
      lbVersion.Text = PWSettings.ApplicationVersion;

      if (PWSettings.ValidateOnly) {
        GotoPage(pgEnterLicense);
      }
    }

    /// <summary>
    /// Creates the wizard pages.
    /// </summary>
    private void CreatePages() {
      int pageindex = 0; 
      //----------------------------------------------------------------------------------------------------
      // Create pages
      //----------------------------------------------------------------------------------------------------
      // 0
      pgWelcomePage = new ValdeTor.Pages.WelcomePage();
      pgWelcomePage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgWelcomePage.IndicatorText = "{Welcome}";
      pgWelcomePage.Location = new System.Drawing.Point(237, 128);
      pgWelcomePage.Margin = new System.Windows.Forms.Padding(0);
      pgWelcomePage.Name = "WelcomePage";
      pgWelcomePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgWelcomePage.Size = new System.Drawing.Size(500, 270);
      pgWelcomePage.PageIndex = pageindex++;

      AddPage(pgWelcomePage);

      // 1
      pgEnterLicense = new ValdeTor.Pages.EnterLicensePage();
      pgEnterLicense.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgEnterLicense.IndicatorText = "{License}";
      pgEnterLicense.Location = new System.Drawing.Point(237, 128);
      pgEnterLicense.Margin = new System.Windows.Forms.Padding(0);
      pgEnterLicense.Name = "EnterLicence";
      pgEnterLicense.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgEnterLicense.Size = new System.Drawing.Size(500, 270);
      pgEnterLicense.PageIndex = pageindex;
      AddPage(pgEnterLicense);
      
      // 2
      pgProxySettingsPage = new ValdeTor.Pages.ProxySettingsPage();
      pgProxySettingsPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgProxySettingsPage.IndicatorText = "{Proxy settings}";
      pgProxySettingsPage.Location = new System.Drawing.Point(237, 128);
      pgProxySettingsPage.Margin = new System.Windows.Forms.Padding(0);
      pgProxySettingsPage.Name = "ProxySettingsPage";
      pgProxySettingsPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgProxySettingsPage.Size = new System.Drawing.Size(500, 270);
      pgProxySettingsPage.PageIndex = pageindex++;
      pgProxySettingsPage.Hidden = true;

      AddPage(pgProxySettingsPage);

      // 3
      pgManuallyActivate = new ValdeTor.Pages.ManuallyActivate();
      pgManuallyActivate.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgManuallyActivate.IndicatorText = "{Activate}";
      pgManuallyActivate.Location = new System.Drawing.Point(237, 128);
      pgManuallyActivate.Margin = new System.Windows.Forms.Padding(0);
      pgManuallyActivate.Name = "ManuallyActivate";
      pgManuallyActivate.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgManuallyActivate.Size = new System.Drawing.Size(500, 270);
      pgManuallyActivate.PageIndex = pageindex++;
      pgManuallyActivate.Hidden = true;
      AddPage(pgManuallyActivate);

      // 4
      pgPlugInPage = new ValdeTor.Pages.PlugInPage();
      pgPlugInPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgPlugInPage.IndicatorText = "{Preparation}";
      pgPlugInPage.Location = new System.Drawing.Point(237, 128);
      pgPlugInPage.Margin = new System.Windows.Forms.Padding(0);
      pgPlugInPage.Name = "PlugInPage";
      pgPlugInPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgPlugInPage.Size = new System.Drawing.Size(500, 270);
      pgPlugInPage.PageIndex = pageindex++;

      AddPage(pgPlugInPage);

      // 5
      pgEnterStretchSmileIdPage = new ValdeTor.Pages.EnterStretchSmileIdPage();
      pgEnterStretchSmileIdPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgEnterStretchSmileIdPage.IndicatorText = "{Smile or Stretch ID}";
      pgEnterStretchSmileIdPage.Location = new System.Drawing.Point(237, 128);
      pgEnterStretchSmileIdPage.Margin = new System.Windows.Forms.Padding(0);
      pgEnterStretchSmileIdPage.Name = "EnterStretchSmileId";
      pgEnterStretchSmileIdPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgEnterStretchSmileIdPage.Size = new System.Drawing.Size(500, 270);
      pgEnterStretchSmileIdPage.PageIndex = pageindex++;
      pgEnterStretchSmileIdPage.Hidden = false;

      AddPage(pgEnterStretchSmileIdPage);

      // 6
      pgSelectNetworkPage = new ValdeTor.Pages.SelectNetworkPage();
      pgSelectNetworkPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgSelectNetworkPage.IndicatorText = "{Select network}";
      pgSelectNetworkPage.Location = new System.Drawing.Point(237, 128);
      pgSelectNetworkPage.Margin = new System.Windows.Forms.Padding(0);
      pgSelectNetworkPage.Name = "SelectNetworkPage";
      pgSelectNetworkPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgSelectNetworkPage.Size = new System.Drawing.Size(500, 210);
      pgSelectNetworkPage.PageIndex = pageindex++;
      pgSelectNetworkPage.Hidden = true;

      PWTranslator.TranslateControls(pgSelectNetworkPage);
      AddPage(pgSelectNetworkPage);

      // 6
      pgLinkMC2NC = new ValdeTor.Pages.LinkMC2NC();
      pgLinkMC2NC.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgLinkMC2NC.IndicatorText = "{MC and NC}";
      pgLinkMC2NC.Location = new System.Drawing.Point(237, 128);
      pgLinkMC2NC.Margin = new System.Windows.Forms.Padding(0);
      pgLinkMC2NC.Name = "LinkMC2NC";
      pgLinkMC2NC.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgLinkMC2NC.Size = new System.Drawing.Size(500, 270);
      pgLinkMC2NC.PageIndex = pageindex++;

      AddPage(pgLinkMC2NC);

      // 7
      pgEnterIDsPage = new ValdeTor.Pages.EnterIDsPage();
      pgEnterIDsPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgEnterIDsPage.IndicatorText = "{Modules}";
      pgEnterIDsPage.Location = new System.Drawing.Point(237, 128);
      pgEnterIDsPage.Margin = new System.Windows.Forms.Padding(0);
      pgEnterIDsPage.Name = "EnterIDsPage";
      pgEnterIDsPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgEnterIDsPage.Size = new System.Drawing.Size(500, 270);
      pgEnterIDsPage.PageIndex = pageindex;

      AddPage(pgEnterIDsPage);

      // 8
      pgUnknownModulesPage = new ValdeTor.Pages.UnknownModulesPage();
      pgUnknownModulesPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgUnknownModulesPage.IndicatorText = "{Modules}";
      pgUnknownModulesPage.Location = new System.Drawing.Point(237, 128);
      pgUnknownModulesPage.Margin = new System.Windows.Forms.Padding(0);
      pgUnknownModulesPage.Name = "UnknownModulesPage";
      pgUnknownModulesPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgUnknownModulesPage.Size = new System.Drawing.Size(500, 270);
      pgUnknownModulesPage.PageIndex = pageindex++;

      pgUnknownModulesPage.Hidden = true;
      AddPage(pgUnknownModulesPage);

      // 9
      pgConfigureModulePage = new ValdeTor.Pages.ConfigureModulePage();
      pgConfigureModulePage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgConfigureModulePage.IndicatorText = "{Assign meters}";
      pgConfigureModulePage.Location = new System.Drawing.Point(237, 128);
      pgConfigureModulePage.Margin = new System.Windows.Forms.Padding(0);
      pgConfigureModulePage.Name = "ConfigureModulePage";
      pgConfigureModulePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgConfigureModulePage.Size = new System.Drawing.Size(500, 270);
      pgConfigureModulePage.PageIndex = pageindex++;
      AddPage(pgConfigureModulePage);

      // 10
      pgConfigureSedPage = new ValdeTor.Pages.ConfigureSedPage();
      pgConfigureSedPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgConfigureSedPage.IndicatorText = "{Configure sensors}";
      pgConfigureSedPage.Location = new System.Drawing.Point(237, 128);
      pgConfigureSedPage.Margin = new System.Windows.Forms.Padding(0);
      pgConfigureSedPage.Name = "ConfigureSedPage";
      pgConfigureSedPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgConfigureSedPage.Size = new System.Drawing.Size(500, 270);
      pgConfigureSedPage.PageIndex = pageindex++;

      AddPage(pgConfigureSedPage);

      // 11
      pgTariffSetupPage = new ValdeTor.Pages.TariffSetupPage();
      pgTariffSetupPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgTariffSetupPage.IndicatorText = "{Power tariff}";
      pgTariffSetupPage.Location = new System.Drawing.Point(237, 128);
      pgTariffSetupPage.Margin = new System.Windows.Forms.Padding(0);
      pgTariffSetupPage.Name = "TariffSetupPage";
      pgTariffSetupPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgTariffSetupPage.Size = new System.Drawing.Size(500, 270);
      pgTariffSetupPage.PageIndex = pageindex++;

      AddPage(pgTariffSetupPage);

      // 12
      pgUsageDataPage = new ValdeTor.Pages.UsageDataPage();
      pgUsageDataPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgUsageDataPage.IndicatorText = "{Updates}";
      pgUsageDataPage.Location = new System.Drawing.Point(237, 128);
      pgUsageDataPage.Margin = new System.Windows.Forms.Padding(0);
      pgUsageDataPage.Name = "UsageDataPage";
      pgUsageDataPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgUsageDataPage.Size = new System.Drawing.Size(500, 270);
      pgUsageDataPage.PageIndex = pageindex++;

      AddPage(pgUsageDataPage);

      // 13
      pgEmailUpdatePage = new ValdeTor.Pages.EmailUpdatePage();
      pgEmailUpdatePage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgEmailUpdatePage.IndicatorText = "{Email}";
      pgEmailUpdatePage.Location = new System.Drawing.Point(237, 128);
      pgEmailUpdatePage.Margin = new System.Windows.Forms.Padding(0);
      pgEmailUpdatePage.Name = "EmailUpdatePage";
      pgEmailUpdatePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgEmailUpdatePage.Size = new System.Drawing.Size(500, 270);
      pgEmailUpdatePage.PageIndex = pageindex++;

      AddPage(pgEmailUpdatePage);

      // 14
      pgFinishPage = new ValdeTor.Pages.FinishPage();
      pgFinishPage.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      pgFinishPage.IndicatorText = "{Finish}";
      pgFinishPage.Location = new System.Drawing.Point(237, 128);
      pgFinishPage.Margin = new System.Windows.Forms.Padding(0);
      pgFinishPage.Name = "FinishPage";
      pgFinishPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      pgFinishPage.Size = new System.Drawing.Size(500, 270);
      pgFinishPage.PageIndex = pageindex++;

      AddPage(pgFinishPage);
    }
    #endregion

    private void MainForm_Load(object sender, System.EventArgs e) {
      SplashForm.Kill(); // If necessary
      PWCore.onIOActivity += new PWCore.IOActivityHandler(PWCore_onIOActivity);
      PWCore.Init(false, true);
      PWClassObject.DisableLazyWrite = true;

      if (!PWSettings.MinimizeWindow) {
        BringToFront();
        Activate();
      }
    }

    private int PWCore_onIOActivity(int cntr) {
      return base.ShowActivity(cntr);
    }

    private void MainForm_FinishPressed(object sender, System.EventArgs e) {
      // Finish pressed, make silent backup
      Program.SilentBackup();
      Close();
    }

    private void MainForm_CancelPressed(object sender, System.EventArgs e) {
      if (PWMessageBox.Show(this, "{Configuration is not finished.}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
        PWApplication.CancelParentApp();
        Close();
      }
    }

    private void MainForm_LicenseClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      FileInfo fi = PWSettings.LicenseAgreementPath;

      if (fi.Exists) {
        PWApplication.StartProgram(fi);
      } else {
        PWMessageBox.Show(this, _F("Could not find file '{0}'", fi.FullName), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void MainForm_HelpPressed(object sender, System.EventArgs e) {
      FileInfo fi = PWApplication.GetManual();

      if (fi.Exists) {
        PWApplication.StartProgram(fi);
      } else {
        PWMessageBox.Show(this, _F("Could not find file '{0}'", fi.FullName), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      SuspendLayout();
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      ClientSize = new System.Drawing.Size(742, 548);
      Name = "MainForm";
      Text = "{Configuration Wizard}";
      CancelPressed += new System.EventHandler(MainForm_CancelPressed);
      FinishPressed += new System.EventHandler(MainForm_FinishPressed);
      HelpPressed += new System.EventHandler(MainForm_HelpPressed);
      LicenseClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(MainForm_LicenseClicked);
      FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
      Load += new System.EventHandler(MainForm_Load);
      ResumeLayout(false);
    }
  }
}
