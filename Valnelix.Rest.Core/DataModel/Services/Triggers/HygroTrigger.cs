using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Triggers
{
    /// <summary>
    /// Serializes as the "hygro_trigger" element and adds nothing to Trigger.
    /// </summary>
    [Serializable, XmlType("hygro_trigger"), XmlRoot("hygro_trigger")]
    public class HygroTrigger : Trigger
    {
    }
}
