/*
 * User list that XmlSerializer reads and writes under a users element.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Users {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("users")]
    [XmlType("users")]
    public class UserCollection : List<User> {
    }
}
