/*
 * Holds a module's info report: clock, flash address, relay state, mains frequency, product
 * number, firmware timestamp and module type. Version and EswVersion are resolved lazily from
 * ProtocolDefinition tables keyed by module type and timestamp, then cached in their fields. Each
 * stays null when ModuleType is Unknown or Timestamp is null. Setting Version also passes its
 * command version to the owning module. BlockNr and AbsHour are derived on each read from the
 * flash address and the clock.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    public class PWModuleInfoResult : PWCommandResult
    {
        /// <summary>
        /// UInt32.MaxValue is only the starting value; both constructors overwrite it.
        /// </summary>
        private uint _Flash = UInt32.MaxValue;
        /// <summary>
        /// Kept when the given product number is not exactly 12 characters long.
        /// </summary>
        private string _PN = "0000-0000-0000";
        private PWComplexVersion _version = null;
        private PWSimpleVersion _eswversion = null;
        private PWModuleType _ModuleType = PWModuleType.Unknown;
        private PWBasicModuleHz _Hz = PWBasicModuleHz.Hz50;

        /// <summary>
        /// Current flash block number (four KB blocks)
        /// </summary>
        public UInt16 BlockNr
        {
            get
            {
                // Converted on every read, so BlockNr follows _Flash without caching.
                return PowerLogFlash.FlashAddressToBlockNumber(_Flash);
            }
        }

        public UInt32 AbsHour
        {
            get
            {
                // A missing clock gives 0 instead of a null dereference.
                if (YearMonthMinute == null) return 0;
                else return YearMonthMinute.ToAbsHour();
            }
        }

        public PWModuleInterface Module { get; private set; }
        /// <summary>
        /// Device version; returns the Version of the Default command group!
        /// Interfaces depently on a specific command group need to overriden with the desired version group
        /// </summary>
        public PWComplexVersion Version
        {
            get
            {
                // Reading version from cache only
                if (_version == null)
                {
                    if (ModuleType != PWModuleType.Unknown)
                    {
                        if (Timestamp != null)
                        {
                            // Get the (strict) version
                            PWSupportedProtocols defaultCommandVersion = null;
                            // The lookup order is the exact timestamp first, then the fallback
                            // entry stored under the key parsed from a fixed hex string, then the
                            // latest earlier entry.
                            if (!(ProtocolDefinition.Instance.DeviceToProtocols[ModuleType].
                                TryGetValue((DateTime)Timestamp, out defaultCommandVersion)))
                            {
                                // #Did not find the version: only add this note on the debug and use the previous version
                                DateTime unknownDateTime = (DateTime)PWHexEncoding.HexStringToTimestampDateTime("0x00000000");
                                if (!(ProtocolDefinition.Instance.DeviceToProtocols[ModuleType].
                                    TryGetValue(unknownDateTime, out defaultCommandVersion)))
                                {
                                    // Logs the timestamp both as text and as Unix seconds in hex
                                    // before searching for an earlier entry.
                                    Module.NetworkInterface.LogMessage(String.Format("Unknown timestamp {0}(0x{1:X}). Using previous...",
                                        ((DateTime)Timestamp).ToString("yyyy-MM-dd HH:mm:ss"),
                                        (uint)DateTimeCalc.UtcDateTimeToUnixDateSeconds((DateTime)Timestamp)),
                                        PWMessageType.IOWarning);
                                    DateTime lastPossible = DateTime.MinValue;
                                    foreach (KeyValuePair<DateTime, PWSupportedProtocols> checkProtocol
                                        in ProtocolDefinition.Instance.DeviceToProtocols[ModuleType])
                                    {
                                        // Picks the largest key strictly before Timestamp.
                                        // Example: keys A < B < C with a timestamp between B and C
                                        // select B, while a timestamp before A selects nothing and
                                        // leaves defaultCommandVersion null.
                                        if (checkProtocol.Key < ((DateTime)Timestamp) && checkProtocol.Key > lastPossible)
                                        {
                                            defaultCommandVersion = checkProtocol.Value;
                                            lastPossible = checkProtocol.Key;
                                        }
                                    }
                                }
                            }

                            if (defaultCommandVersion != null)
                                _version = (defaultCommandVersion.DefaultVersion);
                        }
                    }
                }
                return _version;
            }
            set
            {
                _version = value;
                // The value must not be null, since its CommandVersion is read to update the
                // module.
                Module.CommandGroupVersion = value.CommandVersion;
            }
        }

        public PWSimpleVersion EswVersion
        {
            get
            {
                // Reading version from cache only
                if (_eswversion == null)
                {
                    if (ModuleType != PWModuleType.Unknown)
                    {
                        // Get the (strict) version
                        if (Timestamp != null)
                        {
                            // On a miss, TryGetValue leaves _eswversion null and the fallback
                            // entry below replaces it; unlike Version, there is no search for an
                            // earlier key.
                            if (!(ProtocolDefinition.Instance.DeviceToEsw[ModuleType].TryGetValue((DateTime)Timestamp, out _eswversion)))
                            {
                                // Defaults to Version 2.6 for unknown timestamps.
                                DateTime unknownDateTime = (DateTime)PWHexEncoding.HexStringToTimestampDateTime("0x00000000");
                                // Uses the indexer rather than TryGetValue, so this step relies on
                                // the fallback entry being present for ModuleType.
                                _eswversion = ProtocolDefinition.Instance.DeviceToEsw[ModuleType][unknownDateTime];
                            }
                        }
                    }
                }
                return _eswversion;
            }
            set
            {
                // Setting the value directly bypasses the table lookup, and unlike Version nothing
                // is passed on to the module.
                _eswversion = value;
            }
        }

        public PWClockInfo YearMonthMinute { get; private set; }

        public uint Flash { get { return _Flash; } }

        public string PN { get { return _PN; } }

        internal PWModuleInfoResult(PWModuleInterface pvModule, PWClockInfo pvYMm, UInt32 pvFlash, bool pvRelayOpen,
            PWBasicModuleHz pvHz, string pvPN, DateTime? pvTimestamp, PWModuleType pvNodeType)
        {
            Module = pvModule;
            _Flash = pvFlash;
            RelayOpen = pvRelayOpen;
            _Hz = pvHz;
            Timestamp = pvTimestamp;
            YearMonthMinute = pvYMm;
            _ModuleType = pvNodeType;
            // Example: "123456789012" becomes "1234-5678-9012", and any other length keeps the
            // default.
            if (pvPN.Length == 12)
            {
                _PN = String.Format("{0}-{1}-{2}",
                    pvPN.Substring(0, 4),
                    pvPN.Substring(4, 4),
                    pvPN.Substring(8, 4));
            }
        }

        internal PWModuleInfoResult(PWModuleInterface pvModule, PWClockInfo pvYMm, UInt32 pvFlash, bool pvRelayOpen,
            Boolean pvOverloadProtection, PWBasicModuleHz pvHz, string pvPN, DateTime? pvTimestamp, PWModuleType pvNodeType) :
            this(pvModule, pvYMm, pvFlash, pvRelayOpen, pvHz, pvPN, pvTimestamp, pvNodeType)
        {
            // Only this constructor sets the flag; the other leaves it false.
            OverloadProtectionEnabled = pvOverloadProtection;
        }

        /// <summary>
        /// Relay status (True is swithed ON)
        /// </summary>
        public bool RelayOpen
        {
            get;
            internal set;
        }

        public PWBasicModuleHz Hz
        {
            get { return _Hz; }
        }

        public DateTime? Timestamp
        {
            get;
            private set;
        }

        public PWModuleType ModuleType
        {
            get
            {
                return _ModuleType;
            }
        }

        public Boolean OverloadProtectionEnabled
        {
            get;
            private set;
        }
    }
}
