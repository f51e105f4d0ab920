/*
 * Maps a firmware XML element to an object. Its three dates are stored as raw text for the
 * serializer and exposed as nullable DateTime through ignored companion properties. The
 * default_update element nests another firmware of the same type. The src and md5sum names are
 * mapped as attributes of the element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares
{
    [Serializable]
    [XmlType("firmware")]
    [XmlRoot("firmware")]
    public class Firmware
    {
        /// <summary>
        /// Id is read from the id attribute of the firmware element, not from a child element.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public DateTime? CreatedDate
        {
            get
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read. An empty or missing element gives null.
                if (!string.IsNullOrEmpty(_CreatedDate)) return DateTime.Parse(_CreatedDate);
                else return null;
            }
            // The "o" format keeps the Kind: a UTC value ends in Z and a Local value carries its
            // offset. DateTime.Parse therefore reads the text back as the same instant.
            set
            {
                // The value is written in the invariant round-trip format.
                if (!value.HasValue) _CreatedDate = null;
                else _CreatedDate = value.Value.ToString("o");
            }
        }

        /// <summary>
        /// Raw created_date text. The serializer fills it directly, and the CreatedDate property
        /// parses it on each read.
        /// </summary>
        [XmlElement("created_date")]
        public string _CreatedDate { get; set; }

        /// <summary>
        /// Same rules as CreatedDate: empty gives null, bad text throws, and writing uses the
        /// round-trip format.
        /// </summary>
        [XmlIgnore]
        public DateTime? ModifiedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(_ModifiedDate)) return DateTime.Parse(_ModifiedDate);
                else return null;
            }
            set
            {
                if (!value.HasValue) _ModifiedDate = null;
                else _ModifiedDate = value.Value.ToString("o");
            }
        }

        [XmlElement("modified_date")]
        public string _ModifiedDate { get; set; }

        /// <summary>
        /// Same rules as CreatedDate and ModifiedDate.
        /// </summary>
        [XmlIgnore]
        public DateTime? DeletedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(_DeletedDate)) return DateTime.Parse(_DeletedDate);
                else return null;
            }
            set
            {
                if (!value.HasValue) _DeletedDate = null;
                else _DeletedDate = value.Value.ToString("o");
            }
        }

        [XmlElement("deleted_date")]
        public string _DeletedDate { get; set; }

        [XmlElement("vendor_name")]
        public string VendorName { get; set; }

        [XmlElement("vendor_model")]
        public string VendorModel { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        /// <summary>
        /// The serializer reads this element with XmlConvert, which accepts true, false, 1 or 0,
        /// and fails on any other text.
        /// </summary>
        [XmlElement("suspended")]
        public bool Suspended { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("remarks")]
        public string Remarks { get; set; }

        [XmlElement("image_url")]
        public string ImageUrl { get; set; }

        [XmlElement("image_md5")]
        public string ImageMd5 { get; set; }

        [XmlElement("pre_upgrade_script_url")]
        public string PreUpgradeScriptUrl { get; set; }

        [XmlElement("pre_upgrade_script_md5")]
        public string PreUpgradeScriptMd5 { get; set; }

        [XmlElement("post_upgrade_script_url")]
        public string PostUpgradeScriptUrl { get; set; }

        [XmlElement("post_upgrade_script_md5")]
        public string PostUpgradeScriptMd5 { get; set; }

        /// <summary>
        /// A full firmware element of the same type, which can itself hold another default_update.
        /// A null value leaves the element out on write.
        /// </summary>
        [XmlElement("default_update")]
        public Firmware DefaultUpdate { get; set; }

        [XmlElement("state")]
        public UpgradeState State { get; set; }

        #region XmlReader Helpers

        /// <summary>
        /// Maps src as an attribute here, while UpgradeFirmware maps the same name as a child
        /// element.
        /// </summary>
        [XmlAttribute("src")]
        public string Source { get; set; }

        /// <summary>
        /// Maps md5sum as an attribute here, while UpgradeFirmware also maps it as a child element.
        /// </summary>
        [XmlAttribute("md5sum")]
        public string Checksum { get; set; }

        #endregion
    }
}
