/*
 * Reads a minutes value from the two-hex-digit I2C response that the base class hands to
 * ParseResultData; any other response marks the result as a parse error.
 */
namespace Valnelix.IO.Results
{
    using System;
    using Valnelix.IO.Network;

    public class PWPIDTimeResult : PWBaseI2CDataResult
    {
        #region Properties (1) 

        public byte Minutes { get; private set; }

        #endregion

        #region Constructors (1) 

        internal PWPIDTimeResult(PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler)
        { 
        }

        #endregion

        #region Methods (1) 

        // Protected Methods (1) 

        protected override void ParseResultData()
        {
            // Exactly two hex characters make one byte, so "1E" gives 30. Convert.ToByte throws on
            // non-hex text, and the empty catch then falls through to the parse-error marking
            // below.
            if ((!string.IsNullOrEmpty(this.ResponseData)) && (this.ResponseData.Length == 2))
            { 
                try
                {
                    this.Minutes = Convert.ToByte(this.ResponseData, 16);
                    return;
                }
                catch (Exception)
                {
                }
            }

            this.MSPResult = MSP_Result.Parse_Error;
        }

        #endregion
    }
}
