using System;
using System.IO;
using System.Linq;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Stubs.Gateway;
using Xunit;

namespace Valnelix.Tests.Core.Threads
{
    /// <summary>
    /// The gateway threads against the gateway stand-in on 127.0.0.1, on a temporary copy of the
    /// database template.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class GatewayThreadsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-gateways-" + Guid.NewGuid().ToString("N"));
        private readonly GatewayStandIn _gateway = new GatewayStandIn("a1b2c3d4");

        public GatewayThreadsTests()
        {
            _gateway.AddSampleHouse(3);
        }

        public void Dispose()
        {
            CoreThreads.Close(_dir);
            _gateway.Stop();
        }

        // The gateway added by its id and address, its thread reads the modules, appliances,
        // rooms and the interval logs into the database.
        [Fact]
        public void RestGatewayReadIntoDatabase()
        {
            _gateway.Start();
            CoreThreads.Open(_dir, false);
            PWGateway gway = PWCore.ResolveGateway(_gateway.ShortId, "127.0.0.1:" + _gateway.Port);
            Assert.NotNull(gway);
            Assert.Equal("smile2", gway.Type);
            PWCore.StartSmileThread(gway);
            Assert.True(CoreThreads.WaitFor(() => gway.Modules.Count == 1 && gway.Appliances.Count == 1 && gway.Rooms.Count == 1, 30));
            PWModule meter = gway.Modules[0];
            PWAppliance appl = gway.Appliances[0];
            Assert.Equal(_gateway.Modules[0].Id, meter.UUId, StringComparer.OrdinalIgnoreCase);
            Assert.Same(appl, meter.Appliance);
            Assert.Equal("Home", gway.Rooms[0].Name);

            // Yesterday noon: consumed less produced, in kWh.
            DateTime noon = DateTime.Today.AddDays(-1).AddHours(12);
            var logs = _gateway.Modules[0].Services[0].Logs;
            double expected = (logs[0].Readings.Where(r => r.Key >= noon && r.Key < noon.AddHours(1)).Sum(r => r.Value)
                - logs[1].Readings.Where(r => r.Key >= noon && r.Key < noon.AddHours(1)).Sum(r => r.Value)) / 1000;
            Assert.True(CoreThreads.WaitFor(() => PWApplianceLog.Get(noon.Date, appl.Id, appl.TariffType).HasColumn("Usage_12")
                && Math.Abs((double)PWApplianceLog.Get(noon.Date, appl.Id, appl.TariffType)["Usage_12"] - expected) < 1e-6, 30));
        }
    }
}
