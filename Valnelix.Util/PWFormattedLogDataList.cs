/*
 * Keeps formatted log entries for one resolution, both in order and keyed by date, together with
 * labels, totals and the smallest consumption and production values worth counting at that
 * resolution. CompareLogDate decides whether two dates fall in the same period.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
	public class PWFormattedLogDataList : PWFormattedDataList
	{
		public List<PWFormattedLogData> list;
		public Dictionary<DateTime, PWFormattedLogData> indexes;
		public string unit;
		public bool isproduction;
		public string xoffpeaklbl;
		public string xpeaklbl;
		public string sourcename;
		public string xusagelbl;
		public string xusageoffpeaklbl;
		public string xusagepeaklbl;
		public string xusagetotallbl;
		public string xproductionlbl;
		public string xproductionoffpeaklbl;
		public string xproductionpeaklbl;
		public string xproductiontotallbl;
		public double totalusage;
		public double totalpeakusage;
		public double totalcosts;
		public double totalpeakcosts;
		public double totalproduction;
		public double totalpeakproduction;
		public double totalrevenue;
		public double totalpeakrevenue;
		public double totalemission;
		public double totalpeakemission;
		public double minimalconsvalue;
		public double minimalprodvalue;
		public double factor = 1;

		/// <summary>
		/// resolution is assigned before the thresholds below because they are derived from it;
		/// size only presets the capacity of both collections.
		/// </summary>
		public PWFormattedLogDataList(PWEnum.LogPeriodType res, PWEnum.LogDataType dtp, int size) : base(dtp) 
		{
			resolution = res;
			list = new List<PWFormattedLogData>(size);
			indexes = new Dictionary<DateTime, PWFormattedLogData>(size);
			// Thresholds are 0.001 for consumption and 0.002 for production per hour, scaled by
			// the period in minutes. QuarterHour gives 0.00025 and 0.0005; Day gives 0.024 and
			// 0.048.
			minimalconsvalue = Constant.MINIMAL_LOG_VALUE * ((int)resolution / 60.0);
			minimalprodvalue = Constant.MINIMAL_PRODUCTION_LOG_VALUE * ((int)resolution / 60.0);
		}

		/// <summary>
		/// Here the thresholds read resolution as it was left by base(res, vtp, dtp).
		/// </summary>
		public PWFormattedLogDataList(PWEnum.LogPeriodType res, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp) : base(res, vtp, dtp)
		{
			list = new List<PWFormattedLogData>();
			indexes = new Dictionary<DateTime, PWFormattedLogData>();
			minimalconsvalue = Constant.MINIMAL_LOG_VALUE * ((int)resolution / 60.0);
			minimalprodvalue = Constant.MINIMAL_PRODUCTION_LOG_VALUE * ((int)resolution / 60.0);
		}
		
		/// <summary>
		/// At Month resolution, any two dates in the same calendar month compare as 0. Resolutions
		/// other than Week and Month compare exact instants.
		/// </summary>
		public int CompareLogDate(DateTime dt1, DateTime dt2)
		{
			// Week compares the year*100+week keys from PWFormat.WeekNumber, so dates in the same
			// week give 0 and only the sign is meaningful: week 1 of Y against week 52 of Y-1
			// gives 49.
			switch(resolution)
			{
				case PWEnum.LogPeriodType.Week:
					return PWFormat.WeekNumber(dt1) - PWFormat.WeekNumber(dt2);
				case PWEnum.LogPeriodType.Month:
					// Month 3 of Y against month 12 of Y-1 gives 91; again only the sign counts.
					return (dt1.Year * 100 + dt1.Month) - (dt2.Year * 100 + dt2.Month);
				default:
					return dt1.CompareTo(dt2);
			}
		}
	}
}
