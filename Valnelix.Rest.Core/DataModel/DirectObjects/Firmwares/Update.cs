/*
 * Holds the firmware list of an update and picks out its current and upgrade entries by runtime
 * type. Current and Upgrade each scan the list and return the first match or null. IsAvailable and
 * State build on Upgrade, so each read scans the list again.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares
{
    using global::System;
    using global::System.Xml.Serialization;
    using DirectObjects;

    [Serializable]
    [XmlRoot("update")]
    [XmlType("update")]
    public class Update
    {
        /// <summary>
        /// Each child of the firmware element becomes an UpgradeFirmware or a CurrentFirmware by
        /// its name, upgrade or current, so one list holds both.
        /// </summary>
        [XmlArray("firmware")]
        [XmlArrayItem(ElementName = "upgrade", Type = typeof(UpgradeFirmware))]
        [XmlArrayItem(ElementName = "current", Type = typeof(CurrentFirmware))]
        public FirmwareCollection Firmware { get; set; }

        [XmlIgnore]
        public CurrentFirmware Current
        {
            get
            {
                if (Firmware == null || Firmware.Count == 0)
                    return null;

                foreach (var firmware in Firmware)
                    if (firmware is CurrentFirmware)
                        return firmware as CurrentFirmware;

                return null;
            }
        }

        [XmlIgnore]
        public UpgradeFirmware Upgrade
        {
            get
            {
                if (Firmware == null || Firmware.Count == 0)
                    return null;

                foreach (var firmware in Firmware)
                    if (firmware is UpgradeFirmware)
                        return firmware as UpgradeFirmware;

                return null;
            }
        }

        [XmlIgnore]
        public bool IsAvailable
        {
            get { return Upgrade != null && Upgrade.State == UpgradeState.Published; }
        }

        /// <summary>
        /// With no upgrade entry, State is Unavailable rather than null; for example, a list
        /// holding only a current entry gives Unavailable and IsAvailable false.
        /// </summary>
        [XmlIgnore]
        public UpgradeState State
        {
            get
            {
                if (Upgrade == null)
                    return UpgradeState.Unavailable;

                return Upgrade.State;
            }
        }
    }
}
