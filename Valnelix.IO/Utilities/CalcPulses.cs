using System;
using Valnelix.IO.Results;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// This class is used to convert raw pulses into real power consumption values. This calculation is based on the 
    /// Valnelix calibration information.
    /// </summary>
    public static class CalcPulses
    {
        #region Public Methods
        /// <summary>
        /// Calculates the corrected pulses.
        /// This calculation is needed to create the actual watt value.
        /// </summary>
        /// <param name="pvPulses">Raw pulse value.</param>
        /// <param name="pvSourceTimeSpan">Given timespan in seconds e.g. 8 for the given pulse amount.</param>
        /// <param name="pvTargetTimeSpan">Time span in seconds for target value. (Normaly always 1 second for kwh calc).</param>
        /// <param name="pvCalibration">Calibration of Valnelix device.</param>
        /// <returns>Corrected number of pulses, time span is based on target time span.</returns>
        public static double CorrectPulses(double pvPulses, PowerConsumptionTimeSpan pvSourceTimeSpan,
            PowerConsumptionTimeSpan pvTargetTimeSpan, PWModuleCalibrationInfoResult pvCalibration)
        {
            // The enum values are cast to int, so each PowerConsumptionTimeSpan value counts as
            // its number of seconds.
            return CorrectPulses(pvPulses, (int)pvSourceTimeSpan, (int)pvTargetTimeSpan,
                                pvCalibration.OffsetNoise, pvCalibration.OffsetTotal,
                                pvCalibration.GainA, pvCalibration.GainB);
        }

        /// <summary>
        /// Calculates the corrected pulses.
        /// This calculation is needed to create the actual watt value.
        /// </summary>
        /// <param name="pvPulses">Raw pulse value.</param>
        /// <param name="pvSourceTimeSpan">Given timespan in seconds e.g. 8 for the given pulse amount.</param>
        /// <param name="pvTargetTimeSpan">Time span in seconds for target value. (Normaly always 1 second for kwh calc).</param>
        /// <param name="pvCalibration">Calibration of Valnelix device.</param>
        /// <returns>Corrected number of pulses, time span is based on target time span.</returns>
        public static double CorrectPulses(double pvPulses, double pvSourceTimeSpan, 
            double pvTargetTimeSpan, PWModuleCalibrationInfoResult pvCalibration)
        {
            return CorrectPulses(pvPulses, pvSourceTimeSpan, pvTargetTimeSpan,
                                pvCalibration.OffsetNoise, pvCalibration.OffsetTotal,
                                pvCalibration.GainA, pvCalibration.GainB);
        }

        /// <summary>
        /// Calculates the corrected pulses.
        /// This calculation is needed to create the actual watt value.
        /// </summary>
        /// <param name="pvPulses">Raw pulse value.</param>
        /// <param name="pvSourceTimeSpan">Given timespan in seconds e.g. 8 for the given pulse amount.</param>
        /// <param name="pvTargetTimeSpan">Time span in seconds for target value. (Normaly always 1 second for kwh calc).</param>
        /// <param name="pvOffNoise">Off noise calibration value</param>
        /// <param name="pvTotOff">Tot off calibration value</param>
        /// <param name="pvGainA">Gain A calibration value</param>
        /// <param name="pvGainB">Gain B calibration value</param>
        /// <returns>Corrected number of pulses, time span is based on target time span.</returns>        
        public static double CorrectPulses(double pvPulses, double pvSourceTimeSpan, double pvTargetTimeSpan,
           double pvOffNoise, double pvTotOff, double pvGainA, double pvGainB)
        {
            // Zero pulses return 0 straight away, so calibration offsets never turn an idle
            // reading into consumption.
            if (pvPulses == 0)
                return 0;

            //No calibration? then no recalculation
            if (pvOffNoise == -9999)
            {
                // -9999 in OffsetNoise marks an uncalibrated device; the identity values make the
                // formula give pulses / source span * target span.
                pvOffNoise = 0d;
                pvTotOff = 0d;
                pvGainA = 1d;
                pvGainB = 0d;
            }

            // The result is a second-order calibration curve: target * (GainB * (p + offNoise)^2 +
            // GainA * (p + offNoise) + totOff), with p in pulses per second. Example: 80 pulses
            // over 8 s with identity calibration and target 1 gives 10.
            double res = 00;
            // This normalises to pulses per second; a source span of 0 gives infinity or NaN,
            // because there is no check.
            double lvPulses = pvPulses / pvSourceTimeSpan;
            //Calculate
            res = Convert.ToDouble(pvTargetTimeSpan * (Math.Pow(lvPulses + pvOffNoise, 2) * pvGainB
                                                                        + (lvPulses + pvOffNoise) * pvGainA
                                                                        + pvTotOff));
            //Ensure sign is correct
            if (pvPulses > 0 && res < 0)
                return 0;
            // An offset can push the result across zero; a result whose sign differs from the
            // input is clamped to 0 rather than returned.
            if (pvPulses < 0 && res > 0)
                return 0;

            return res;
        }

        /// <summary>
        /// This methods is the opposite off <see cref="Valnelix.IO.Utilities.CalcPulses.CorrectPulses"/>.
        ///  (should be used / testing purpose only)
        /// </summary>
        /// <param name="pvPulses">Corrected pulse value.</param>
        /// <param name="pvSourceTimeSpan">Given timespan for the given pulse amount.</param>
        /// <param name="pvTargetTimeSpan">Time span for target value.</param>
        /// <param name="pvOffNoise">Off noise calibration value</param>
        /// <param name="pvTotOff">Tot off calibration value</param>
        /// <param name="pvGainA">Gain A calibration value</param>
        /// <param name="pvGainB">Gain B calibration value</param>
        /// <returns>Uncorrected number of pulses.</returns>
        public static double UncorrectPulses(double pvPulses, PowerConsumptionTimeSpan pvSourceTimeSpan, PowerConsumptionTimeSpan pvTargetTimeSpan,
           double pvOffNoise, double pvTotOff, double pvGainA, double pvGainB)
        {
            if (pvPulses == 0)
                return 0;

            //No calibration? then no recalculation
            if (pvOffNoise == -9999)
            {
                pvOffNoise = 0d;
                pvTotOff = 0d;
                pvGainA = 1d;
                pvGainB = 0d;
            }

            // With GainB 0 the quadratic below would divide by zero, so the pulses come back
            // unchanged, without even dividing by the time spans.
            if (pvGainB == 0)
                return pvPulses;

            // The time span is cast to int, as in CorrectPulses, so only whole seconds are used.
            double lvPulses = pvPulses / (int)pvSourceTimeSpan;
            //Calculate
            double res;
            // This solves the CorrectPulses quadratic for p using the positive root; if the value
            // under the square root is negative, Sqrt gives NaN and that is returned.
            res = Convert.ToDouble((int)pvTargetTimeSpan * ((Math.Sqrt(Math.Pow(pvGainA, 2) + (4 * pvGainB * (lvPulses - pvTotOff))) - pvGainA - (2 * pvGainB * pvOffNoise))
                                                                / (2 * pvGainB)));

            //Ensure sign is correct
            if (pvPulses > 0 && res < 0)
                return 0;
            // The same sign clamp as in CorrectPulses keeps the inverse consistent with the
            // forward direction.
            if (pvPulses < 0 && res > 0)
                return 0;

            return res;
        }

        /// <summary>
        /// Calculates the Kwh value from a corrected pulse value
        /// </summary>
        /// <param name="pvPulses">Coorected pulse value.</param>
        /// <returns>Amount of Kwh. For 1 second. (1/3600 * pvPulses /468.9385193)</returns>
        public static double CorrectedPulsesToKwh(double pvPulses)
        {
            if (pvPulses == 0)
                return 0;

            // Corrected pulses per second are divided by 3600 to get hours and by 468.9385193
            // pulses per watt-second. Example: 468.9385193 pulses give 1/3600 kWh.
            double res = Convert.ToDouble(pvPulses / 3600.0 / 468.9385193);

            //Ensure sign is correct
            if (pvPulses > 0 && res < 0)
                return 0;
            // Dividing by positive constants cannot flip the sign, so the sign checks here are
            // never hit.
            if (pvPulses < 0 && res > 0)
                return 0;

            return res;
        }

        /// <summary>
        /// Calculates the Watt value from a corrected pulse value
        /// </summary>
        /// <param name="pvPulses">Coorected pulse value.</param>
        /// <returns>Amount of Watt.</returns>
        public static double CorrectedPulsesToWatt(double pvPulses)
        {
            // kWh over one second times 1000 is numerically the watt value, e.g. 468.9385193
            // pulses per second give 1/3.6, about 0.278, which this reports.
            return CorrectedPulsesToKwh(pvPulses) * 1000;
        }

        /// <summary>
        /// Calculates the value of uncorrrected pulses (counter value) for a specific
        /// watt value over a given timespan.
        /// </summary>
        /// <param name="pvWatt">Watt value</param>
        /// <param name="pvTimeSpan">Given timespan.</param>
        /// <returns>Pulse count in NON-CORRECTED value.</returns>
        public static double WattToCorrectedPulses(double pvWatt, PowerConsumptionTimeSpan pvTimeSpan)
        {
            if (pvWatt == 0)
                return 0;

            // The watts are multiplied by the span in seconds before scaling, giving the pulses
            // for the whole span.
            double res = Convert.ToDouble(pvWatt * (int)pvTimeSpan * 468.9385193 / 1000);
            //Ensure sign is correct
            if (pvWatt > 0 && res < 0)
                return 0;
            if (pvWatt < 0 && res > 0)
                return 0;

            return res;
        }
        #endregion Public Methods


    }
}
