/*
 * Extends firmware with md5sum and src read as child elements, alongside the same-named base
 * attributes.
 */
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares
{
    public class UpgradeFirmware : Firmware
    {
        [XmlElement("md5sum")]
        public string Md5Sum { get; set; }

        [XmlElement("src")]
        public string Src { get; set; }
    }
}
