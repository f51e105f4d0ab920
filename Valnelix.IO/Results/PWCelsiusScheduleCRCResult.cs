using System;

namespace Valnelix.IO.Results
{
	/// <summary>
	/// The CRC of a celsius schedule
	/// </summary>
	public class PWCelsiusScheduleCRCResult : PWBaseI2CDataResult
	{
		/// <summary>
		/// The CRC for the currently uploaded schedule
		/// </summary>
		public UInt16 CRC { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PWCelsiusScheduleCRCResult" /> class.
		/// </summary>
		/// <param name="pvResultHandler">The PV result handler.</param>
		internal PWCelsiusScheduleCRCResult(PWCommandResultHandler pvResultHandler) : base(pvResultHandler)
		{
		}

		/// <summary>
		/// The reply must be exactly 4 hex characters, one 16-bit value.
		/// </summary>
		protected override void ParseResultData()
		{
			if (!String.IsNullOrEmpty(ResponseData) && ResponseData.Length == 4)
			{
				try
				{
					CRC = Convert.ToUInt16(ResponseData, 16);
				}
				catch (Exception)
				{
					// A parse failure and a bad length both set CRC to UInt16.MaxValue, so that
					// value cannot be told apart from a real CRC of 0xFFFF.
					MSPResult = MSP_Result.Parse_Error;
					CRC = UInt16.MaxValue;
				}
			}
			else
			{
				MSPResult = MSP_Result.Parse_Error;
				CRC = UInt16.MaxValue;
			}
		}
	}
}
