/*
 * Reads summary figures out of a LogCollection: the relay state, current rates and running totals
 * of electricity, gas and water, and the latest log date. Each getter walks the logs in order and
 * takes the first log that has measurements and whose class (PointLog for current readings,
 * CumulativeLog for totals), Type and Unit match. If no log matches, it returns 0.0,
 * RelayState.NotSet or DateTime.MinValue. Most getters sort that log's measurements newest first
 * with MeasurementComparer and read index 0, which reorders the caller's data; the peak and
 * off-peak getters do not sort, so they see whatever order an earlier call left.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.Measurements;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;

namespace Valnelix.Rest.Core.Helpers
{
	public static class LogHelper
	{
		/// <summary>
		/// Parses the newest measurement of the first relay PointLog as a RelayState name, ignoring
		/// case; a numeric string parses to that underlying value. Any other text throws
		/// ArgumentException instead of returning NotSet.
		/// </summary>
		public static RelayState GetRelayState(LogCollection logs)
		{
			RelayState result = RelayState.NotSet;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				// These checks guard the Measurements[0] read below; a log that fails any of them
				// is skipped rather than counted as zero.
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.Relay)
					{
						if (log.Period.Measurements.Count > 1)
						{
							// Sorting is needed only for two or more measurements, since a single
							// one is already the newest; the log's own collection is reordered and
							// the caller keeps that order.
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = (RelayState)Enum.Parse(typeof(RelayState), log.Period.Measurements[0].Value, true);
						// Only the first relay log counts; any later relay logs are ignored.
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the newest value of the first electricity-consumed PointLog in Watts; a PointLog
		/// in another unit is passed over. For example, "350" and a newer "420.5" give 420.5.
		/// </summary>
		public static double GetCurrentElectricityConsuming(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.ElectricityConsumed && log.Unit == LogUnit.Watts)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						// Invariant culture makes a dot the decimal separator on every machine;
						// text that is not a number throws FormatException.
						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Same as the consuming reading, but for the first electricity-produced PointLog in Watts.
		/// </summary>
		public static double GetCurrentElectricityProducing(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.ElectricityProduced && log.Unit == LogUnit.Watts)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Sums the two newest readings of the first electricity-consumed CumulativeLog in
		/// WattsPerHour. For example, a newest peak "1200" and a next off-peak "800" give 2000; if
		/// the second has another tariff, only 1200 is counted. With a single measurement, its
		/// value is returned whatever its tariff.
		/// </summary>
		public static double GetTotalElectricityConsumed(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			double value;

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityConsumed && log.Unit == LogUnit.WattsPerHour)
					{
						value = 0.0;

						if (log.Period.Measurements.Count > 1)
						{
							// The first 2 values should of course be a valid off and peak value

							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));

							// Each of the two newest readings is added only when tagged peak or
							// off-peak, so two peak readings of 1200 and 1150 give 2350.
							if (log.Period.Measurements[0].TariffIndicator == TariffType.NetherlandsPeak || log.Period.Measurements[0].TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								value += double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
							}

							if (log.Period.Measurements[1].TariffIndicator == TariffType.NetherlandsPeak || log.Period.Measurements[1].TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								value += double.Parse(log.Period.Measurements[1].Value, CultureInfo.InvariantCulture);
							}
						}
						else
						{
							// A lone measurement skips the tariff check and is returned as read.
							value += double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						}

						result = value;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first peak-tagged measurement of a matching electricity-consumed
		/// CumulativeLog in the collection's current order. The list is not sorted here, so this is
		/// the newest peak only if an earlier call, such as GetTotalElectricityConsumed, already
		/// sorted it. A matching log without a peak measurement does not end the search: the next
		/// matching log is tried, and 0.0 results if none has one.
		/// </summary>
		public static double GetTotalElectricityConsumedPeak(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityConsumed && log.Unit == LogUnit.WattsPerHour)
					{
						foreach (Measurement measurement in log.Period.Measurements)
						{
							if (measurement.TariffIndicator == TariffType.NetherlandsPeak)
							{
								result = double.Parse(measurement.Value, CultureInfo.InvariantCulture);
								return result;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Mirror of the peak getter for the off-peak tariff, with the same dependence on order and
		/// the same move on to later matching logs.
		/// </summary>
		public static double GetTotalElectricityConsumedOffPeak(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityConsumed && log.Unit == LogUnit.WattsPerHour)
					{
						foreach (Measurement measurement in log.Period.Measurements)
						{
							if (measurement.TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								result = double.Parse(measurement.Value, CultureInfo.InvariantCulture);
								return result;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Sums the two newest peak or off-peak readings in the same way as
		/// GetTotalElectricityConsumed, for the first electricity-produced CumulativeLog in
		/// WattsPerHour.
		/// </summary>
		public static double GetTotalElectricityProduced(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			double value;

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityProduced && log.Unit == LogUnit.WattsPerHour)
					{
						// The sort puts the newest reading at index 0 before the tariff checks
						// read indexes 0 and 1.
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						value = 0.0;

						if (log.Period.Measurements.Count > 1)
						{
							// The first 2 values should of course be a valid off and peak value

							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));

							if (log.Period.Measurements[0].TariffIndicator == TariffType.NetherlandsPeak || log.Period.Measurements[0].TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								value += double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
							}

							if (log.Period.Measurements[1].TariffIndicator == TariffType.NetherlandsPeak || log.Period.Measurements[1].TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								value += double.Parse(log.Period.Measurements[1].Value, CultureInfo.InvariantCulture);
							}
						}
						else
						{
							value += double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						}

						result = value;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Peak figure for produced electricity; like the consumed version, it reads the first peak
		/// measurement in the current order without sorting.
		/// </summary>
		public static double GetTotalElectricityProducedPeak(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityProduced && log.Unit == LogUnit.WattsPerHour)
					{
						foreach (Measurement measurement in log.Period.Measurements)
						{
							if (measurement.TariffIndicator == TariffType.NetherlandsPeak)
							{
								result = double.Parse(measurement.Value, CultureInfo.InvariantCulture);
								return result;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Off-peak figure for produced electricity, found the same way.
		/// </summary>
		public static double GetTotalElectricityProducedOffPeak(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.ElectricityProduced && log.Unit == LogUnit.WattsPerHour)
					{
						foreach (Measurement measurement in log.Period.Measurements)
						{
							if (measurement.TariffIndicator == TariffType.NetherlandsOffPeak)
							{
								result = double.Parse(measurement.Value, CultureInfo.InvariantCulture);
								return result;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the newest value of the first gas-consumed PointLog in cubic meters, or 0.0 when
		/// there is none.
		/// </summary>
		public static double GetCurrentGasConsuming(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.GasConsumed && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gas-produced counterpart of GetCurrentGasConsuming.
		/// </summary>
		public static double GetCurrentGasProducing(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.GasProduced && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns only the newest reading of the first gas-consumed CumulativeLog, with no tariff
		/// split or summing; for example, "10.2" and a newer "10.9" give 10.9.
		/// </summary>
		public static double GetTotalGasConsumed(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.GasConsumed && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gas-produced counterpart of GetTotalGasConsumed.
		/// </summary>
		public static double GetTotalGasProduced(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.GasProduced && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the newest value of the first water-consumed PointLog in cubic meters.
		/// </summary>
		public static double GetCurrentWaterConsuming(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.WaterConsumed && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Water-produced counterpart of GetCurrentWaterConsuming.
		/// </summary>
		public static double GetCurrentWaterProducing(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is PointLog)
				{
					if (log.Type == LogType.WaterProduced && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the newest reading of the first water-consumed CumulativeLog in cubic meters,
		/// taken in the same way as the gas totals.
		/// </summary>
		public static double GetTotalWaterConsumed(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.WaterConsumed && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Water-produced counterpart of GetTotalWaterConsumed.
		/// </summary>
		public static double GetTotalWaterProduced(LogCollection logs)
		{
			double result = 0.0;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				if (log != null && log.Period != null && log.Period.Measurements != null && log.Period.Measurements.Count > 0 && log is CumulativeLog)
				{
					if (log.Type == LogType.WaterProduced && log.Unit == LogUnit.CubicMeter)
					{
						if (log.Period.Measurements.Count > 1)
						{
							log.Period.Measurements.Sort(new MeasurementComparer("LogDate", ListSortDirection.Descending));
						}

						result = double.Parse(log.Period.Measurements[0].Value, CultureInfo.InvariantCulture);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike the other getters, this looks at every log of any type and keeps the latest
		/// LastConsecutiveLogDate. DateTime.MinValue comes back when the collection is null or
		/// empty, or when no log has a date.
		/// </summary>
		public static DateTime GetLastLogDate(LogCollection logs)
		{
			DateTime result = DateTime.MinValue;

			if (logs == null || logs.Count <= 0)
			{
				return result;
			}

			foreach (Log log in logs)
			{
				// Because the search starts from MinValue, any dated log can replace the start
				// value, and the strict greater-than keeps the latest date seen.
				if (log != null && log.LastConsecutiveLogDate != null && log.LastConsecutiveLogDate.HasValue && log.LastConsecutiveLogDate.Value > result)
				{
					result = log.LastConsecutiveLogDate.Value;
				}
			}

			return result;
		}
	}
}
