/*
 * Holds the outcome of an acknowledge-or-refuse reply as a single Success flag. The bool
 * constructor sets that flag directly, with no handlers and default priority.
 */
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
	public class PWCelsiusAckNackResult : PWCelsiusDispatcherResult
	{
		public bool Success
		{
			get;
			internal set;
		}

		internal PWCelsiusAckNackResult(PWCommandResultHandler pvResultHandler)
			: this(pvResultHandler, null, PWRequestPriority.Default)
		{
		}

		internal PWCelsiusAckNackResult(bool pvSuccess)
			: this(null, null, PWRequestPriority.Default)
		{
			Success = pvSuccess;
		}

		internal PWCelsiusAckNackResult(PWCommandResultHandler pvResultHandler, PWCommandResultHandler pvDispatchedHandler, PWRequestPriority pvPriority)
			: base(pvResultHandler, pvDispatchedHandler, pvPriority)
		{
		}

		protected override void ParseResultData()
		{
			// Any result code other than MSP_Result.Success, including an unknown one, counts as
			// failure.
			Success = (MSPResult == MSP_Result.Success);
		}
	}


}
