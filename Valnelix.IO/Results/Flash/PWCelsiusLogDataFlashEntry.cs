/*
 * Flash log entry for a Celsius module. It converts raw readings into scaled values on
 * construction and passes the common fields to the base entry.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    public class PWCelsiusLogDataFlashEntry : PWLogDataFlashEntry
    {
        #region Constructors (1)

        /// <summary>
        /// Constructor (used internally only)
        /// </summary>
        internal PWCelsiusLogDataFlashEntry(
            PWModuleInterface pvModule,
            UInt32 pvStartAddress,
            string pvData,
            PWClockInfo pvClock,
            bool pvOldDateFormat,
            byte pvTemperatureSetPoint,
            UInt16 pvRawAmbientTemperature,
            SByte pvTemperatureDifference,
            byte pvValvePosition) : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            // Mirrors the old-date-format flag that is also passed to the base constructor.
            DateNotSynced = pvOldDateFormat;
            // Half-degree steps above an offset of 4: raw 36 gives 22.0 and raw 0 gives 4.0.
            TemperatureSetPoint = pvTemperatureSetPoint * 0.5 + 4;
            RawAmbientTemperature = pvRawAmbientTemperature;
            // Signed tenths of a degree: -15 becomes -1.5.
            TemperatureDifference = pvTemperatureDifference / 10.0d;
            ValvePosition = pvValvePosition;
        }

        #endregion Constructors

        #region Properties (6)

        public double TemperatureSetPoint { get; private set; }

        public UInt16 RawAmbientTemperature { get; private set; }

        /// <summary>
        /// Stored raw and scaled on each read: 215 gives 21.5.
        /// </summary>
        public double AmbientTemperature { get { return RawAmbientTemperature / 10.0d; } }

        public double TemperatureDifference { get; private set; }

        public byte ValvePosition { get; private set; }

        public bool DateNotSynced { get; private set; }

        #endregion Properties
    }
}
