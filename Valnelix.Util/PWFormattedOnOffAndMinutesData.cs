/*
 * These are holders for log data after it has been shaped for display. On/off records are grouped
 * into lists under string keys, kept in key order, and per-bucket minute or occupation records sit
 * in a flat list. Both list types derive from PWFormattedDataList and pass the period, view and
 * data type to it. Their firstdate and lastdate start inverted so that code filling the list can
 * narrow them with plain min/max comparisons. The record types only carry values; they do no
 * computing.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
    public class PWFormattedOnOffDataList : PWFormattedDataList
    {
        public PWFormattedOnOffDataList(PWEnum.LogDataType dtp, int size)
            : base(dtp)
        {
            // firstdate starts at DateTime.MaxValue and lastdate at DateTime.MinValue, so the
            // first real date compared against them replaces both.
            this.firstdate = DateTime.MaxValue;
            this.lastdate = DateTime.MinValue;
            this.list = new SortedDictionary<string, List<PWFormattedOnOffData>>();
        }

        public PWFormattedOnOffDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp)
            : base(inter, vtp, dtp)
        {
            this.firstdate = DateTime.MaxValue;
            this.lastdate = DateTime.MinValue;
            this.list = new SortedDictionary<string, List<PWFormattedOnOffData>>();
        }

        public int datacount;
        /// <summary>
        /// Each key holds a list of spans. SortedDictionary keeps the keys ordered by the default
        /// string comparer.
        /// </summary>
        public SortedDictionary<string, List<PWFormattedOnOffData>> list;
        public int totalminutes;
    }

    public class PWFormattedOnOffData
    {
        public PWFormattedOnOffData(PWEnum.LogDataType dtp)
        {
            this.datatype = dtp;
            this.minutes = 0;
            // An index of -1 is the starting value when none is given. The minutes record takes an
            // explicit index only through its int constructor.
            this.index = -1;
            this.special = 0;
        }
        public PWEnum.LogDataType datatype;
        public DateTime ondate;
        public DateTime offdate;
        public int minutes;
        public int index;
        public int special;
    }

    public class PWFormattedMinutesDataList : PWFormattedDataList
    {
        public PWFormattedMinutesDataList(PWEnum.LogDataType dtp, int size)
            : base(dtp)
        {
            this.firstdate = DateTime.MaxValue;
            this.lastdate = DateTime.MinValue;
            this.list = new List<PWFormattedMinutesData>();
        }

        public PWFormattedMinutesDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp)
            : base(inter, vtp, dtp)
        {
            this.firstdate = DateTime.MaxValue;
            this.lastdate = DateTime.MinValue;
            this.list = new List<PWFormattedMinutesData>();
        }

        public int datacount;
        public List<PWFormattedMinutesData> list;
        public int totalminutes;
        /// <summary>
        /// Default bucket length; 60 fits the base class's default Hour resolution.
        /// </summary>
        public int interval = 60;
        public string xoccupationlbl;
    }

    public class PWFormattedMinutesData
    {
        public PWFormattedMinutesData(PWEnum.LogDataType dtp)
        {
            this.datatype = dtp;
            // DateTime.Now.Date is today at local midnight, not UTC, unlike the UTC epochs in
            // Constant.
            this.logdate = DateTime.Now.Date;
            this.minutes = 0;
            this.occupation = 0;
            this.index = -1;
            this.special = 0;
        }

        public PWFormattedMinutesData(PWEnum.LogDataType dtp, DateTime dt)
        {
            this.datatype = dtp;
            this.logdate = dt;
            this.minutes = 0;
            this.occupation = 0;
            this.index = -1;
            this.special = 0;
        }

        /// <summary>
        /// This overload leaves logdate at default(DateTime), which is DateTime.MinValue, so
        /// callers using it must set the date themselves.
        /// </summary>
        public PWFormattedMinutesData(PWEnum.LogDataType dtp, int ix)
        {
            this.datatype = dtp;
            this.minutes = 0;
            this.occupation = 0;
            this.index = ix;
            this.special = 0;
        }

        public PWEnum.LogDataType datatype;
        public DateTime logdate;
        public int minutes;
        public int occupation;
        public int index;
        public int special;
    }

}
