using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Valnelix.Rest.Core;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Logs;
using Valnelix.Rest.Core.DataModel.Services.Meters;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Stubs.Gateway;
using Xunit;

namespace Valnelix.Tests.RestCore
{
    /// <summary>
    /// The gateway jobs of 011 as 003 (PWCore.ResolveGateway, RestGatewayThread) runs them, against
    /// the gateway stand-in on 127.0.0.1.
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// The in-process gateway this test talks to; each test instance has its own.
        /// </summary>
        private readonly GatewayStandIn _gateway;

        public GatewayTests()
        {
            _gateway = new GatewayStandIn("a1b2c3d4");
            // Seed data is added before Start so the first request already sees it; the tests
            // below expect exactly one module, appliance and location from it.
            _gateway.AddSampleHouse(3);
            _gateway.Start();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so the gateway is stopped even when an
            // assertion fails.
            _gateway.Stop();
        }

        private Smile Connect()
        {
            // The cast with as turns a result of another type into null, and GetGateway itself
            // returns null on a refused sign-in, so Assert.NotNull catches both.
            var smile = RequestHelper.GetGateway(_gateway.ShortId, IPAddress.Loopback, _gateway.Port) as Smile;
            Assert.NotNull(smile);
            return smile;
        }

        [Fact]
        public void Connect_SignsInWithTheIdAsPassword_AndAWrongOneIsRefused()
        {
            Smile smile = Connect();
            Assert.Equal(_gateway.GatewayId, smile.Id);
            Assert.Equal(PhysicalAddress.Parse("001122AABBCC"), smile.MacAddress);
            Assert.Equal(IPAddress.Loopback, smile.Beacon.PreferedIP);

            // A wrong short id makes GetGateway return null rather than throw.
            Assert.Null(RequestHelper.GetGateway("wrong123", IPAddress.Loopback, _gateway.Port));
            // On a client that already exists, a wrong password is reported as false.
            Assert.False(smile.AuthenticateNetwork("smile", "wrong123"));
        }

        [Fact]
        public void ReadsStatusModulesAppliancesAndLocations()
        {
            Smile smile = Connect();

            var status = smile.GetSystemStatus(null);
            Assert.Equal("smileaabbcc", status.Network.Hostname);
            Assert.Equal(DeviceMode.P1, status.System.Mode);
            // The latest raw data must contain that register prefix.
            Assert.Contains("1-0:1.8.1(", smile.GetLastRawdata().Data);

            var module = Assert.Single(smile.GetModules(null));
            Assert.Equal(_gateway.Modules[0].Id, module.Id);
            Assert.Single(module.Protocols);
            Assert.Equal(_gateway.Modules[0].Services.Select(s => s.Id), module.Services.Select(s => s.Id));
            // The first service is cast to Meter, so the test throws if it is any other service
            // type.
            Assert.Equal(_gateway.Modules[0].Services[0].Logs.Select(l => l.Id), ((Meter)module.Services[0]).Logs.Select(l => l.Id));

            var appliance = Assert.Single(smile.GetAppliances(null));
            Assert.Equal("Smart meter", appliance.Name);
            Assert.NotNull(appliance.CreatedDate);
            Assert.Equal(_gateway.Appliances[0].Services[0].Id, Assert.Single(appliance.Services).Id);

            var location = Assert.Single(smile.GetLocations(null));
            Assert.Equal("building", location.Type);
            Log consumed = location.Logs.Single(l => l.Type == LogType.ElectricityConsumed);
            Assert.Equal(_gateway.Locations[0].Logs.Single(l => l.Type == "electricity_consumed").Id, consumed.Id);
            // LatestValue is text and is parsed with the current culture.
            Assert.True(double.Parse(consumed.LatestValue) > 0);
        }

        [Fact]
        public void ReadsIntervalLogsOfALocationAndOfAnApplianceForAPeriod()
        {
            Smile smile = Connect();
            DateTime day = _gateway.Now.Date.AddDays(-2);
            GatewayLog consumed = _gateway.Locations[0].Logs.Single(l => l.Type == "electricity_consumed");

            var hourly = Assert.Single(smile.GetIntervalLogsByLocation(_gateway.Locations[0].Id, day, 1, "electricity_consumed", 60));
            // A 60-minute interval comes back as the ISO 8601 duration PT60M.
            Assert.Equal("PT60M", hourly.Period.Interval);
            var noon = hourly.Period.Measurements.Single(m => m.LogDate == day.AddHours(12));
            // The noon bucket must be the sum of every reading from 12:00 up to, but not
            // including, 13:00. With readings keyed every 15 minutes, that sums the four readings
            // at 12:00, 12:15, 12:30 and 12:45.
            Assert.Equal(consumed.Readings.Where(r => r.Key >= day.AddHours(12) && r.Key < day.AddHours(13)).Sum(r => r.Value), double.Parse(noon.Value));

            var quarters = smile.GetIntervalLogsByAppliance(_gateway.Appliances[0].Id, day, 0, "electricity_consumed,electricity_produced", 15);
            // Two types, comma-separated in one request, give one log per type.
            Assert.Equal(2, quarters.Count);
            var quarter = quarters.Single(l => l.Type == LogType.ElectricityConsumed);
            Assert.Equal(consumed.Intervals(day, day.AddDays(1).AddMinutes(-1), 15).Count, quarter.Period.Measurements.Count);
            // Index 3 is the fourth quarter from midnight, 00:45, so its value must equal the
            // single reading at that key.
            Assert.Equal(consumed.Readings[day.AddMinutes(45)], double.Parse(quarter.Period.Measurements[3].Value));
        }

        [Fact]
        public void ReadsTheGatewayTimeAndFirmwareVersion()
        {
            // The offset is set before Connect, so the client sees the shifted clock from its
            // first request.
            _gateway.ClockOffset = TimeSpan.FromHours(-3);
            Smile smile = Connect();
            // The gateway's firmware text is parsed into a three-part Version here.
            Assert.Equal(new Version(2, 1, 0), smile.FirmwareVersion);

            // RestGatewayThread reads the time with user "smile" and the short id as password.
            string url = smile.GetUrl("configuration/time");
            string result;
            using (var client = new WebClient { Credentials = new NetworkCredential("smile", smile.ShortId) })
                result = client.DownloadString(url);
            // The regex captures the text after "[CDATA[" up to the first ']', which is the time
            // value.
            Match match = Regex.Match(result, @"\[CDATA\[([^\]]*)");
            Assert.True(match.Success);
            DateTime time = DateTime.Parse(match.Groups[1].Value);
            Assert.True(Math.Abs((time - _gateway.Now).TotalMinutes) < 1);
            // The time read must also lie about three hours behind the machine's local time. For
            // example, a difference of -2.95 h gives |−2.95 + 3| = 0.05, which passes; the
            // tolerance is 0.1 h, or six minutes.
            Assert.True(Math.Abs((time - DateTime.Now).TotalHours + 3) < 0.1);
        }

        [Fact]
        public void ConnectsToAGatewayWithATwoPartFirmwareVersion()
        {
            _gateway.FirmwareVersion = "2.1";
            // new Version(2, 1) has no build part, and Version equality compares every part, so
            // this passes only if the client keeps "2.1" as two parts rather than making it 2.1.0.
            Assert.Equal(new Version(2, 1), Connect().FirmwareVersion);
        }

        [Fact]
        public void AnAsyncFileDownloadReportsItsEndAndItsFailure()
        {
            Smile smile = Connect();
            // GetTempFileName creates an empty file; the finally block deletes it.
            string file = Path.GetTempFileName();
            var ends = new List<string>();
            // An AutoResetEvent resets after each successful WaitOne, so the second wait needs a
            // second end event.
            var done = new AutoResetEvent(false);
            // Progress events are ignored; only statuses ending in "completed" or "failed" are
            // recorded and signalled.
            smile.DownloadStatusChanged += (s, current, total, status) => { if (status.EndsWith("completed") || status.EndsWith("failed")) { ends.Add(status); done.Set(); } };
            try
            {
                smile.DownloadFileAsync("modules", file);
                Assert.True(done.WaitOne(10000));
                Assert.Contains(_gateway.Modules[0].Id, File.ReadAllText(file));
                // An unknown path must end in a "failed" status event, not an exception from
                // DownloadFileAsync.
                smile.DownloadFileAsync("no/such/file", file);
                Assert.True(done.WaitOne(10000));
                // Exactly two end statuses, in this order, so each download reported a single end.
                Assert.Equal(new[] { "Downloading data completed", "Downloading data failed" }, ends);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void SigningOutWithoutAPortalFailsWithoutThrowing()
        {
            // Every client signs out in its finalizer; without a portal address that must not throw.
            Assert.False(Connect().Unauthenticate());
        }
    }

    /// <summary>
    /// Modules as the gateway sends them: the firmware version is a date, or no text at all.
    /// </summary>
    public class ModuleTests
    {
        [Fact]
        public void SortsByFirmwareVersionWithAModuleThatHasNone()
        {
            var modules = new List<Module> { new Module { _FirmwareVersion = "2011-06-27T10:52:18+02:00" }, new Module(), new Module { _FirmwareVersion = "2010-01-05T09:00:00+01:00" } };
            modules.Sort(new ModuleComparer("FirmwareVersion"));
            // The module with no firmware version sorts first in ascending order, so a missing
            // version ranks below any date.
            Assert.Equal(new[] { null, "2010-01-05T09:00:00+01:00", "2011-06-27T10:52:18+02:00" }, modules.Select(m => m._FirmwareVersion));
            modules.Sort(new ModuleComparer("FirmwareVersion", ListSortDirection.Descending));
            // In descending order the module with no firmware version comes last.
            Assert.Equal(new[] { "2011-06-27T10:52:18+02:00", "2010-01-05T09:00:00+01:00", null }, modules.Select(m => m._FirmwareVersion));
        }

        [Fact]
        public void AFirmwareVersionSetUnderOneCultureReadsBackUnderAnother()
        {
            // The culture is restored in finally because it is set on the current thread, which
            // other tests may reuse.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                var module = new Module();
                var system = new Valnelix.Rest.Core.DataModel.System.System();
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // Day 5 and month 6 are both at most 12. Text written as en-US "6/5/2011" would
                // read back as 6 May under nl-NL, so this date shows whether the value survives a
                // culture change.
                module.FirmwareVersion = system.Date = new DateTime(2011, 6, 5, 10, 52, 18);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
                Assert.Equal(new DateTime(2011, 6, 5, 10, 52, 18), module.FirmwareVersion);
                Assert.Equal(new DateTime(2011, 6, 5, 10, 52, 18), system.Date);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
