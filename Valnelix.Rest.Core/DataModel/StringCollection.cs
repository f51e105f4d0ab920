/*
 * A List<string> that XmlSerializer reads and writes under the element name "strings"; it adds
 * nothing else to the list.
 */
namespace Valnelix.Rest.Core.DataModel
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Xml.Serialization;

    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("strings")]
    [global::System.Xml.Serialization.XmlTypeAttribute("strings")]
    public class StringCollection : List<string>
    {

    }
}
