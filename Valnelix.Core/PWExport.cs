/*
 * Writes logged measurements as CSV text: climate readings, switch-on/off intervals, and
 * per-appliance energy, CO2, cost, production and revenue figures. Each export reads rows from a
 * log class and formats them for the requested period. It then writes a quoted header and one line
 * per record through PWFile.WriteEncodedString, using the language setting. Lines are built with
 * ';', and every ';' is then replaced by the separator from the ExportSeperator setting, with the
 * culture's list separator given as the fallback. Once past any early return, each method closes
 * the stream in its finally block, including a stream the caller passed in.
 */
using System;
using System.IO;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Settings;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace Valnelix.Core
{
	public static class PWExport
	{
		public static void SaveClimateCSV(Stream filestream, DateTime fromdate, DateTime todate, PWEnum.LogPeriodType periodtype, List<PWRoom> rooms, List<PWModule> senses, string name)
		{
			try
			{
				// With no stream, a file is created at the path in name, and name is cut to the
				// bare file name for the Name column; with a stream, name is written as given.
				if (filestream == null)
				{
					filestream = File.Create(name);
					if (filestream == null)
						return;
					name = Path.GetFileNameWithoutExtension(name);
				}
				int pt = (int)periodtype;
				// An empty rooms list selects data by the sense modules; otherwise the rooms are
				// used and senses is ignored.
				List<Hashtable> _data = (rooms.Count == 0) ? PWSenseLog.GetData(senses, fromdate, todate, pt) : PWSenseLog.GetData(rooms, fromdate, todate, pt);
				PWFormattedEnvironmentDataList _fdata = PWSenseLog.FormatData(_data, fromdate, todate, periodtype, PWEnum.LogViewType.Climate, PWEnum.LogDataType.Climate);
				String _sep = PWSetting.GetByName("ExportSeperator").GetString(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				String _line = "\"Date\";\"Name\";\"Temperature\";\"Humidity\"\r\n";
				// Every ';' in the line becomes the separator, so the header and the rows share
				// it; a ';' inside name is replaced too.
				if (_sep != ";")
					_line = _line.Replace(";", _sep);
				PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
				foreach (PWFormattedEnvironmentData _d in _fdata.list)
				{
					// Records missing either reading (NaN) are skipped rather than written with
					// blanks.
					if ((!Double.IsNaN(_d.temperature)) && (!Double.IsNaN(_d.humidity)))
					{
						// Temperature gets one decimal and humidity none, in the current culture:
						// 21.46 and 54.6 give 21.5 and 55.
						_line = String.Format("\"{0}\";\"{1}\";\"{2:.0}\";\"{3:0}\"\r\n", _d.logdate.ToString("yyyy-MM-dd HH:mm"), name, _d.temperature, _d.humidity);
						if (_sep != ";")
							_line = _line.Replace(";", _sep);
						PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
					}
				}
			}
			finally
			{
				if (filestream != null)
				{
					filestream.Close();
				}
			}
		}
		public static void SaveOnOffCSV(Stream filestream, DateTime fromdate, DateTime todate, List<PWRoom> rooms, List<PWModule> scans, string name)
		{
			try
			{
				if (filestream == null)
				{
					filestream = File.Create(name);
					if (filestream == null)
						return;
					name = Path.GetFileNameWithoutExtension(name);
				}
				// As in the climate export, an empty rooms list means the scan modules are queried
				// instead.
				List<Hashtable> _data = (rooms.Count == 0) ? PWScanLog.GetOnOffData(scans, fromdate, todate) : PWScanLog.GetOnOffData(rooms, fromdate, todate);
				// Intervals are formatted at the hourly period; each string key, written as the
				// Name column, holds its on/off records.
				PWFormattedOnOffDataList _fdata = PWScanLog.FormatOnOffData(_data, fromdate, todate, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.OnOff, PWEnum.LogDataType.ElectricityUsage | PWEnum.LogDataType.ScanOnOff);
				String _sep = PWSetting.GetByName("ExportSeperator").GetString(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				String _line = "\"Name\";\"On\";\"Off\";\"Minutes\"\r\n";
				if (_sep != ";")
					_line = _line.Replace(";", _sep);
				PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
				foreach (KeyValuePair<String, List<PWFormattedOnOffData>> _firstkeydata in _fdata.list)
				{
					// Newlines in the key become spaces so that each record stays on one CSV line.
					String _firstkey = _firstkeydata.Key.Replace("\n", " ");
					foreach (PWFormattedOnOffData _d in _firstkeydata.Value)
					{
						_line = String.Format("\"{0:}\";\"{1:yyyy-MM-dd HH:mm}\";\"{2:yyyy-MM-dd HH:mm}\";\"{3:0}\"\r\n", _firstkey, _d.ondate, _d.offdate, _d.minutes);
						if (_sep != ";")
							_line = _line.Replace(";", _sep);
						PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
					}
				}
			}
			finally
			{
				if (filestream != null)
				{
					filestream.Close();
				}
			}
		}
		public static void SaveCSVHoursPerAppliance(Stream filestream, DateTime fromdate, DateTime todate, PWEnum.LogPeriodType periodtype, PWEnum.LogViewType viewtype, List<PWAppliance> appliances)
		{
			try
			{
				if (filestream == null)
				{
					// Unlike the other exports, a missing stream is not replaced by a new file,
					// and nothing is written.
					return;
				}
				String _sep = PWSetting.GetByName("ExportSeperator").GetString(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				String _line = "\"Date\";\"Day\";\"Time\";\"Name\";\"Type\";\"Room\";\"RoomType\";\"kWh\";\"kgCO2\";\"Costs\"";
				_line += ";\"peak_kWh\";\"peak_kgCO2\";\"peak_Costs\";\"offpeak_kWh\";\"offpeak_kgCO2\";\"offpeak_Costs\"";
				_line += ";\"prod_kWh\";\"Revenue\";\"peak_prod_kWh\";\"peak_Revenue\";\"offpeak_prod_kWh\";\"offpeak_Revenue\"\r\n";
				if (_sep != ";")
					_line = _line.Replace(";", _sep);
				PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
				// All appliances use one data type: their shared TariffType, or ElectricityUsage
				// if the list is empty or any two differ. For example, tariff types A, A, B give
				// ElectricityUsage.
				PWEnum.LogDataType datatype = PWEnum.LogDataType.ElectricityUsage;
				if (appliances.Count>0)
				{
					datatype = (PWEnum.LogDataType)appliances[0].TariffType;
					for (int i = 1; i < appliances.Count; i++)
					{
						if (appliances[i].TariffType != (int)datatype)
						{
							datatype = PWEnum.LogDataType.ElectricityUsage;
							break;
						}
					}
				}
				foreach (PWAppliance _app in appliances)
				{
					// Each appliance is fetched and formatted on its own, so rows come out grouped
					// per appliance in list order.
					List<PWAppliance> _apps = new List<PWAppliance>(1); _apps.Add(_app);
					List<Hashtable> _data = PWApplianceLog.GetData(_apps, fromdate, todate, (int)datatype);
					PWFormattedLogDataList _fdata = PWApplianceLog.FormatData(_data, periodtype, viewtype, datatype);
					// These hold the room's name and type, and both are empty when the appliance
					// has no room.
					String _appname = (_app.Room==null)?"":_app.Room.Name;
					String _apptype = (_app.Room == null) ? "" : _app.Room.Type;
					foreach (PWFormattedLogData _fld in _fdata.list)
					{
						String _date = _fld.date.Date.ToString("yyyy-MM-dd");
						String _day = _fld.date.Date.ToString("ddd");
						String _time = _fld.date.ToString("HH:mm");
						// usage, co2emission and costs carry the off-peak share and the peak
						// fields carry the peak share, so the kWh column is their sum: 1.2 plus
						// 0.8 gives 2.0000.
						String _value = String.Format("\"{0}\";\"{1}\";\"{2}\";\"{3}\";\"{4}\";\"{5}\";\"{6}\";\"{7:.0000}\";\"{8:.0000}\";\"{9:.000}\"", _date, _day, _time, _app.Name, _app.Type, _appname, _apptype, _fld.usage + _fld.peakusage, _fld.co2emission + _fld.peakco2emission, _fld.costs + _fld.peakcosts);
						String _peakvalue = String.Format("\"{0:.0000}\";\"{1:.0000}\";\"{2:.000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.000}\"", _fld.peakusage, _fld.peakco2emission, _fld.peakcosts, _fld.usage, _fld.co2emission, _fld.costs);
						// _offpeakvalue holds the six production columns: total prod_kWh and
						// Revenue, then the peak values, then the off-peak values; it carries its
						// own leading ';'.
						String _offpeakvalue = String.Format(";\"{0:.0000}\";\"{1:.000}\";\"{2:.0000}\";\"{3:.000}\";\"{4:.0000}\";\"{5:.000}\"", _fld.production+_fld.peakproduction, _fld.revenue+_fld.peakrevenue, _fld.peakproduction, _fld.peakrevenue, _fld.production, _fld.revenue);
						_line = String.Format("{0};{1}{2}\r\n", _value, _peakvalue, _offpeakvalue);
						if (_sep != ";")
							_line = _line.Replace(";", _sep);
						PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
					}
				}
			}
			finally
			{
				if (filestream != null)
				{
					filestream.Close();
				}
			}
		}
		public static void CreateCSV(Stream filestream, DateTime fromdate, DateTime todate, PWEnum.LogPeriodType periodtype, PWEnum.LogViewType viewtype, IList<PWAppliance> appliances, string name)
		{
			// When F_Export is false, the method returns before the try block, so no file is
			// created and a passed stream stays open.
			if (!PWApplication.F_Export)
			{
				return;
			}
			try
			{
				if (filestream == null)
				{
					filestream = File.Create(name);
					if (filestream == null)
						return;
					name = Path.GetFileNameWithoutExtension(name);
				}
				String _sep = PWSetting.GetByName("ExportSeperator").GetString(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				PWEnum.LogDataType datatype = PWEnum.LogDataType.ElectricityUsage;
				if (appliances.Count > 0)
				{
					datatype = (PWEnum.LogDataType)appliances[0].TariffType;
					for (int i = 1; i < appliances.Count; i++)
					{
						if (appliances[i].TariffType != (int)datatype)
						{
							datatype = PWEnum.LogDataType.ElectricityUsage;
							break;
						}
					}
				}
				// The first header column is a translated label chosen by period, and any period
				// other than Day, Week, Month or Year uses {Time}.
				String _key = "??";
				switch (periodtype)
				{
					case PWEnum.LogPeriodType.Day:
						_key = "{Date}"; break;
					case PWEnum.LogPeriodType.Week:
						_key = "{Week}"; break;
					case PWEnum.LogPeriodType.Month:
						_key = "{Month}"; break;
					case PWEnum.LogPeriodType.Year:
						_key = "{Year}"; break;
					default:
						_key = "{Time}"; break;
				}
				_key = PWTranslate.T(_key);
				String _line = String.Format("\"{0}\";\"Name\";\"kWh\";\"kgCO2\";\"Costs\"", _key);
				_line += ";\"peak_kWh\";\"peak_kgCO2\";\"peak_Costs\";\"offpeak_kWh\";\"offpeak_kgCO2\";\"offpeak_Costs\"";
				_line += ";\"prod_kWh\";\"Revenue\";\"peak_prod_kWh\";\"peak_Revenue\";\"offpeak_prod_kWh\";\"offpeak_Revenue\"\r\n";
				if (_sep != ";")
					_line = _line.Replace(";", _sep);
				PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
				foreach (PWAppliance _app in appliances)
				{
					List<PWAppliance> _apps = new List<PWAppliance>(1); _apps.Add(_app);
					List<Hashtable> _data;
					// The minute-based periods listed are read from the minute log with the period
					// passed on; all others come from the appliance log.
					switch (periodtype)
					{
						case PWEnum.LogPeriodType.Minute:
						case PWEnum.LogPeriodType.TwoMinutes:
						case PWEnum.LogPeriodType.ThreeMinutes:
						case PWEnum.LogPeriodType.FiveMinutes:
						case PWEnum.LogPeriodType.QuarterHour:
							_data = PWMinuteLog.GetData(_apps, fromdate, todate, (int)datatype, (int)periodtype); break;
						default:
							_data = PWApplianceLog.GetData(_apps, fromdate, todate, (int)datatype); break;
					}
					PWFormattedLogDataList _fdata = PWApplianceLog.FormatData(_data, periodtype, viewtype, datatype);
					foreach (PWFormattedLogData _fld in _fdata.list)
					{
						String _date = "??";
						// The date cell follows the resolution the formatter returned, not
						// periodtype. Weeks print the record index, months the yyyy-MM part of the
						// ISO date, years yyyy, and anything else the ISO date and time.
						switch (_fdata.resolution)
						{
							case PWEnum.LogPeriodType.Day:
								_date = PWFormat.ISODateString(_fld.date); break;
							case PWEnum.LogPeriodType.Week:
								_date = _fld.index.ToString(); break;
							case PWEnum.LogPeriodType.Month:
								_date = PWFormat.ISODateString(_fld.date).Substring(0, 7); break;
							case PWEnum.LogPeriodType.Year:
								_date = _fld.date.ToString("yyyy"); break;
							default:
								_date = PWFormat.ISODateTimeString(_fld.date); break;
						}
						// The five cells match the header's period label, Name, kWh, kgCO2 and
						// Costs, with totals summed from the off-peak and peak fields as in the
						// hourly export.
						String _value = String.Format("\"{1}\";\"{2:.0000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.0000}\"", _sep, _date, _app.Name, _fld.usage + _fld.peakusage, _fld.co2emission + _fld.peakco2emission, _fld.costs + _fld.peakcosts);
						// Unlike the hourly export, this part begins with ';', and all peak and
						// off-peak cells, costs included, use four decimals.
						String _peakvalue = String.Format(";\"{0:.0000}\";\"{1:.0000}\";\"{2:.0000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.0000}\"", _fld.peakusage, _fld.peakco2emission, _fld.peakcosts, _fld.usage, _fld.co2emission, _fld.costs);
						String _offpeakvalue = String.Format(";\"{0:.0000}\";\"{1:.000}\";\"{2:.0000}\";\"{3:.000}\";\"{4:.0000}\";\"{5:.000}\"", _fld.production + _fld.peakproduction, _fld.revenue + _fld.peakrevenue, _fld.peakproduction, _fld.peakrevenue, _fld.production, _fld.revenue);
						_line = String.Format("{0}{1}{2}\r\n", _value, _peakvalue, _offpeakvalue);
						if (_sep != ";")
							_line = _line.Replace(";", _sep);
						PWFile.WriteEncodedString(filestream, _line, PWSettings.Language);
					}
				}
			}
			finally
			{
				if (filestream != null)
				{
					filestream.Close();
				}
			}
		}
	}
}
