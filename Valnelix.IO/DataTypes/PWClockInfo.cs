/*
 * Holds a point in time for exchanges with the circle plus, as a nullable UTC DateTime plus an
 * optional day-of-week number. Constructors accept an absolute hour count, a year/month/minutes
 * triple, full clock fields, or a time of day on today's UTC date. Invalid clock fields fall back
 * to DateTime.MinValue. Year, Month and Minutes turn the value back into the triple, using the
 * current UTC time when no value is set, and ToAbsHour turns it back into an absolute hour.
 */
using System;
using Valnelix.IO.Utilities;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Class to represent a point in time. This is used to communicate with the circle plus.
    /// </summary>
    public class PWClockInfo : PWToStringObject
    {
        #region Private fields

        /// <summary>
        /// Stays null when the absolute-hour conversion yields DateTime.MinValue. Value then reads
        /// as MinValue, ToString returns an empty string, and Year, Month and Minutes use the
        /// current time.
        /// </summary>
        DateTime? _Value = null;
        UInt16? _DOW = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of date from the specified <paramref name="pvDateTime"/>.
        /// </summary>
        /// <param name="pvDateTime">UTC <see cref="DateTime"/> to set value to. The conversion to Valnelix clock info is done automatically</param>
        public PWClockInfo(DateTime pvDateTime)
        {
            this.Value = pvDateTime;
        }

        /// <summary>
        /// Creates new instance of date from the specified <paramref name="pvYear"/>,<paramref name="pvMonth"/> and <paramref name="pvMinutes"/>.
        /// </summary>
        /// <param name="pvYear"></param>
        /// <param name="pvMonth"></param>
        /// <param name="pvMinutes"></param>
        internal PWClockInfo(int pvYear, int pvMonth, int pvMinutes)
        {
            // Years above 2000 are full years, and smaller ones are offsets from 2000, so 23 and
            // 2023 both give 2023. Example: year 23, month 4, minutes 1500 gives 2023-04-01 plus
            // 25 hours, which is 2023-04-02 01:00 UTC.
            DateTime tNow = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (pvYear > 2000)
            {
                pvYear -= 2000;
            }
            this.Value = tNow.AddYears(pvYear).AddMonths(pvMonth - 1).AddMinutes(pvMinutes);
        }

        /// <summary>
        /// Gets a date from the specified <paramref name="pvAbsHour"/> (as Coordinated Universal Time)
        /// </summary>
        /// <param name="pvAbsHour"></param>
        internal PWClockInfo(UInt32 pvAbsHour)
        {
            DateTime tDate = AbsHourCalc.AbsHourToUTCDate(pvAbsHour);
            if (tDate != DateTime.MinValue) this.Value = tDate;
        }

        internal PWClockInfo(UInt16 pvSeconds, UInt16 pvMinutes, UInt16 pvHour, UInt16 pvDay, UInt16 pvMonth, UInt16 pvYear, UInt16 pvDayOfTheWeek)
        {
            try
            {
                if (pvYear < 1900)
                {
                    pvYear += 2000; // if less than 1900, then years since 2000 are supplied.
                }
                // An impossible field, such as month 13 or day 31 in April, makes the DateTime
                // constructor throw. The catch then stores DateTime.MinValue and that date's day
                // of week instead of the supplied one.
                this.Value = new DateTime(pvYear, pvMonth, pvDay, pvHour, pvMinutes, pvSeconds, DateTimeKind.Utc);
                this._DOW = pvDayOfTheWeek;
            }
            catch
            {
                this.Value = DateTime.MinValue;
                this._DOW = (UInt16)this.Value.DayOfWeek;
            }
        }

        internal PWClockInfo(UInt16 pvSeconds, UInt16 pvMinutes, UInt16 pvHour, UInt16 pvDayOfTheWeek)
        {
            try
            {
                DateTime tNow = DateTime.Now.ToUniversalTime();
                // Uses today's UTC date with the given time. The supplied day of week is stored as
                // given and is not checked against that date.
                this.Value = new DateTime(tNow.Year, tNow.Month, tNow.Day, pvHour, pvMinutes, pvSeconds, DateTimeKind.Utc);
                this._DOW = pvDayOfTheWeek;
            }
            catch //parse exceptions
            {
                this.Value = DateTime.MinValue;
                this._DOW = (UInt16)this.Value.DayOfWeek;
            }
        }

        #endregion

        #region Properties
        public Boolean Overflow { get; private set; }


        internal UInt16 DayOfTheWeek
        {
            get
            {
                // Without a stored day, it is computed from Value with Monday as 1 and Sunday as
                // 7.
                if (!this._DOW.HasValue)
                {
                    return this.GetDayOfTheWeek();
                }
                else
                {
                    return this._DOW.Value;
                }
            }
        }

        public DateTime Value
        {
            get
            {
                if (this._Value != null)
                    return this._Value.Value.ToUniversalTime();
                else
                    return DateTime.MinValue;
            }
            set
            {
                // ToUniversalTime treats a DateTime of kind Unspecified as local time, so such a
                // value is shifted by the local offset.
                this._Value = value.ToUniversalTime();
            }
        }

        internal int Year 
        {
            get
            {
                if (this._Value == null)
                {
                    DateTime tNow = DateTime.Now.ToUniversalTime();
                    return tNow.Year;
                }
                else
                    return this.Value.Year;
            } 
        }

        internal int Month
        {
            get
            {
                if (this._Value == null)
                {
                    DateTime tNow = DateTime.Now.ToUniversalTime();
                    return tNow.Month;
                }
                else
                    return this.Value.Month;
            }
        }


        internal int Minutes
        {
            get
            {
                if (this._Value == null)
                {
                    DateTime tNow = DateTime.Now.ToUniversalTime();
                    // Without a value, the same count is taken from the current UTC time, less one
                    // minute.
                    return (((tNow.Day - 1) * 24 + DateTime.Now.ToUniversalTime().Hour) * 60) + DateTime.Now.ToUniversalTime().Minute - 1;
                }
                else
                {
                    // Counts minutes from the start of the month. Example: day 3 at 05:10 gives
                    // ((2*24)+5)*60+10 = 3190.
                    return (((this.Value.Day - 1) * 24 + this.Value.Hour) * 60) + this.Value.Minute;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// For years up to 2200 with a non-zero minute, this adds 65536 minutes (about 45.5 days)
        /// and sets Overflow, and each further such call adds again. It returns the Overflow flag,
        /// which stays true once set. Later years return false without touching the flag.
        /// </summary>
        public bool CheckandCorrectOverflow()
        {
            if (this.Value.Year <= 2200)
            {
                if(this.Value.Minute != 0)
                {
                    this.Value = this.Value.AddMinutes(65536);
                    this.Overflow = true;
                }
                return this.Overflow;
            }
            else
                return false;
        }

        private UInt16 GetDayOfTheWeek()
        {
            // Maps DayOfWeek's Sunday = 0 to 7, so results run from 1 (Monday) to 7 (Sunday).
            int tdat = (int)this.Value.DayOfWeek;
            if (tdat == 0)
            {
                tdat = 7;
            }
            return (UInt16)tdat;
        }

        public UInt32 ToAbsHour()
        {
            return AbsHourCalc.UtcDateToAbsHour(this.Value);
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Example output: 02-04-23 01:00:00.
            if (this._Value.HasValue)
                return this.Value.ToUniversalTime().ToString("dd-MM-yy HH:mm:ss");
            else
                return "";
        }

        #endregion
    }
}
