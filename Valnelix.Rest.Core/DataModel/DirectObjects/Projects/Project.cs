/*
 * Project object with its gateways and a production-visibility flag, serialized as a project
 * element.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Projects
{
    using global::System;

    using global::System.Xml.Serialization;
    using Clients.Gateways;
    using DirectObjects;

    [Serializable]
    [XmlType("project")]
    [XmlRoot("project")]
    public class Project : DirectObject
    {
        /// <summary>
        /// Each gateway in the list is written and read as a gateway element inside gateways.
        /// </summary>
        [XmlArray("gateways")]
        [XmlArrayItem("gateway")]
        public GatewayCollection Gateways { get; set; }

        [XmlElement("visible_in_production")]
        public bool VisibleInProduction { get; set; }
    }
}
