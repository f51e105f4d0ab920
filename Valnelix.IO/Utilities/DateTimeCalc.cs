using System;
using System.Diagnostics;
using System.Globalization;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Provides methods to conversions of different time and date notations.
    /// </summary>
    public static class DateTimeCalc
    {
        #region Public Function

        /// <summary>
        /// Calculates the UTC DateTime from a UNIX timestamp.
        /// </summary>
        /// <param name="pvUnixTimestamp">UNIX timestamp.
        /// (Nr. of seconds since 1 jan 1970 0:00:00) </param>
        /// <returns>UTC DateTime</returns>
        public static System.DateTime UnixDateSecondsToUtcDateTime(double pvUnixTimestamp)
        {
            // DateTime.AddSeconds accepts a fractional double, so sub-second parts of the
            // timestamp are kept rather than truncated.
            DateTime lvUtcDatetime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            lvUtcDatetime = lvUtcDatetime.AddSeconds(pvUnixTimestamp);
            return lvUtcDatetime;
        }

        /// <summary>
        /// Calculates the UTC UNIX timestamp from a date 
        /// (Nr. of seconds since 1 jan 1970 0:00:00) 
        /// </summary>
        /// <param name="pvUtcDateTime">UTC date</param>
        /// <returns>UTC UNIX timestamp</returns>
        /// <remarks>This methods expects the DateTime in UTC.
        /// If the DateTime has Kind Local or Unspecified it will
        /// be converted to Utc.
        /// </remarks>
        /// <example>pvUtcDateTime = DateTime.UtcNow; UtcDateTimeToUnixDateSeconds(pvUtcDateTime);</example>
        public static double UtcDateTimeToUnixDateSeconds(DateTime pvUtcDateTime)
        {
            // Ensure that the DateTime is Utc
            if (pvUtcDateTime.Kind != DateTimeKind.Utc)
                pvUtcDateTime = pvUtcDateTime.ToUniversalTime();

            DateTime lvUtcDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Dates before the epoch give a negative span, which is clamped to 0, so this never
            // returns a negative timestamp.
            return Math.Max((pvUtcDateTime - lvUtcDateTime).TotalSeconds, 0);
        }

        /// <summary>
        /// Gives the week number of a date based on current culture settings.
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>Week number.</returns>
        public static int WeekNumberFromDate(DateTime date)
        {
            try
            {
                // Both the calendar and the first day of the week come from the UI culture, so the
                // result can differ between threads with different culture settings.
                Calendar lvCalendar = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.Calendar;
                int lvWeekNr = lvCalendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek,
                                System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.FirstDayOfWeek);
                // A week 53 is folded into week 1; callers never see 53, and the last days of such
                // a year share week 1 with the next year.
                if (lvWeekNr == 53)
                    lvWeekNr = 1;

                return lvWeekNr;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Trace.Write("WeekNumberFromDate: " + ex.Message);
                // The exception is only traced and then rethrown unchanged, so callers still get
                // the original exception and stack.
                throw;
            }
            catch (Exception ex)
            {
                Trace.Write("WeekNumberFromDate unknown exception: " + ex.Message);
                throw;
            }
            
        }
        /// <summary>
        /// Calculates the date from a specific week number and week day.
        /// This method is based on the current culture settings.
        /// </summary>
        /// <param name="year">Year of date.</param>
        /// <param name="week">Week number, not zero based.</param>
        /// <param name="day">Day number 0-6 (zero based)</param>
        /// <returns>The date.</returns>
        public static DateTime DateFromWeekNumber(int year, int week, int day)
        {
            try
            {
                // Week must be at least 1 because it is used as week - 1 for AddWeeks below; day
                // is not range checked, so values outside 0-6 spill into neighbouring weeks.
                if (week < 1)
                {
                    throw new ArgumentOutOfRangeException("week", "Week can not be less than 1");
                }
                CultureInfo lvCultureInfo = CultureInfo.CurrentUICulture;

                // This uses the UI culture, while the parse below uses GlobalSettings.Culture, so
                // both have to agree on the meaning of "01-01-year".
                DayOfWeek lfirstDayOfWeek = lvCultureInfo.DateTimeFormat.FirstDayOfWeek;
                Calendar lvCalendar = lvCultureInfo.DateTimeFormat.Calendar;

                // Get jan 1 of the year
                DateTime lvFirstDayOfTheYear = DateTime.Parse("01-01-" + year.ToString(GlobalSettings.Culture), GlobalSettings.Culture);

                // Step back from 4 January to the culture's first day of the week, so week 1
                // is the first week with at least four days in the year, possibly starting in the previous year.
                lvFirstDayOfTheYear = lvFirstDayOfTheYear.AddDays(3);
                while (lvCalendar.GetDayOfWeek(lvFirstDayOfTheYear) != lfirstDayOfWeek)
                    lvFirstDayOfTheYear = lvFirstDayOfTheYear.AddDays(-1);

                // Get the date of the requested day in the requested week
                lvFirstDayOfTheYear = lvCalendar.AddWeeks(lvFirstDayOfTheYear, week - 1).AddDays(day);

                return lvFirstDayOfTheYear;
            }
            catch (Exception ex)
            {
                // Any failure, including the week range check above, is traced before being
                // rethrown.
                Trace.WriteLine("DateFromWeekNumber Exception: " + ex.Message);
                throw;
            }
        }

        #endregion Public Function
    }
}
