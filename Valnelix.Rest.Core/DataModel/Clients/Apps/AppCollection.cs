/*
 * App list that XmlSerializer reads and writes under an apps element.
 */
namespace Valnelix.Rest.Core.DataModel.Clients.Apps {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("apps")]
    [XmlType("apps")]
    public class AppCollection : List<App> {

    }
}
