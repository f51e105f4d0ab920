// Stand-in: the state of a smart meter (electricity with two tariffs both ways, and a gas meter
// on its M-Bus) and the DSMR telegram it gives at a time. Totals grow with the power drawn and
// delivered since the meter was set up; every reading is computed from that state.
using System;
using System.Globalization;
using System.Text;

namespace P1StandIn
{
    public class P1Meter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public P1Meter()
        {
            Identification = "XMX5STANDIN01";
            Serial = Hex("E0031003000000");
            GasSerial = Hex("G0031003000000");
            Start = DateTime.Now;
            Tariff = 2;
            UsedLow = 1234.5;
            UsedHigh = 2345.6;
            DeliveredLow = 12.5;
            DeliveredHigh = 23.25;
            UsedKw = 0.45;
            DeliveredKw = 0.05;
            GasM3 = 789.125;
            GasM3PerHour = 0.125;
            SwitchOn = true;
        }

        /// <summary>The identification after "/" that starts a telegram.</summary>
        public string Identification { get; set; }

        /// <summary>Equipment ids as the meter sends them (hex of the ASCII text).</summary>
        public string Serial { get; set; }
        public string GasSerial { get; set; }

        /// <summary>When the totals below were read; they grow from then on.</summary>
        public DateTime Start { get; set; }

        /// <summary>The tariff now counting: 1 (low) or 2 (high).</summary>
        public int Tariff { get; set; }

        public double UsedLow { get; set; }
        public double UsedHigh { get; set; }
        public double DeliveredLow { get; set; }
        public double DeliveredHigh { get; set; }
        public double UsedKw { get; set; }
        public double DeliveredKw { get; set; }
        public double GasM3 { get; set; }
        public double GasM3PerHour { get; set; }
        public bool SwitchOn { get; set; }

        /// <summary>The meter's clock runs this far from this machine's.</summary>
        public TimeSpan ClockOffset { get; set; }

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        private double Hours(DateTime pvTime)
        {
            return (pvTime - Start).TotalHours;
        }

        /// <summary>kWh used on a tariff up to a (meter) time.</summary>
        public double Used(int pvTariff, DateTime pvTime)
        {
            return pvTariff == 1 ? UsedLow + (Tariff == 1 ? UsedKw * Hours(pvTime) : 0) : UsedHigh + (Tariff == 2 ? UsedKw * Hours(pvTime) : 0);
        }

        public double Delivered(int pvTariff, DateTime pvTime)
        {
            return pvTariff == 1 ? DeliveredLow + (Tariff == 1 ? DeliveredKw * Hours(pvTime) : 0) : DeliveredHigh + (Tariff == 2 ? DeliveredKw * Hours(pvTime) : 0);
        }

        /// <summary>The gas total of the last whole hour (the gas meter reports hourly).</summary>
        public double Gas(DateTime pvTime)
        {
            return GasM3 + GasM3PerHour * Math.Floor(Hours(pvTime));
        }

        public DateTime GasTime(DateTime pvTime)
        {
            return Start.AddHours(Math.Floor(Hours(pvTime)));
        }

        /// <summary>
        /// The data lines of a DSMR 2.2 telegram (OBIS codes and values), CR LF ended.
        /// </summary>
        public string DataLines(DateTime pvTime)
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat(Inv, "0-0:96.1.1({0})\r\n", Serial);
            text.AppendFormat(Inv, "1-0:1.8.1({0:00000.000}*kWh)\r\n", Used(1, pvTime));
            text.AppendFormat(Inv, "1-0:1.8.2({0:00000.000}*kWh)\r\n", Used(2, pvTime));
            text.AppendFormat(Inv, "1-0:2.8.1({0:00000.000}*kWh)\r\n", Delivered(1, pvTime));
            text.AppendFormat(Inv, "1-0:2.8.2({0:00000.000}*kWh)\r\n", Delivered(2, pvTime));
            text.AppendFormat(Inv, "0-0:96.14.0({0:0000})\r\n", Tariff);
            text.AppendFormat(Inv, "1-0:1.7.0({0:0000.00}*kW)\r\n", UsedKw);
            text.AppendFormat(Inv, "1-0:2.7.0({0:0000.00}*kW)\r\n", DeliveredKw);
            text.Append("0-0:17.0.0(999*A)\r\n");
            text.AppendFormat(Inv, "0-0:96.3.10({0})\r\n", SwitchOn ? 1 : 0);
            text.Append("0-0:96.13.1()\r\n0-0:96.13.0()\r\n");
            text.Append("0-1:24.1.0(3)\r\n");
            text.AppendFormat(Inv, "0-1:96.1.0({0})\r\n", GasSerial);
            text.AppendFormat(Inv, "0-1:24.3.0({0:yyMMddHHmmss})(00)(60)(1)(0-1:24.2.1)(m3)\r\n", GasTime(pvTime));
            text.AppendFormat(Inv, "({0:00000.000})\r\n", Gas(pvTime));
            return text.ToString();
        }

        /// <summary>A whole telegram: identification, empty line, data, "!".</summary>
        public string Telegram(DateTime pvTime)
        {
            return "/" + Identification + "\r\n\r\n" + DataLines(pvTime) + "!\r\n";
        }

        /// <summary>Text as the meter sends ids: two hex digits a character.</summary>
        public static string Hex(string pvText)
        {
            StringBuilder hex = new StringBuilder();
            foreach (char c in pvText) hex.Append(((int)c).ToString("X2"));
            return hex.ToString();
        }
    }
}
