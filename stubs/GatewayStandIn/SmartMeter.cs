// Stand-in (stubs/GatewayStandIn): the smartmeter/ paths of the stand-in Smile gateway, read by
// 003 SmileP1Thread without credentials. Times in their from/to queries are UTC, as that caller
// sends them; the telegrams are built from the meter totals the stand-in holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Valnelix.Stubs.Gateway
{
    public partial class GatewayStandIn
    {
        /// <summary>Dutch tariffs: peak on working days from 7:00 to 23:00, off-peak otherwise.</summary>
        private static string Tariff(DateTime time)
        {
            bool weekday = time.DayOfWeek != DayOfWeek.Saturday && time.DayOfWeek != DayOfWeek.Sunday;
            return weekday && time.Hour >= 7 && time.Hour < 23 ? "nl_peak" : "nl_offpeak";
        }

        private static string[] Tariffs(GatewayLog log)
        {
            return log.Type.StartsWith("electricity") ? new[] { "nl_peak", "nl_offpeak" } : new string[] { null };
        }

        private static double TotalAt(GatewayLog log, DateTime time, string tariff)
        {
            return log.Readings.Where(r => r.Key < time && (tariff == null || Tariff(r.Key) == tariff)).Sum(r => r.Value);
        }

        private static DateTime? UtcDate(Dictionary<string, string> query, string key)
        {
            string text;
            DateTime date;
            if (!query.TryGetValue(key, out text) || !DateTime.TryParseExact(text, new[] { "yyyyMMddHHmm", "yyyyMMddHHmmss" },
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                return null;
            return date.ToLocalTime();
        }

        private XElement CumulativeLog(GatewayLog log, string tariff, DateTime start, DateTime end, IEnumerable<DateTime> times, string tariffAttribute)
        {
            return new XElement("cumulative_log",
                new XElement("type", log.Type),
                new XElement("unit", log.Unit),
                new XElement("period", new XAttribute("start_date", IsoDate(start)), new XAttribute("end_date", IsoDate(end)),
                    times.Select(t => new XElement("measurement", new XAttribute("log_date", IsoDate(t)),
                        tariff == null ? null : new XAttribute(tariffAttribute, tariff),
                        Number(TotalAt(log, t, tariff))))));
        }

        private void HandleSmartMeter(HttpListenerContext context, string path, Dictionary<string, string> query)
        {
            DateTime now = Now;
            XElement answer = null;
            if (path == "smartmeter/modules")
            {
                // The current meter totals per tariff and the power of the last quarter hour.
                answer = new XElement("modules", Modules.Select(m => new XElement("module", new XAttribute("id", m.Id),
                    new XElement("cumulative_logs", m.Services.SelectMany(s => s.Logs).SelectMany(l => Tariffs(l).Select(t =>
                        CumulativeLog(l, t, m.CreatedDate, now, new[] { now }, "tariff_type")))),
                    new XElement("point_logs", m.Services.SelectMany(s => s.Logs).Where(l => l.Unit == "Wh").Select(l =>
                        new XElement("point_log",
                            new XElement("type", l.Type),
                            new XElement("unit", "W"),
                            new XElement("period", new XAttribute("start_date", IsoDate(now)), new XAttribute("end_date", IsoDate(now)),
                                new XElement("measurement", new XAttribute("log_date", IsoDate(now)),
                                    Number(l.Readings.Where(r => r.Key <= now).Select(r => r.Value * 4).LastOrDefault())))))))));
            }
            else if (path == "smartmeter/modules/cumulative_logs")
            {
                // The meter totals at every whole hour of the period, per tariff.
                DateTime? from = UtcDate(query, "from");
                DateTime? to = UtcDate(query, "to");
                if (from.HasValue && to.HasValue)
                {
                    var hours = new List<DateTime>();
                    for (DateTime t = from.Value; t <= to.Value && t <= now; t = t.AddHours(1))
                        hours.Add(t);
                    answer = new XElement("modules", Modules.Select(m => new XElement("module", new XAttribute("id", m.Id),
                        new XElement("cumulative_logs", m.Services.SelectMany(s => s.Logs).SelectMany(l => Tariffs(l).Select(t =>
                            CumulativeLog(l, t, from.Value, to.Value, hours, "tariff_indicator")))))));
                }
            }
            else if (path == "smartmeter/telegrams")
            {
                // One telegram for every quarter hour of the period.
                DateTime? from = UtcDate(query, "from");
                DateTime? to = UtcDate(query, "to");
                if (from.HasValue && to.HasValue)
                {
                    var telegrams = new XElement("telegrams");
                    DateTime first = from.Value.Date.AddMinutes(Math.Ceiling(from.Value.TimeOfDay.TotalMinutes / 15) * 15);
                    for (DateTime t = first; t <= to.Value && t <= now; t = t.AddMinutes(15))
                        telegrams.Add(new XElement("telegram", new XAttribute("log_date", IsoDate(t)), new XCData(Telegram(t))));
                    answer = telegrams;
                }
            }
            if (answer == null)
                Reply(context, 404, "<error><message>not found</message></error>");
            else
                Reply(context, 200, answer.ToString());
        }

        /// <summary>
        /// A smart meter telegram (DSMR 2.2 lines) with the first module's meter totals at the given
        /// time.
        /// </summary>
        public string Telegram(DateTime time)
        {
            GatewayModule module = Modules.FirstOrDefault();
            var text = new StringBuilder("/XMX5STANDIN\n\n");
            if (module == null)
                return text.Append("!\n").ToString();
            List<GatewayLog> logs = module.Services.SelectMany(s => s.Logs).ToList();
            Func<string, string, double> total = (type, tariff) =>
                logs.Where(l => l.Type == type).Sum(l => TotalAt(l, time, tariff)) / 1000;
            // A DSMR meter's 1-0:1.7.0 and 1-0:2.7.0 lines give its present power. This stub
            // instead takes the last listed reading before the given time, in the order the
            // readings are stored, and multiplies it by four. That is that reading's energy as an
            // average power when readings are a quarter hour apart, divided by 1000 for kW. A type
            // with no earlier reading gives 0.
            Func<string, double> power = type =>
                logs.Where(l => l.Type == type).Sum(l => l.Readings.Where(r => r.Key < time).Select(r => r.Value * 4).LastOrDefault()) / 1000;
            CultureInfo inv = CultureInfo.InvariantCulture;
            text.AppendFormat(inv, "0-0:96.1.1({0})\n", module.Serial);
            text.AppendFormat(inv, "1-0:1.8.1({0:00000.000}*kWh)\n", total("electricity_consumed", "nl_offpeak"));
            text.AppendFormat(inv, "1-0:1.8.2({0:00000.000}*kWh)\n", total("electricity_consumed", "nl_peak"));
            text.AppendFormat(inv, "1-0:2.8.1({0:00000.000}*kWh)\n", total("electricity_produced", "nl_offpeak"));
            text.AppendFormat(inv, "1-0:2.8.2({0:00000.000}*kWh)\n", total("electricity_produced", "nl_peak"));
            text.AppendFormat(inv, "0-0:96.14.0({0})\n", Tariff(time) == "nl_peak" ? "0002" : "0001");
            text.AppendFormat(inv, "1-0:1.7.0({0:0000.00}*kW)\n", power("electricity_consumed"));
            text.AppendFormat(inv, "1-0:2.7.0({0:0000.00}*kW)\n", power("electricity_produced"));
            if (logs.Any(l => l.Type == "gas_consumed"))
            {
                text.Append("0-1:24.1.0(3)\n");
                text.AppendFormat(inv, "0-1:96.1.0({0})\n", module.Serial);
                text.AppendFormat(inv, "0-1:24.3.0({0:yyMMddHH}0000)(00)(60)(1)(0-1:24.2.1)(m3)\n", time);
                text.AppendFormat(inv, "({0:00000.000})\n", logs.Where(l => l.Type == "gas_consumed").Sum(l => TotalAt(l, time, null)));
            }
            return text.Append("!\n").ToString();
        }
    }
}
