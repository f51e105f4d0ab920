/*
 * Edits the Modbus meter type definitions stored in the wizard's shared MeterSettingsXmlDoc, with
 * one definition per ModBusSettings object and the selected one held in CurrentMeterSetting. On
 * show, BuildList fills the combo from the XML document and ShowSetting selects the current
 * meter's type. Selecting an entry runs UpdateFields, which copies the setting into the text
 * boxes. Save runs SaveFields, which validates the boxes, writes them back into the setting and
 * the XML document, and points CurrentMeter at the result. New, Delete and file import change both
 * the combo list and the XML document, and a string placeholder in the list marks an unsaved new
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Core;
using Valnelix.UI;
using Valnelix.UI.Wizard;
using System.Text.RegularExpressions;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.Utils.Conversions;
using Valnelix.Util;
using System.Xml;

namespace LanmeNex.Pages
{
  public partial class ModbusMeterTypePage : MeterWizardPage
  {
    public ModbusMeterTypePage()
    {
      InitializeComponent();
    }

    #region Events
    /// <summary>
    /// On show page
    /// + Enable navigation buttons
    /// + Build list
    /// + Show current meter settings
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ModbusMeterTypePage_OnShow(object sender, PageHandledEventArgs e)
    {
      // OnShow can fire while the page is hidden, so the list is only rebuilt when it is actually
      // visible.
      if (Visible)
      {
        Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back |
                                          WizardForm.NavigationButtons.MoveToEndPage;
        // BuildList must run before ShowSetting, because ShowSetting searches the combo items for
        // a match.
        BuildList();
        ShowSetting(CurrentMeterSetting);
      }
    }

    /// <summary>
    /// A string item is the placeholder that btNew_Click inserts, and it has no definition behind
    /// it, so Delete is disabled for it.
    /// </summary>
    private void cbMeterTypeDefinition_SelectedIndexChanged(object sender, EventArgs e)
    {
      // no valid item
      if ((cbMeterTypeDefinition.SelectedIndex < 0) || (cbMeterTypeDefinition.SelectedItem is string))
      {
        btDelete.Enabled = false;
      }
      else
      {
        // UpdateFields runs first because it replaces CurrentMeterSetting, and the next line reads
        // ReadOnly from the newly selected setting.
        UpdateFields(cbMeterTypeDefinition.SelectedItem as ModBusSettings);
        btDelete.Enabled = (!CurrentMeterSetting.ReadOnly);
      }
    }


    /// <summary>
    /// Delete type definition
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btDeleteTypeDefinition_Click(object sender, EventArgs e)
    {
      if (CurrentMeterSetting == null)
        return;

      // The index is kept so the selection can stay at the same position after the item is
      // removed.
      int index = cbMeterTypeDefinition.SelectedIndex;

      // remove type setting
      WizardUtils.RemoveModBusSettingElement(CurrentMeterSetting, MeterSettingsXmlDoc);
      cbMeterTypeDefinition.Items.Remove(cbMeterTypeDefinition.SelectedItem);

      // The same index is reused if it still exists, otherwise the last item is taken. For
      // example, deleting index 2 of three items leaves a count of 2, so index 1 is selected. An
      // emptied list gives -1, and UpdateFields(null) then shows a blank setting.
      cbMeterTypeDefinition.SelectedIndex = (index < cbMeterTypeDefinition.Items.Count) ? index : cbMeterTypeDefinition.Items.Count - 1;
      UpdateFields(cbMeterTypeDefinition.SelectedItem as ModBusSettings);
    }

    /// <summary>
    /// Save
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btSave_Click(object sender, EventArgs e)
    {
      if (SaveFields(CurrentMeterSetting))
      {
        // with shift stay on this page, otherwise go back
        if (ModifierKeys == Keys.Shift)
        {
          // Removing the item and inserting it again at the same index makes the combo redraw its
          // text, so a Name changed by SaveFields appears in the list.
          int index = cbMeterTypeDefinition.SelectedIndex;
          cbMeterTypeDefinition.Items.Remove(CurrentMeterSetting);
          cbMeterTypeDefinition.Items.Insert(index, CurrentMeterSetting);
          cbMeterTypeDefinition.SelectedItem = CurrentMeterSetting;
        }
        else
          Wizard.GoBack();
      }
    }

    /// <summary>
    /// Load external meter type settings file
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btLoadFile_Click(object sender, EventArgs e)
    {
      OpenFileDialog d = new OpenFileDialog();
      d.DefaultExt = ".xml";
      d.Filter = "*.xml|*.xml|*.*|*.*";
      d.CheckFileExists = true;
      d.FilterIndex = 0;
      if (d.ShowDialog() == DialogResult.OK)
      {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver set, the imported file cannot pull in external DTDs or entities while
        // it is loaded.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(d.FileName);
        int added = 0;
        int replaced = 0;
        foreach (ModBusSettings msetting in WizardUtils.GetModBusSettings(xmlDoc))
        {
          if (msetting == null)
            continue;
          // The Guid lookup has to happen before SetModBusSettingElement writes the entry, or
          // every imported type would be counted as replaced.
          if (WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, msetting.Guid) != null)
            replaced++;
          else
            added++;

          WizardUtils.SetModBusSettingElement(msetting, MeterSettingsXmlDoc);
        }
        BuildList();
        ShowSetting(CurrentMeterSetting);
        // Index 0 is selected after the rebuild so SelectedIndexChanged loads the first definition
        // into the fields.
        cbMeterTypeDefinition.SelectedIndex = 0;
        PWMessageBox.Show(this, _F("{0} Types were added.\n{1} Types where replaced.", added, replaced), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Save field-values to set object
    /// </summary>
    /// <param name="setting"></param>
    private bool SaveFields(ModBusSettings setting)
    {
      if (setting == null)
        return false;

      // Save field-values to setting object
      setting.Brand = Regex.Replace(cbBrandName.Text,@"[^a-zA-Z0-9_\,\.\-]", "");
      // Characters outside the allowed set are removed rather than rejected, so "Acme Corp"
      // becomes "AcmeCorp". The model also allows ';' and ':', which the brand does not, and a
      // value that ends up empty fails the checks below.
      setting.Model = Regex.Replace(tbModelType.Text,@"[^a-zA-Z0-9_\.\,\;\:\-]", "");
      if (string.IsNullOrEmpty(setting.Brand))
      {
        PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Brand}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      if (string.IsNullOrEmpty(setting.Model))
      {
        PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }

      // The display name is always rebuilt from the cleaned brand and model, for example
      // "Acme-M1".
      setting.Name = string.Format("{0}-{1}", setting.Brand, setting.Model);
      // Add/Update name to "type"
      if (string.IsNullOrEmpty(setting.Guid) || WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, setting.Guid) == null)
      {
        // Only a definition that is new to the document gets a unique name. If "Acme-M1" exists,
        // the loop tries "Acme-M1_2", then "Acme-M1_3", and so on, and the model gets the same
        // suffix, such as "M1_2". If there is no clash, the model is unchanged.
        string newName = setting.Model;
        for (int i = 2; WizardUtils.GetModBusSettingByName(MeterSettingsXmlDoc, setting.Name) != null; i++)
        {
          setting.Name = string.Format("{0}-{1}", setting.Brand, newName = string.Format("{0}_{1}", setting.Model, i));
        }
        setting.Model = newName;
      }

      // save remarks
      setting.Remarks = tbRemarks.Text;

      // The hex check decides how all four address boxes are parsed. With AllowHexSpecifier, "1F4"
      // gives 500 and a "0x" prefix fails to parse. Lengths are always decimal, and multipliers
      // are parsed with the current culture.
      bool useHex = ckHex.Checked;
      // Power Usage
      if (!string.IsNullOrEmpty(tbCurrentUsageAddress.Text))
      {
        try
        {
          // An empty type selection, a bad number or a value above 65535 throws here and is
          // reported. The brand, model, name and remarks were already written to the setting
          // object before this point.
          setting.SetPowerUsage(ushort.Parse(tbCurrentUsageAddress.Text, useHex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                                ushort.Parse(tbCurrentUsageLength.Text, System.Globalization.NumberStyles.Integer),
                                double.Parse(tbCurrentUsageMultiplier.Text, System.Globalization.NumberStyles.Number),
                                Conversion.GetType("System." + cbCurrentUsageType.SelectedItem.ToString()));
        }
        catch (Exception ex)
        {
          PWMessageBox.Show(this, _F("Error:\n{0}", _T("{Current usage}") + ": " + ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
      }
      else
        setting.SetPowerUsage(0, 0, 0, null);

      // Energy Usage
      if (!string.IsNullOrEmpty(tbTotalUsageAddress.Text))
      {
        try
        {
          setting.SetEnergyUsage(ushort.Parse(tbTotalUsageAddress.Text, useHex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                                 ushort.Parse(tbTotalUsageLength.Text, System.Globalization.NumberStyles.Integer),
                                 double.Parse(tbTotalUsageMultiplier.Text, System.Globalization.NumberStyles.Number),
                                 Conversion.GetType("System." + cbTotalUsageType.SelectedItem.ToString()));
        }
        catch (Exception ex)
        {
          PWMessageBox.Show(this, _F("Error:\n{0}", _T("{Total usage}") + ": " + ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
      }
      else
        setting.SetEnergyUsage(0, 0, 0, null);

      // Power Production
      if (!string.IsNullOrEmpty(tbCurrentProductionAddress.Text))
      {
        try
        {
          setting.SetPowerProduction(ushort.Parse(tbCurrentProductionAddress.Text, useHex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                                     ushort.Parse(tbCurrentProductionLength.Text, System.Globalization.NumberStyles.Integer),
                                     double.Parse(tbCurrentProductionMultiplier.Text, System.Globalization.NumberStyles.Number),
                                     Conversion.GetType("System." + cbCurrentProductionType.SelectedItem.ToString()));
        }
        catch (Exception ex)
        {
          PWMessageBox.Show(this, _F("Error:\n{0}", _T("{Current production}") + ": " + ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
      }
      else
        setting.SetPowerProduction(0, 0, 0, null);

      // Energy Production
      if (!string.IsNullOrEmpty(tbTotalProductionAddress.Text))
      {
        try
        {
          setting.SetEnergyProduction(ushort.Parse(tbTotalProductionAddress.Text, useHex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                                      ushort.Parse(tbTotalProductionLength.Text, System.Globalization.NumberStyles.Integer),
                                      double.Parse(tbTotalProductionMultiplier.Text, System.Globalization.NumberStyles.Number),
                                      Conversion.GetType("System." + cbTotalProductionType.SelectedItem.ToString()));
        }
        catch (Exception ex)
        {
          PWMessageBox.Show(this, _F("Error:\n{0}", _T("{Total production}") + ": " + ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
      }
      else
        setting.SetEnergyProduction(0, 0, 0, null);

      // The XML document is updated only after all four register groups parsed, so a failed save
      // leaves the document untouched.
      WizardUtils.SetModBusSettingElement(setting, MeterSettingsXmlDoc);
      // The meter being configured is linked to this type by both name and Guid.
      CurrentMeter.Model = setting.Name;
      CurrentMeter.ModelGuid = setting.Guid;
      return true;
    }


    /// <summary>
    /// Rebuild meter type list
    /// </summary>
    private void BuildList()
    {
      // The brand combo is not cleared here, so brands already listed stay and only new ones are
      // added.
      cbMeterTypeDefinition.Items.Clear();
      // Items are ModBusSettings objects, and the list shows their Name property.
      cbMeterTypeDefinition.DisplayMember = "Name";
      foreach (ModBusSettings setting in WizardUtils.GetModBusSettings(MeterSettingsXmlDoc))
      {
        if (setting == null)
          continue;
        cbMeterTypeDefinition.Items.Add(setting);
        if (!cbBrandName.Items.Contains(setting.Brand))
          cbBrandName.Items.Add(setting.Brand);
      }
      // An empty document would leave nothing to select. btNew_Click adds an entry so that
      // ShowSetting and the delete logic have an item at index 0.
      if (cbMeterTypeDefinition.Items.Count == 0)
        btNew_Click(null, null);
    }

    /// <summary>
    /// Update field values according to given setting
    /// </summary>
    private void UpdateFields(ModBusSettings setting)
    {
      if (setting == null)
      {
        // no meter type definition given
        setting = new ModBusSettings("");
        // Index 0 is selected only when the list has an item. Changing the selection can raise
        // SelectedIndexChanged and run UpdateFields for index 0 before the blank setting below
        // takes over.
        if (cbMeterTypeDefinition.Items.Count > 0)
          cbMeterTypeDefinition.SelectedIndex = 0;
      }
      // Every later save, delete and hex toggle acts on this object, so it must be set before the
      // fields are filled.
      CurrentMeterSetting = setting;
      cbBrandName.SelectedItem = setting.Brand;
      // Setting the model text also raises tbModelType_TextChanged, which renames the selected
      // list entry from the brand and model boxes.
      tbModelType.Text = setting.Model;
      tbRemarks.Text = setting.Remarks;

      cbBrandName.Enabled = !setting.ReadOnly;
      tbModelType.ReadOnly = setting.ReadOnly;
      tbRemarks.ReadOnly = setting.ReadOnly;

      bool hex = ckHex.Checked;

      // Current Usage
      if (setting.PowerUsageDataType != null)
      {
        // Register 500 shows as "01F4" in hex mode and "500" otherwise. The "0x" labels are shown
        // beside the boxes only in hex mode.
        tbCurrentUsageAddress.Text = setting.PowerUsageRegister.ToString(hex ? "X4" : "D");
        tbCurrentUsageLength.Text = setting.PowerUsageLength.ToString("D");
        // The format keeps at least one decimal and up to six, so 1 shows as "1.0" and 0.001 as
        // "0.001".
        tbCurrentUsageMultiplier.Text = setting.PowerUsageMultiplier.ToString("0.0#####");
        // The type name loses its "System." prefix, so "System.Int32" selects the "Int32" combo
        // item. SaveFields adds the prefix back.
        cbCurrentUsageType.SelectedItem = setting.PowerUsageDataType.ToString().Replace("System.", "");
      }
      else
      {
        tbCurrentUsageAddress.Text = "";
        tbCurrentUsageLength.Text = "";
        tbCurrentUsageMultiplier.Text = 1.0.ToString("0.0#####");
        cbCurrentUsageType.SelectedIndex = 0;
      }
      // A read-only definition disables the whole panel, so its register fields cannot be edited.
      pnCurrentUsage.Enabled = !setting.ReadOnly;

      // Total
      if (setting.EnergyUsageDataType != null)
      {
        tbTotalUsageAddress.Text = setting.EnergyUsageRegister.ToString(hex ? "X4" : "D"); 
        tbTotalUsageLength.Text = setting.EnergyUsageLength.ToString("D");
        tbTotalUsageMultiplier.Text = setting.EnergyUsageMultiplier.ToString("0.0#####");
        cbTotalUsageType.SelectedItem = setting.EnergyUsageDataType.ToString().Replace("System.", "");
      }
      else
      {
        tbTotalUsageAddress.Text = "";
        tbTotalUsageLength.Text = "";
        tbTotalUsageMultiplier.Text = 1.0.ToString("0.0#####");
        cbTotalUsageType.SelectedIndex = 0;
      }
      pnTotalUsage.Enabled = !setting.ReadOnly;

      // Current Production
      if (setting.PowerProductionDataType != null)
      {
        tbCurrentProductionAddress.Text = setting.PowerProductionRegister.ToString(hex ? "X4" : "D");
        tbCurrentProductionLength.Text = setting.PowerProductionLength.ToString("D");
        tbCurrentProductionMultiplier.Text = setting.PowerProductionMultiplier.ToString("0.0#####");
        cbCurrentProductionType.SelectedItem = setting.PowerProductionDataType.ToString().Replace("System.", "");
      }
      else
      {
        tbCurrentProductionAddress.Text = "";
        tbCurrentProductionLength.Text = "";
        tbCurrentProductionMultiplier.Text = "";
        cbCurrentProductionType.SelectedIndex = 0;
      }
      pnCurrentProduction.Enabled = !setting.ReadOnly;

      // Total Production
      if (setting.EnergyProductionDataType != null)
      {
        tbTotalProductionAddress.Text = setting.EnergyProductionRegister.ToString(hex ? "X4" : "D");
        tbTotalProductionLength.Text = setting.EnergyProductionLength.ToString("D");
        tbTotalProductionMultiplier.Text = setting.EnergyProductionMultiplier.ToString("0.0#####");
        cbTotalProductionType.SelectedItem = setting.EnergyProductionDataType.ToString().Replace("System.", "");
      }
      else
      {
        tbTotalProductionAddress.Text = "";
        tbTotalProductionLength.Text = "";
        tbTotalProductionMultiplier.Text = "";
        cbTotalProductionType.SelectedIndex = 0;
      }
      pnTotalProduction.Enabled = !setting.ReadOnly;
      btSave.Enabled = !setting.ReadOnly;
      btDelete.Enabled = !setting.ReadOnly;
    }

    /// <summary>
    /// Show meter type settings
    /// </summary>
    internal void ShowSetting(ModBusSettings setting)
    {
      if (setting == null)
      {
        // A null setting means the meter has no type yet, so the first entry is selected and
        // shown.
        cbMeterTypeDefinition.SelectedIndex = 0;
        UpdateFields(cbMeterTypeDefinition.SelectedItem as ModBusSettings);
      }
      else
      {
        // Matching ignores spaces, hyphens and case, so "Acme-X 100" and "acmex100" count as the
        // same name. A matching Guid also counts, and the first match in the list wins.
        String name = setting.Name.Replace(" ", "").Replace("-", "").ToLower();
        foreach (Object obj in cbMeterTypeDefinition.Items)
        {
          ModBusSettings msetting = obj as ModBusSettings;
          if (msetting == null)
            continue;
          string sName = msetting.Name.Replace(" ", "").Replace("-", "").ToLower();
          if ((msetting.Guid == setting.Guid) || (sName == name))
          {
            // Setting SelectedItem raises SelectedIndexChanged when the index changes, and that
            // loads the match into the fields.
            cbMeterTypeDefinition.SelectedItem = msetting;
            setting = msetting;
            break;
          }
        }
      }
    }
    #endregion

    #region new type definition
    /// <summary>
    /// Holding Shift copies the current definition under a new name. Without Shift, a blank
    /// "&lt;New&gt;" placeholder is added at the top.
    /// </summary>
    private void btNew_Click(object sender, EventArgs e)
    {
      // New definition with shift
      if (ModifierKeys == Keys.Shift)
      {
        int i = 0;
        string name;
        do
        {
          // The suffix starts at 1 and counts up to the first unused name. If "Acme-M1_1" exists,
          // the search moves on to "Acme-M1_2", and the model text becomes "M1_2".
          i++;
          name = string.Format("{0}_{1}", CurrentMeterSetting.Name, i);
        }
        while (WizardUtils.GetModBusSettingByName(MeterSettingsXmlDoc, name) != null);

        tbModelType.Text = string.Format("{0}_{1}", tbModelType.Text, i);
        CurrentMeterSetting = new ModBusSettings("");
        // The new, empty setting takes every field value still shown on the page, so the copy
        // keeps the registers of the original.
        SaveFields(CurrentMeterSetting);
        cbMeterTypeDefinition.Items.Insert(0, CurrentMeterSetting);
        cbMeterTypeDefinition.SelectedIndex = 0;
      }
      else
      {
        cbMeterTypeDefinition.Items.Insert(0, _T("{<New>}"));
        cbMeterTypeDefinition.SelectedIndex = 0;
        // UpdateFields(null) swaps in a blank setting. The placeholder is already at index 0, so
        // selecting index 0 again there changes nothing.
        UpdateFields(null);
      }
    }
    #endregion

    private void ckHex_CheckedChanged(object sender, EventArgs e)
    {
      energyUsageAddressLabel.Visible = energyProductionAddressLabel.Visible = 
        powerUsageAddressLabel.Visible = powerProductionAddressLabel.Visible = ckHex.Checked;
      // The address boxes are refilled from CurrentMeterSetting in the new notation, so any
      // unsaved edits in the fields are replaced by the stored values.
      UpdateFields(CurrentMeterSetting);
    }

    private void tbModelType_TextChanged(object sender, EventArgs e)
    {
      // This handler also runs for brand changes. It keeps the selected list entry's name in step
      // with the boxes, either by replacing the placeholder string or by renaming the
      // ModBusSettings object.
      string name = string.Format("{0}-{1}", Regex.Replace(cbBrandName.Text, @"[^a-zA-Z0-9_\,\.\-]", ""), Regex.Replace(tbModelType.Text, @"[^a-zA-Z0-9_\,\.\-]", ""));
      if (cbMeterTypeDefinition.SelectedItem is string)
        cbMeterTypeDefinition.Items[cbMeterTypeDefinition.SelectedIndex] = name;
      else if (cbMeterTypeDefinition.SelectedItem is ModBusSettings)
        (cbMeterTypeDefinition.Items[cbMeterTypeDefinition.SelectedIndex] as ModBusSettings).Name = name;
    }
  }
}
