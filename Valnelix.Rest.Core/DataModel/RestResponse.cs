/*
 * Maps a response root element that holds one message text to a single Message property.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel
{
    /// <summary>
    /// </summary>
    [Serializable()]
    [XmlType("response")]
    [XmlRoot("response")]
    public class RestResponse
    {
        [XmlElement("message")]
        public string Message { get; set; }
    }
}
