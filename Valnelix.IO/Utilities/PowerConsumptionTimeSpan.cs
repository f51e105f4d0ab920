/*
 * Consumption intervals where each value equals the span's length in seconds, and Undefined is 0.
 */
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Utilities
{
	public enum PowerConsumptionTimeSpan : int
	{
        Undefined = 0,
		OneSecond = 1,
		EightSeconds = 8,
		OneHour = 3600
	}
}
