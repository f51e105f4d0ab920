/*
 * XML-mapped authentication method that adds a username and a password to AuthenticationMethod and
 * is read and written as a basic_login element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.BasicLogins
{
    [Serializable]
    [XmlType("basic_login")] 
    [XmlRoot("basic_login")]
    public class BasicLogin : AuthenticationMethod
    {
        #region Properties

        [XmlElement("username")]
        public string Username { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        #endregion
    }
}
