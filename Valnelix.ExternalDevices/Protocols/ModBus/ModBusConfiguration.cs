using System.Collections;
using System.Collections.Generic;

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// Holds the named ModBus settings
    /// </summary>
    public class ModBusConfiguration
    {
        /// <summary>
        /// Modbus settings
        /// </summary>
        private Hashtable _modBusSettings;

        /// <summary>
        /// Adds a modbus setting
        /// </summary>
        /// <param name="setting"></param>
        public bool AddModBusSetting(ModBusSettings setting)
        {
            // Names are compared case-insensitively because they are lowercased before use as
            // keys. A null or empty name is rejected, and a name already present fails instead of
            // replacing the entry.
            if (setting == null || setting.Name == null || setting.Name == string.Empty)
                return false;

            // The table is created on the first add, so every lookup below has to handle it still
            // being null.
            if (_modBusSettings == null)
                _modBusSettings = new Hashtable();

            // Check
            string name = setting.Name.ToLower();
            if (_modBusSettings.ContainsKey(name))
                return false;

            _modBusSettings.Add(name, setting);

            return true;
        }

        /// <summary>
        /// Edits the mod bus setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns></returns>
        public bool EditModBusSetting(ModBusSettings setting)
        {
            if (setting == null || setting.Name == null || setting.Name == string.Empty)
                return false;

            if (_modBusSettings == null)
                return false;

            // Check
            string name = setting.Name.ToLower();
            if (!_modBusSettings.ContainsKey(name))
                return false;

            // Editing replaces an existing entry only; an unknown name returns false, so use
            // AddModBusSetting for new ones.
            _modBusSettings[name] = setting;

            return true;
        }

        /// <summary>
        /// Gets a modbus setting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ModBusSettings GetModBusSetting(string name)
        {
            if (_modBusSettings == null)
                return null;

            // A null name throws here unless no setting has ever been added, in which case null is
            // returned first.
            name = name.ToLower();
            if (!_modBusSettings.ContainsKey(name))
                return null;

            return (ModBusSettings)_modBusSettings[name];
        }

        /// <summary>
        /// Gets all modbus settings
        /// </summary>
        /// <returns></returns>
        public List<ModBusSettings> GetModBusSettings()
        {
            // Null, not an empty list, is returned until the first setting is added. The list
            // order follows the hashtable and is not insertion order.
            if (_modBusSettings == null)
                return null;

            List<ModBusSettings> settings = new List<ModBusSettings>();
            foreach (ModBusSettings setting in _modBusSettings.Values)
            {
                settings.Add(setting);
            }

            return settings;
        }

        /// <summary>
        /// Removes a modbus setting
        /// </summary>
        /// <param name="setting"></param>
        public bool RemoveModBusSetting(ModBusSettings setting)
        {
            if (setting == null || setting.Name == null || setting.Name == string.Empty)
                return false;

            return RemoveModBusSetting(setting.Name.ToLower());
        }

        /// <summary>
        /// Removes a modbus setting
        /// </summary>
        /// <param name="name"></param>
        public bool RemoveModBusSetting(string name)
        {
            // Returns true whenever the table exists, even if no setting had that name.
            if (name == null || name == string.Empty)
                return false;

            if (_modBusSettings == null)
                return false;

            _modBusSettings.Remove(name.ToLower());

            return true;
        }
    }
}
