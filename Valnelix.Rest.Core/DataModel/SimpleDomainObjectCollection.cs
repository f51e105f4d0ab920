using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel
{
    /// <summary>
    /// </summary>
    [Serializable]
    [XmlType("objects")]
    [XmlRoot("objects")]
    public class SimpleDomainObjectCollection :
        List<SimpleDomainObject>
    {
    }
}
