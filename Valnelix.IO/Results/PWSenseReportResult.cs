/*
 * Holds one sensor report, which is a MAC id with raw humidity and temperature readings. It
 * converts the readings through SenseValuesCalculator whenever the public values are read.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    public class PWSenseReportResult
    {
        public PWSenseReportResult(UInt64 pvSenseMacId, UInt16 pvRawHumidity, UInt16 pvRawTemperature)
        {
            MacId = pvSenseMacId;
            RawHumidity = pvRawHumidity;
            RawTemperature = pvRawTemperature;
        }
        public UInt64 MacId { get; private set; }
        /// <summary>
        /// The raw readings are private, so callers only see the converted values.
        /// </summary>
        private UInt16 RawTemperature { get; set; }
        private UInt16 RawHumidity { get; set; }
        /// <summary>
        /// This is recomputed from the raw reading on every access and is not cached.
        /// </summary>
        public double Temperature
        {
            get { return SenseValuesCalculator.ConvertTemperatureRaw2Celcius(RawTemperature); }
        }
        public double Humidity
        {
            get { return SenseValuesCalculator.ConvertHumidityRaw2RH(RawHumidity); }
        }
    }
}
