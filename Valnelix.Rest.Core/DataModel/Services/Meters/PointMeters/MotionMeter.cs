using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'motion_meter'.
	/// </summary>
	[XmlRoot("motion_meter")]
    [XmlType("motion_meter")]
    [Serializable]
	public class MotionMeter : PointMeter
	{
	}
}
