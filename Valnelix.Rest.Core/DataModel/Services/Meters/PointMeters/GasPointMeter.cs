using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'gas_point_meter'.
	/// </summary>
	[Serializable]
    [XmlRoot("gas_point_meter")]
    [XmlType("gas_point_meter")]
	public class GasPointMeter : PointMeter
	{
	}
}
