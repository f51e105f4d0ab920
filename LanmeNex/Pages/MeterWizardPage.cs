/*
 * Base class for the meter wizard pages that exposes the wizard's shared MeterWizardData as typed
 * properties, so every page reads and writes the same XML documents and the same current device,
 * meter and settings. Each accessor casts Wizard.WizardData, so it needs Wizard to be set and
 * WizardData to be of that type.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using System.Xml;

using Valnelix.Utils;
using Valnelix.Dal;
using Valnelix.UI;

using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;

namespace LanmeNex.Pages
{
  public class MeterWizardPage : ValdeTor.Pages.ConfigWizardPage
  { 

    public XmlDocument MetersXmlDoc
    {
      get { return ((MeterWizardData)Wizard.WizardData).MetersXmlDoc; }
    }

    public XmlDocument ModuleSettingsXmlDoc
    {
      get { return ((MeterWizardData)Wizard.WizardData).ModuleSettingsXmlDoc; }
    }

    public XmlDocument MeterSettingsXmlDoc
    {
      get { return ((MeterWizardData)Wizard.WizardData).MeterSettingsXmlDoc; }
    }

    /// <summary>
    /// Kept in the shared data, so every page sees the same value.
    /// </summary>
    public bool Saved
    {
      get { return ((MeterWizardData)Wizard.WizardData).Saved; }
      set { ((MeterWizardData)Wizard.WizardData).Saved = value; }
    }

    public EthernetDevice CurrentDevice
    {
      get { return ((MeterWizardData)Wizard.WizardData).CurrentDevice; }
      set { ((MeterWizardData)Wizard.WizardData).CurrentDevice = value; }
    }

    protected override void OnLoad(EventArgs e)
    {
      // When Wizard was not assigned, a page hosted directly on a wizard form finds it through
      // ParentForm.
      if (Wizard == null)
        Wizard = ParentForm as Valnelix.UI.Wizard.Forms.WizardForm;

      if (Wizard != null)
      {
        // Runs as each derived page loads, so loading any page replaces the current device, meter
        // and both current settings in the shared data with new empty ones.
        CurrentDevice = new EthernetDevice("");
        CurrentMeter = new ModBusDevice("");
        CurrentEthernetSetting = new EthernetSettings("");
        CurrentMeterSetting = new ModBusSettings("");
      }
      base.OnLoad(e);
    }

    public ModBusDevice CurrentMeter
    {
      get { return ((MeterWizardData)Wizard.WizardData).CurrentMeter; }
      set { ((MeterWizardData)Wizard.WizardData).CurrentMeter = value; }
    }

    public EthernetSettings CurrentEthernetSetting
    {
      get { return ((MeterWizardData)Wizard.WizardData).CurrentEthernetSetting; }
      set { ((MeterWizardData)Wizard.WizardData).CurrentEthernetSetting = value; }
    }

    public ModBusSettings CurrentMeterSetting
    {
      get { return ((MeterWizardData)Wizard.WizardData).CurrentMeterSetting ; }
      set { ((MeterWizardData)Wizard.WizardData).CurrentMeterSetting = value; }
    }

    public EthernetDevice ModulelessMeters
    {
      get { return ((MeterWizardData)Wizard.WizardData).ModulelessMeters; }
      set { ((MeterWizardData)Wizard.WizardData).ModulelessMeters = value; }
    }

    public MeterWizardPage()
    {
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "MeterWizardPage";
      this.ResumeLayout(false);
    }
  }
}
