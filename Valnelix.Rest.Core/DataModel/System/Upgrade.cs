/*
 * Holds an upgrade record read from XML, where the dates and the version travel as strings and
 * typed properties convert them on each get and set. Only the underscore-prefixed strings are
 * serialized, because the typed wrappers carry XmlIgnore. Whatever form a setter writes is
 * therefore what round-trips.
 */
#region Usings

using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

#endregion

namespace Valnelix.Rest.Core.DataModel.System
{
    /// <summary>
    /// Represents an Upgrade.
    /// </summary>
    [Serializable, XmlRoot("upgrade"), XmlType("upgrade")]
    public class Upgrade
    {
        [XmlIgnore]
        public DateTime? CreatedDate
        {
            // A null or empty string gives null; any other text must parse with DateTime.Parse, or
            // the getter throws. The setter writes the round-trip "o" format.
            get { return string.IsNullOrEmpty(_CreatedDate) ? (DateTime?)null : DateTime.Parse(_CreatedDate); }
            set
            {
                if (!value.HasValue)
                    _CreatedDate = null;
                else
                    _CreatedDate = value.Value.ToString("o");
            }
        }
        [XmlElement("created_date")]
        public String _CreatedDate { get; set; }

        [XmlIgnore]
        public DateTime? DeletedDate
        {
            // Same conversion rules as CreatedDate, applied to the deleted date string.
            get { return string.IsNullOrEmpty(_DeletedDate) ? (DateTime?)null : DateTime.Parse(_DeletedDate); }
            set
            {
                if (!value.HasValue)
                    _DeletedDate = null;
                else
                    _DeletedDate = value.Value.ToString("o");
            }
        }
        [XmlElement("deleted_date")]
        public String _DeletedDate { get; set; }

        [XmlElement("state")]
        public UpgradeState State { get; set; }

        [XmlElement("vendor_name")]
        public String VendorName { get; set; }

        [XmlElement("vendor_model")]
        public String VendorModel { get; set; }

        [XmlIgnore]
        public Version Version
        {
            get
            {
                if (String.IsNullOrEmpty(_Version)) return null;

                // The stored text goes through ExtractVersionNumber before the Version constructor
                // parses it.
                return new Version(_Version.ExtractVersionNumber());
            }
            set
            {
                // Build is -1 when only major and minor were set, so new Version(1, 2) stores
                // "1.2". Otherwise three parts are written, so new Version(1, 2, 3, 4) stores
                // "1.2.3" and drops the revision.
                if (value == null)
                    _Version = null;
                else
                    _Version = value.ToString(value.Build < 0 ? 2 : 3);
            }
        }

        /// <summary>
        /// The xml string for version.
        /// </summary>
        [XmlElement("version")]
        public String _Version { get; set; }

        [XmlElement("description")]
        public String Description { get; set; }
    }
}
