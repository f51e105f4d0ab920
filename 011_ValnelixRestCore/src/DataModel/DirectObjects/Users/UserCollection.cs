namespace Valnelix.Rest.Core.DataModel.DirectObjects.Users {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root element "users" for a list of user records.
    /// </summary>
    [Serializable]
    [XmlRoot("users")]
    [XmlType("users")]
    public class UserCollection : List<User> {
    }
}
