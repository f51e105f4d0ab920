/*
 * Describes a role as XML: a name, a description and a DbRole string, which is stored in a child
 * element that is also called role, inside the role root.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Roles {
    [Serializable()]
    [XmlType("role")]
    [XmlRoot("role")]
    public class Role : DomainObject {

        #region Public Properties

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("role")]
        public string DbRole { get; set; }

        #endregion Public Properties
    
    }

}
