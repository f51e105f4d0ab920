namespace Valnelix.IO.Results
{
	/// <summary>
	/// Result of a request for the max motion value ranges for a module
	/// </summary>
	public class PWGetMaxMotionResult : PWCommandResult
	{
		/// <summary>
		/// Macid of the module that send the information
		/// </summary>
		public ulong MacId { get; private set; }
		/// <summary>
		/// The maximum value for the motion value range
		/// </summary>
		/// <remarks>
		/// Multiply the maximum value given with 1.023 to get the maximum mw value sensed
		/// </remarks>
		public ushort MaxValue { get; private set; }
		/// <summary>
		/// MaxValue is stored raw; per the remark above, 1000 would mean about 1023 mW.
		/// </summary>
		internal PWGetMaxMotionResult(ulong pvMacId, ushort pvMaxValue)
		{
			MacId = pvMacId;
			MaxValue = pvMaxValue;
		}
	}
}
