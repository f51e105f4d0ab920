// Stand-in (stubs/GatewayStandIn): the objects a stand-in Smile gateway holds - modules with their
// meter services and logs, appliances and locations that use those services - and the sample house
// it starts with. Not the device's software: a plain replacement written from the callers in
// 011 Valnelix.Rest.Core and 003 Valnelix.Core.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnelix.Stubs.Gateway
{
    /// <summary>
    /// One measured quantity of a meter ("electricity_consumed" in Wh, "gas_consumed" in m3 ...):
    /// the amount used in each reading slot, by the slot's start (local time).
    /// </summary>
    public class GatewayLog
    {
        public string Id;
        public string Type;
        public string Unit;
        public readonly SortedDictionary<DateTime, double> Readings = new SortedDictionary<DateTime, double>();

        public GatewayLog(string id, string type, string unit)
        {
            Id = id;
            Type = type;
            Unit = unit;
        }

        /// <summary>Meter total: everything read before the given time.</summary>
        public double TotalAt(DateTime time)
        {
            return Readings.Where(r => r.Key < time).Sum(r => r.Value);
        }

        /// <summary>
        /// Readings from 'from' up to and including 'to', summed per interval (slots of
        /// 'minutes' minutes counted from midnight), in date order.
        /// </summary>
        public SortedDictionary<DateTime, double> Intervals(DateTime from, DateTime to, int minutes)
        {
            var result = new SortedDictionary<DateTime, double>();
            if (minutes <= 0)
                minutes = 60;
            foreach (var reading in Readings)
            {
                if (reading.Key < from || reading.Key > to)
                    continue;
                DateTime slot = reading.Key.Date.AddMinutes(Math.Floor(reading.Key.TimeOfDay.TotalMinutes / minutes) * minutes);
                double sum;
                result.TryGetValue(slot, out sum);
                result[slot] = sum + reading.Value;
            }
            return result;
        }
    }

    /// <summary>A meter service of a module ("electricity_cumulative_meter" ...) and its logs.</summary>
    public class GatewayService
    {
        public string Id;
        public string Kind;
        public readonly List<GatewayLog> Logs = new List<GatewayLog>();

        public GatewayService(string id, string kind, params GatewayLog[] logs)
        {
            Id = id;
            Kind = kind;
            Logs.AddRange(logs);
        }
    }

    /// <summary>A module (a meter the gateway reads) with the protocol it is read by.</summary>
    public class GatewayModule
    {
        public string Id;
        public string VendorName;
        public string VendorModel;
        public string Protocol;
        public string Serial;
        public DateTime CreatedDate;
        public readonly List<GatewayService> Services = new List<GatewayService>();
    }

    /// <summary>An appliance or a location: a named object that uses some of the modules' services.</summary>
    public class GatewayObject
    {
        public string Id;
        public string Name;
        public string Type;
        public DateTime CreatedDate;
        public DateTime ModifiedDate;
        public readonly List<GatewayService> Services = new List<GatewayService>();

        public IEnumerable<GatewayLog> Logs
        {
            get { return Services.SelectMany(s => s.Logs); }
        }
    }

    public partial class GatewayStandIn
    {
        public readonly List<GatewayModule> Modules = new List<GatewayModule>();
        public readonly List<GatewayObject> Appliances = new List<GatewayObject>();
        public readonly List<GatewayObject> Locations = new List<GatewayObject>();

        /// <summary>
        /// A house with one smart meter: electricity consumed and produced every 15 minutes and
        /// gas every hour over the last 'days' days, one appliance on the electricity meter and
        /// one building location on both meters. On a P1 gateway (firmware 1.x) the gas meter is a
        /// module of its own.
        /// </summary>
        public void AddSampleHouse(int days)
        {
            DateTime start = Now.Date.AddDays(-days);
            var consumed = new GatewayLog(NewId(), "electricity_consumed", "Wh");
            var produced = new GatewayLog(NewId(), "electricity_produced", "Wh");
            var gas = new GatewayLog(NewId(), "gas_consumed", "m3");
            for (DateTime t = start; t < Now; t = t.AddMinutes(15))
            {
                consumed.Readings[t] = 40 + 5 * (t.Hour % 12) + t.Minute / 15;
                produced.Readings[t] = t.Hour >= 10 && t.Hour < 16 ? 25 : 0;
                if (t.Minute == 0 && t.Hour >= 6 && t.Hour < 23)
                    gas.Readings[t] = 0.125;
            }

            var electricity = new GatewayService(NewId(), "electricity_cumulative_meter", consumed, produced);
            var gasMeter = new GatewayService(NewId(), "gas_cumulative_meter", gas);
            var module = new GatewayModule
            {
                Id = NewId(),
                VendorName = "Stand-in",
                VendorModel = "Smart meter",
                Protocol = "dsmrmain",
                Serial = "4530303033303030303030303030",
                CreatedDate = start
            };
            module.Services.Add(electricity);
            Modules.Add(module);
            if (FirmwareVersion.StartsWith("1."))
                Modules.Add(module = new GatewayModule { Id = NewId(), VendorName = module.VendorName, VendorModel = "Gas meter", Protocol = "dsmrgas", Serial = module.Serial, CreatedDate = start });
            module.Services.Add(gasMeter);

            var appliance = new GatewayObject { Id = NewId(), Name = "Smart meter", Type = "central_meter", CreatedDate = start, ModifiedDate = Now };
            appliance.Services.Add(electricity);
            Appliances.Add(appliance);

            var location = new GatewayObject { Id = NewId(), Name = "Home", Type = "building", CreatedDate = start, ModifiedDate = Now };
            location.Services.Add(electricity);
            location.Services.Add(gasMeter);
            Locations.Add(location);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
