using System;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Holds the result of a fetch CelsiusSwitch Setpoint value command.
    /// </summary>
    /// <remarks>
    /// The setpoint temperature.
    /// <para />
    /// The percentage open for the valve.
    /// </remarks>
    public class PWCelsiusSwitchSetpointResult : PWBaseI2CDataResult
    {
        public double Temperature { get; private set; }
        public byte ValvePosition { get; private set; }

        internal PWCelsiusSwitchSetpointResult(PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler)
        {
        }

        protected override void ParseResultData()
        {
            //Sometimes we can get a bad read, eg. 0086230204FFFFFFFFFFFFFFFF.
            //If we do, MSPResult would be set to success but we don't have a temperature or valveposition.
            //Therefore the result is marked as a parse error.

            bool parsed = false;

            // A valid response is exactly four hex characters, one byte of temperature and one
            // byte of valve position.
            if (!string.IsNullOrEmpty(ResponseData) && ResponseData.Length == 4)
            {
                try
                {
                    byte tempValue = Convert.ToByte(ResponseData.Substring(0, 2), 16);
                    // The raw byte is in tenths of a degree offset by 4, so 0x64 (100) gives
                    // 100/10.0 + 4 = 14.0.
                    Temperature = (tempValue/10.0) + 4;

                    ValvePosition = Convert.ToByte(ResponseData.Substring(2, 2), 16);
                    parsed = true;
                }
                catch (Exception)
                {
                    parsed = false;
                }
            }

            // On any failure both values are zeroed, so a Parse_Error result never carries stale
            // or partial readings.
            if (!parsed)
            {
                MSPResult = MSP_Result.Parse_Error;
                Temperature = 0;
                ValvePosition = 0;
            }
        }
    }
}
