#region Usings

using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

#endregion

namespace Valnelix.Rest.Core.DataModel.Rules
{
    /// <summary>
    /// Represents a Firmware Rule in the Valnelix stack.
    /// </summary>
    [Serializable]
    [XmlType("firmware_rule", Namespace = ""), XmlRoot("firmware_rule")]
    public class FirmwareRule : Rule
    {
    }
}
