using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'point_meter'.
	/// </summary>
	[XmlType("point_meter")]
	[XmlRoot("point_meter")]
    [Serializable]
	public class PointMeter : Meter
	{
	}
}
