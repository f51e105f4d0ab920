namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.Certificates {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root element "certificates" for a list of certificates.
    /// </summary>
    [Serializable]
    [XmlRoot("certificates")]
    [XmlType("certificates")]
    public class CertificateCollection : List<Certificate> {

    }
}
