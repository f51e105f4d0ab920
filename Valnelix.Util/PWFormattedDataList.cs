/*
 * Holds the summary of a chart's data set: its value range and average, first and last dates,
 * period, view and data type, and the title, value format, axis labels and legend that a chart
 * draws.
 */
using System;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Util
{
    /// <summary>
    /// Shared header for chart data: value range, period, view type, labels and legend.
    /// </summary>
    public class PWFormattedDataList
    {
        /// <summary>
        /// Starts with zero values, hourly resolution, the usage view and an empty legend ready for
        /// adding.
        /// </summary>
        public PWFormattedDataList(PWEnum.LogDataType dtp)
        {
            this.maxvalue = 0.0;
            this.minvalue = 0.0;
            this.avgvalue = 0.0;
            this.resolution = PWEnum.LogPeriodType.Hour;
            this.viewtype = PWEnum.LogViewType.Usage;
            this.datatype = dtp;
            this.legend = new List<string>();
        }

        /// <summary>
        /// Unlike the data-type-only constructor, this one leaves legend null.
        /// </summary>
        public PWFormattedDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp)
        {
            this.maxvalue = 0.0;
            this.minvalue = 0.0;
            this.avgvalue = 0.0;
            this.resolution = inter;
            this.viewtype = vtp;
            this.datatype = dtp;
        }

        public double maxvalue;
        public double minvalue;
        public double avgvalue;
        /// <summary>
        /// Neither constructor sets the dates, so they stay DateTime.MinValue until filled.
        /// </summary>
        public DateTime firstdate;
        public DateTime lastdate;
        public PWEnum.LogPeriodType resolution;
        public PWEnum.LogViewType viewtype;
        public PWEnum.LogDataType datatype;
        public bool isgrouped;
        public string title;
        public string valueformat;
        public string ylbl;
        public string ylbl2;
        public string ylbl3;
        public List<string> legend;
    }
}
