using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'cooling_cumulative_meter'.
	/// </summary>
	[XmlType("cooling_cumulative_meter")]
	[XmlRoot("cooling_cumulative_meter")]
    [Serializable]
	public class CoolingCumulativeMeter : CumulativeMeter
	{
	}
}
