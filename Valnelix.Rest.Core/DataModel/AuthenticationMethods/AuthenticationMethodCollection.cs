/*
 * Lets XmlSerializer read and write a list of authentication methods under one
 * authentication_methods root element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods
{
    [Serializable]
    [XmlRoot("authentication_methods")]
    [XmlType("authentication_methods")]
    public class AuthenticationMethodCollection : List<AuthenticationMethod>
    {
    }
}
