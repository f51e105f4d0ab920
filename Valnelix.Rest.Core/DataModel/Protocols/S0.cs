namespace Valnelix.Rest.Core.DataModel.Protocols
{
    /// <summary>
    /// The <b>s0</b>
    /// </summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("s0")]
    [global::System.Xml.Serialization.XmlTypeAttribute("s0")]
    public class S0 : Protocol
    {

        /// <summary>
        /// The serial
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("serial")]
        public string Serial { get; set; }
    }
}
