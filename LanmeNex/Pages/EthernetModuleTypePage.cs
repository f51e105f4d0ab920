/*
 * Lets the user browse, create, edit, delete and import Ethernet module type definitions held in
 * the wizard's shared ModuleSettingsXmlDoc. The definition combo lists EthernetSettings objects
 * read from that document, sometimes preceded by a "<New>" string placeholder. Selecting an entry
 * copies it into CurrentEthernetSetting and into the brand, model and remarks fields through
 * UpdateFields. Saving cleans and checks the fields, writes the setting back into the document,
 * points CurrentDevice at it and steps the wizard back. Importing merges definitions from another
 * XML file by GUID and then rebuilds the list.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Drawing;
using System.Windows.Forms;

using System.ComponentModel;

using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI;
using Valnelix.UI.Controls;

using Valnelix.Utils;
using Valnelix.Dal;

using Valnelix.ExternalDevices.Helpers;

namespace LanmeNex.Pages
{
  public class EthernetModuleTypePage : MeterWizardPage
  {
    public EthernetModuleTypePage()
    {
      InitializeComponent();
    }

    private void EthernetModuleTypePage_OnShow(object sender, PageHandledEventArgs e)
    {
      if (Visible)
      {
        // Next is left out, so only Back and Cancel stay enabled; leaving with a chosen type goes
        // through Save, which calls GoBack.
        Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel;

        // BuildList runs first so that ShowSetting can find the shared current setting among the
        // freshly loaded items.
        BuildList();
        ShowSetting(CurrentEthernetSetting);
      }
    }

    private void cbModuleTypeDefinition_SelectedIndexChanged(object sender, EventArgs e)
    {
      EthernetSettings setting = cbModuleTypeDefinition.SelectedItem as EthernetSettings;

      // The "<New>" placeholder is a string, so the cast gives null and New and Delete are
      // disabled while it is selected.
      btNew.Enabled = setting != null;
      btDelete.Enabled = setting != null && !setting.ReadOnly;

      // Skips reloading an item that is already current, and leaves the fields alone for the
      // placeholder, which btNew_Click resets itself.
      if (setting != null && setting.Guid != null && cbModuleTypeDefinition.SelectedItem != CurrentEthernetSetting)
        UpdateFields(cbModuleTypeDefinition.SelectedItem as EthernetSettings);
    }

    private void btSave_Click(object sender, EventArgs e)
    {
      if (SaveFields(CurrentEthernetSetting))
        Wizard.GoBack();
    }

    private void btDeleteTypeDefinition_Click(object sender, EventArgs e)
    {
      if (CurrentEthernetSetting == null)
        return;

      // Captured before removal; afterwards the same index points at the item that followed the
      // deleted one.
      int index = cbModuleTypeDefinition.SelectedIndex;

      WizardUtils.RemoveEthernetSettingElement(CurrentEthernetSetting, ModuleSettingsXmlDoc);

      cbModuleTypeDefinition.Items.Remove(cbModuleTypeDefinition.SelectedItem);

      // With nothing left, a placeholder is added so the page still has an item to edit.
      if (cbModuleTypeDefinition.Items.Count == 0)
      {
        btNew_Click(null, null);
        return;
      }

      // Clamps to the last item when the deleted one was last: deleting index 2 of three items
      // leaves two and selects index 1.
      cbModuleTypeDefinition.SelectedIndex = index < cbModuleTypeDefinition.Items.Count ? index : cbModuleTypeDefinition.Items.Count - 1;
      UpdateFields(cbModuleTypeDefinition.SelectedItem as EthernetSettings);
    }

    private void btLoadFile_Click(object sender, EventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();

      dialog.DefaultExt = ".xml";
      dialog.Filter = "*.xml|*.xml|*.*|*.*";
      dialog.CheckFileExists = true;
      dialog.FilterIndex = 0;

      if (dialog.ShowDialog() != DialogResult.OK)
        return;

      XmlDocument xml = new XmlDocument();
      // With no resolver, DTDs and external entities named in the chosen file are not fetched
      // while it loads.
      xml.XmlResolver = null;
      try
      {
        xml.Load(dialog.FileName);
      }
      catch (XmlException ex)
      {
        PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
      }

      int count = 0; int replaced = 0;
      foreach (EthernetSettings setting in WizardUtils.GetEthernetSettings(xml))
      {
        if (setting == null)
          continue;

        // A GUID already present in the shared document counts as replaced, any other as added;
        // both kinds are then written through SetEthernetSettingElement.
        if (WizardUtils.GetEthernetSettingByGUId(ModuleSettingsXmlDoc, setting.Guid) != null)
          replaced++;
        else
          count++;

        WizardUtils.SetEthernetSettingElement(setting, ModuleSettingsXmlDoc);
      }

      BuildList();
      ShowSetting(CurrentEthernetSetting);
      // Forces the first item, which raises SelectedIndexChanged and loads that item into the
      // fields when it differs from the current setting.
      cbModuleTypeDefinition.SelectedIndex = 0;

      PWMessageBox.Show(this, _F("{0} Types were added.\n{1} Types where replaced.", count, replaced), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// Updates the fields with the given settings.
    /// </summary>
    /// <param name="setting">The setting.</param>
    private void UpdateFields(EthernetSettings setting)
    {
      // A null setting stands for a new, empty definition shown under the entry at index 0.
      if (setting == null)
      {
        setting = new EthernetSettings("");
        cbModuleTypeDefinition.SelectedIndex = 0;
      }

      // This writes the shared wizard state, so SaveFields and other pages work on this same
      // object.
      CurrentEthernetSetting = setting;

      cbBrandName.SelectedItem = setting.Brand;
      tbModelType.Text = setting.Model;
      tbRemarks.Text = setting.Remarks;

      // Read-only definitions can be viewed but not edited, saved or deleted.
      cbBrandName.Enabled = !setting.ReadOnly;
      tbModelType.ReadOnly = setting.ReadOnly;
      tbRemarks.ReadOnly = setting.ReadOnly;
      btSave.Enabled = !setting.ReadOnly;
      btDelete.Enabled = !setting.ReadOnly;
    }

    /// <summary>
    /// Builds the list.
    /// </summary>
    private void BuildList()
    {
      // Only the definition list is cleared; brand names collect across calls and skip duplicates,
      // so a brand stays offered after its definitions are gone.
      cbModuleTypeDefinition.Items.Clear();
      cbModuleTypeDefinition.DisplayMember = "Name";

      foreach (EthernetSettings setting in WizardUtils.GetEthernetSettings(ModuleSettingsXmlDoc))
      {
        if (setting == null)
          continue;

        cbModuleTypeDefinition.Items.Add(setting);

        if (!cbBrandName.Items.Contains(setting.Brand))
          cbBrandName.Items.Add(setting.Brand);
      }

      // Guarantees at least one item, so callers can then set SelectedIndex to 0.
      if (cbModuleTypeDefinition.Items.Count == 0)
        btNew_Click(null, null);
    }

    /// <summary>
    /// Shows the given setting. Searches the list for be either the given setting or the same name.
    /// </summary>
    /// <param name="setting">The setting.</param>
    internal void ShowSetting(EthernetSettings setting)
    {
      if (setting == null)
      {
        // With no current setting the first item is shown, which is the placeholder when the list
        // was empty.
        cbModuleTypeDefinition.SelectedIndex = 0;
        UpdateFields(cbModuleTypeDefinition.SelectedItem as EthernetSettings);
        return;
      }

      // Names are compared without spaces or hyphens and ignoring case, so "Acme-X 100" matches
      // "acmex100"; an equal GUID also matches. The first match wins, and with none the selection
      // stays as it was.
      string name = setting.Name.Replace(" ", "").Replace("-", "").ToLower();

      foreach (object item in cbModuleTypeDefinition.Items)
      {
        EthernetSettings candidate = item as EthernetSettings;

        if (candidate == null)
          continue;

        string candidateName = candidate.Name.Replace(" ", "").Replace("-", "").ToLower();
        if (candidate.Guid == setting.Guid || candidateName == name)
        {
          cbModuleTypeDefinition.SelectedItem = item;
          UpdateFields(item as EthernetSettings);
          break;
        }
      }
    }

    /// <summary>
    /// Saves the fields. Fills the fields of the settings.
    /// </summary>
    /// <param name="setting">The setting.</param>
    /// <returns></returns>
    private bool SaveFields(EthernetSettings setting)
    {
      // Brand keeps only letters, digits and _ , . - while Model also keeps ; and :. For example,
      // brand "Ac me!" and model "X 100" become "Acme" and "X100", giving the name "Acme-X100".
      // The given setting is changed before the checks, so it keeps the cleaned values even when
      // false is returned.
      setting.Brand = System.Text.RegularExpressions.Regex.Replace(cbBrandName.Text, @"[^a-zA-Z0-9_\,\.\-]", "");
      setting.Model = System.Text.RegularExpressions.Regex.Replace(tbModelType.Text, @"[^a-zA-Z0-9_\.\,\;\:\-]", "");

      if (string.IsNullOrEmpty(setting.Brand))
      {
        PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Brand}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return false;
      }

      if (string.IsNullOrEmpty(setting.Model))
      {
        PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return false;
      }

      setting.Name = string.Format("{0}-{1}", setting.Brand, setting.Model);

      setting.Remarks = tbRemarks.Text;

      WizardUtils.SetEthernetSettingElement(setting, ModuleSettingsXmlDoc);

      // The device takes its model name and GUID from the setting just passed to the shared
      // document.
      CurrentDevice.Model = setting.Name;
      CurrentDevice.ModelGuid = setting.Guid;

      return true;
    }

    private void btNew_Click(object sender, EventArgs e)
    {
      // Inserted as a plain string; selecting it raises SelectedIndexChanged, which disables New
      // and Delete, and UpdateFields(null) then gives the page an empty current setting.
      cbModuleTypeDefinition.Items.Insert(0, _T("{<New>}"));
      cbModuleTypeDefinition.SelectedIndex = 0;
      UpdateFields(null);
    }

    private void tbModelType_TextChanged(object sender, EventArgs e)
    {
      // Wired to the brand combo's selection and typing and to the model text, this keeps the
      // selected entry's name in step with the fields. The model is cleaned with the brand's
      // character set here, so any ; or : that SaveFields keeps does not appear in this preview.
      string name = string.Format("{0}-{1}", System.Text.RegularExpressions.Regex.Replace(cbBrandName.Text, @"[^a-zA-Z0-9_\,\.\-]", "")
                                           , System.Text.RegularExpressions.Regex.Replace(tbModelType.Text, @"[^a-zA-Z0-9_\,\.\-]", ""));

      // The placeholder string is replaced by the preview text, while a stored definition has its
      // Name changed in place; reassigning the item makes the combo show the new text.
      if(cbModuleTypeDefinition.SelectedItem is string)
        cbModuleTypeDefinition.Items[cbModuleTypeDefinition.SelectedIndex] = name;
      else
      {
        EthernetSettings st = cbModuleTypeDefinition.SelectedItem as EthernetSettings;
        if (st != null)
        {
          st.Name = name;
          cbModuleTypeDefinition.Items[cbModuleTypeDefinition.SelectedIndex] = st;
        }
      }
    }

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

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetModuleTypePage));
      this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
      this.externalDeviceLabel = new System.Windows.Forms.Label();
      this.cbModuleTypeDefinition = new System.Windows.Forms.ComboBox();
      this.btDelete = new Valnelix.UI.Controls.PWImageControl();
      this.btNew = new Valnelix.UI.Controls.PWImageControl();
      this.btSave = new Valnelix.UI.Controls.PWImageControl();
      this.cbBrandName = new System.Windows.Forms.ComboBox();
      this.tbRemarks = new System.Windows.Forms.TextBox();
      this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
      this.tbModelType = new System.Windows.Forms.TextBox();
      this.externalDeviceModelLabel = new System.Windows.Forms.Label();
      this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
      this.btLoadFile = new Valnelix.UI.Controls.PWImageControl();
      this.SuspendLayout();
      // 
      // pwRtfBox1
      // 
      this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
      this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
      this.pwRtfBox1.Name = "pwRtfBox1";
      this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Ethernet module type definitions.\\}\\par\r\n}\r\n";
      this.pwRtfBox1.Size = new System.Drawing.Size(484, 59);
      this.pwRtfBox1.TabIndex = 1;
      // 
      // externalDeviceLabel
      // 
      this.externalDeviceLabel.AutoSize = true;
      this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
      this.externalDeviceLabel.Name = "externalDeviceLabel";
      this.externalDeviceLabel.Size = new System.Drawing.Size(44, 13);
      this.externalDeviceLabel.TabIndex = 67;
      this.externalDeviceLabel.Text = "{Name}";
      // 
      // cbModuleTypeDefinition
      // 
      this.cbModuleTypeDefinition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbModuleTypeDefinition.FormattingEnabled = true;
      this.cbModuleTypeDefinition.Location = new System.Drawing.Point(164, 62);
      this.cbModuleTypeDefinition.Name = "cbModuleTypeDefinition";
      this.cbModuleTypeDefinition.Size = new System.Drawing.Size(202, 21);
      this.cbModuleTypeDefinition.TabIndex = 0;
      this.cbModuleTypeDefinition.SelectedIndexChanged += new System.EventHandler(this.cbModuleTypeDefinition_SelectedIndexChanged);
      // 
      // btDelete
      // 
      this.btDelete.BackColor = System.Drawing.Color.Transparent;
      this.btDelete.Font = Valnelix.UI.Util.Font;
      this.btDelete.ForeColor = System.Drawing.Color.Black;
      this.btDelete.Image = ((System.Drawing.Image)(resources.GetObject("btDelete.Image")));
      this.btDelete.ImageInflation = 0;
      this.btDelete.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btDelete.Location = new System.Drawing.Point(260, 243);
      this.btDelete.Name = "btDelete";
      this.btDelete.Size = new System.Drawing.Size(90, 21);
      this.btDelete.StatusLocation = new System.Drawing.Point(0, 0);
      this.btDelete.StatusSize = 0;
      this.btDelete.TabIndex = 6;
      this.btDelete.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btDelete.TextTop = 0;
      this.btDelete.Title = "{Delete}";
      this.btDelete.Click += new System.EventHandler(this.btDeleteTypeDefinition_Click);
      // 
      // btNew
      // 
      this.btNew.BackColor = System.Drawing.Color.Transparent;
      this.btNew.Font = Valnelix.UI.Util.Font;
      this.btNew.ForeColor = System.Drawing.Color.Black;
      this.btNew.Image = ((System.Drawing.Image)(resources.GetObject("btNew.Image")));
      this.btNew.ImageInflation = 0;
      this.btNew.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btNew.Location = new System.Drawing.Point(164, 243);
      this.btNew.Name = "btNew";
      this.btNew.Size = new System.Drawing.Size(90, 21);
      this.btNew.StatusLocation = new System.Drawing.Point(0, 0);
      this.btNew.StatusSize = 0;
      this.btNew.TabIndex = 5;
      this.btNew.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btNew.TextTop = 0;
      this.btNew.Title = "{New}";
      this.btNew.Click += new System.EventHandler(this.btNew_Click);
      // 
      // btSave
      // 
      this.btSave.BackColor = System.Drawing.Color.Transparent;
      this.btSave.Font = Valnelix.UI.Util.Font;
      this.btSave.ForeColor = System.Drawing.Color.Black;
      this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
      this.btSave.ImageInflation = 0;
      this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSave.Location = new System.Drawing.Point(381, 243);
      this.btSave.Name = "btSave";
      this.btSave.Size = new System.Drawing.Size(90, 21);
      this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSave.StatusSize = 0;
      this.btSave.TabIndex = 7;
      this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btSave.TextTop = 0;
      this.btSave.Title = "{Save}";
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      // 
      // cbBrandName
      // 
      this.cbBrandName.FormattingEnabled = true;
      this.cbBrandName.Location = new System.Drawing.Point(164, 91);
      this.cbBrandName.Name = "cbBrandName";
      this.cbBrandName.Size = new System.Drawing.Size(307, 21);
      this.cbBrandName.TabIndex = 2;
      this.cbBrandName.SelectedIndexChanged += new System.EventHandler(this.tbModelType_TextChanged);
      this.cbBrandName.TextUpdate += new System.EventHandler(this.tbModelType_TextChanged);
      // 
      // tbRemarks
      // 
      this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbRemarks.Location = new System.Drawing.Point(164, 145);
      this.tbRemarks.Multiline = true;
      this.tbRemarks.Name = "tbRemarks";
      this.tbRemarks.Size = new System.Drawing.Size(307, 54);
      this.tbRemarks.TabIndex = 4;
      // 
      // externalDeviceRemarksLabel
      // 
      this.externalDeviceRemarksLabel.AutoSize = true;
      this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 147);
      this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
      this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
      this.externalDeviceRemarksLabel.TabIndex = 65;
      this.externalDeviceRemarksLabel.Text = "{Remarks}";
      // 
      // tbModelType
      // 
      this.tbModelType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbModelType.Location = new System.Drawing.Point(164, 119);
      this.tbModelType.Name = "tbModelType";
      this.tbModelType.Size = new System.Drawing.Size(307, 21);
      this.tbModelType.TabIndex = 3;
      this.tbModelType.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
      // 
      // externalDeviceModelLabel
      // 
      this.externalDeviceModelLabel.AutoSize = true;
      this.externalDeviceModelLabel.Location = new System.Drawing.Point(1, 121);
      this.externalDeviceModelLabel.Name = "externalDeviceModelLabel";
      this.externalDeviceModelLabel.Size = new System.Drawing.Size(79, 13);
      this.externalDeviceModelLabel.TabIndex = 63;
      this.externalDeviceModelLabel.Text = "{Model / Type}";
      // 
      // externalDeviceBrandLabel
      // 
      this.externalDeviceBrandLabel.AutoSize = true;
      this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 94);
      this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
      this.externalDeviceBrandLabel.Size = new System.Drawing.Size(45, 13);
      this.externalDeviceBrandLabel.TabIndex = 61;
      this.externalDeviceBrandLabel.Text = "{Brand}";
      // 
      // btLoadFile
      // 
      this.btLoadFile.BackColor = System.Drawing.Color.Transparent;
      this.btLoadFile.Font = Valnelix.UI.Util.Font;
      this.btLoadFile.ForeColor = System.Drawing.Color.Black;
      this.btLoadFile.Image = ((System.Drawing.Image)(resources.GetObject("btLoadFile.Image")));
      this.btLoadFile.ImageInflation = 0;
      this.btLoadFile.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btLoadFile.Location = new System.Drawing.Point(381, 62);
      this.btLoadFile.Name = "btLoadFile";
      this.btLoadFile.Size = new System.Drawing.Size(90, 21);
      this.btLoadFile.StatusLocation = new System.Drawing.Point(0, 0);
      this.btLoadFile.StatusSize = 0;
      this.btLoadFile.TabIndex = 1;
      this.btLoadFile.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btLoadFile.TextTop = 0;
      this.btLoadFile.Title = "{File}";
      this.btLoadFile.Click += new System.EventHandler(this.btLoadFile_Click);
      // 
      // EthernetModuleTypePage
      // 
      this.Controls.Add(this.btDelete);
      this.Controls.Add(this.btLoadFile);
      this.Controls.Add(this.btNew);
      this.Controls.Add(this.btSave);
      this.Controls.Add(this.externalDeviceLabel);
      this.Controls.Add(this.cbBrandName);
      this.Controls.Add(this.cbModuleTypeDefinition);
      this.Controls.Add(this.tbRemarks);
      this.Controls.Add(this.externalDeviceRemarksLabel);
      this.Controls.Add(this.pwRtfBox1);
      this.Controls.Add(this.tbModelType);
      this.Controls.Add(this.externalDeviceBrandLabel);
      this.Controls.Add(this.externalDeviceModelLabel);
      this.Name = "EthernetModuleTypePage";
      this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EthernetModuleTypePage_OnShow);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
    private System.Windows.Forms.Label externalDeviceLabel;
    /// <summary>
    /// Holds EthernetSettings objects shown by Name, plus any "&lt;New&gt;" placeholder strings
    /// inserted by btNew_Click.
    /// </summary>
    private System.Windows.Forms.ComboBox cbModuleTypeDefinition;
    private System.Windows.Forms.ComboBox cbBrandName;
    private System.Windows.Forms.TextBox tbRemarks;
    private System.Windows.Forms.Label externalDeviceRemarksLabel;
    private System.Windows.Forms.TextBox tbModelType;
    private System.Windows.Forms.Label externalDeviceModelLabel;
    private System.Windows.Forms.Label externalDeviceBrandLabel;
    private PWImageControl btSave;
    private PWImageControl btLoadFile;
    private PWImageControl btNew;
    private PWImageControl btDelete;
    private System.ComponentModel.IContainer components = null;
  }
}
