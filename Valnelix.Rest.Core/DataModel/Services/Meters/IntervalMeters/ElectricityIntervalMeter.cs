using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Meters.IntervalMeters
{
	/// <summary>
	/// Adds no members; binds the electricity_interval_meter element to IntervalMeter.
	/// </summary>
	[Serializable]
	[XmlRoot("electricity_interval_meter")]
	[XmlType("electricity_interval_meter")]
	public class ElectricityIntervalMeter : IntervalMeter
	{
	}
}
