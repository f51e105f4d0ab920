using System;
using System.Linq;
using Valnelix.IO.Commands;
using Valnelix.IO.Network;

namespace Valnelix.IO.Results
{
	/// <summary>
	/// Result of a celsius status information request
	/// </summary>
	public class PWCelsiusStatusInformationResult : PWCommandResult
	{
		/// <summary>
		/// True if the Valnelix Circle+ is powered via USB, false if battery power is used
		/// </summary>
		public Boolean USBPowered { get; private set; }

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

		/// <summary>
		/// The batterystatus of Celsius, in line with Circle+
		/// </summary>
		/// <remarks>
		/// This does not test if the circle is connected to a power source like the <see cref="USBPowered"/> property does
		/// </remarks>
		public Byte BatteryStatus { get; private set; }

		public PWModuleInterface Module { get; private set; }

		/// <summary>
		/// Takes raw bytes from the reply and stores scaled values, with the module given as
		/// passed.
		/// </summary>
		internal PWCelsiusStatusInformationResult(PWModuleInterface pvModule, Boolean pvUSBPowered, Byte pvTemperatureSetPoint, UInt16 pvRawAmbientTemperature, SByte pvTemperatureDifference, 
			Byte pvValvePosition, Byte pvBatteryStatus, MSPStatusFlags pvMSPStatus, OverrideStatusFlags pvOverrideStatus)
		{
			Module = pvModule;
			USBPowered = pvUSBPowered;
			// Half-degree steps from 4 degrees: 0 gives 4.0, 255 gives 131.5.
			TemperatureSetPoint = ((pvTemperatureSetPoint * 0.5) + 4.0);
			RawAmbientTemperature = pvRawAmbientTemperature;
			// Divide by 10 to get a tenth of a degree
			TemperatureDifference = pvTemperatureDifference /10.0;
			ValvePosition = pvValvePosition;
			BatteryStatus = pvBatteryStatus;
			MSPStatus = pvMSPStatus;
			OverrideStatus = pvOverrideStatus;
		}

		/// <summary>
		/// Status flags of the MSP
		/// </summary>
		[Flags]
		public enum MSPStatusFlags : byte
		{
			/// <summary>
			/// An error occured in the MSP while it was running
			/// </summary>
			ErrorWhileRunning = 1 << 1,
			/// <summary>
			/// The MSP went to sleep due to a low voltage. This means it is somewhere between 1.9V and 2.2V
			/// </summary>
			LowVoltage = 1 << 3,
			/// <summary>
			/// An calibration error occured
			/// </summary>
			/// <remarks>
			/// Calibration error could occur (if detected):
			/// - first time checking routine, error is ignored
			/// - second time checking routine, cure FF is loaded
			/// - third time checking routine, flash is erased
			/// </remarks>
			CalibrationError = 1 << 5,
			/// <summary>
			/// No temperature offset present. Default temperature offset profile is being used
			/// </summary>
			UsesDefaultOffset = 1 << 6,
			/// <summary>
			/// Module is running
			/// </summary>
			Running = 1 << 7,
		}
		/// <summary>
		/// Access to the MSPStatusFlags
		/// </summary>
		public MSPStatusFlags MSPStatus { get; private set; }

		/// <summary>
		/// Override status flags
		/// </summary>
		[Flags]
		public enum OverrideStatusFlags : byte
		{
			/// <summary>
			/// True if an schedule is running to for the setpoint adjustment
			/// </summary>
			ScheduleEnabled = 1 << 5,
			/// <summary>
			/// When true the valve position is overriden by the user. Schedule is disabled
			/// </summary>
			ValvePositionOverride = 1 << 6,
			/// <summary>
			/// When true the temperature override is enabled. 
			/// </summary>
			TemperatureOverride = 1 << 7,
		}

		/// <summary>
		/// Access to the override status flags
		/// </summary>
		public OverrideStatusFlags OverrideStatus { get; private set; }
	}
}
