/*
 * Flash log entry from a sense module. It adds humidity and temperature to the base log entry,
 * converting both from raw readings once, in the constructor.
 */
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Provides information from PWSenseLogDataFlashEntry
    /// </summary>
    public class PWSenseLogDataFlashEntry : PWLogDataFlashEntry
    {

        /// <summary>
        /// Instantiates the Class
        /// </summary>
        /// <param name="pvModule"></param>
        /// <param name="pvStartAddress"></param>
        /// <param name="pvData"></param>
        /// <param name="pvClock"></param>
        /// <param name="pvOldDateFormat"></param>
        /// <param name="pvHumidity"></param>
        /// <param name="pvTemperature"></param>
        internal PWSenseLogDataFlashEntry(PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, ushort pvHumidity, ushort pvTemperature)
            : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            // The raw values are converted with SenseValuesCalculator and only the converted
            // doubles are kept.
            Humidity = SenseValuesCalculator.ConvertHumidityRaw2RH(pvHumidity);
            Temperature = SenseValuesCalculator.ConvertTemperatureRaw2Celcius(pvTemperature);
            // Copies the same old-date-format flag that is also passed to the base constructor.
            DateNotSynced = pvOldDateFormat;
        }

        public double Humidity
        {
            get;
            private set;
        }

        public double Temperature
        {
            get;
            private set;
        }

        public bool DateNotSynced
        {
            get;
            private set;
        }
    }
}
