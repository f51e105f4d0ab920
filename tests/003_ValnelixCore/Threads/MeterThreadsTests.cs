using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using P1StandIn;
using Stubs.ModbusStandIn;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Core.MeterThreads;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Settings;
using Valnelix.Stubs.Gateway;
using Xunit;

namespace Valnelix.Tests.Core.Threads
{
    /// <summary>
    /// The meter threads against the P1 meter, gateway and Modbus stand-ins on this machine, on a
    /// temporary copy of the database template. Each thread is started as PWCore.StartThreads
    /// starts it for its port or gateway.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class MeterThreadsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-meters-" + Guid.NewGuid().ToString("N"));
        private readonly P1Meter _meter = new P1Meter();
        private readonly P1Reader _p1;

        public MeterThreadsTests()
        {
            _p1 = new P1Reader(_meter) { IntervalSeconds = 2 };
            Trace.Listeners.Add(new TextWriterTraceListener("/tmp/threads-trace.log"));
            Trace.AutoFlush = true;
            PWSettings.DiagMode = true;
        }

        public void Dispose()
        {
            CoreThreads.Close(_dir);
            _p1.Dispose();
        }

        private static PWModule Meter(string pvName)
        {
            return PWModule.List.FirstOrDefault(m => m.Name == pvName);
        }

        /// <summary>
        /// The electricity meter stored with the stand-in meter's total (used less delivered, or
        /// used alone) and power.
        /// </summary>
        private void AssertElectricityMeter(bool pvNet)
        {
            DateTime now = _meter.Now;
            double total = _meter.Used(1, now) + _meter.Used(2, now) - (pvNet ? _meter.Delivered(1, now) + _meter.Delivered(2, now) : 0);
            PWModule e = null;
            Assert.True(CoreThreads.WaitFor(() => (e = Meter("E_E0031003000000")) != null, 30));
            Assert.InRange(e.TotalUsage, total - 0.01, total + 0.01);
            Assert.Equal((_meter.UsedKw - _meter.DeliveredKw) * 1000, e.PowerUsage, 3);
        }

        // Job 7: P1DirectThread reads the telegrams the meter pushes on its serial port.
        [Fact]
        public void P1DirectReadsPushedTelegrams()
        {
            _p1.StartSerial(P1Port.Push);
            CoreThreads.Open(_dir, false, "/p1port=" + _p1.PortName);
            P1DirectThread.StartThread(_p1.PortName);
            AssertElectricityMeter(true);
            PWModule gas = null;
            Assert.True(CoreThreads.WaitFor(() => (gas = Meter("G_G0031003000000")) != null, 10));
            Assert.Equal(_meter.Gas(_meter.Now), gas.TotalUsage, 3);
        }

        // Job 7: P6k21cThread asks the meter's optical port for its data (IEC 62056-21 mode C).
        [Fact]
        public void P6k21cReadsTheDataBlock()
        {
            _p1.StartSerial(P1Port.ModeC);
            CoreThreads.Open(_dir, false, "/p0port=" + _p1.PortName);
            P6k21cThread.StartThread(_p1.PortName);
            AssertElectricityMeter(false);
        }

        // Job 7: P1ReaderThread reads a P1 reader box over HTTP: the telegram now, then the log.
        [Fact]
        public void P1ReaderReadsTelegramAndLog()
        {
            _p1.StartHttp();
            string port = "127.0.0.1:" + _p1.HttpPort;
            CoreThreads.Open(_dir, false, "/p1port=" + port);
            P1ReaderThread.StartThread(port);
            AssertElectricityMeter(true);
        }
    }
}
