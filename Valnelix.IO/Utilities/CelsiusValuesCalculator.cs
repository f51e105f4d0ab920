using System;
namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Helper class to translate values from/to <see cref="Valnelix.IO.Commands.Received.Feature.IGenericDetectorCalibrateFunctionResponse"/> and 
    /// <see cref="Valnelix.IO.Commands.Sendable.Feature.IGenericDetectorCalibrateFunctionRequest"/>
    /// </summary>
    public static class CelsiusValuesCalculator
    {
        /// <summary>
        /// Calculates the temperature (celsisus) based on the raw temperature
        /// </summary>
        /// <param name="pvRaw">The raw temperature value</param>
        /// <returns>The celsius</returns>
        public static double ConvertTemperatureRaw2Celcius(ushort pvRaw)
        {
            if (pvRaw == 65535) return double.MinValue;
            // Uses a falling linear scale. Raw 0 gives 101.1 and raw 100 gives 90.1. 65535 returns
            // double.MinValue.
            return Math.Round(-0.1107 * pvRaw + 101.14,1);
        }

        /// <summary>
        /// Calculates the raw temperature based on celsius temperature
        /// </summary>
        /// <param name="celsius">The celsius temperature</param>
        /// <returns>The raw temperature</returns>
        public static ushort ConvertTemperatureCelsius2Raw(double celsius)
        {
            // This is the inverse of the scale above, with truncation. Temperatures above 101.14
            // give a negative value, which the ushort cast cannot represent.
            return (ushort)((celsius - 101.14) / -0.1107);
        }
    }
}
