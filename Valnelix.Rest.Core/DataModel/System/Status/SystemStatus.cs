/*
 * Groups the system, extension, application, network and raw data sections of a status document
 * under one status root for XML serialization.
 */
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.System.Status
{
    /// <summary>
    /// 
    /// </summary>
    [global::System.Serializable]
    [XmlRoot("status")]
    [XmlType("status")]
    public class SystemStatus
    {
        #region XmlElement

        /// <summary>
        /// Inside this namespace a bare System does not reach the framework's root namespace, which
        /// is why the class's Serializable attribute is written with global::.
        /// </summary>
        [XmlElement("system")]
        public System System { get; set; }

        [XmlElement("extension")]
        public Extension Extension { get; set; }

        [XmlElement("application")]
        public Application Application { get; set; }

        [XmlElement("network")]
        public Network Network { get; set; }

        [XmlElement("rawdata")]
        public RawData RawData { get; set; }

        #endregion XmlElement

    }
}
