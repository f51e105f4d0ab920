namespace Valnelix.Rest.Core.DataModel.Protocols
{
    /// <summary>
    /// The <b>s0gas</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("s0gas")]
    [global::System.Xml.Serialization.XmlTypeAttribute("s0gas")]
    public class S0Gas : S0
    {
    }
}
