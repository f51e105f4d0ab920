/*
 * Wizard page for manual license activation. When shown, it reads the key from the wizard
 * settings, shows the activation address and leaves only Cancel enabled. The link label and the
 * Copy button both build an activation link from the license that the portal returns for the key's
 * hash. Activate checks the typed code against a hash of the language and that license hash. On a
 * match it stores the license and goes to the LinkMC2NC page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Util;

namespace ValdeTor.Pages {
  public class ManuallyActivate : ConfigWizardPage {
    private IContainer           components;
    private PWRtfBox             pwRtfBox1;
    private PWTextBox            tbActivationCode;
    private LinkLabel            lkActivationPage;
    private PWImageControl       btActivate;
    private PWRtfBox             pwRtfBox2;
    private PWTextButton         btCopyLink;

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ManuallyActivate));
      pwRtfBox1 = new PWRtfBox();
      tbActivationCode = new PWTextBox();
      lkActivationPage = new LinkLabel();
      btActivate = new PWImageControl();
      pwRtfBox2 = new PWRtfBox();
      btCopyLink = new PWTextButton();
      SuspendLayout();
      // 
      // pwRtfBox1
      // 
      pwRtfBox1.Dock = DockStyle.Top;
      pwRtfBox1.Location = new Point(4, 0);
      pwRtfBox1.Name = "pwRtfBox1";
      pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Manually activate\\}\\par\r\n}\r\n";
      pwRtfBox1.Size = new Size(492, 63);
      pwRtfBox1.TabIndex = 25;
      // 
      // tbActivationCode
      // 
      tbActivationCode.Location = new Point(7, 150);
      tbActivationCode.Multiline = true;
      tbActivationCode.Name = "tbActivationCode";
      tbActivationCode.Size = new Size(486, 71);
      tbActivationCode.TabIndex = 26;
      // 
      // lkActivationPage
      // 
      lkActivationPage.AutoSize = true;
      lkActivationPage.Dock = DockStyle.Top;
      lkActivationPage.Location = new Point(4, 63);
      lkActivationPage.Name = "lkActivationPage";
      lkActivationPage.Padding = new Padding(0, 10, 0, 10);
      lkActivationPage.Size = new Size(55, 33);
      lkActivationPage.TabIndex = 27;
      lkActivationPage.TabStop = true;
      lkActivationPage.Text = "linkLabel1";
      lkActivationPage.LinkClicked += new LinkLabelLinkClickedEventHandler(lkActivationPage_LinkClicked);
      // 
      // btActivate
      // 
      btActivate.BackColor = Color.Transparent;
      btActivate.Enabled = false;
      btActivate.Font = Valnelix.UI.Util.Font;
      btActivate.ForeColor = Color.Black;
      btActivate.Image = ((Image)(resources.GetObject("btActivate.Image")));
      btActivate.ImageInflation = 0;
      btActivate.ImageOnControl = ImageLayout.None;
      btActivate.Location = new Point(403, 236);
      btActivate.Name = "btActivate";
      btActivate.Size = new Size(90, 21);
      btActivate.StatusLocation = new Point(0, 0);
      btActivate.StatusSize = 0;
      btActivate.TabIndex = 34;
      btActivate.TextOnImage = TextImageRelation.Overlay;
      btActivate.TextTop = 0;
      btActivate.Title = "{Activate}";
      btActivate.Click += new System.EventHandler(btActivate_Click);
      // 
      // pwRtfBox2
      // 
      pwRtfBox2.Dock = DockStyle.Top;
      pwRtfBox2.Location = new Point(4, 96);
      pwRtfBox2.Name = "pwRtfBox2";
      pwRtfBox2.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Copy activation code.\\}\\par\r\n}\r\n";
      pwRtfBox2.Size = new Size(492, 53);
      pwRtfBox2.TabIndex = 35;
      // 
      // btCopyLink
      // 
      btCopyLink.BackColor = Color.Transparent;
      btCopyLink.Font = new Font(Valnelix.UI.Util.FontName, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      btCopyLink.ForeColor = Color.Black;
      btCopyLink.Image = ((Image)(resources.GetObject("btCopyLink.Image")));
      btCopyLink.ImageInflation = 0;
      btCopyLink.ImageOnControl = ImageLayout.None;
      btCopyLink.Location = new Point(403, 71);
      btCopyLink.Margin = new Padding(0);
      btCopyLink.Name = "btCopyLink";
      btCopyLink.Size = new Size(90, 22);
      btCopyLink.StatusLocation = new Point(0, 0);
      btCopyLink.StatusSize = 0;
      btCopyLink.TabIndex = 36;
      btCopyLink.TextOnImage = TextImageRelation.Overlay;
      btCopyLink.TextTop = 0;
      btCopyLink.Title = "{Copy}";
      btCopyLink.Click += new System.EventHandler(btCopyLink_Click);
      // 
      // ManuallyActivate
      // 
      Controls.Add(btCopyLink);
      Controls.Add(tbActivationCode);
      Controls.Add(pwRtfBox2);
      Controls.Add(btActivate);
      Controls.Add(lkActivationPage);
      Controls.Add(pwRtfBox1);
      Name = "ManuallyActivate";
      OnShow += new PWWizardPage.PageHandledEventHandler(PWManuallyActivate_OnShow);
      ResumeLayout(false);
      PerformLayout();
    }

    /// <summary>
    /// Empty until the page is shown; Activate stays disabled until OnShow has filled it.
    /// </summary>
    internal string _key = "";

    public ManuallyActivate() {
      InitializeComponent();
    }

    private void PWManuallyActivate_OnShow(object sender, PageHandledEventArgs e) {
      if (!Visible) return;
      _key = Wizard.WizardData.Settings["key"].ToString();

      if (!PWLicense.CheckSum(_key)) 
        Wizard.GoBack();

      lkActivationPage.Text = PWSettings.ActivationUrl;
      // With only Cancel enabled, the page is left either by a successful activation or by
      // cancelling.
      Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
      btActivate.Enabled = true;
    }

    private void btActivate_Click(object sender, System.EventArgs e) {
      var hash = PWLicense.Hash(_key);

      PWLicense license = PWPortal.StoreLicenseHash(hash) ? PWPortal.License : null;
      if (license == null) {
        PWMessageBox.Show(this, "{Invalid activation code}", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The expected code is the MD5 of language, license hash and language again; the typed text
      // is trimmed and upper-cased, then compared exactly.
      var unHashedCode = PWBin.MD5(PWSettings.Language + license.hash + PWSettings.Language);
      var enteredCode = tbActivationCode.Text.Trim().ToUpper();

      if (enteredCode != unHashedCode) {
        PWMessageBox.Show(this, "{Invalid activation code}", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      PWSetting.GetByName("LicenseHash").String   = license.hash;
      PWSetting.GetByName("LicenseConfirmed").Bool = true;
      PWPortal.License = license;

      PWSettings.DoNotSendData     = true;
      PWSettings.DoNotSendInfo     = true;
      Wizard.GotoPage("LinkMC2NC");
    }

    private string CreateActivationLink() {
      var hash = PWLicense.Hash(_key);

      // If the portal does not store the hash, no link is built and null comes back.
      PWLicense license = PWPortal.StoreLicenseHash(hash) ? PWPortal.License : null;

      if (license == null)
        return null;
      // Unlike the Activate check, this hash also takes in the brand name.
      var code = PWBin.MD5(PWSettings.Language + license.hash + PWSettings.ApplicationBrandName + PWSettings.Language);

      // The indexes are out of order: key={4} gets the license hash and code={3} gets ten
      // characters starting at index 10; Substring throws if the hash is shorter than 20.
      var format = "{0}?lang={1}&key={4}&brand={2}&code={3}";

      return string.Format(format, PWSettings.ActivationUrl, PWSettings.Language, PWSettings.ApplicationBrandName,
                           code.Substring(10, 10), license.hash);
    }

    private void lkActivationPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // A null link or a failed start ends in the catch, which shows the exception message.
      try {
        var link = CreateActivationLink();
        Process.Start(link);
      } catch (Exception ex) {
        PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void btCopyLink_Click(object sender, System.EventArgs e) {
      try {
        // A null link makes SetText throw, so the success box is not shown.
        var link = CreateActivationLink();
        Clipboard.SetText(link, TextDataFormat.UnicodeText);
        PWMessageBox.Show(this, "{Link copied to clipboard.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
      } catch (Exception ex) {
        PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
