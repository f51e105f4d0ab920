namespace Valnelix.Util
{
	public class PWEnum
	{
		public PWEnum()
		{
		}
		
		/// <summary>
		/// In LogDataType, the low byte is the usage kind and 0x0100 marks production, e.g.
		/// ELECTRICITY_PRODUCE 0x0101 is PRODUCING | ELECTRICITY_USE. Values with 0x1000 or above
		/// carry a 0x0F00 subtype.
		/// </summary>
		public const int LOGDATATYPE_PRODUCING = 0x0100;
		
		public const int LOGDATATYPE_USING_MASK = 0x00FF;
		
		public const int LOGDATATYPE_MISC  = 0x1000;

		public const int LOGDATATYPE_MISC_MASK = 0x0F00;

		// --------------------- PUBLIC ENUMS -------------------------------

		public enum PowerUpRelayState
		{
			OPEN = 0,
			CLOSED = 1,
			LAST_KNOWN = 2
		}

		public enum UpdateType
		{
			NONE,
			SOFTWARE,
			FIRMWARE
		}

		/// <summary>
		/// Values are lengths in minutes: DAYS 1440, WEEKS 10080, MONTHS 43200 (30 days), YEARS
		/// 525600. BASE and MINUTES share 1, so they cannot be told apart.
		/// </summary>
		public enum LogPeriodType
		{
			UNKNOWN = 0,
			BASE = 1,
			MINUTES = 1,
			TWOS = 2,
			THREES = 3,
			FIVES = 5,
			QUARTERS = 15,
			HALFS = 30,
			HOURS = 60,
			DAYS = 24 * HOURS,
			WEEKS = 7 * DAYS,
			MONTHS = 30 * DAYS,
			YEARS = 365 * DAYS,
		}

		public enum LogViewType
		{
			UNKNOWN = 0,
			USAGE = 1,
			COSTS = 2,
			CO2 = 3,
			CLIMATE = 4,
			ON_OFF = 5,
			OCCUPATION = 6,
			CO2T = 7
		}

		public enum LogDataType
		{
			UNKNOWN = 0,
			
			ELECTRICITY_USE = 0x01,
			GAS_USE = 0x02,
			WATER_USE  = 0x04,
			
			ELECTRICITY_PRODUCE = 0x0101,
			
			ROOM_TEMPERATURE = 0x1100,
			ROOM_HUMIDITY = 0x1200,
			CLIMATE = 0x1300,
			
			SCAN_ON_OFF = 0x2100,
			SCAN_MINUTES = 0x2200,
			ANY = 0xffff
		}
		
		public enum SwitchState
		{
			NONE = 0,
			REMOVED = 1,		// Device is removed
			ON = 2,
			OFF = 3,
			UNKNOWN = 4,		// Not yet polled or switched
			OFFLINE = 5,		// Offline device client
			DISABLED = 6,
			PRESSED = 7,
			AWAKE = 8,
			SETTINGS_PENDING = 9,
		}

		public enum LockState 
		{
			NONE = 0,
			LOCKED = 1,
			HAZARDOUS = 2,
			NOT_HAZARDOUS = 3
		}
	}
}
