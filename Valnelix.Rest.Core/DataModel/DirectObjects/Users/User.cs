/*
 * User record serialized as a user element holding an email, roles and a list of authentication
 * methods. The authentication list is polymorphic: each entry is written under an element name
 * chosen by its runtime type.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods.ApiKeys;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods.BasicLogins;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods.Certificates;
using Valnelix.Rest.Core.DataModel.DirectObjects.Roles;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Users
{
    [Serializable]	
    [XmlRoot("user")]
    [XmlType("user")]
    public class User : DirectObject
    {
        #region Properties

        [XmlElement("email")]
        public string Email { get; set; }

        /// <summary>
        /// Written as a roles wrapper element with one role element per entry.
        /// </summary>
        [XmlArray("roles")]
        [XmlArrayItem("role")]
        public RoleCollection Roles { get; set; }

        /// <summary>
        /// When reading, XmlSerializer maps each element name back to its type; an entry whose
        /// runtime type is none of the four listed makes serialization fail.
        /// </summary>
        [XmlArray("authentication_methods")]
        [XmlArrayItem(typeof(ApiKey), ElementName = "api_key")]
        [XmlArrayItem(typeof(BasicLogin), ElementName = "basic_login")]
        [XmlArrayItem(typeof(AuthenticationMethod), ElementName = "authentication_method")]
        [XmlArrayItem(typeof(Certificate), ElementName = "certificate")]
        public AuthenticationMethodCollection AuthenticationMethods { get; set; }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Falls back to the base representation when Name is null.
            return Name ?? base.ToString();
        }

        #endregion
    }
}
