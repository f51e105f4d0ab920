using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi
{
	/// <summary>
	/// A collection of <see cref="AccessPoint"/> instances.
	/// </summary>
	[Serializable]
	[XmlType("aplist")]
	[XmlRoot("aplist")]
	public class AccessPointCollection : List<AccessPoint>
	{
	}
}
