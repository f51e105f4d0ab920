/*
 * Parses a Celsius valve offset reply, given as hex text, into a scaled valve position.
 */
using System;

namespace Valnelix.IO.Results
{
    public class PWCelsiusValveOffsetResult : PWBaseI2CDataResult
    {
        #region Constructors (1)

        internal PWCelsiusValveOffsetResult(PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler)
        {
        }

        #endregion

        #region Overrides of PWBaseI2CDataResult

        protected override void ParseResultData()
        {
            // Needs exactly two hex characters: "7D" is 125 and gives 12.5. Any other length or
            // non-hex text sets Parse_Error and leaves ValvePosition at 0.
            if (!string.IsNullOrEmpty(ResponseData) && ResponseData.Length == 2)
            {
                try
                {
                    byte rawValue = Convert.ToByte(ResponseData, 16);
                    ValvePosition = rawValue/10d;
                }
                catch (Exception) 
                {
                    MSPResult = MSP_Result.Parse_Error;
                }
            }
            else
            {
                MSPResult = MSP_Result.Parse_Error;
            }
        }

        #endregion

        #region Properties (1)

        public double ValvePosition { get; private set; }

        #endregion
    }
}
