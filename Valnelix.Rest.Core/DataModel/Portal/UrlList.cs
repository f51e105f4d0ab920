using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Portal {
    /// <summary>
    /// The service addresses of the portal, one "url" element per service, named by its "name"
    /// attribute (for example "authentication" or "announce").
    /// </summary>
    [Serializable()]
    [XmlType("url_list")]
    [XmlRoot("url_list")]
    public class UrlList {
        [XmlElement("url")]
        public List<Url> Urls { get; set; }
    }

    [Serializable()]
    [XmlType("url")]
    [XmlRoot("url")]
    public class Url {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
