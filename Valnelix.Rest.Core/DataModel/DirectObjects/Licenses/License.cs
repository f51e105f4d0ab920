/*
 * Maps a license record to and from XML under the root element "license". It adds a brand, two
 * flags (anonymous use and data sending), personal information and a list of features to the
 * members inherited from DirectObject. The feature list can mix several item types, each written
 * under its own element name.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Licenses
{
    using DataModel.Features;


    /// <summary>
    /// The <b>license</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlTypeAttribute("license")]
    [global::System.Xml.Serialization.XmlRootAttribute("license")]
    public class License : DirectObject
    {
        [global::System.Xml.Serialization.XmlElement("brand")]
        public string Brand { get; set; }

        [global::System.Xml.Serialization.XmlElement("anonymous")]
        public bool Anonymous { get; set; }

        [global::System.Xml.Serialization.XmlElement("send_data")]
        public bool SendData { get; set; }

        [global::System.Xml.Serialization.XmlElement("personal_information")]
        public PersonalInformation PersonalInformation { get; set; }

        /// <summary>
        /// Inside "features", the element name picks the type when reading: license_feature gives
        /// Feature, data_subscription gives DataSubscription and mercury gives Mercury. When
        /// writing, each item's runtime type picks its element name.
        /// </summary>
        [global::System.Xml.Serialization.XmlArray("features")]
        [global::System.Xml.Serialization.XmlArrayItem("license_feature", typeof(Feature))]
        [global::System.Xml.Serialization.XmlArrayItem("data_subscription", typeof(DataSubscription))]
        [global::System.Xml.Serialization.XmlArrayItem("mercury", typeof(Mercury))]
        public LicenseFeatureCollection Features { get; set; }
    }
}
