using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites
{
	/// <summary>
	/// A collection of <see cref="Composite"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("composites")]
    [XmlType("composites")]
	public class CompositeCollection : List<Composite>
	{
	}
}
