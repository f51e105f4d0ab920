using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("portal")]
    [XmlType("portal")]
    public class Portal : Protocol
    {

    }
}
