using System;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// This class calculates all kinds of AbsHours.
    /// </summary>
    public static class AbsHourCalc
    {
        /// <summary>
        /// The first date of the period which could be used in the AbsHour calculations.
        /// </summary>
        private static DateTime Utc_ABS_HOUR_START 
        {
            // Manual definition of the DateTime with UTC flag
            get{return DateTime.SpecifyKind(new DateTime(2007, 6, 1), DateTimeKind.Utc);}
        }


        /// <summary>
        /// Converts a UTC date to an AbsHour.
        /// An AbsHour is the number of hours since 2007-06-01 00:00:00 UTC.
        /// </summary>
        /// <param name="pvUtcDate">A date in UTC time.</param>
        /// <returns>AbsHour, number of hours since 2007-06-01 00:00:00 UTC</returns>
        public static uint UtcDateToAbsHour(DateTime pvUtcDate)
        {
            //Ensure that the dbDate is UTC, if not convert it.
            if (pvUtcDate.Kind != DateTimeKind.Utc)
                pvUtcDate = pvUtcDate.ToUniversalTime();

            //Remove the minutes, seconds and microseconds from the date/
            pvUtcDate = DateTime.SpecifyKind(new DateTime(pvUtcDate.Year, pvUtcDate.Month, pvUtcDate.Day,pvUtcDate.Hour, 0, 0),DateTimeKind.Utc);


            //Too early? return max value 
            if (pvUtcDate < Utc_ABS_HOUR_START)
                return uint.MaxValue;

            //Calculate the AbsHour
            return (uint)(pvUtcDate - Utc_ABS_HOUR_START).TotalHours;

        }

        /// <summary>
        /// Converts am AbsHour to the corresponding UTC date.
        /// </summary>
        /// <param name="pvAbsHour">AbsHour.</param>
        /// <returns>UTC Date</returns>
        public static DateTime AbsHourToUTCDate(uint pvAbsHour)
        {
            //Too large? return Min value 
            if ((DateTime.MaxValue - Utc_ABS_HOUR_START).TotalHours < pvAbsHour)
            {
                //Return a "UTC" MinValue.
                DateTime lvMinUtc = DateTime.MinValue;
                // MinValue has Kind Unspecified, so ToUniversalTime treats it as local time; it is
                // returned as a sentinel for an AbsHour beyond the DateTime range.
                return lvMinUtc.ToUniversalTime();
            }
            
            // Example: AbsHour 24 gives 2007-06-02 00:00:00 UTC, and the result keeps Kind Utc
            // from the start constant.
            return Utc_ABS_HOUR_START.AddHours(pvAbsHour);
        }

        /// <summary>
        /// Converts an AbsHour to the local hour.
        /// </summary>
        /// <param name="pvAbsHour">AbsHour value.</param>
        /// <returns>Returns the hour.</returns>
        public static uint AbsHourToHourOfDay(uint pvAbsHour)
        {
            // This is the local hour, so around daylight saving changes two AbsHours can map to
            // the same hour of day, or an hour can be skipped.
            return (uint)AbsHourToLocalDate(pvAbsHour).Hour;
        }

        /// <summary>
        /// Converts an AbsHour to the corresponding local datetime
        /// </summary>
        /// <param name="pvAbsHour">AbsHour value.</param>
        /// <returns>Returns local DateTime.</returns>
        public static DateTime AbsHourToLocalDate(uint pvAbsHour)
        {
            // The conversion uses the machine's local time zone, so the result depends on where
            // the code runs.
            return AbsHourToUTCDate(pvAbsHour).ToLocalTime();
        }
    }
}
