using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites
{
    /// <summary>
    /// Representation of any composite object like a location or a cluster.
    /// </summary>
    [global::System.Serializable()]
    [XmlRoot("composite")]
    [XmlType("composite")]
    public class Composite : Valnelix.Rest.Core.DataModel.DirectObjects.DirectObject
    {
    }
}
