namespace Valnelix.IO.Results
{
	/// <summary>
	/// PWBatteryPowerResult contains the parsed value result for the batttery power query item
	/// </summary>
	public class PWBatteryPowerResult : PWCommandResult
	{
		/// <summary>
		/// the MAC address / UID of the Module
		/// </summary>
		public ulong MacId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// the value in millivolts (mV)
		/// </summary>
		public ushort Volt
		{
			// The voltage is in millivolts and a ushort, so it ranges from 0 to 65535 mV, for
			// example 3000 meaning 3.0 V.
			get;
			private set;
		}
		
		/// <summary>
		/// internal constructor
		/// </summary>
		/// <param name="pvMacId">the MAC address / UID of the Module</param>
		/// <param name="pvVolt">the value in millivolts (mV)</param>
		internal PWBatteryPowerResult(ulong pvMacId, ushort pvVolt)
		{
			// The module is kept as a MAC id and not as a module instance.
			MacId = pvMacId;
			Volt = pvVolt;
		}
	}
}
