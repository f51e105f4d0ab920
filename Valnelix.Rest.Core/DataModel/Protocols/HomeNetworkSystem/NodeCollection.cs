using System.Collections.Generic;
using System.Xml.Serialization;
#region Usings
using System;
#endregion

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
	/// <summary>
	/// A collection of <see cref="Node"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("nodes")]
    [XmlType("nodes")]
	public class NodeCollection : List<Node>
	{
	}
}
