using System;
using System.Xml;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.Certificates
{
    /// <summary>
    /// A valnelix authentication method of the type 'certificate'.
    /// </summary>
    [Serializable]
    [XmlType("certificate")]
    [XmlRoot("certificate")]
    public class Certificate : AuthenticationMethod
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the issuer.
        /// </summary>
        [XmlElement("issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        [XmlElement("serial_number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the fingerprint.
        /// </summary>
        [XmlElement("fingerprint")]
        public string Fingerprint { get; set; }

        #endregion
    }
}
