using System.Collections.Generic;
using System.Xml.Serialization;
#region Usings
using System;
#endregion

namespace Valnelix.Rest.Core.DataModel.Features
{
	/// <summary>
	/// A collection of <see cref="Feature"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("features")]
    [XmlType("features")]
	public class FeatureCollection : List<Feature>
	{
	}
}
