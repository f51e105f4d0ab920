using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Stubs.ModbusStandIn;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    public class ModbusDeviceTest
    {
        /// <summary>A meter with register settings, as Core's ModbusMeter sets them.</summary>
        class Meter : ModbusMeter
        {
            /// <summary>
            /// The meter is created with the name M1 and the given address, and takes its register
            /// map from the supplied settings.
            /// </summary>
            public Meter(ModBusSettings settings, byte address) : base("M1", address) { Settings = settings; }
        }

        static ModbusMeterStandIn StartStandIn()
        {
            var registers = new Dictionary<ushort, ushort>();
            ModbusMeterStandIn.SetUInt32(registers, 0x0010, 1234567);   // energy usage, 0.01 kWh
            registers[0x0020] = 1500;                                    // power usage, W
            ModbusMeterStandIn.SetUInt32(registers, 0x0030, 4321);      // energy production, 0.1 kWh
            registers[0x0040] = 0x4020; registers[0x0041] = 0x0000;      // power production, 2.5f kW
            var standIn = new ModbusMeterStandIn(registers);
            standIn.Start(0);
            return standIn;
        }

        static ModBusSettings Settings(ushort energyUsageRegister)
        {
            var s = new ModBusSettings("Stand In") { Model = "standin" };
            s.SetEnergyUsage(energyUsageRegister, 2, 0.01, typeof(UInt32));
            s.SetPowerUsage(0x0020, 1, 0.001, typeof(UInt16));
            s.SetEnergyProduction(0x0030, 2, 0.1, typeof(UInt32));
            s.SetPowerProduction(0x0040, 2, 1, typeof(Single));
            return s;
        }

        [Fact]
        public void ReadsUsageAndProductionFromTheMeter()
        {
            using (var standIn = StartStandIn())
            {
                var meter = new Meter(Settings(0x0010), 1);
                var device = new ModbusDevice("G1", "127.0.0.1", standIn.Port);
                var responses = new List<ExternalDeviceResponse>();
                var all = new ManualResetEvent(false);
                // The list is locked because replies come in on another thread, and the event is
                // set once all four have arrived.
                device.ResponseParsed += (s, e) => { lock (responses) { responses.Add(e.Response); if (responses.Count == 4) all.Set(); } };

                device.ConnectTcp();
                device.ReadEnergyUsage(meter);
                device.ReadPowerUsage(meter);
                device.ReadEnergyProduction(meter);
                device.ReadPowerProduction(meter);
                Assert.True(all.WaitOne(10000), "not all four replies arrived");
                device.Disconnect();

                // Finds the reply for a data type and direction and casts its value to double.
                Func<DataType, DirectionType, double> value = (t, d) => (double)responses.Find(r => r.DataType == t && r.DirectionType == d).Value;
                // 1234567 × 0.01 gives 12345.67 kWh.
                Assert.Equal(12345.67, value(DataType.kWh, DirectionType.Import), 6);
                // 1500 W × 0.001 gives 1.5 kW.
                Assert.Equal(1.5, value(DataType.kW, DirectionType.Import), 6);
                // 4321 × 0.1 gives 432.1 kWh.
                Assert.Equal(432.1, value(DataType.kWh, DirectionType.Export), 6);
                // The two words make an IEEE 754 single of 2.5, and a scale of 1 leaves it as 2.5
                // kW.
                Assert.Equal(2.5, value(DataType.kW, DirectionType.Export), 6);
                // Each reply carries the meter it was requested for as its Tag.
                Assert.All(responses, r => Assert.Same(meter, r.Tag));
                Assert.True(device.LastDataReceivedTimeStamp > DateTime.Now.AddMinutes(-1));
            }
        }

        [Fact]
        public void RegisterTheMeterLacksIsLoggedAsError()
        {
            using (var standIn = StartStandIn())
            {
                var meter = new Meter(Settings(0x0099), 1);
                var device = new ModbusDevice("G1", "127.0.0.1", standIn.Port);
                string logged = null;
                var done = new ManualResetEvent(false);
                bool parsed = false;
                device.ResponseParsed += (s, e) => parsed = true;
                device.TextDataLogged += (s, e) => { logged = e.Text; done.Set(); };

                device.ConnectTcp();
                device.ReadEnergyUsage(meter);
                Assert.True(done.WaitOne(10000), "no error logged");
                device.Disconnect();

                // The Modbus exception is reported through the text log, and no parsed response is
                // raised.
                Assert.Contains("IllegalDataAddress", logged);
                Assert.False(parsed);
            }
        }

        [Fact]
        public void PortWhereNothingListensFailsToConnect()
        {
            // Binding port 0 gets a free port, and stopping the listener leaves nothing listening
            // there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var device = new ModbusDevice("G1", "127.0.0.1", port);
            Assert.Throws<SocketException>(() => device.ConnectTcp());
            Assert.False(device.IsConnected);
            // With no connection, the register request is refused and returns false.
            Assert.False(device.RequestReadHoldingRegisters(null, 1, 0x0010, 2));
        }
    }
}
