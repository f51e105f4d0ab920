using System.Collections.Generic;
using System.Xml.Serialization;
#region Usings
using System;
#endregion

namespace Valnelix.Rest.Core.DataModel.Rules
{
	/// <summary>
	/// A collection of <see cref="Rule"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("rules")]
    [XmlType("rules")]
	public class RuleCollection : List<Rule>
	{
	}
}
