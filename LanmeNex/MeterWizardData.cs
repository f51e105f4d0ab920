using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;

namespace LanmeNex
{
    /// <summary>
    /// The data all meter wizard pages share: the meters document (gateways with their meters), the
    /// two type definition documents with their files, and what the pages are editing.
    /// </summary>
    public class MeterWizardData : ValdeTor.ConfigWizardData
    {
        public XmlDocument MetersXmlDoc;
        public XmlDocument ModuleSettingsXmlDoc;
        public XmlDocument MeterSettingsXmlDoc;
        public string ModuleSettingsFileName;
        public string MeterSettingsFileName;
        public bool Saved;
        public EthernetDevice CurrentDevice;
        public ModBusDevice CurrentMeter;
        public EthernetSettings CurrentEthernetSetting;
        public ModBusSettings CurrentMeterSetting;
        public EthernetDevice ModulelessMeters;
    }
}
