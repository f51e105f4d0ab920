#region Usings

using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

#endregion

namespace Valnelix.Rest.Core.DataModel.Rules
{
    /// <summary>
    /// Represents a Button Rule in the Valnelix stack.
    /// </summary>
    [Serializable]
    [XmlType("button_rule", Namespace = ""), XmlRoot("button_rule")]
    public class ButtonRule : Rule
    {
    }
}
