using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'cumulative_meter'.
	/// </summary>
	[XmlType("cumulative_meter")]
	[XmlRoot("cumulative_meter")]
    [Serializable]
	public class CumulativeMeter : Meter
	{
	}
}
