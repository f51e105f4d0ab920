using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.System.Status
{
    /// <summary>
    /// The "application" part of the system status.
    /// </summary>
    [Serializable]
    [XmlRoot("application")]
    [XmlType("application")]
    public class Application
    {
    }
}
