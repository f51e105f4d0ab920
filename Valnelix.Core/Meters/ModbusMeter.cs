/*
 * Binds Modbus meter devices to stored modules and keeps each meter's register layout in its
 * module's parameters. Get(ModBusDevice) finds the module by the device's Guid and fetches or
 * creates the cached meter through Get(PWModule). It then copies the device's name, model, bus
 * address and meter type, applies any matching setting from ModbusConfig.xml through
 * RefreshSettings, stores the module and calls Init again. Init rebuilds Settings and BusAddress
 * from the module's parameters, so the stored parameters are what the meter ends up using.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;

namespace Valnelix.Core.Meters
{
    public class ModbusMeter : Valnelix.ExternalDevices.Systems.Modbus.ModbusMeter
    {
        /// <summary>
        /// Shared by all instances; UnconnectedMeters hands out a copy of its values, so callers
        /// can't change the dictionary through that list.
        /// </summary>
        internal static Dictionary<string, ModbusMeter> _unconnected = new Dictionary<string, ModbusMeter>();
        /// <summary>
        /// One meter per module; Get(PWModule) adds entries and Delete removes them.
        /// </summary>
        internal static Dictionary<Dal.PWModule, ModbusMeter> _modbusMeters = new Dictionary<Dal.PWModule, ModbusMeter>();
        /// <summary>
        /// Loaded again from ModbusConfig.xml on each Get(ModBusDevice), so the types the meter
        /// wizard has just saved apply to its meters.
        /// </summary>
        static XmlDocument _meterSettingsXmlDoc = null;
        Dal.PWModule _module = null;
        Dal.PWCustomMeter _customMeter = null;

        /// <summary>
        /// The device's Guid is expected to match the UUId of a stored module, since the result of
        /// the lookup is used without a check.
        /// </summary>
        public static ModbusMeter Get(ModBusDevice modmeter)
        {
            Dal.PWModule mod = Dal.PWClassObject.GetByUuid(typeof(Dal.PWModule), modmeter.Guid) as Dal.PWModule;
            if (mod.Type <= 0)
            {
                // Legacy! Assign type here as we did not set it before 2.40!
                mod.Type = Dal.PWModule.TYPE_MODBUSMETER;
            }

            ModbusMeter m = Get(mod);
            // Uses the meter's own module from here on, because Init may have swapped the
            // looked-up module for the custom meter's module.
            mod = m.Module;
            m.Name = mod.Name = modmeter.Name;

            // Any failure reading the file or finding a setting is swallowed, and the meter keeps
            // the settings already in its module.
            try
            {
                if (System.IO.File.Exists(Valnelix.Settings.PWSettings.ModBusConfigFolder + "ModbusConfig.xml"))
                {
                    _meterSettingsXmlDoc = new XmlDocument();
                    _meterSettingsXmlDoc.XmlResolver = null;
                    _meterSettingsXmlDoc.Load(Valnelix.Settings.PWSettings.ModBusConfigFolder + "ModbusConfig.xml");
                }
                if (_meterSettingsXmlDoc != null)
                {
                    ModBusSettings setting = null;
                    // Matches by ModelGuid first and falls back to the model name only when there
                    // is no Guid or no match.
                    if (!string.IsNullOrEmpty(modmeter.ModelGuid))
                        setting = WizardUtils.GetModBusSettingByGUId(_meterSettingsXmlDoc, modmeter.ModelGuid);
                    if (setting == null)
                       setting = WizardUtils.GetModBusSettingByName(_meterSettingsXmlDoc, modmeter.Model);

                    if (setting != null)
                        m.RefreshSettings(setting);
                }
            }
            catch (System.Exception)
            {
            }
            // Lowercasing comes first so the case-sensitive Replace calls match the names in any
            // casing.
            mod.HardwareVersion = modmeter.Model.ToLower().Replace("legrand", "lgr").Replace("janitza", "jnz").Replace("valnelix", "plu");
            mod.SetParameter("modl", modmeter.Model);
            mod.SetParameter("mbad", (int)modmeter.ModBusAddress);
            mod.SetParameter("mttp", modmeter.MeterType);
            // Stores before Init, so Init, run again here, reads back the address, model and
            // register parameters just written, including those from RefreshSettings.
            mod.Store();
            m.Init(mod);
            return m;
        }

        public static ModbusMeter Get(Dal.PWModule mod)
        {
            ModbusMeter res;
            // Lookup and insert happen under one lock, so two callers for the same module get the
            // same meter.
            lock (_modbusMeters)
            {
                if (!_modbusMeters.TryGetValue(mod, out res))
                {
                    res = new ModbusMeter(mod);
                    // Keyed on res.Module, which is the custom meter's module rather than mod when
                    // mod had Id 0.
                    _modbusMeters[res.Module] = res;
                }
            }
            return res;
        }

        public static List<ModbusMeter> UnconnectedMeters
        {
            get { return new List<ModbusMeter>(_unconnected.Values); }
        }

        ModbusMeter(Dal.PWModule mod) : base(mod.UUId) { Init(mod); }

        /// <summary>
        /// Removes the meter from the cache before deleting its stored module.
        /// </summary>
        public void Delete()
        {
            _modbusMeters.Remove(_module);
            _module.Delete();
        }

        /// <summary>
        /// Links the meter to its custom meter, checks the module type and builds a fresh
        /// ModBusSettings from the module's parameters; called by the constructor and again by
        /// Get(ModBusDevice).
        /// </summary>
        protected virtual void Init(Dal.PWModule mod)
        {
            // Id 0 means the module isn't stored yet, so CheckMeter is asked by type, UUId and
            // name, and the module it returns is used instead.
            if (mod.Id == 0)
            {
                _customMeter = Dal.PWCustomMeter.CheckMeter(Dal.PWModule.TYPE_MODBUSMETER, mod.UUId, mod.Name, DateTime.MinValue);
                mod = _customMeter.Module;
            }
            else
            {
                _customMeter = Dal.PWCustomMeter.CheckMeter(mod, DateTime.MinValue);
            }
            // Throws PWException for any other type, before _module is assigned, so the meter
            // keeps its previous module.
            if (mod.Type != Dal.PWModule.TYPE_MODBUSMETER)
            {
                throw new Util.PWException(string.Format("{0}: Wrong module type: {1}", "ModbusMeter", mod));
            }
            _module = mod;

            // A missing address reads as 0; the cast keeps only the low byte, so a stored 300
            // becomes 44.
            BusAddress = (byte)_module.GetParameter("mbad", 0);
            ModBusSettings settings = new ModBusSettings("");
            Settings = settings;

            settings.Guid = mod.GetParameter("mese", "");
            settings.Remarks = mod.CustomInfo;

            settings.Model = mod.GetParameter("modl", ""); // Was mbmd but changed to store the name as Modl and keep the modbus-model getting on connect
            // Moves a model stored under the older key to the newer one and clears the older key,
            // so this runs at most once per module.
            if (settings.Model == "")
            {
                settings.Model = mod.GetParameter("mbmd", "");
                mod.SetParameter("modl", settings.Model);
                mod.SetParameter("mbmd", "");
            }

            // Missing register and length default to 0, the multiplier to 1.0 and the data type to
            // double.
            settings.SetEnergyUsage((ushort)_module.GetParameter("reeu", 0), (ushort)_module.GetParameter("leeu", 0), _module.GetParameter("mueu", 1.0), Utils.Conversions.Conversion.GetType(_module.GetParameter("dteu", "double")));
            settings.SetPowerUsage((ushort)_module.GetParameter("repu", 0), (ushort)_module.GetParameter("lepu", 0), _module.GetParameter("mupu", 1.0), Utils.Conversions.Conversion.GetType(_module.GetParameter("dtpu", "double")));
            settings.SetEnergyProduction((ushort)_module.GetParameter("reep", 0), (ushort)_module.GetParameter("leep", 0), _module.GetParameter("muep", 1.0), Utils.Conversions.Conversion.GetType(_module.GetParameter("dtep", "double")));
            settings.SetPowerProduction((ushort)_module.GetParameter("repp", 0), (ushort)_module.GetParameter("lepp", 0), _module.GetParameter("mupp", 1.0), Utils.Conversions.Conversion.GetType(_module.GetParameter("dtpp", "double")));
            // True unless the production multiplier is 0 or negative; the default 1.0 gives true.
            mod.SetParameter("bipm", (settings.EnergyProductionMultiplier > 0));
        }

        /// <summary>
        /// Copies a setting into the module's parameters and stores them; Init, when called
        /// afterward, rebuilds Settings from these same parameters.
        /// </summary>
        public void RefreshSettings(ModBusSettings setting)
        {
            Settings = setting;
            _module.CustomInfo = setting.Remarks;

            _module.SetParameter("mese", setting.Guid);
            _module.SetParameter("reep", setting.EnergyProductionRegister);
            _module.SetParameter("leep", setting.EnergyProductionLength);
            _module.SetParameter("muep", setting.EnergyProductionMultiplier);
            // A missing data type is stored as an empty string.
            _module.SetParameter("dtep", setting.EnergyProductionDataType == null ? "" : setting.EnergyProductionDataType.ToString());

            _module.SetParameter("reeu", setting.EnergyUsageRegister);
            _module.SetParameter("leeu", setting.EnergyUsageLength);
            _module.SetParameter("mueu", setting.EnergyUsageMultiplier);
            _module.SetParameter("dteu", setting.EnergyUsageDataType == null ? "" : setting.EnergyUsageDataType.ToString());

            _module.SetParameter("repp", setting.PowerProductionRegister);
            _module.SetParameter("lepp", setting.PowerProductionLength);
            _module.SetParameter("mupp", setting.PowerProductionMultiplier);
            _module.SetParameter("dtpp", setting.PowerProductionDataType == null ? "" : setting.PowerProductionDataType.ToString());

            _module.SetParameter("repu", setting.PowerUsageRegister);
            _module.SetParameter("lepu", setting.PowerUsageLength);
            _module.SetParameter("mupu", setting.PowerUsageMultiplier);
            _module.SetParameter("dtpu", setting.PowerUsageDataType == null ? "" : setting.PowerUsageDataType.ToString());
            _module.SetParameter("bipm", (setting.EnergyProductionMultiplier > 0));

            _module.Store();
        }

        public Dal.PWModule Module
        {
            get { return _module; }
        }

        public Dal.PWCustomMeter CustomMeter
        {
            get { return _customMeter; }
        }
        /// <summary>
        /// Only code in this assembly can set it.
        /// </summary>
        public Valnelix.Core.Gateways.ModbusGateway Gateway { get; internal set; }
   }
}
