using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Leafs {
    /// <summary>
    /// </summary>
    [Serializable()]
    [XmlRoot("leafs")]
    [XmlType("leafs")]
    public class LeafCollection : List<Leaf> {
    }
}
