/*
 * Holds one log period's usage, production, cost, revenue and CO2 figures with their peak
 * counterparts; each constructor starts all of them at one shared value.
 */
using System;

namespace Valnelix.Util
{
	public class PWFormattedLogData
	{
		public DateTime date;
		public PWEnum.LogDataType datatype;
		public int index;
		public double usage;
		public double peakusage;
		public double costs;
		public double peakcosts;
		public double production;
		public double peakproduction;
		public double revenue;
		public double peakrevenue;
		public double co2emission;
		public double peakco2emission;

		/// <summary>
		/// Starts with index -1 and all ten figures at Constant.NONE_LOG_VALUE.
		/// </summary>
		public PWFormattedLogData(PWEnum.LogDataType dtp)
		{
			index = -1;
			usage = peakusage = costs = peakcosts = co2emission = peakco2emission = Constant.NONE_LOG_VALUE;
			production = peakproduction = revenue = peakrevenue = Constant.NONE_LOG_VALUE;
			datatype = dtp;
		}
		
		public PWFormattedLogData(PWEnum.LogDataType dtp, double val)
		{
			index = -1;
			usage = peakusage = costs = peakcosts = co2emission = peakco2emission = val;
			production = peakproduction = revenue = peakrevenue = val;
			datatype = dtp;
		}
		
		/// <summary>
		/// Overwrites all ten figures at once; date, datatype and index stay as they were.
		/// </summary>
		public void Set(double val)
		{
			usage = peakusage = costs = peakcosts = co2emission = peakco2emission = val;
			production = peakproduction = revenue = peakrevenue = val;
		}
	}
}
