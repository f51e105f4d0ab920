/*
 * Describes an app client for XML serialization. It carries Client's members plus host device,
 * host OS and version strings, and three nested collections for authentication methods, licenses
 * and gateways, each written as its own child element.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.DataModel.Clients.Apps {
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("app")]
    [XmlType("app")]
    public class App : Client
    {

        #region Public Properties

        /// <summary>
        /// Host and version values are kept as the raw strings read from the XML, with no parsing
        /// or checks.
        /// </summary>
        [XmlElement("host_device")]
        public string HostDevice { get; set; }

        [XmlElement("host_os")]
        public string HostOS { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("authentication_methods")]
        public AuthenticationMethodCollection AuthenticationMethods { get; set; }

        [XmlElement("licenses")]
        public LicenseCollection Licenses { get; set; }

        [XmlElement("gateways")]
        public GatewayCollection Gateways { get; set; }

        #endregion Public Properties

    }
}
