/*
 * Reads a valve position byte from the response data of an I2C reply.
 */
using System;

namespace Valnelix.IO.Results
{
    public class PWCelsiusValvePositionResult : PWBaseI2CDataResult
    {
        public byte ValvePosition { get; private set; }

        internal PWCelsiusValvePositionResult(PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler)
        {

        }

        protected override void ParseResultData()
        {
            // Only exactly two characters are accepted and read as hex, so "4B" gives 75. Anything
            // else, including a non-hex pair like "ZZ", falls through and sets MSPResult to
            // Parse_Error.
            if (!string.IsNullOrEmpty(ResponseData) && ResponseData.Length == 2)
            {
                try
                {
                    ValvePosition = Convert.ToByte(ResponseData, 16);
                    return;
                }
                catch (Exception) { }
            }

            MSPResult = PWBaseI2CDataResult.MSP_Result.Parse_Error;
        }
    }
}
