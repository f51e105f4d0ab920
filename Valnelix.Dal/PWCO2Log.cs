/*
 * Turns raw CO2 sensor rows, each keyed by "ld" for the log time and "val1", "val2" and "val3" for
 * temperature, CO2 and humidity, into an evenly spaced series for charting, with placeholder
 * entries where no reading exists. FormatData picks the spacing and hands off to
 * FormatDataPerInterval or FormatDataPerWeek. Both walk the rows with a forward-only cursor, emit
 * gap entries up to each row, and pass every entry through AddToList, which updates the running
 * minimum, maximum and sum figures. The static UseFahrenheit flag is set in FormatData and read in
 * AddToList, so calling the formatters directly uses whatever value is already there. Averages
 * stay as sums until the last step of each formatter divides them by their counts.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWCO2Log:PWSensorLog
    {
        public PWCO2Log()
            : base()
        {
        }

        public PWCO2Log(Hashtable row): base(row)
        {
        }
       
        /// <summary>
        /// Forwards the readings to the base constructor in the order that constructor takes them,
        /// with 0 as its sixth argument.
        /// </summary>
        public PWCO2Log(PWModule mod, DateTime date, double co2, double temperature, double humidity, bool tmp): 
            base(mod,date,temperature,co2,humidity,0,tmp)
        {
        }


        /// <summary>
        /// Returns null for any resolution it does not list, so callers must handle a missing
        /// result.
        /// </summary>
        public static new PWFormattedEnvironmentDataList FormatData(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            DateTime from2 = from.Date;
            // Stretches the end to the last minute of its day, so an until of midnight becomes
            // 23:59 that same day and the whole day is covered.
            DateTime until2 = until.AddDays(1).AddMinutes(-1);

            // Sets the shared static flag here, once per call, before any entry reaches AddToList.
            UseFahrenheit = PWDBObject.GetFlag("UseFahrenheit");

            PWFormattedEnvironmentDataList info;
           
            switch (resolution)
            {
                case PWEnum.LogPeriodType.Year:
                case PWEnum.LogPeriodType.Month:
                case PWEnum.LogPeriodType.Day:
                case PWEnum.LogPeriodType.Hour:
                case PWEnum.LogPeriodType.QuarterHour:
                case PWEnum.LogPeriodType.HalfHour:
                case PWEnum.LogPeriodType.FiveMinutes:
                    // Uses the enum's numeric value directly as the step in minutes, because
                    // FormatDataPerInterval advances its cursor with AddMinutes(interval).
                    info = FormatDataPerInterval(list, from2, until2, vtype, dtype, (int)resolution);
                    break;
                case PWEnum.LogPeriodType.Minute:  //1 minute (only in pulsecounter)
                    info = FormatDataPerInterval(list, from2, until2, vtype, dtype, (int)resolution);
                    break;
                case PWEnum.LogPeriodType.Week:
                    // Weeks take their own path because the grid must start on the culture's first
                    // day of the week, not at midnight of the start date.
                    info = FormatDataPerWeek(list, from2, until2, vtype, dtype);
                    info.resolution = resolution;
                    break;
                default:
                    return null;
            }

            return info;
        }

        /// <summary>
        /// Converts the temperature in place, so each entry must be added only once or it is
        /// converted twice; for example 20 becomes 68, and a second pass would give 154.4.
        /// </summary>
        public static new void AddToList(PWFormattedEnvironmentDataList info, PWFormattedEnvironmentData data)
        {
            if (data == null) return;

            PWEnum.LogViewType vtype = info.viewtype;

            // Converts in place before the figures are taken, so all temperature statistics and
            // the stored entry are in Fahrenheit when the flag is set, in every view.
            if (UseFahrenheit && !double.IsNaN(data.temperature))
                data.temperature = data.temperature*1.8 + 32.0;

            // Only the Climate view gathers statistics; other views still widen the date range and
            // append the entry.
            if (vtype == PWEnum.LogViewType.Climate)
            {
                if (!double.IsNaN(data.temperature))
                {
                    // maxvalue and minvalue span temperature and humidity together but leave out
                    // CO2, so they bound both on one shared scale.
                    info.maxvalue = Math.Max(info.maxvalue, data.temperature);
                    info.minvalue = Math.Min(info.minvalue, data.temperature);

                    if (data.temperature < info.mintemperature)
                        info.mintemperature = data.temperature;
                    if (data.temperature > info.maxtemperature)
                        info.maxtemperature = data.temperature;

                    // Keeps a sum, not an average; the formatter divides by dataTcount at the end.
                    info.averagetemperature += data.temperature;
                    info.dataTcount++;
                }
                if (!double.IsNaN(data.co2ppm))
                {
                    if (data.co2ppm < info.minco2ppm)
                        info.minco2ppm = data.co2ppm;
                    if (data.co2ppm > info.maxco2ppm)
                        info.maxco2ppm = data.co2ppm;

                    info.averageco2ppm += data.co2ppm;
                    info.dataCcount++;
                }
                if (!double.IsNaN(data.humidity))
                {
                    info.maxvalue = Math.Max(info.maxvalue, data.humidity);
                    info.minvalue = Math.Min(info.minvalue, data.humidity);
                    
                    if (data.humidity < info.minhumidity)
                        info.minhumidity = data.humidity;
                    if (data.humidity > info.maxhumidity)
                        info.maxhumidity = data.humidity;

                    info.averagehumidity += data.humidity;
                    info.dataHcount++;
                }
            }

            if (data.logdate < info.firstdate)
                info.firstdate = data.logdate;
            if (data.logdate > info.lastdate)
                info.lastdate = data.logdate;

            info.list.Add(data);

        }


        /// <summary>
        /// Lays the series out one entry per week, padding weeks that have no row, and numbers each
        /// entry with PWFormat.WeekNumber.
        /// </summary>
        public static new PWFormattedEnvironmentDataList FormatDataPerWeek(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            // 60 × 24 × 7 = 10080 minutes, one week in the units AddMinutes and info.interval use.
            int interval = 60 * 24 * 7;

            PWFormattedEnvironmentDataList info = new PWFormattedEnvironmentDataList(dtype, 10);

            DateTime firstday = from.Date;

            //Go back till first day of the week
            while (firstday.DayOfWeek != CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek)
                firstday = firstday.AddDays(-1);

            info.firstdate = firstday;
            info.lastdate = until;
            info.viewtype = vtype;
            info.interval = interval;

            DateTime current = info.firstdate;

            // Looks at only the first row, because of the break, and pads every week from the
            // aligned start up to that row's week.
            foreach (Hashtable row in list)
            {
                DateTime logdate = row["ld"] is DateTime? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());

                int weeknum = PWFormat.WeekNumber(logdate);
                int weeknum2 = PWFormat.WeekNumber(current);

                // Gaps are found by comparing week numbers, not dates, so padding stops as soon as
                // the cursor's week number reaches the row's.
                while (weeknum > weeknum2)
                {
                    PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, weeknum2);
                    data.logdate = current;
                    AddToList(info, data);

                    current = current.AddMinutes(interval);
                    weeknum2 = PWFormat.WeekNumber(current);
                }

                break;
            }

            // This second pass adds nothing extra for the first row, since the cursor has already
            // reached its week.
            foreach (Hashtable row in list)
            {
                DateTime logdate = row["ld"] is DateTime? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());

                int weeknum = PWFormat.WeekNumber(logdate);
                int weeknum2 = PWFormat.WeekNumber(current);

                while (weeknum > weeknum2)
                {
                    PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, weeknum2);
                    data.logdate = current;
                    AddToList(info, data);

                    current = current.AddMinutes(interval);
                    weeknum2 = PWFormat.WeekNumber(current);
                }

                PWFormattedEnvironmentData data2 = new PWFormattedEnvironmentData(dtype, weeknum);
                data2.logdate = logdate;
                // The unboxing casts need each value stored as a double; any other boxed type
                // throws InvalidCastException.
                data2.temperature = (double)row["val1"];
                data2.co2ppm = (double)row["val2"];
                data2.humidity = (double)row["val3"];

                AddToList(info, data2);

                // Moves the cursor to one week after the real reading, so the next gap check
                // starts from that reading and not from the aligned grid.
                current = logdate.AddMinutes(interval);
            }

            // Pads weeks after the last row until the cursor reaches until.
            while (current < until)
            {
                PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, PWFormat.WeekNumber(current));
                data.logdate = current;
                AddToList(info, data);

                current = current.AddMinutes(interval);
            }

            // Turns the sums into averages, leaving a figure untouched when nothing was counted
            // instead of dividing by zero.
            if (info.dataTcount > 0) info.averagetemperature /= info.dataTcount;
            if (info.dataCcount > 0) info.averageco2ppm /= info.dataCcount;
            if (info.dataHcount > 0) info.averagehumidity /= info.dataHcount;

            return info;
        }

        /// <summary>
        /// Lays the series out at a fixed step of interval minutes, adding entries with NaN
        /// readings where rows are missing.
        /// </summary>
        public static new PWFormattedEnvironmentDataList FormatDataPerInterval(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
        {
            PWFormattedEnvironmentDataList info = new PWFormattedEnvironmentDataList(dtype, 10);

            info.firstdate = from.Date;
            info.lastdate = until;
            info.viewtype = vtype;
            info.interval = interval;

            DateTime current = info.firstdate;

            foreach (Hashtable row in list)
            {
                // ld may arrive as a DateTime or as text; text goes through DateTime.Parse with
                // the current culture.
                DateTime logdate = row["ld"] is DateTime? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());

                // With interval 60 and a first row at 03:30, this adds empty entries at 00:00,
                // 01:00, 02:00 and 03:00 and leaves the cursor at 04:00.
                while (logdate > current)
                {
                    PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, current);

                    // NaN readings make AddToList skip the statistics, so gap entries affect only
                    // dates and the list.
                    data.temperature = double.NaN;
                    data.co2ppm = double.NaN;
                    data.humidity = double.NaN;

                    AddToList(info, data);
                    current = current.AddMinutes(interval);
                }

                break;
            }

            foreach (Hashtable row in list)
            {
                DateTime logdate = row["ld"] is DateTime? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());

                PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, logdate);

                data.temperature = (double)row["val1"];
                data.co2ppm = (double)row["val2"];
                data.humidity = (double)row["val3"];

                if (logdate > current)
                {
                    while (logdate > current)
                    {
                        PWFormattedEnvironmentData data2 = new PWFormattedEnvironmentData(dtype, current);

                        data2.temperature = double.NaN;
                        data2.co2ppm = double.NaN;
                        data2.humidity = double.NaN;

                        AddToList(info, data2);
                        current = current.AddMinutes(interval);
                    }
                }

                if (logdate < info.firstdate)
                    info.firstdate = logdate;
                if (logdate > info.lastdate)
                    info.lastdate = logdate;

                AddToList(info, data);
                // Re-anchors the grid on each real reading: a row at 03:30 puts the cursor at
                // 04:30, and a next row at 06:00 gets gap entries at 04:30 and 05:30.
                current = logdate.AddMinutes(interval);
            }

            while (current < until)
            {
                PWFormattedEnvironmentData data = new PWFormattedEnvironmentData(dtype, current);

                data.temperature = double.NaN;
                data.co2ppm = double.NaN;

                // Trailing entries go straight into the list, bypassing AddToList, so they are
                // never converted to Fahrenheit and never counted.
                info.list.Add(data);
                current = current.AddMinutes(interval);
            }

            if (info.dataTcount > 0) info.averagetemperature /= info.dataTcount;
            if (info.dataCcount > 0) info.averageco2ppm /= info.dataCcount;
            if (info.dataHcount > 0) info.averagehumidity /= info.dataHcount;

            return info;
        }
    }


}
