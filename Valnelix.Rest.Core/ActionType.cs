using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core {
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public enum ActionType {

        /// <summary>
        /// 
        /// </summary>
        [XmlEnum("on")]
        On = 0,

        /// <summary>
        /// 
        /// </summary>
        [XmlEnum("off")]
        Off = 1,
    }
}
