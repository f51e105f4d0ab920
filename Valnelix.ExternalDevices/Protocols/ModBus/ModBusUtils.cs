/*
 * Builds ModBusSettings objects from a configuration source, one per section whose name passes an
 * optional filter. Each section's entries are matched by name without regard to case. Text entries
 * are copied as they are. The four register entries are split on commas and parsed into two
 * hexadecimal numbers, a multiplier and a data type, which go to the matching setter on the
 * setting. ModbusUtil.ParseResponse later checks responses against these settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Valnelix.Utils.Configurations;

namespace Valnelix.ExternalDevices.Protocols.ModBus {
    public static class ModBusUtils {
        /// <summary>
        /// Returns every section, since a null filter turns filtering off.
        /// </summary>
        public static List<ModBusSettings> GetModBusSettings(IConfig config) {
            return GetModBusSettings(config, null);
        }
        public static List<ModBusSettings> GetModBusSettings(IConfig config, string filter) {
            List<ModBusSettings> result = new List<ModBusSettings>();
            foreach (string section in config.GetSectionNames()) {
                // The filter is a case-insensitive substring test on the section name; a null or
                // empty filter admits every section.
                if (string.IsNullOrEmpty(filter) || section.ToLower().Contains(filter.ToLower())) {
                    ModBusSettings setting = new ModBusSettings(section);
                    setting.CurrentName = section;
                    setting.Name = section;
                    foreach (string entry in config.GetEntryNames(section)) {
                        try {
                            object value = config.GetValue(section, entry);
                            // Entries without a value are skipped and leave that property unset.
                            if (value == null) {
                                continue;
                            }
                            if (entry.ToLower() == "brand") {
                                setting.Brand = value.ToString();
                            } else if (entry.ToLower() == "model") {
                                setting.Model = value.ToString();
                            } else if (entry.ToLower() == "remarks") {
                                setting.Remarks = value.ToString();
                            } else if (entry.ToLower() == "powerusageregister") {
                                // Expects at least four comma-separated parts; extra parts are
                                // ignored. Example: "0x0010, 2, 0.1, X" gives 16 and 2 read as
                                // hexadecimal, multiplier 0.1, and whatever Conversion.GetType
                                // returns for "X". Only a lowercase "0x" prefix is stripped.
                                // AllowDecimalPoint alone rejects a sign, so a negative multiplier
                                // throws and the entry is skipped.
                                string[] valuepart = value.ToString().Split(',');
                                if (valuepart == null || valuepart.Length < 4) {
                                    continue;
                                }
                                setting.SetPowerUsage(ushort.Parse(valuepart[0].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier), ushort.Parse(valuepart[1].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier),
                                                      double.Parse(valuepart[2].Trim(), NumberStyles.AllowDecimalPoint, _NFI), Valnelix.Utils.Conversions.Conversion.GetType(valuepart[3].Trim()));
                            } else if (entry.ToLower() == "energyusageregister") {
                                // Same four-part format as powerusageregister.
                                string[] valuepart = value.ToString().Split(',');
                                if (valuepart == null || valuepart.Length < 4) {
                                    continue;
                                }
                                setting.SetEnergyUsage(ushort.Parse(valuepart[0].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier), ushort.Parse(valuepart[1].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier),
                                                      double.Parse(valuepart[2].Trim(), NumberStyles.AllowDecimalPoint, _NFI), Valnelix.Utils.Conversions.Conversion.GetType(valuepart[3].Trim()));
                            } else if (entry.ToLower() == "powerproductionregister") {
                                // Same four-part format as powerusageregister.
                                string[] valuepart = value.ToString().Split(',');
                                if (valuepart == null || valuepart.Length < 4) {
                                    continue;
                                }
                                setting.SetPowerProduction(ushort.Parse(valuepart[0].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier), ushort.Parse(valuepart[1].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier),
                                                      double.Parse(valuepart[2].Trim(), NumberStyles.AllowDecimalPoint, _NFI), Valnelix.Utils.Conversions.Conversion.GetType(valuepart[3].Trim()));
                            } else if (entry.ToLower() == "energyproductionregister") {
                                // Same four-part format as powerusageregister.
                                string[] valuepart = value.ToString().Split(',');
                                if (valuepart == null || valuepart.Length < 4) {
                                    continue;
                                }
                                setting.SetEnergyProduction(ushort.Parse(valuepart[0].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier), ushort.Parse(valuepart[1].Trim().Replace("0x", ""), NumberStyles.AllowHexSpecifier),
                                                     double.Parse(valuepart[2].Trim(), NumberStyles.AllowDecimalPoint, _NFI), Valnelix.Utils.Conversions.Conversion.GetType(valuepart[3].Trim()));
                            }
                        } catch {
                        }
                    }
                    // The catch above swallows a parse failure in any entry, so the section is
                    // still added, holding only the entries that parsed.
                    result.Add(setting);
                }
            }
            return result;
        }

        /// <summary>
        /// A fixed en-US format without user overrides, so the multiplier always uses '.' as its
        /// decimal separator whatever the machine's culture.
        /// </summary>
        static NumberFormatInfo _NFI = new CultureInfo("en-US", false).NumberFormat;
    }
}
