using System;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// The schedule time pointer of a Celsius device (I2C command "96"), as four hex digits.
    /// </summary>
    public class PWCelsiusTimeResult : PWCelsiusDispatcherResult
    {
        /// <summary>
        /// The value Raw keeps when no valid pointer was read.
        /// </summary>
        public const ushort POINTER_INVALID = 0xFFFF;

        public ushort Raw { get; private set; }

        internal PWCelsiusTimeResult(PWCommandResultHandler pvResultHandler)
            : this(pvResultHandler, null, PWRequestPriority.Default)
        {
        }

        internal PWCelsiusTimeResult(PWCommandResultHandler pvResultHandler, PWCommandResultHandler pvDispatchedHandler, PWRequestPriority pvPriority)
            : base(pvResultHandler, pvDispatchedHandler, pvPriority)
        {
            Raw = POINTER_INVALID;
        }

        protected override void ParseResultData()
        {
            Raw = POINTER_INVALID;
            if (!string.IsNullOrEmpty(ResponseData) && ResponseData.Length == 4)
            {
                try
                {
                    Raw = Convert.ToUInt16(ResponseData, 16);
                    return;
                }
                catch (Exception) { }
            }

            MSPResult = MSP_Result.Parse_Error;
        }
    }
}
