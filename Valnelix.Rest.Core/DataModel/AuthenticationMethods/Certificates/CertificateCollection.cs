/*
 * Certificate list that XmlSerializer reads and writes as a root or typed element named
 * certificates.
 */
namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.Certificates {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("certificates")]
    [XmlType("certificates")]
    public class CertificateCollection : List<Certificate> {

    }
}
