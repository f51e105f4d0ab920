using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.LicenseGroups
{
    /// <summary>
    /// Representation of a group of licenses
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("license_group")]
    [XmlType("license_group")]
    public class LicenseGroup : DomainObject
    {
        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        [XmlElement("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the collection of licenses in this group
        /// </summary>
        [XmlElement("licenses")]
        public LicenseCollection Licenses { get; set; }
    }
}
