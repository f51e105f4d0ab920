/*
 * Maps the XML "update" document, which lists firmware entries under "firmware". The Current and
 * Upgrade properties scan that list and return the first entry of their type. Both are excluded
 * from serialization and computed on every read.
 */
namespace Valnelix.Rest.Core.DataModel.Update.Firmware
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Xml.Serialization;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;

    /// <summary>
    /// The <b>update</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("update")]
    [global::System.Xml.Serialization.XmlTypeAttribute("update")]
    public class FirmwareStatus
    {
        /// <summary>
        /// Each child element of "firmware" is named "current" or "upgrade", and that name decides
        /// whether it is read as CurrentFirmware or UpgradeFirmware.
        /// </summary>
        [XmlArray("firmware")]
        [XmlArrayItem(ElementName = "current", Type = typeof(CurrentFirmware))]
        [XmlArrayItem(ElementName = "upgrade", Type = typeof(DirectObjects.Firmwares.UpgradeFirmware))]
        public FirmwareCollection Firmware { get; set; }

        [global::System.Xml.Serialization.XmlIgnore]
        public CurrentFirmware Current
        {
            // Walks the list in order and returns the first CurrentFirmware entry; returns null
            // when the list is absent or holds no such entry.
            get
            {
                if (Firmware == null) { return null; }

                foreach(var fw in Firmware)
                {
                    if (fw is CurrentFirmware)
                    {
                        return (CurrentFirmware)fw;
                    }
                }

                return null;
            }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        public DirectObjects.Firmwares.UpgradeFirmware Upgrade
        {
            // Same scan as Current, returning the first UpgradeFirmware entry, or null when the
            // list is absent or holds none.
            get
            {
                if (Firmware == null) { return null; }

                foreach(var fw in Firmware)
                {
                    if (fw is DirectObjects.Firmwares.UpgradeFirmware)
                    {
                        return (DirectObjects.Firmwares.UpgradeFirmware)fw;
                    }
                }

                return null;
            }
        }
    }
}
