using System;

namespace Valnelix.IO.Results
{
	/// <summary>
	/// Contains information on Celsius status check response
	/// </summary>
	public class PWCelsiusReportResult
	{
		/// <summary>
		/// All raw values are scaled here; AmbientTemperature is scaled on read instead.
		/// </summary>
		public PWCelsiusReportResult(UInt64 pvCelsiusMacId, Byte pvTemperatureSetPoint, UInt16 pvRawAmbientTemperature, SByte pvTempDiff, Byte pvValvePosition)
		{
			MacId = pvCelsiusMacId;
			// Half-degree steps from a 4 degree base, for example 34 becomes 21.0.
			TemperatureSetPoint = ((pvTemperatureSetPoint * 0.5) + 4.0);
			RawAmbientTemperature = pvRawAmbientTemperature;
			// Divide by 10 to get a tenth of a degree
			TemperatureDifference = pvTempDiff / 10.0;
			ValvePosition = pvValvePosition;
		}

		/// <summary>
		/// MacId of celsius reporting the message
		/// </summary>
		public UInt64 MacId { get; private set; }

		/// <summary>
		/// Temperature setpoint of Celsius. Uses schedule or manual setpoint
		/// </summary>
		public Double TemperatureSetPoint { get; private set; }

		/// <summary>
		/// Raw ambient temperature data. Unmodified
		/// </summary>
		public UInt16 RawAmbientTemperature { get; private set; }

		/// <summary>
		/// Ambient temperature of Celsius (read from chip sensor)
		/// </summary>
		public Double AmbientTemperature { get { return RawAmbientTemperature / 10.0; } }

		/// <summary>
		/// What the temperature offset of Celsius is (or, what the temperature offset should be)
		/// </summary>
		public Double TemperatureDifference { get; private set; }

		/// <summary>
		/// The position of the Valven (15/255 = 5 full turns)
		/// </summary>
		public Byte ValvePosition { get; private set; }
	}
}
