using System;
using System.Collections.Generic;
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
            double power = (_meter.UsedKw - _meter.DeliveredKw) * 1000;
            // The thread stores the meter, then its values.
            Assert.True(CoreThreads.WaitFor(() => (e = Meter("E_E0031003000000")) != null
                && Math.Abs(e.TotalUsage - total) < 0.01 && Math.Abs(e.PowerUsage - power) < 0.001, 30));
        }

        // P1DirectThread reads the telegrams the meter pushes on its serial port.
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

        // P6k21cThread asks the meter's optical port for its data (IEC 62056-21 mode C).
        [Fact]
        public void P6k21cReadsTheDataBlock()
        {
            _p1.StartSerial(P1Port.ModeC);
            CoreThreads.Open(_dir, false, "/p0port=" + _p1.PortName);
            P6k21cThread.StartThread(_p1.PortName);
            AssertElectricityMeter(false);
        }

        // P1ReaderThread reads a P1 reader box over HTTP: the telegram now, then the log.
        [Fact]
        public void P1ReaderReadsTelegramAndLog()
        {
            _p1.StartHttp();
            string port = "127.0.0.1:" + _p1.HttpPort;
            CoreThreads.Open(_dir, false, "/p1port=" + port);
            P1ReaderThread.StartThread(port);
            AssertElectricityMeter(true);
        }
    
        // A P1 gateway (firmware 1) added by its id and host:port; SmileP1Thread reads its
        // smart meter's totals, power and hourly totals over HTTP.
        [Fact]
        public void SmileP1ReadsTheSmartMeter()
        {
            using (GatewayStandIn gateway = new GatewayStandIn("p1b2c3d4") { FirmwareVersion = "1.5.0" })
            {
                // The smart meter's gas meter is a module of its own on a P1 gateway.
                gateway.AddSampleHouse(2);
                GatewayModule electricity = gateway.Modules[0];
                GatewayModule gasModule = gateway.Modules[1];
                GatewayService gasMeter = gasModule.Services[0];
                gateway.Start();
                CoreThreads.Open(_dir, false);
                PWGateway gway = PWCore.ResolveGateway(gateway.ShortId, "127.0.0.1:" + gateway.Port);
                Assert.Equal("smilep1", gway.Type);
                PWCore.StartSmileThread(gway);

                PWModule e = null;
                PWModule gas = null;
                Assert.True(CoreThreads.WaitFor(() => (e = PWModule.GetByUuid(electricity.Id)).Id > 0 && e.Appliance != null && e.TotalUsage != 0
                    && (gas = PWModule.GetByUuid(gasModule.Id)).Id > 0 && gas.TotalUsage != 0, 30));
                var logs = electricity.Services[0].Logs;
                double used = logs.Single(l => l.Type == "electricity_consumed").TotalAt(gateway.Now) / 1000;
                double delivered = logs.Single(l => l.Type == "electricity_produced").TotalAt(gateway.Now) / 1000;
                Assert.Equal(used - delivered, e.TotalUsage, 3);
                Assert.Equal(gasMeter.Logs[0].TotalAt(gateway.Now), gas.TotalUsage, 3);
                Assert.Contains(e, gway.Modules);
                Assert.StartsWith("E_", e.Name);
            }
        }

        // A P1 gateway whose electricity meter logs production but no consumption: the hourly
        // logs of the gas meter after it are still stored.
        [Fact]
        public void SmileP1StoresLogsAfterProductionOnlyMeter()
        {
            using (GatewayStandIn gateway = new GatewayStandIn("p1b2c3d5") { FirmwareVersion = "1.5.0" })
            {
                gateway.AddSampleHouse(2);
                gateway.Modules[0].Services[0].Logs.RemoveAll(l => l.Type == "electricity_consumed");
                GatewayModule gasModule = gateway.Modules[1];
                gateway.Start();
                CoreThreads.Open(_dir, false);
                PWGateway gway = PWCore.ResolveGateway(gateway.ShortId, "127.0.0.1:" + gateway.Port);
                PWCore.StartSmileThread(gway);

                // Yesterday noon: the gas meter reads 0.125 m3 in that hour.
                DateTime noon = DateTime.Today.AddDays(-1).AddHours(12);
                PWModule gas = null;
                Assert.True(CoreThreads.WaitFor(() => (gas = PWModule.GetByUuid(gasModule.Id)).Id > 0 && gas.Appliance != null
                    && PWApplianceLog.Get(noon.Date, gas.Appliance.Id, gas.Appliance.TariffType).HasColumn("Usage_12")
                    && Math.Abs((double)PWApplianceLog.Get(noon.Date, gas.Appliance.Id, gas.Appliance.TariffType)["Usage_12"] - 0.125) < 1e-6, 30));
            }
        }

        // A Modbus gateway and meter as the meter wizard adds them; ModbusThread reads the
        // meter's registers into the meter's totals and power.
        [Fact]
        public void ModbusReadsTheMeter()
        {
            var registers = new Dictionary<ushort, ushort>();
            ModbusMeterStandIn.SetUInt32(registers, 0x0010, 1234567);   // energy usage, 0.01 kWh
            registers[0x0020] = 1500;                                    // power usage, W
            using (var standIn = new ModbusMeterStandIn(registers))
            {
                standIn.Start(0);
                CoreThreads.Open(_dir, false);
                var device = new EthernetDevice("Meter box") { Guid = Guid.NewGuid().ToString("N").ToUpper(), Model = "standin", Host = "127.0.0.1", Port = standIn.Port, SocketTimeout = 5 };
                ModbusGateway gateway = PWCore.AddGateway("test", device);
                var modmeter = new ModBusDevice("Main meter") { Guid = Guid.NewGuid().ToString("N").ToUpper(), Model = "standin", ModBusAddress = 1 };
                PWCustomMeter custom = PWCore.AddMeter("test", modmeter);
                var settings = new ModBusSettings("Stand In") { Model = "standin" };
                settings.SetEnergyUsage(0x0010, 2, 0.01, typeof(UInt32));
                settings.SetPowerUsage(0x0020, 1, 0.001, typeof(UInt16));
                Valnelix.Core.Meters.ModbusMeter meter = Valnelix.Core.Meters.ModbusMeter.Get(custom.Module);
                meter.RefreshSettings(settings);
                gateway.AddMeter(meter);

                // Behind the licence check of PWCore.StartModBusThreads.
                ModbusThread.StartThread(gateway.Gateway);
                Assert.True(CoreThreads.WaitFor(() => custom.Module.TotalUsage > 0 && custom.Module.PowerUsage > 0, 30));
                Assert.Equal(12345.67, custom.Module.TotalUsage, 3);
                Assert.Equal(1500, custom.Module.PowerUsage, 3);
            }
        }
    }
}
