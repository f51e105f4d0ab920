using System.Collections.Generic;
using System.Xml.Serialization;
#region Usings
using System;
#endregion

namespace Valnelix.Rest.Core.DataModel
{
	/// <summary>
	/// A collection of <see cref="DomainObject"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("domain_objects")]
    [XmlType("domain_objects")]
	public class DomainObjectCollection : List<DomainObject>
	{
	}
}
