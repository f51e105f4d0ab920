/*
 * Drives the IO layer against a simulated stick. StickFixture starts the simulator once for the
 * test class and opens the network through PWNetworks.Instance. Its Run method turns each
 * asynchronous request into a blocking call by waiting on a ManualResetEvent until the result
 * handler sees a final state. The tests share the one fixture, so each gets the network through
 * Network or Plug, which reopen the network or request module info again when an earlier test has
 * left it closed or unread. A separate class checks EthernetPort's ReadLine against a local TCP
 * listener.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StickStandIn;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Ports;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Xunit;

namespace Valnelix.Tests.IO
{
    /// <summary>
    /// Starts the stick stand-in on a pseudo-terminal and opens the network on it the way 003 and
    /// 017 do, through PWNetworks.Instance.
    /// </summary>
    public sealed class StickFixture : IDisposable
    {
        public StickSimulator Stick { get; private set; }

        public StickFixture()
        {
            Stick = new StickSimulator(3);
            Stick.Start();
        }

        public PWNetworkInterface Open()
        {
            // PWNetworks keeps the opened network, which is how Network and the tests later find
            // the same instance by the stick's MAC.
            return PWNetworks.Instance.OpenPWNetworkInterface(Stick.PortName, PWSendingMode.Serial);
        }

        /// <summary>
        /// The open network, opened again when a test has closed it.
        /// </summary>
        public PWNetworkInterface Network
        {
            get
            {
                // Falls back to Open when the network is gone, for example after a test called
                // ResetApi, or when its port is closed.
                PWNetworkInterface network = PWNetworks.Instance.GetNetworkByMacId(Stick.Stick.Mac);
                return network != null && network.IsPortOpen ? network : Open();
            }
        }

        /// <summary>
        /// A plug of the network with its module info read.
        /// </summary>
        public PWModuleInterface Plug(ulong pvMac)
        {
            PWModuleInterface plug = Network.AddModuleByMacId(pvMac);
            // Module info is requested only while it is missing, so later tests reuse the info
            // read by the first one.
            if (plug.ModuleInfo == null)
            {
                Assert.Equal(PWCommandState.Success, Run(h => plug.SendModuleInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);
            }
            return plug;
        }

        /// <summary>
        /// Sends a request and waits for its final state.
        /// </summary>
        public static PWCommandResultEventArgs Run(Func<PWCommandResultHandler, ulong> pvSend)
        {
            PWCommandResultEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler sees every state change, and only a state at or past Success, or
            // ErrorQueuing, counts as final. result is written on the handler's thread and read
            // only after WaitOne has returned.
            pvSend((sender, handle, e) =>
            {
                if (e.CommandState >= PWCommandState.Success || e.CommandState == PWCommandState.ErrorQueuing)
                {
                    result = e;
                    done.Set();
                }
            });
            // A request that never reaches a final state fails the test after 20 seconds instead
            // of hanging it.
            Assert.True(done.WaitOne(20000), "no final state");
            return result;
        }

        public void Dispose()
        {
            // The networks are dropped before the simulator behind their port stops.
            PWNetworks.ResetApi();
            Stick.Stop();
        }
    }

    public class StickJobsTests : IClassFixture<StickFixture>
    {
        private const ulong PowerPlug = 0x00A1B2C300000012;
        private const ulong RelayPlug = 0x00A1B2C300000011;
        private const ulong ClockPlug = 0x00A1B2C300000013;

        private readonly StickFixture _fixture;

        public StickJobsTests(StickFixture pvFixture)
        {
            _fixture = pvFixture;
        }

        [Fact]
        public void OpenNetwork_KnowsStickAndCoordinator()
        {
            // Drops any network an earlier test opened, so this test checks a fresh open rather
            // than a cached one.
            PWNetworks.ResetApi();

            PWNetworkInterface network = _fixture.Open();

            Assert.NotNull(network);
            Assert.Equal(_fixture.Stick.Stick.Mac, network.MacId);
            Assert.True(network.StackIsUp);
            Assert.Equal(_fixture.Stick.Coordinator.Mac, network.NCModule.MacId);
            Assert.Same(network, PWNetworks.Instance.GetNetworkByMacId(_fixture.Stick.Stick.Mac));
        }

        [Fact]
        public void Populate_ListsNodes_AndModuleInfoGivesTypeFirmwareHardware()
        {
            PWNetworkInterface network = _fixture.Network;
            PWNCInterface coordinator = (PWNCInterface)network.NCModule.Specialized;

            // Populate must end in Success before Nodes is read.
            Assert.Equal(PWCommandState.Success, StickFixture.Run(h => coordinator.SendPopulateModulesRequest(null, h, PWRequestPriority.Normal)).CommandState);
            ulong[] plugs = _fixture.Stick.Modules.Where(m => m.Type == SimulatedModule.TypePlug).Select(m => m.Mac).ToArray();
            // Passes when every simulated plug MAC is among the network's nodes; other nodes may
            // be present too.
            Assert.Subset(network.Nodes.Select(n => n.MacId).ToHashSet(), plugs.ToHashSet());

            PWModuleInterface plug = network.GetModuleByMacId(ClockPlug);
            PWCommandResultEventArgs info = StickFixture.Run(h => plug.SendModuleInfoRequest(null, h, PWRequestPriority.Normal));
            PWModuleInfoResult result = (PWModuleInfoResult)info.CommandResult;
            SimulatedModule simulated = _fixture.Stick.Find(ClockPlug);
            Assert.Equal(PWModuleType.NR, plug.ModuleType);
            // The reply must mirror the simulator: the firmware date, the hardware version as PN
            // without dashes, and RelayOpen as the inverse of RelayOn.
            Assert.Equal(simulated.FirmwareDate, result.Timestamp);
            Assert.Equal(simulated.HardwareVersion, result.PN.Replace("-", ""));
            Assert.Equal(!simulated.RelayOn, result.RelayOpen);
            Assert.IsType<PWNRInterface>(plug.Specialized);
        }

        [Fact]
        public void Calibration_PowerInformation_AndLogData()
        {
            PWNRInterface plug = (PWNRInterface)_fixture.Plug(PowerPlug).Specialized;
            SimulatedModule simulated = _fixture.Stick.Find(PowerPlug);

            // Calibration is read first, and its GainA must reach the plug's Calibration.
            Assert.Equal(PWCommandState.Success, StickFixture.Run(h => plug.SendModuleCalibrationInfoRequest(null, h, PWRequestPriority.Normal)).CommandState);
            Assert.Equal(simulated.GainA, plug.Calibration.GainA);

            PWPowerMeterInfoResult power = (PWPowerMeterInfoResult)StickFixture.Run(h => plug.SendPowerMeterInfoRequest(null, h, PWRequestPriority.Normal)).CommandResult;
            // The 8-second reading may differ from the simulated power by up to 2 %.
            Assert.InRange(power.WattUsage8S, simulated.PowerWatts * 0.98, simulated.PowerWatts * 1.02);

            PWCircleLogDataResult log = (PWCircleLogDataResult)StickFixture.Run(h => plug.SendPowerMeterLogRequest(null, h, PWRequestPriority.Normal, 0)).CommandResult;
            Assert.Equal(4, log.LogData.Count);
            // Each entry must start on the full hour, and CalculateKWh over 3600 seconds must be
            // within 1 % of PowerWatts / 1000. A 1000 W plug, for example, must give 0.99 to 1.01
            // kWh.
            foreach (PWCircleLogDataFlashEntry entry in log.LogData)
            {
                Assert.Equal(0, entry.YearMonthMinute.Value.Minute);
                Assert.InRange(entry.CalculateKWh(3600), simulated.PowerWatts / 1000 * 0.99, simulated.PowerWatts / 1000 * 1.01);
            }
        }

        [Fact]
        public void Relay_SwitchesOffAndOn()
        {
            PWNRInterface plug = (PWNRInterface)_fixture.Plug(RelayPlug).Specialized;
            SimulatedModule simulated = _fixture.Stick.Find(RelayPlug);

            // true asks for an open relay, which switches the load off: the reply reports open and
            // the simulated relay is off.
            PWCommandResultEventArgs off = StickFixture.Run(h => plug.SendSetRelayPositionRequest(null, h, PWRequestPriority.Normal, true));
            Assert.Equal(PWCommandState.Success, off.CommandState);
            Assert.True(((PWSetRelayResult)off.CommandResult).RelayOpenReplied);
            Assert.False(simulated.RelayOn);

            // false closes the relay again, and the plug's ModuleInfo must follow the reply
            // without another info request.
            PWCommandResultEventArgs on = StickFixture.Run(h => plug.SendSetRelayPositionRequest(null, h, PWRequestPriority.Normal, false));
            Assert.False(((PWSetRelayResult)on.CommandResult).RelayOpenReplied);
            Assert.True(simulated.RelayOn);
            Assert.False(plug.Module.ModuleInfo.RelayOpen);
        }

        [Fact]
        public void Clock_SetAndRead()
        {
            PWNRInterface plug = (PWNRInterface)_fixture.Plug(ClockPlug).Specialized;
            // Today at 03:25:40 UTC, in whole seconds.
            DateTime set = DateTime.UtcNow.Date.AddHours(3).AddMinutes(25).AddSeconds(40);

            Assert.Equal(PWCommandState.Success, StickFixture.Run(h => plug.SendSetYearMonthAndFlashAddressRequest(null, h, PWRequestPriority.Normal, new PWClockInfo(set), false)).CommandState);
            PWClockInfoResult clock = (PWClockInfoResult)StickFixture.Run(h => plug.SendGetClockInfoRequest(null, h, PWRequestPriority.Normal)).CommandResult;

            Assert.Equal(ClockPlug, clock.MacId);
            // Only the time of day is compared, and the clock read back may run 0 to 5 seconds
            // ahead of the time set.
            Assert.InRange((clock.ClockInfo.Value.TimeOfDay - set.TimeOfDay).TotalSeconds, 0, 5);
        }

        [Fact]
        public void Retry_AsksForTheCommandAgain()
        {
            PWModuleInterface ghost = _fixture.Network.AddModuleByMacId(0x00A1B2C3000000ED);
            int timeouts = 0;

            // The test expects every request to this MAC to time out. The first Timeout sets Retry
            // and returns without passing the event on, so Run keeps waiting. The second Timeout
            // reaches Run's handler and ends the request, so two timeouts and Retries of 1 show
            // exactly one resend.
            PWCommandResultEventArgs last = StickFixture.Run(h => ghost.SendModuleInfoRequest(null, (s, c, e) =>
            {
                if (e.CommandState == PWCommandState.Timeout && ++timeouts == 1)
                {
                    e.Retry = true;
                    return;
                }
                h(s, c, e);
            }, PWRequestPriority.Normal));

            Assert.Equal(2, timeouts);
            Assert.Equal(1, last.Retries);
        }

        [Fact]
        public void CommandTheStickRefuses_EndsInError()
        {
            PWModuleInterface plug = _fixture.Plug(PowerPlug);

            // The state must be Error with HN_COMMAND_INVALID in the message, rather than a
            // timeout.
            PWCommandResultEventArgs refused = StickFixture.Run(h => plug.SendGetFeatureSetRequest(null, h, PWRequestPriority.Normal));

            Assert.Equal(PWCommandState.Error, refused.CommandState);
            Assert.Contains("HN_COMMAND_INVALID", refused.ErrorMessage);
        }

        [Fact]
        public void LocateFreeMCs_OnAPortThatDoesNotOpen_ReportsAnEmptyResult()
        {
            // On a port path that does not exist, the search is expected to succeed with no ports
            // rather than fail.
            PWCommandResultEventArgs found = StickFixture.Run(h => PWNetworks.Instance.SystemLocateFreeMCsRequest(null, h, "/dev/ttyNoStickHere"));

            Assert.Equal(PWCommandState.Success, found.CommandState);
            Assert.Empty(((PWLocateMCResult)found.CommandResult).Ports);
        }

        [Fact]
        public void UnknownMac_TimesOut_AndTheQueueGoesOn()
        {
            PWNetworkInterface network = _fixture.Network;
            PWModuleInterface ghost = network.AddModuleByMacId(0x00A1B2C3000000EE);
            PWModuleInterface plug = network.AddModuleByMacId(PowerPlug);
            PWCommandResultEventArgs next = null;
            ManualResetEvent nextDone = new ManualResetEvent(false);

            // Both requests are queued back to back inside Run. Run waits on the ghost's handle,
            // and the plug's result is caught on its own event, counting only states at or past
            // Success.
            PWCommandResultEventArgs lost = StickFixture.Run(h =>
            {
                ulong handle = ghost.SendModuleInfoRequest(null, h, PWRequestPriority.Normal);
                plug.SendModuleInfoRequest(null, (s, c, e) => { if (e.CommandState >= PWCommandState.Success) { next = e; nextDone.Set(); } }, PWRequestPriority.Normal);
                return handle;
            });

            // The ghost times out and the plug queued behind it still succeeds, so one lost module
            // does not stall the queue.
            Assert.Equal(PWCommandState.Timeout, lost.CommandState);
            Assert.True(nextDone.WaitOne(20000));
            Assert.Equal(PWCommandState.Success, next.CommandState);
        }
    }

    public class EthernetPortTests
    {
        [Fact]
        public void ReadLine_OnAPortMadeWithAHost_StopsAtTheNewLine()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                EthernetPort port = new EthernetPort("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                port.Open();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // The peer sends "ok", a newline and one more byte. ReadLine must return up to
                    // and including the newline and leave the x unread.
                    peer.GetStream().Write(new byte[] { (byte)'o', (byte)'k', (byte)'\n', (byte)'x' }, 0, 4);
                    // A ReadLine that never sees a newline then fails after 3 seconds instead of
                    // blocking the test.
                    port.ReadTimeout = 3000;
                    Assert.Equal("ok\n", port.ReadLine());
                    port.Close();
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
