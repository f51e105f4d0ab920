using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols {
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("s0water")]
    [XmlType("s0water")]
    public class S0Water : S0 {

    }
}
