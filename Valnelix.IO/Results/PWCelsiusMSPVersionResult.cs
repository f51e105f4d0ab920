/*
 * Parses an I2C response into a module's MSP version byte and reports success or a parse error
 * through MSPResult.
 */
using System;
using Valnelix.IO.Results;

namespace Valnelix.IO.Results
{
    public class PWCelsiusMSPVersionResult : PWBaseI2CDataResult
    {
        #region Properties

        public byte MSPVersion { get; private set; }

        #endregion

        #region Constructor

        internal PWCelsiusMSPVersionResult(PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler)
        {
        }

        #endregion

        protected override void ParseResultData()
        {
            // Only responses of exactly two characters are accepted, and they are read as hex, so
            // "1A" gives 26. Any other length, including null or empty, sets Parse_Error and
            // version 0.
            if (!string.IsNullOrEmpty(this.ResponseData) && this.ResponseData.Length == 2)
            {
                this.MSPVersion         = Convert.ToByte(this.ResponseData, 16);
                this.MSPResult          = MSP_Result.Success;
            }
            else
            {
                this.MSPResult          = MSP_Result.Parse_Error;
                this.MSPVersion         = 0;
            }
        }
    }
}
