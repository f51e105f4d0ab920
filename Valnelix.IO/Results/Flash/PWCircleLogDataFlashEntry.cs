/*
 * Holds a logged pulse count for one record, together with the calibration of the module that
 * produced it. It converts the count to kWh on demand.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results.Flash
{
    public class PWCircleLogDataFlashEntry:PWLogDataFlashEntry
    {
        public Int64 RawPulses
        {
            get;
            private set;
        }

        double _MeterInfo = 0;
        private PWModuleCalibrationInfoResult _calibration;

        public double CalculateKWh(UInt32 TimeSpan)
        {
            // The same interval is passed as both time arguments to the correction. The corrected
            // pulses are kept in _MeterInfo before conversion to kWh.
            _MeterInfo = CalcPulses.CorrectPulses(RawPulses, TimeSpan, TimeSpan, _calibration);
            return CalcPulses.CorrectedPulsesToKwh(_MeterInfo);
        }

        public UInt32 AbsHour
        {
            get
            {
                // Only records stamped exactly on the hour yield an absolute hour. Any record with
                // a nonzero minute returns 0.
                if (YearMonthMinute.Value.Minute > 0)
                    return 0;
                else
                    return YearMonthMinute.ToAbsHour();
            }
        }
        internal PWCircleLogDataFlashEntry(PWModuleInterface pvModule, UInt32 pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, Int64 pvMeterInfo)
            :base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            RawPulses = pvMeterInfo;
            // The calibration is captured once, at construction. A module whose Specialized is not
            // a PWNRInterface makes construction throw.
            PWNRInterface s = pvModule.Specialized as PWNRInterface;
            if (s == null)
                throw new Exception("Module not foud or not specialised");
            _calibration = s.Calibration;
        }
    }
}
