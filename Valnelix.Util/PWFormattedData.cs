/*
 * Holds environment log records and their summary figures for temperature, humidity and CO2. The
 * list class carries PWFormattedEnvironmentData entries plus counts, minimums, maximums, averages
 * and label strings. Minimums start at double.MaxValue and maximums at double.MinValue, so the
 * first real value compared replaces each of them. The inherited firstdate and lastdate start
 * inverted for the same reason. Each record stores its data type, date, a general value, the three
 * environment readings, and an index.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
    public class PWFormattedEnvironmentDataList : PWFormattedDataList
    {
        public int interval = 60; // duration of each log record in minutes

        public int dataTcount;
        public int dataHcount;
        public int dataCcount;

        /// <summary>
        /// Starting at the extreme opposite value means any reading, such as 21.5, becomes both the
        /// first minimum and the first maximum.
        /// </summary>
        public double mintemperature = double.MaxValue;
        public double maxtemperature = double.MinValue;
        public double minhumidity = double.MaxValue;
        public double maxhumidity = double.MinValue;
        public double minco2ppm = double.MaxValue;
        public double maxco2ppm = double.MinValue;
 

        public List<PWFormattedEnvironmentData> list;

        public PWFormattedEnvironmentDataList(PWEnum.LogDataType dtp, int size) : base(dtp)
        {
            firstdate = DateTime.MaxValue;
            lastdate = DateTime.MinValue;
            list = new List<PWFormattedEnvironmentData>();
            // The averages start at zero and are only ever set outside these constructors.
            averagetemperature = averagehumidity = averageco2ppm = 0;
        }

        public PWFormattedEnvironmentDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp) : base(inter, vtp, dtp)
        {
            firstdate = DateTime.MaxValue;
            lastdate = DateTime.MinValue;
            list = new List<PWFormattedEnvironmentData>();
            averagetemperature = averagehumidity = averageco2ppm = 0;
        }

        public string xtemperaturelbl;
        public string xhumiditylbl;
        public string xco2ppmlbl;
        public double averagetemperature;
        public double averagehumidity;
        public double averageco2ppm;

    }
    public class PWFormattedEnvironmentData
    {
        public PWEnum.LogDataType datatype;
        public DateTime logdate;
        public double value; // this is used for Load (watt-hours, Po in cm3), and Power (watt, Pi in cm3)
        public double temperature; // used for Temperature
        public double humidity; // used for Humidity
        public double co2ppm; // Used for Carbondioxide
        public int index;

        public PWFormattedEnvironmentData(PWEnum.LogDataType dtp)
        {
            datatype = dtp;
            // The record's date is today's local date at midnight, with no time part.
            logdate = DateTime.Now.Date;
            value = 0;
            temperature = humidity = co2ppm = 0;
            // An index of -1 means the record was not created with a position.
            index = -1;
        }

        public PWFormattedEnvironmentData(PWEnum.LogDataType dtp, DateTime ld)
        {
            datatype = dtp;
            logdate = ld;
            value = 0;
            temperature = humidity = co2ppm = 0;
            index = -1;
        }

        /// <summary>
        /// This constructor leaves logdate at default(DateTime), which is DateTime.MinValue, unlike
        /// the other two.
        /// </summary>
        public PWFormattedEnvironmentData(PWEnum.LogDataType dtp, int ix)
        {
            datatype = dtp;
            value = 0;
            temperature = humidity = co2ppm = 0;
            index = ix;
        }
    }
}
