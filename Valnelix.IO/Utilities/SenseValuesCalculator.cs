using System;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Helper class to translate values from/to <see cref="Valnelix.IO.Commands.Received.Feature.IVWSenseFunctionCalibrationsSetFunctionReport"/> and 
    /// <see cref="Valnelix.IO.Commands.Sendable.Feature.IVWSenseFunctionCalibrationsSetFunctionRequest"/>
    /// </summary>
    public static class SenseValuesCalculator
    {
        /// <summary>
        /// Calculates the humidity based on the raw value
        /// </summary>
        /// <param name="raw">The raw humidity value</param>
        /// <returns>The relative humidity</returns>
        public static double ConvertHumidityRaw2RH(ushort raw)
        {
            // 65535 is the marker for no reading and returns double.MinValue. For example, raw
            // 32768 gives 125 × 0.5 − 6 = 56.5.
            if (raw == 65535) return double.MinValue;
            return Math.Round(125 * ((double)raw / 65536) - 6, 1);
        }

        /// <summary>
        /// Calculates the raw humidity based on the relative humidity
        /// </summary>
        /// <param name="rh">The relative humidity</param>
        /// <returns>The raw humidity</returns>
        public static ushort ConvertHumidityRH2Raw(double rh)
        {
            // Truncates and does not clamp. RH values outside about −6 to 119 overflow the ushort
            // range, and in an unchecked context the result wraps.
            return (ushort)((rh + 6) / 125 * 65536);
        }

        /// <summary>
        /// Calculates the temperature (celsisus) based on the raw temperature
        /// </summary>
        /// <param name="Raw">The raw temperature value</param>
        /// <returns>The temperature in celsius</returns>
        public static double ConvertTemperatureRaw2Celcius(ushort Raw)
        {
            // 65535 returns double.MinValue. For example, raw 32768 gives 87.86 − 46.85 = 41.01,
            // which rounds to 41.0.
            if (Raw == 65535) return double.MinValue;
            return Math.Round(175.72 * ((double)Raw / 65536) - 46.85, 1);
        }

        /// <summary>
        /// Calculates the raw temperature based on the celsius temperature
        /// </summary>
        /// <param name="celsius">The celsius temperature</param>
        /// <returns>The raw temperature</returns>
        public static ushort ConvertTemperatureCelsius2Raw(double celsius)
        {
            // Truncates toward zero, so a round trip can come back one raw step lower. Values
            // below −46.85 °C fall outside the ushort range.
            return (ushort)((celsius + 46.85) / 175.72 * 65536);
        }
    }
}
