namespace Valnelix.Util
{
	public class PWEnum
	{
		public PWEnum()
		{
		}
		
		/// <summary>
		/// In LogDataType, the low byte is the usage kind and 0x0100 marks production, e.g.
		/// ElectricityProduction 0x0101 is ForceProduction | ElectricityUsage. Values with 0x1000 or
		/// above carry a 0x0F00 subtype.
		/// </summary>
		public const int LOGDATATYPE_PRODUCING = 0x0100;
		
		public const int LOGDATATYPE_USING_MASK = 0x00FF;
		
		public const int LOGDATATYPE_MISC  = 0x1000;

		public const int LOGDATATYPE_MISC_MASK = 0x0F00;

		// --------------------- PUBLIC ENUMS -------------------------------

		public enum PowerUpRelayState
		{
			Open = 0,
			Closed = 1,
			LastKnown = 2
		}

		public enum UpdateType
		{
			None,
			Software,
			Firmware
		}

		/// <summary>
		/// Values are lengths in minutes: Day 1440, Week 10080, Month 43200 (30 days), Year
		/// 525600. Base and Minute share 1, so they cannot be told apart.
		/// </summary>
		public enum LogPeriodType
		{
			Unknown = 0,
			Base = 1,
			Minute = 1,
			TwoMinutes = 2,
			ThreeMinutes = 3,
			FiveMinutes = 5,
			QuarterHour = 15,
			HalfHour = 30,
			Hour = 60,
			Day = 24 * Hour,
			Week = 7 * Day,
			Month = 30 * Day,
			Year = 365 * Day,
		}

		public enum LogViewType
		{
			Unknown = 0,
			Usage = 1,
			Costs = 2,
			Emission = 3,
			Climate = 4,
			OnOff = 5,
			Occupation = 6,
			CO2T = 7
		}

		public enum LogDataType
		{
			Unknown = 0,
			
			ElectricityUsage = 0x01,
			GasUsage = 0x02,
			WaterUsage  = 0x04,
			ValuesMask = LOGDATATYPE_USING_MASK,

			ForceProduction = LOGDATATYPE_PRODUCING,
			ElectricityProduction = 0x0101,
			
			RoomTemperature = 0x1100,
			RoomHumidity = 0x1200,
			Climate = 0x1300,
			RoomSetpoint = 0x1400,
			
			ScanOnOff = 0x2100,
			ScanMinutes = 0x2200,
			Any = 0xffff
		}
		
		public enum SwitchState
		{
			None = 0,
			Removed = 1,		// Device is removed
			On = 2,
			Off = 3,
			Unknown = 4,		// Not yet polled or switched
			Offline = 5,		// Offline device client
			Disabled = 6,
			Pressed = 7,
			Awake = 8,
			SettingsPending = 9,
		}

		public enum LockState 
		{
			None = 0,
			Locked = 1,
			Hazardous = 2,
			NotHazardous = 3
		}

		/// <summary>
		/// Module types that a module acts like (PWModule.ActLikeType, equal to its Type except for
		/// ModBus meters); the values are PWModule's TYPE_ numbers: pwc the central electricity
		/// meter, pww water, pwg gas, pwo a sub meter, Combi a combined meter.
		/// </summary>
		public enum ModuleActLikeType
		{
			ModuleMeterpwc = 1001,
			ModuleMeterpww = 1002,
			ModuleMeterpwg = 1003,
			ModuleMeterpwo = 1004,
			ModuleMeterCombi = 1009
		}

		/// <summary>
		/// The Status column of a class object: a new object starts as Online (1); 0 is inactive
		/// and -1 deleted.
		/// </summary>
		public enum Status
		{
			Online = 1
		}
	}
}
