using System;
using System.Text;
using System.Collections;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Utils.Conversions;
using Valnelix.ExternalDevices.Systems.Modbus;
using System.Net.Sockets;
using Valnelix.IO.Ports;

namespace Valnelix.ExternalDevices.Generic.Ethernet
{
    /// <summary>
    /// A generic external ethernet module implementation.
    /// </summary>
    public abstract class ModbusEthernetModule : EthernetModule
    {
        #region Properties

        /// <summary>
		/// Gets or sets the dictionary containing all the modbus devices connected to this hub
		/// </summary>
		/// <value>The connection.</value>
		protected Hashtable _ModBusModules { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusEthernetModule"/> class.
        /// </summary>
        public ModbusEthernetModule(string guid) : base(guid)
        {
            // DateTime.MinValue marks that no data has been received yet.
            this.LastDataReceivedTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusEthernetModule"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public ModbusEthernetModule(string guid, string host, int port) : base(guid, host, port)
        {
            this.LastDataReceivedTimeStamp = DateTime.MinValue;
        }

        #region Read Register Related

        /// <summary>
        /// Sends a request to read holding registers.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        private bool RequestReadHoldingRegisters(byte address, UInt32 offset, UInt32 length)
        {
            return RequestReadHoldingRegisters(null, address, offset, length);
        }

        /// <summary>
        /// Handles a request to read holding registers.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="address">The address.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public bool RequestReadHoldingRegisters(object tag, byte address, UInt32 offset, UInt32 length)
        {
            SlaveRequest request = new SlaveRequest();

            request.Tag = tag;
            request.Address = address;
            request.Function = ModBusFunction.ReadHoldingRegisters;
            byte[] offsetBytes;
            // BitConverter gives the bytes in machine order, and on the little-endian platforms
            // .NET Framework runs on, index 0 is the low byte. Taking index 1 then 0 writes the
            // low 16 bits big-endian as the protocol expects. For example an offset of 0x0102
            // becomes 0x01, 0x02. Any bits above 16 are dropped.
            offsetBytes = BitConverter.GetBytes(offset);
            byte[] lengthBytes = BitConverter.GetBytes(length);
            // The payload is the starting register followed by the register count, each two bytes.
            request.Data = new byte[4] { offsetBytes[1], offsetBytes[0], lengthBytes[1], lengthBytes[0] };

            // Send
            return SendSlaveRequest(request);
        }

        /// <summary>
        /// Reads a register
        /// </summary>
        /// <param name="busaddress"></param>
        /// <param name="register"></param>
        /// <param name="length"></param>
        public void ReadRegister(object tag, byte busaddress, uint register, uint length)
        {
            // Casting to ushort keeps only the low 16 bits, so a register of 0x10005 is read as
            // 0x0005.
            RequestReadHoldingRegisters(tag, busaddress, (ushort)register, (ushort)length);
        }

        /// <summary>
        /// Gets the current energy usage.
        /// </summary>
        public override void ReadEnergyUsage(ExternalMeter mtr)
        {
            // Meters that are not ModbusMeter, or have no ModBusSettings, are skipped silently and
            // no request is sent.
            ModbusMeter m = mtr as ModbusMeter;
            if (m == null)
                return;
            ModBusSettings settings = m.Settings as ModBusSettings;
            if (settings != null)
                RequestReadHoldingRegisters(m, m.BusAddress, (uint)settings.EnergyUsageRegister, (uint)settings.EnergyUsageLength);
        }

        /// <summary>
        /// Gets the current power usage.
        /// </summary>
        public override void ReadPowerUsage(ExternalMeter mtr)
        {
            ModbusMeter m = mtr as ModbusMeter;
            if (m == null)
                return;
            ModBusSettings settings = m.Settings as ModBusSettings;
            if (settings != null)
                RequestReadHoldingRegisters(m, m.BusAddress, (uint)settings.PowerUsageRegister, (uint)settings.PowerUsageLength);
        }

        /// <summary>
        /// Gets the current energy production.
        /// </summary>
        public override void ReadEnergyProduction(ExternalMeter mtr)
        {
            ModbusMeter m = mtr as ModbusMeter;
            if (m == null)
                return;
            ModBusSettings settings = m.Settings as ModBusSettings;
            if (settings != null)
                RequestReadHoldingRegisters(m, m.BusAddress, (uint)settings.EnergyProductionRegister, (uint)settings.EnergyProductionLength);
        }
        
        /// <summary>
        /// Gets the current power production.
        /// </summary>
        public override void ReadPowerProduction(ExternalMeter mtr)
        {
            ModbusMeter m = mtr as ModbusMeter;
            if (m == null)
                return;
            ModBusSettings settings = m.Settings as ModBusSettings;
            if (settings != null)
                RequestReadHoldingRegisters(m, m.BusAddress, (uint)settings.PowerProductionRegister, (uint)settings.PowerProductionLength);
        }

        #endregion

        #region Abstract
        /// <summary>
        /// Parses the received data.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        /// <param name="requestData">The request data.</param>
        protected abstract bool ParseReceivedData(object tag, byte[] responseData, byte[] requestData);

        /// <summary>
        /// Sends the request data.
        /// </summary>
        /// <param name="slaveRequest">The slave data.</param>
        protected abstract bool SendSlaveRequest(SlaveRequest slaveRequest);
        #endregion

        /// <summary>
        /// Called when Ethernet data has been received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ethernetDataReceivedEventArgs">The <see cref="EthernetDataReceivedEventArgs"/> instance containing the event data.</param>
        protected override void OnDataReceived(object sender, EthernetDataReceivedEventArgs ethernetDataReceivedEventArgs)
        {
            // The base handler runs first. Responses without data are then dropped before parsing,
            // so ParseReceivedData never sees a null response.
            base.OnDataReceived(sender, ethernetDataReceivedEventArgs);

            if (ethernetDataReceivedEventArgs.ResponseData == null)
                return;

            this.ParseReceivedData(ethernetDataReceivedEventArgs.Tag, ethernetDataReceivedEventArgs.ResponseData, ethernetDataReceivedEventArgs.RequestData);
        }

    }
}
