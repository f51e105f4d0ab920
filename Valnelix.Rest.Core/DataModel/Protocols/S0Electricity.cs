using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlType("s0electricity")]
    [XmlRoot("s0electricity")]
    public class S0Electricity : S0
    {

    }
}
