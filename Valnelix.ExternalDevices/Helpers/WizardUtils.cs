/*
 * Reads and writes ModBus and Ethernet meter definitions held in XmlDocument trees. Settings live
 * under /modbusconfig and /ethernetconfig roots, and wizard devices live under a root holding
 * modbusdevices and ethernetdevices lists. The Get methods turn elements into objects and, as a
 * side effect, rewrite each element's guid attribute into uppercase hex without dashes, generating
 * a new GUID when the attribute is empty. The Set methods find an element by GUID (ModBus settings
 * also by name), create it with its child skeleton when absent, and write the object's fields
 * back. Wizard devices are held in static dictionaries keyed by the normalized GUID, so a later
 * read of the same GUID returns the same instance until ClearCache. An Ethernet device stores its
 * ModBus children as GUID-only references, which are resolved against full modbusdevice
 * definitions in the top-level list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Helpers
{
    /// <summary>
    /// Contains wizard helpers
    /// </summary>
    static public class WizardUtils
    {
        /// <summary>
        /// Built with user overrides disabled, so multiplier text such as "0.25" parses with a dot
        /// as the decimal separator whatever the machine's regional settings.
        /// </summary>
        static private readonly NumberFormatInfo _NFI = new CultureInfo("en-US", false).NumberFormat;

        /// <summary>
        /// All four caches are keyed by the GUID with dashes removed and upper-cased, and the
        /// private Get helpers normalize the same way, so "ab-12" and "AB12" reach the same entry.
        /// </summary>
        static private Dictionary<string, ModBusSettings> _modbusSettingsCache = new Dictionary<string, ModBusSettings>();
        static private Dictionary<string, EthernetSettings> _ethernetSettingsCache = new Dictionary<string, EthernetSettings>();
        /// <summary>
        /// The device caches are filled by GetWizardModBusDevice and GetWizardEthernetDevice, and
        /// only for an object whose Guid is still empty.
        /// </summary>
        static private Dictionary<string, ModBusDevice> _modbusDeviceCache = new Dictionary<string, ModBusDevice>();
        static private Dictionary<string, EthernetDevice> _ethernetDeviceCache = new Dictionary<string, EthernetDevice>();

        /// <summary>
        /// Clear all resources
        /// </summary>
        static public void ClearCache()
        {
            // New dictionaries replace the old ones. Instances handed out earlier stay with their
            // holders, but later reads of the same GUID build new objects from the XML.
            _modbusSettingsCache      = new Dictionary<string, ModBusSettings>();
            _ethernetSettingsCache    = new Dictionary<string, EthernetSettings>();
            _modbusDeviceCache        = new Dictionary<string, ModBusDevice>();
            _ethernetDeviceCache      = new Dictionary<string, EthernetDevice>();
        }

        /// <summary>
        /// Cache lookup by normalized GUID. A miss yields a new, uncached instance built with an
        /// empty string instead of null, so callers need no null check.
        /// </summary>
        static private ModBusSettings GetModBusSetting(string guid)
        {
            ModBusSettings result;
            // Normalization example: "3f2a-9c" becomes "3F2A9C" before the lookup.
            if (!_modbusSettingsCache.TryGetValue(guid.Replace("-", "").ToUpper(), out result))
                return new ModBusSettings("");
            return result;
        }

        static private EthernetSettings GetEthernetSetting(string guid)
        {
            EthernetSettings result;
            if (!_ethernetSettingsCache.TryGetValue(guid.Replace("-", "").ToUpper(), out result))
                return new EthernetSettings("");
            return result;
        }

        /// <summary>
        /// On a miss the new device has whatever Name the empty-string constructor gives it.
        /// GetWizardModBusDevice uses an empty Name as the signal to fill the device from the
        /// element.
        /// </summary>
        static private ModBusDevice GetModBusDevice(string guid)
        {
            ModBusDevice result;
            if (!_modbusDeviceCache.TryGetValue(guid.Replace("-", "").ToUpper(), out result))
                return new ModBusDevice("");
            return result;
        }

        /// <summary>
        /// Same miss rule as GetModBusDevice. GetWizardEthernetDevice relies on the empty Name to
        /// decide whether to read the element.
        /// </summary>
        static private EthernetDevice GetEthernetDevice(string guid)
        {
            EthernetDevice result;
            if (!_ethernetDeviceCache.TryGetValue(guid.Replace("-", "").ToUpper(), out result))
                return new EthernetDevice("");
            return result;
        }

        #region Settings related

        /// <summary>
        /// Replace an old GUID by a new GUID
        /// </summary>
        /// <param name="oldguid">Old GUID</param>
        /// <param name="newguid">New GUID</param>
        /// <param name="xmlDoc">XML Document</param>
        static public  void ReplaceGUID(string oldguid, string newguid, XmlDocument xmlDoc)
        {
            XmlNode node = xmlDoc.SelectSingleNode("//*/*[@guid='" + oldguid + "']");
            node.Attributes["guid"].InnerText = newguid;
        }

        /// <summary>
        /// Retrieve the ModBus settings from the given XML element
        /// </summary>
        /// <param name="element">XML element containing ModBus settings</param>
        /// <returns>Returns the ModBus settings</returns>
        static public ModBusSettings GetModBusSetting(XmlElement element)
        {
            // Elements without attributes or without child nodes are rejected with null before any
            // parsing. This includes the GUID-only references written under an ethernetdevice.
            if (!element.HasAttributes || !element.HasChildNodes)
                return null;

            // Inside the try, a missing attribute or child (a null dereference) or an unparsable
            // number ends the whole definition in null rather than in a partly filled object.
            try
            {
                String guid = element.Attributes["guid"].InnerText;
                // An empty guid is replaced by a fresh one. In either case the normalized form is
                // written back into the element, so reading a definition changes the document.
                if (guid.Length == 0)
                    guid = Guid.NewGuid().ToString();
                guid = guid.Replace("-", "").ToUpper();
                element.Attributes["guid"].InnerText = guid;

                // Name loses all its spaces ("Main Meter" becomes "MainMeter"). ReadOnly is true
                // only for the exact text "true". The brand, model and remarks children are
                // required.
                var settings = new ModBusSettings("")
                {
                    Name = element.Attributes["name"].InnerText.Replace(" ", ""),
                    ReadOnly = element.GetAttribute("readonly") == "true",
                    Brand = element.SelectSingleNode("brand").InnerText,
                    Model = element.SelectSingleNode("model").InnerText,
                    Remarks = element.SelectSingleNode("remarks").InnerText                
                };

                // Each of the four register blocks is optional. When the block or its register
                // child is missing, or the register text is empty, the block is skipped and its
                // Set call is not made.
                var powerUsage = element.SelectSingleNode("powerusage");
                if (powerUsage != null && powerUsage.SelectSingleNode("register") != null && powerUsage.SelectSingleNode("register").InnerText != string.Empty)
                {
                    // The register is checked for "x" in its original text. "0x9C41" loses its
                    // prefix and parses as hex to 40001, while "40001" parses as a decimal
                    // integer. The multiplier allows a decimal point but no sign or exponent, so
                    // "-1" throws and the definition becomes null.
                    var register = powerUsage.SelectSingleNode("register").InnerText;
                    settings.SetPowerUsage( 
                        ushort.Parse(register.Replace("0x", ""), (register.Contains("x") ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer), _NFI),
                        ushort.Parse(powerUsage.SelectSingleNode("length").InnerText, NumberStyles.Integer, _NFI), 
                        double.Parse(powerUsage.SelectSingleNode("multiplier").InnerText, NumberStyles.AllowDecimalPoint, _NFI),
                        Conversion.GetType(powerUsage.SelectSingleNode("type").InnerText));
                }

                // Same block layout and parse rules as power usage. The block's result goes to
                // SetEnergyUsage.
                var energyUsage = element.SelectSingleNode("energyusage");
                if (energyUsage != null && energyUsage.SelectSingleNode("register") != null && energyUsage.SelectSingleNode("register").InnerText != string.Empty)
                {
                    var register = energyUsage.SelectSingleNode("register").InnerText;
                    settings.SetEnergyUsage(
                        ushort.Parse(register.Replace("0x", ""), (register.Contains("x") ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer)),
                        ushort.Parse(energyUsage.SelectSingleNode("length").InnerText, NumberStyles.Integer), 
                        double.Parse(energyUsage.SelectSingleNode("multiplier").InnerText, NumberStyles.AllowDecimalPoint, _NFI),
                        Conversion.GetType(energyUsage.SelectSingleNode("type").InnerText));
                }

                // Same block layout and parse rules. The block's result goes to
                // SetPowerProduction.
                var powerProduction = element.SelectSingleNode("powerproduction");
                if (powerProduction != null && powerProduction.SelectSingleNode("register") != null && powerProduction.SelectSingleNode("register").InnerText != string.Empty)
                {
                    var register = powerProduction.SelectSingleNode("register").InnerText;
                    settings.SetPowerProduction(
                        ushort.Parse(register.Replace("0x", ""), (register.Contains("x") ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer)),
                        ushort.Parse(powerProduction.SelectSingleNode("length").InnerText, NumberStyles.Integer), 
                        double.Parse(powerProduction.SelectSingleNode("multiplier").InnerText, NumberStyles.AllowDecimalPoint, _NFI),
                        Conversion.GetType(powerProduction.SelectSingleNode("type").InnerText));
                }

                // Same block layout and parse rules. The block's result goes to
                // SetEnergyProduction.
                var energyProduction = element.SelectSingleNode("energyproduction");
                if (energyProduction != null && energyProduction.SelectSingleNode("register") != null && energyProduction.SelectSingleNode("register").InnerText != string.Empty)
                {
                    var register = energyProduction.SelectSingleNode("register").InnerText;
                    settings.SetEnergyProduction(
                        ushort.Parse(register.Replace("0x", ""), (register.Contains("x") ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer)),
                        ushort.Parse(energyProduction.SelectSingleNode("length").InnerText, NumberStyles.Integer), 
                        double.Parse(energyProduction.SelectSingleNode("multiplier").InnerText, NumberStyles.AllowDecimalPoint, _NFI),
                        Conversion.GetType(energyProduction.SelectSingleNode("type").InnerText));
                }

                // If construction left Guid empty, the element's normalized GUID becomes the
                // object's identity. SetModBusSettingElement later uses it to find this element
                // again.
                if (string.IsNullOrEmpty(settings.Guid))
                    settings.Guid = guid;

                return settings;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve all ModBus settings
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns array with ModBus settings</returns>
        static public List<ModBusSettings> GetModBusSettings(XmlDocument xmlDoc)
        {
            var settings = new List<ModBusSettings>();

            // Only direct children of a root named modbusconfig are read. Definitions elsewhere in
            // the tree are ignored.
            var modbusDevices = xmlDoc.SelectNodes("/modbusconfig/modbusdevice");
            if (modbusDevices == null)
                return settings;

            foreach (XmlElement element in modbusDevices)
            {
                // The duplicate check depends on ModBusSettings equality, so an entry equal to one
                // already collected is added only once.
                var modbusSetting = GetModBusSetting(element);
                if (!settings.Contains(modbusSetting))
                    settings.Add(modbusSetting);
            }

            return settings;
        }

        /// <summary>
        /// Get ModBus settings by given name
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="name">Name of ModBus settings</param>
        /// <returns>Return ModBus settings</returns>
        static public ModBusSettings GetModBusSettingByName(XmlDocument xmlDoc, string name)
        {
            // The name is reduced to lowercase with no spaces, dashes or underscores:
            // "Main-Meter_1 A" becomes "mainmeter1a". The XPath shortcut only hits an element
            // whose stored name is already in that reduced form.
            name = name.Replace(" ", "").Replace("-", "").Replace("_", "").ToLower();

            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@name='" + name + "']");
            if (node != null)
                return GetModBusSetting(node as XmlElement);
            
            // Fallback path: every definition is parsed, which also normalizes its guid attribute,
            // and its Name is compared after the same reduction. The first match wins.
            var modBusDevices = xmlDoc.SelectNodes("/modbusconfig/modbusdevice");
            if (modBusDevices == null)
                return null;

            foreach (XmlElement element in modBusDevices)
            {
                var modbusSetting = GetModBusSetting(element);
                // A definition that failed to parse is null here and is skipped.
                if (modbusSetting != null && modbusSetting.Name.Replace(" ", "").Replace("-", "").Replace("_", "").ToLower() == name)
                    return modbusSetting;
            }

            return null;
        }

        /// <summary>
        /// Get ModBus settings by given GUID
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="guid">GUID of ModBus settings</param>
        /// <returns>Return ModBus settings</returns>
        static public ModBusSettings GetModBusSettingByGUId(XmlDocument xmlDoc, string guid)
        {
            // First tries the GUID exactly as given. If no element has that text, it retries with
            // the normalized form ("ab-12" becomes "AB12"), which is how GetModBusSetting stores
            // it.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + guid + "']");
            if (node == null)
            {
                node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + guid.Replace("-", "").ToUpper() + "']");
                if (node == null)
                    return null;
            }
            else
                node.Attributes["guid"].InnerText = guid;

            // GetModBusSetting normalizes the guid attribute again, so after this call the element
            // holds the uppercase, dashless form whichever lookup matched.
            return GetModBusSetting(node as XmlElement);
        }


        /// <summary>
        /// Remove ModBus settings element
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns true upon success</returns>
        static public bool RemoveModBusDeviceByGUId(XmlDocument xmlDoc, string guid)
        {
            // Same two-step match as GetModBusSettingByGUId: the exact text first, then the
            // normalized form. Returns false only when neither matches.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + guid + "']");
            if (node == null)
            {
                node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + guid.Replace("-", "").ToUpper() + "']");
                if (node == null)
                    return false;
            }
            // The matched element is detached from its parent in the document.
            node.ParentNode.RemoveChild(node);
            _modbusDeviceCache.Remove(guid);
            return true;
        }

        /// <summary>
        /// Remove ModBus settings element
        /// </summary>
        /// <param name="modbusSetting">ModBus settings</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void RemoveModBusSettingElement(ModBusSettings modbusSetting, XmlDocument xmlDoc)
        {
            // Matches on the object's Guid exactly as stored on the object. Nothing happens when
            // no element has it.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + modbusSetting.Guid + "']");
            if (node != null)
            {
                node.ParentNode.RemoveChild(node);
                _modbusSettingsCache.Remove(modbusSetting.Guid);
            }
        }

        #endregion

        #region Device Wizard specific

        /// <summary>
        /// Retrieve the ModBus device from the given XML element
        /// </summary>
        /// <param name="element">XML element containing ModBus device</param>
        /// <returns>Returns the ModBus device</returns>
        static public ModBusDevice GetWizardModBusDevice(XmlElement element)
        {
            // Same precondition as GetModBusSetting: an element lacking attributes or children,
            // such as a GUID-only reference, gives null.
            if (!element.HasAttributes || !element.HasChildNodes)
                return null;

            try
            {
                String guid = element.Attributes["guid"].InnerText;

                // An empty guid attribute gets a new GUID, which is normalized and written back
                // just as in GetModBusSetting.
                if (guid.Length == 0)
                    guid = Guid.NewGuid().ToString();

                guid = guid.Replace("-", "").ToUpper();

                element.Attributes["guid"].InnerText = guid;

                // If a device for this GUID is cached with a non-empty Name, it is returned as is
                // without rereading the element. XML edits made after the first read are not seen
                // until ClearCache.
                var device = GetModBusDevice(guid);
                if (string.IsNullOrEmpty(device.Name))
                {
                    device.Name = element.Attributes["name"].InnerText;
                    device.Model = element.SelectSingleNode("model").InnerText;

                    // modelguid and metertype are optional children. When they are absent, the
                    // device keeps its existing values for these fields.
                    if (element.SelectSingleNode("modelguid") != null)
                        device.ModelGuid = element.SelectSingleNode("modelguid").InnerText;

                    if (element.SelectSingleNode("metertype") != null)
                        device.MeterType = element.SelectSingleNode("metertype").InnerText;

                    // The bus address is read as hex after dropping "0x": "0x0A" gives 10 and "10"
                    // gives 16. Text that does not parse gives address 0 instead of failing. A
                    // missing busaddress child still throws, which leads to null.
                    byte addr;
                    device.ModBusAddress = byte.TryParse(element.SelectSingleNode("busaddress").InnerText.Replace("0x", ""), NumberStyles.HexNumber, null, out addr) ? addr : Convert.ToByte(0);
                    device.Remarks = element.SelectSingleNode("remarks") != null ? element.SelectSingleNode("remarks").InnerText : "";

                    // The device is cached only while its Guid is empty; its identity then becomes
                    // the normalized element GUID. Later reads of this GUID return this instance.
                    if (string.IsNullOrEmpty(device.Guid))
                    {
                        device.Guid = guid;
                        _modbusDeviceCache[guid] = device;
                    }
                }

                return device;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve all ModBus devices
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns array with ModBus devices</returns>
        static public List<ModBusDevice> GetWizardModBusDevices(XmlDocument xmlDoc)
        {
            var devices = new List<ModBusDevice>();

            // The path starts at the document's root element, whatever its name, and takes only
            // the top-level device list. GUID references nested inside Ethernet devices are not
            // matched.
            var modbusDevices = xmlDoc.SelectNodes("*/modbusdevices/modbusdevice");
            if (modbusDevices == null)
                return devices;

            foreach (XmlElement element in modbusDevices)
            {
                var modbusDevice = GetWizardModBusDevice(element);
                // Repeated elements with the same GUID return the same cached instance, so
                // Contains keeps only one of them.
                if (modbusDevice != null && !devices.Contains(modbusDevice))
                    devices.Add(modbusDevice);
            }

            return devices;
        }

        /// <summary>
        /// Retrieve all ModBus devices
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns array with ModBus devices</returns>
        static public List<ModBusDevice> GetModBusDevices(XmlDocument xmlDoc)
        {
            var devices = new List<ModBusDevice>();

            // This path matches modbusdevice elements at any depth, including GUID-only references
            // under Ethernet devices. Those have no child nodes, so GetWizardModBusDevice returns
            // null for them and they are skipped.
            var modbusDevices = xmlDoc.SelectNodes("//*/modbusdevice");
            if (modbusDevices == null)
                return devices;

            foreach (XmlElement element in modbusDevices)
            {
                var modbusDevice = GetWizardModBusDevice(element);
                if (modbusDevice != null && !devices.Contains(modbusDevice))
                    devices.Add(modbusDevice);
            }

            return devices;
        }

        /// <summary>
        /// Set ModBus device to data file
        /// </summary>
        /// <param name="modbusDevice">ModBus device to set data</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void SetModBusDeviceElement(ModBusDevice modbusDevice, XmlDocument xmlDoc)
        {
            // First find Existing element
            if (string.IsNullOrEmpty(modbusDevice.Guid))
                modbusDevice.Guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            
            // ModBus settings and devices share the element name modbusdevice. This lookup
            // searches the whole document by the exact GUID text.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + modbusDevice.Guid + "']");
            var element = node as XmlElement;

            // Create Element
            if (element == null)
            {
                // New device elements go under /modbusmeters/modbusdevices. Their GUID-only
                // references under Ethernet devices point into this list.
                var deviceSettingsNode = xmlDoc.SelectSingleNode("/modbusmeters/modbusdevices");
                if (deviceSettingsNode != null)
                {
                    element = xmlDoc.CreateElement("modbusdevice");
                    deviceSettingsNode.AppendChild(element);
                }
            }

            // Fill element with child nodes if needed
            if (element.SelectSingleNode("model") == null)
            {
                // The model child is the marker for a complete skeleton. When it is missing, all
                // five value children are appended so that each write below finds its node.
                element.AppendChild(xmlDoc.CreateElement("model"));
                element.AppendChild(xmlDoc.CreateElement("modelguid"));
                element.AppendChild(xmlDoc.CreateElement("metertype"));
                element.AppendChild(xmlDoc.CreateElement("busaddress"));
                element.AppendChild(xmlDoc.CreateElement("remarks"));
            }

            // Set attributes/values
            element.SetAttribute("guid", modbusDevice.Guid);
            element.SetAttribute("name", modbusDevice.Name);
            element.SelectSingleNode("model").InnerText = modbusDevice.Model;
            element.SelectSingleNode("modelguid").InnerText = modbusDevice.ModelGuid;
            element.SelectSingleNode("metertype").InnerText = modbusDevice.MeterType;
            // The address is written as two hex digits with a prefix, for example 10 becomes
            // "0x0A", which is the form GetWizardModBusDevice parses back.
            element.SelectSingleNode("busaddress").InnerText = "0x" + modbusDevice.ModBusAddress.ToString("X2");
            // Afterwards, an element that was found is passed to ReplaceChild as both arguments.
            // If the cache lookup for the GUID does not give back this same object, the element is
            // read through GetWizardModBusDevice, which caches a device for the GUID if none is
            // cached yet.
            element.SelectSingleNode("remarks").InnerText = modbusDevice.Remarks;

            // Replace existing element
            if (node != null)
                node.ParentNode.ReplaceChild(element, node);
            
            // If existing plugin information use this information    
            if (modbusDevice != GetModBusDevice(modbusDevice.Guid))
                GetWizardModBusDevice(element);
        }

        /// <summary>
        /// Set ModBus device to data file
        /// </summary>
        /// <param name="modbusSetting">ModBus device to set data</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void SetModBusSettingElement(ModBusSettings modbusSetting, XmlDocument xmlDoc)
        {
            // First find Existing element
            if (string.IsNullOrEmpty(modbusSetting.Guid))
                modbusSetting.Guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

            // Looks up by GUID first, then by the name attribute exactly as given. A definition
            // saved under another GUID but with the same name is therefore overwritten in place.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + modbusSetting.Guid + "']");
            if (node == null)
                node = xmlDoc.SelectSingleNode("//*/modbusdevice[@name='" + modbusSetting.Name + "']");

            var element = node as XmlElement;

            // Create Element
            if (element == null)
            {
                // New settings go under /modbusconfig with the full skeleton: brand, model,
                // remarks, and four register blocks that each hold register, length, multiplier
                // and type.
                var deviceSettingsNode = xmlDoc.SelectSingleNode("/modbusconfig");
                if (deviceSettingsNode != null)
                {
                    element = xmlDoc.CreateElement("modbusdevice");
                    element.AppendChild(xmlDoc.CreateElement("brand"));
                    element.AppendChild(xmlDoc.CreateElement("model"));
                    element.AppendChild(xmlDoc.CreateElement("remarks"));

                    var powerNode = xmlDoc.CreateElement("powerusage");
                    powerNode.AppendChild(xmlDoc.CreateElement("register"));
                    powerNode.AppendChild(xmlDoc.CreateElement("length"));
                    powerNode.AppendChild(xmlDoc.CreateElement("multiplier"));
                    powerNode.AppendChild(xmlDoc.CreateElement("type"));
                    element.AppendChild(powerNode);

                    var energyNode = xmlDoc.CreateElement("energyusage");
                    energyNode.AppendChild(xmlDoc.CreateElement("register"));
                    energyNode.AppendChild(xmlDoc.CreateElement("length"));
                    energyNode.AppendChild(xmlDoc.CreateElement("multiplier"));
                    energyNode.AppendChild(xmlDoc.CreateElement("type"));
                    element.AppendChild(energyNode);

                    var powerProductionNode = xmlDoc.CreateElement("powerproduction");
                    powerProductionNode.AppendChild(xmlDoc.CreateElement("register"));
                    powerProductionNode.AppendChild(xmlDoc.CreateElement("length"));
                    powerProductionNode.AppendChild(xmlDoc.CreateElement("multiplier"));
                    powerProductionNode.AppendChild(xmlDoc.CreateElement("type"));
                    element.AppendChild(powerProductionNode);

                    var energyProductionNode = xmlDoc.CreateElement("energyproduction");
                    energyProductionNode.AppendChild(xmlDoc.CreateElement("register"));
                    energyProductionNode.AppendChild(xmlDoc.CreateElement("length"));
                    energyProductionNode.AppendChild(xmlDoc.CreateElement("multiplier"));
                    energyProductionNode.AppendChild(xmlDoc.CreateElement("type"));
                    element.AppendChild(energyProductionNode);

                    deviceSettingsNode.AppendChild(element);
                }
            }

            // The guid attribute is always set to the object's Guid. For an element found by name,
            // this replaces its previous GUID.
            element.SetAttribute("guid", modbusSetting.Guid);

            // The readonly attribute is written only when ReadOnly is true. Otherwise any
            // attribute already on the element is left as it is.
            if (modbusSetting.ReadOnly)
                element.SetAttribute("readonly", "true");

            // Set attributes/values
            element.SetAttribute("name", modbusSetting.Name);
            element.SelectSingleNode("brand").InnerText = modbusSetting.Brand;
            element.SelectSingleNode("model").InnerText = modbusSetting.Model;

            // Remarks is appended when absent, so a found element that lacks it still takes the
            // value.
            if (element.SelectSingleNode("remarks") == null)
                element.AppendChild(xmlDoc.CreateElement("remarks"));
            element.SelectSingleNode("remarks").InnerText = modbusSetting.Remarks;

            var powerUsageElement = element.SelectSingleNode("powerusage");
            // Registers are written as four hex digits, for example 40001 becomes "0x9C41".
            // GetModBusSetting reads this back as hex because the text contains "x".
            powerUsageElement.SelectSingleNode("register").InnerText = "0x" + modbusSetting.PowerUsageRegister.ToString("X4");
            // The length is written as plain decimal digits, which the reader parses with
            // NumberStyles.Integer.
            powerUsageElement.SelectSingleNode("length").InnerText = modbusSetting.PowerUsageLength.ToString("D");
            // Multipliers use the invariant culture with one to six decimals: 1 gives "1.0", 0.25
            // gives "0.25", and 0.0000001 rounds to "0.0".
            powerUsageElement.SelectSingleNode("multiplier").InnerText = modbusSetting.PowerUsageMultiplier.ToString("0.0#####", CultureInfo.InvariantCulture.NumberFormat);
            // A null data type is stored as empty text. Otherwise its ToString is stored, and the
            // reader passes that text to Conversion.GetType.
            powerUsageElement.SelectSingleNode("type").InnerText = (modbusSetting.PowerUsageDataType != null) ? modbusSetting.PowerUsageDataType.ToString() : "";

            var energyUsageElement = element.SelectSingleNode("energyusage");
            energyUsageElement.SelectSingleNode("register").InnerText = "0x" + modbusSetting.EnergyUsageRegister.ToString("X4");
            energyUsageElement.SelectSingleNode("length").InnerText = modbusSetting.EnergyUsageLength.ToString("D");
            energyUsageElement.SelectSingleNode("multiplier").InnerText = modbusSetting.EnergyUsageMultiplier.ToString("0.0#####", CultureInfo.InvariantCulture.NumberFormat);
            energyUsageElement.SelectSingleNode("type").InnerText = (modbusSetting.EnergyUsageDataType != null) ? modbusSetting.EnergyUsageDataType.ToString() : "";

            var powerProductionElement = element.SelectSingleNode("powerproduction");
            // Same register, length, multiplier and type encoding as the usage blocks.
            powerProductionElement.SelectSingleNode("register").InnerText = "0x" + modbusSetting.PowerProductionRegister.ToString("X4");
            powerProductionElement.SelectSingleNode("length").InnerText = modbusSetting.PowerProductionLength.ToString("D");
            powerProductionElement.SelectSingleNode("multiplier").InnerText = modbusSetting.PowerProductionMultiplier.ToString("0.0#####", CultureInfo.InvariantCulture.NumberFormat);
            powerProductionElement.SelectSingleNode("type").InnerText = (modbusSetting.PowerProductionDataType != null) ? modbusSetting.PowerProductionDataType.ToString() : "";

            var energyProductionElement = element.SelectSingleNode("energyproduction");
            energyProductionElement.SelectSingleNode("register").InnerText = "0x" + modbusSetting.EnergyProductionRegister.ToString("X4");
            energyProductionElement.SelectSingleNode("length").InnerText = modbusSetting.EnergyProductionLength.ToString("D");
            energyProductionElement.SelectSingleNode("multiplier").InnerText = modbusSetting.EnergyProductionMultiplier.ToString("0.0#####", CultureInfo.InvariantCulture.NumberFormat);
            energyProductionElement.SelectSingleNode("type").InnerText = (modbusSetting.EnergyProductionDataType != null) ? modbusSetting.EnergyProductionDataType.ToString() : "";

            // Replace existing element
            if (node != null)
                node.ParentNode.ReplaceChild(element, node);
        }

        /// <summary>
        /// Remove ModBus device element from data file
        /// </summary>
        /// <param name="modbusDevice">ModBus device to remove</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void RemoveModBusDeviceElement(ModBusDevice modbusDevice, XmlDocument xmlDoc)
        {
            // Matches on the exact Guid text and removes the first element found in document
            // order. Nothing happens when there is no match.
            var node = xmlDoc.SelectSingleNode("//*/modbusdevice[@guid='" + modbusDevice.Guid + "']");
            if (node != null)
                node.ParentNode.RemoveChild(node);
        }

        #endregion

        #region Ethernet Wizard specific

        /// <summary>
        /// Retrieve the Ethernet settings from the given XML element
        /// </summary>
        /// <param name="element">XML element containing Ethernet settings</param>
        /// <returns>Returns the Ethernet settings</returns>
        static public EthernetSettings GetEthernetSetting(XmlElement element)
        {
            // Same precondition and guid normalization as GetModBusSetting. A failure inside the
            // try returns null.
            if (!element.HasAttributes || !element.HasChildNodes)
                return null;

            try
            {
                String guid = element.Attributes["guid"].InnerText;

                if (guid.Length == 0)
                    guid = Guid.NewGuid().ToString();

                guid = guid.Replace("-", "").ToUpper();

                element.Attributes["guid"].InnerText = guid;

                // Unlike ModBus settings, the name keeps its spaces and the remarks child is
                // optional. Brand and model are required.
                var settings = new EthernetSettings("")
                {
                    ReadOnly = element.GetAttribute("readonly") == "true",
                    Name = element.Attributes["name"].InnerText,
                    Brand = element.SelectSingleNode("brand").InnerText,
                    Model = element.SelectSingleNode("model").InnerText,
                    Remarks = element.SelectSingleNode("remarks") != null ? element.SelectSingleNode("remarks").InnerText : ""
                };

                // Fills Guid from the element only when construction left it empty.
                if (string.IsNullOrEmpty(settings.Guid))
                    settings.Guid = guid;

                return settings;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve all Ethernet settings
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns array with Ethernet settings</returns>
        static public List<EthernetSettings> GetEthernetSettings(XmlDocument xmlDoc)
        {
            var settings = new List<EthernetSettings>();

            // Only direct children of a root named ethernetconfig are read.
            var ethernetDevices = xmlDoc.SelectNodes("/ethernetconfig/ethernetdevice");
            if (ethernetDevices == null)
                return settings;

            foreach (XmlElement element in ethernetDevices)
            {
                var ethernetSetting = GetEthernetSetting(element);
                if (!settings.Contains(ethernetSetting))
                    settings.Add(ethernetSetting);
            }

            return settings;
        }

        /// <summary>
        /// Get Ethernet settings by given name
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="name">Name of Ethernet settings</param>
        /// <returns>Return Ethernet settings</returns>
        static public EthernetSettings GetEthernetSettingByName(XmlDocument xmlDoc, string name)
        {
            // Same reduction as GetModBusSettingByName ("Main-Meter_1 A" becomes "mainmeter1a").
            // The same two passes follow: an XPath match on the reduced name, then a scan
            // comparing reduced names.
            name = name.Replace(" ", "").Replace("-", "").Replace("_", "").ToLower();

            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@name='" + name + "']");
            if (node != null)
                return GetEthernetSetting(node as XmlElement);

            var ethernetDevices = xmlDoc.SelectNodes("/ethernetconfig/ethernetdevice");
            if (ethernetDevices == null)
                return null;

            foreach (XmlElement element in ethernetDevices)
            {
                var ethernetSetting = GetEthernetSetting(element);
                if (ethernetSetting.Name.Replace(" ", "").Replace("-", "").Replace("_", "").ToLower() == name)
                    return ethernetSetting;
            }

            return null;
        }

        /// <summary>
        /// Get Ethernet settings by given GUID
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="guid">GUID of Ethernet settings</param>
        /// <returns>Return ethernet settings</returns>
        static public EthernetSettings GetEthernetSettingByGUId(XmlDocument xmlDoc, string guid)
        {
            // Tries the exact GUID text, then the normalized form. When the exact text matches,
            // the attribute is rewritten to the normalized form before parsing.
            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + guid + "']");
            if (node == null)
            {
                node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + guid.Replace("-", "").ToUpper() + "']");
                if (node == null)
                    return null;
            }
            else
                node.Attributes["guid"].InnerText = guid.Replace("-", "").ToUpper();

            return GetEthernetSetting(node as XmlElement);
        }

        /// <summary>
        /// Remove Ethernet settings element from data file
        /// </summary>
        /// <param name="ethernetSetting">Ethernet setting to remove</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void RemoveEthernetSettingElement(EthernetSettings ethernetSetting, XmlDocument xmlDoc)
        {
            // Matches on the exact Guid text. Nothing happens when no element has it.
            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + ethernetSetting.Guid + "']");
            if (node != null)
                node.ParentNode.RemoveChild(node);
        }

        /// <summary>
        /// Retrieve the Ethernet device from the given XML element
        /// </summary>
        /// <param name="element">XML element containing Ethernet device</param>
        /// <returns>Returns the Ethernet device</returns>
        static public EthernetDevice GetWizardEthernetDevice(XmlElement element)
        {
            // Same precondition as the other readers. A GUID-only element is rejected with null.
            if (!element.HasAttributes || !element.HasChildNodes)
                return null;

            try
            {
                String guid = element.Attributes["guid"].InnerText;

                if (guid.Length == 0)
                    guid = Guid.NewGuid().ToString();

                guid = guid.Replace("-", "").ToUpper();

                element.Attributes["guid"].InnerText = guid;

                // Cache rule as for ModBus devices: a cached device with a non-empty Name keeps
                // its scalar fields, and only its ModBus list is rebuilt below.
                var ethernetDevice = GetEthernetDevice(guid);
                if (string.IsNullOrEmpty(ethernetDevice.Name))
                {
                    ethernetDevice.Name = element.Attributes["name"].InnerText;
                    ethernetDevice.Model = element.SelectSingleNode("model").InnerText;

                    if (element.SelectSingleNode("modelguid") != null)
                        ethernetDevice.ModelGuid = element.SelectSingleNode("modelguid").InnerText;

                    // host, port, sockettimeout and mode are required. port and sockettimeout must
                    // be integer text, or Convert.ToInt32 throws and the read returns null.
                    ethernetDevice.Host = element.SelectSingleNode("host").InnerText;
                    ethernetDevice.Port = Convert.ToInt32(element.SelectSingleNode("port").InnerText);
                    ethernetDevice.SocketTimeout = Convert.ToInt32(element.SelectSingleNode("sockettimeout").InnerText);
                    ethernetDevice.Mode = element.SelectSingleNode("mode").InnerText;
                    ethernetDevice.Remarks = element.SelectSingleNode("remarks") != null ? element.SelectSingleNode("remarks").InnerText : "";
                }

                // The ModBus list is cleared and rebuilt on every read, even for a cached device,
                // so the returned instance reflects the element's current references.
                ethernetDevice.ModBusDevices.Clear();

                var modbusDevices = element.SelectNodes("modbusdevices/modbusdevice");
                if (modbusDevices != null)
                {
                    // Entries without child elements, such as GUID-only references, are resolved
                    // through the full definition with the same GUID; unresolved ones are not added.
                    foreach (XmlElement modbusGUIDElement in modbusDevices)
                    {
                        // A full inline definition parses directly. A bare reference gives null
                        // here and is resolved by GUID below.
                        var modbusDevice = GetWizardModBusDevice(modbusGUIDElement);
                        if (modbusDevice == null && modbusGUIDElement.HasAttribute("guid"))
                        {
                            // Only the top-level modbusdevices list of the element's own document
                            // is searched, using the reference's guid text exactly.
                            var definition = modbusGUIDElement.OwnerDocument.SelectSingleNode("/*/modbusdevices/modbusdevice[@guid='" + modbusGUIDElement.GetAttribute("guid") + "']") as XmlElement;
                            if (definition != null)
                                modbusDevice = GetWizardModBusDevice(definition);
                        }
                        if(modbusDevice != null)
                        {
                            // Each resolved device points back to this Ethernet device through
                            // Parent before it is added.
                            modbusDevice.Parent = ethernetDevice;
                            ethernetDevice.ModBusDevices.Add(modbusDevice);
                        }
                    }
                }
                
                // Caching happens only after the children are resolved. An exception earlier in
                // the try leaves nothing cached for this GUID.
                if (string.IsNullOrEmpty(ethernetDevice.Guid))
                {
                    ethernetDevice.Guid = guid;
                    _ethernetDeviceCache[guid] = ethernetDevice;
                }

                return ethernetDevice;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve all Ethernet devices
        /// </summary>
        /// <param name="xmlDoc">Xml document</param>
        /// <returns>Returns array with Ethernet devices</returns>
        static public List<EthernetDevice> GetWizardEthernetDevices(XmlDocument xmlDoc)
        {
            var devices = new List<EthernetDevice>();

            // Takes the ethernetdevices list under the root element, whatever the root is named.
            var ethernetDevices = xmlDoc.SelectNodes("*/ethernetdevices/ethernetdevice");
            if (ethernetDevices == null)
                return devices;

            foreach (XmlElement element in ethernetDevices)
            {
                var ethernetDevice = GetWizardEthernetDevice(element);
                if (!devices.Contains(ethernetDevice))
                    devices.Add(ethernetDevice);
            }

            return devices;
        }

        /// <summary>
        /// Save Ethernet device
        /// </summary>
        /// <param name="ethernetDevice">Ethernet device to set</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void SetEthernetDeviceElement(EthernetDevice ethernetDevice, XmlDocument xmlDoc)
        {
            // First find Existing element
            if (string.IsNullOrEmpty(ethernetDevice.Guid))
                ethernetDevice.Guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

            // Matches on the exact Guid text anywhere in the document. A new GUID is assigned
            // above when the object has none.
            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + ethernetDevice.Guid + "']");
            var element = node as XmlElement;

            // Create Element
            if (element == null)
            {
                // New Ethernet device elements are appended under /modbusmeters/ethernetdevices.
                var deviceSettingsNode = xmlDoc.SelectSingleNode("/modbusmeters/ethernetdevices");
                element = xmlDoc.CreateElement("ethernetdevice");
                deviceSettingsNode.AppendChild(element);
            }

            // Fill element with child nodes if needed
            if (element.SelectSingleNode("model") == null)
            {
                // The model child marks a complete skeleton. parity, stopbits, baudrate and
                // rs485timeout are created empty, and this method never writes them.
                element.AppendChild(xmlDoc.CreateElement("model"));
                element.AppendChild(xmlDoc.CreateElement("modelguid"));
                element.AppendChild(xmlDoc.CreateElement("host"));
                element.AppendChild(xmlDoc.CreateElement("port"));
                element.AppendChild(xmlDoc.CreateElement("sockettimeout"));
                element.AppendChild(xmlDoc.CreateElement("mode"));
                element.AppendChild(xmlDoc.CreateElement("parity"));
                element.AppendChild(xmlDoc.CreateElement("stopbits"));
                element.AppendChild(xmlDoc.CreateElement("baudrate"));
                element.AppendChild(xmlDoc.CreateElement("rs485timeout"));
                element.AppendChild(xmlDoc.CreateElement("remarks"));
                element.AppendChild(xmlDoc.CreateElement("modbusdevices"));
            }

            // Set attributes/values
            element.SetAttribute("guid", ethernetDevice.Guid);
            element.SetAttribute("name", ethernetDevice.Name);
            element.SelectSingleNode("model").InnerText = ethernetDevice.Model;
            element.SelectSingleNode("host").InnerText = ethernetDevice.Host;
            // Port and socket timeout are written with int.ToString(), and GetWizardEthernetDevice
            // reads them back with Convert.ToInt32.
            element.SelectSingleNode("port").InnerText = ethernetDevice.Port.ToString();
            element.SelectSingleNode("sockettimeout").InnerText = ethernetDevice.SocketTimeout.ToString();
            element.SelectSingleNode("mode").InnerText = ethernetDevice.Mode;
            element.SelectSingleNode("remarks").InnerText = ethernetDevice.Remarks;
            element.SelectSingleNode("modelguid").InnerText = ethernetDevice.ModelGuid;

            // Save ModBus device guids
            var modbusDevicesNode = element.SelectSingleNode("modbusdevices");
            // RemoveAll drops every child and attribute of the list, so the references are rebuilt
            // from ModBusDevices on each save. A device dropped from the collection loses only its
            // reference; its full definition is not touched.
            modbusDevicesNode.RemoveAll();

            if (ethernetDevice.ModBusDevices.Count > 0)
            {
                foreach (var modbusDevice in ethernetDevice.ModBusDevices)
                {
                    // Each child is saved twice: as a GUID-only reference under this element, and
                    // through SetModBusDeviceElement as a full definition in the top-level list,
                    // which GetWizardEthernetDevice uses to resolve the reference.
                    var entry = xmlDoc.CreateElement("modbusdevice");

                    // The GUID is assigned before either write so that the reference and the
                    // definition carry the same value.
                    if (string.IsNullOrEmpty(modbusDevice.Guid))
                        modbusDevice.Guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

                    entry.SetAttribute("guid", modbusDevice.Guid);
                    modbusDevicesNode.AppendChild(entry);

                    SetModBusDeviceElement(modbusDevice, xmlDoc);
                    if (modbusDevice != GetModBusDevice(modbusDevice.Guid))
                        GetWizardModBusDevice(entry);
                }
            }

            // Replace existing element
            if (node != null)
                node.ParentNode.ReplaceChild(element, node);
            
            // If existing plugin information use this information
            if (ethernetDevice != GetEthernetDevice(ethernetDevice.Guid))
                GetWizardEthernetDevice(element);
        }

        /// <summary>
        /// Save Ethernet setting
        /// </summary>
        /// <param name="ethernetSetting">Ethernet setting to set</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void SetEthernetSettingElement(EthernetSettings ethernetSetting, XmlDocument xmlDoc)
        {
            // First find Existing element
            if (string.IsNullOrEmpty(ethernetSetting.Guid))
                ethernetSetting.Guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

            // Ethernet settings are found by GUID only. Unlike ModBus settings, there is no
            // fallback to the name.
            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + ethernetSetting.Guid + "']");
            var element = node as XmlElement;

            // Create Element
            if (element == null)
            {
                // A new element gets only brand and model children. Remarks is added further down
                // when missing.
                var deviceSettingsNode = xmlDoc.SelectSingleNode("/ethernetconfig");
                if (deviceSettingsNode != null)
                {
                    element = xmlDoc.CreateElement("ethernetdevice");
                    element.AppendChild(xmlDoc.CreateElement("brand"));
                    element.AppendChild(xmlDoc.CreateElement("model"));

                    deviceSettingsNode.AppendChild(element);
                }
            }

            // As for ModBus settings, guid is always written, and readonly is written only when
            // true.
            element.SetAttribute("guid", ethernetSetting.Guid);

            if (ethernetSetting.ReadOnly)
                element.SetAttribute("readonly", "true");

            // Set attributes/values
            element.SetAttribute("name", ethernetSetting.Name);
            element.SelectSingleNode("brand").InnerText = ethernetSetting.Brand;
            element.SelectSingleNode("model").InnerText = ethernetSetting.Model;

            if (element.SelectSingleNode("remarks") == null)
                element.AppendChild(xmlDoc.CreateElement("remarks"));

            // Remarks is written after the presence check, so both new and found elements take the
            // value.
            element.SelectSingleNode("remarks").InnerText = ethernetSetting.Remarks;

            // Replace existing element
            if (node != null)
                node.ParentNode.ReplaceChild(element, node);
        }

        /// <summary>
        /// Remove Ethernet device element from data file
        /// </summary>
        /// <param name="ethernetDevice">Ethernet device to remove</param>
        /// <param name="xmlDoc">Xml document</param>
        static public void RemoveEthernetDeviceElement(EthernetDevice ethernetDevice, XmlDocument xmlDoc)
        {
            // Removes the element matching the exact Guid text and, only when one was found, the
            // cache entry stored under that same string.
            var node = xmlDoc.SelectSingleNode("//*/ethernetdevice[@guid='" + ethernetDevice.Guid + "']");
            if (node != null)
            {
                node.ParentNode.RemoveChild(node);
                _ethernetDeviceCache.Remove(ethernetDevice.Guid);
            }
        }

        #endregion

        /// <summary>
        /// Initiate modbus configurations
        /// </summary>
        /// <param name="filename">Path to modbus configurations</param>
        /// <returns>Return modbus configuration</returns>
        static public ModBusConfiguration InitModbusConfigurations(String filename)
        {
            // Every exception is swallowed, including a missing file or malformed XML. The result
            // is then an empty configuration, or one holding the settings added before the
            // failure.
            var xmlDoc = new XmlDocument();
            var returnValue = new ModBusConfiguration();

            try
            {
                xmlDoc.Load(filename);
                // GetModBusSettings also normalizes guid attributes, but only in this in-memory
                // document, which is discarded when the method returns.
                var entries = GetModBusSettings(xmlDoc);
                foreach (var entry in entries)
                    returnValue.AddModBusSetting(entry);
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

    }
}
