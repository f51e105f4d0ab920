using System;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
	/// <summary>
	/// A valnelix direct object component of the type 'thermo_meter'.
	/// </summary>
	[XmlRoot("thermo_meter")]
    [XmlType("thermo_meter")]
    [Serializable]
	public class ThermoMeter : PointMeter
	{
	}
}
