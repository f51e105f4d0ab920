using System;
using System.Drawing;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.ExternalDevices.Protocols.ModBus;

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    /// <summary>
    /// A Modbus-TCP gateway or meter: requests go out as Modbus-TCP frames, and each reply is
    /// decoded with the register settings of the meter (or the ModBusSettings) given as tag.
    /// </summary>
    public class ModbusDevice : ModbusEthernetModule
    {
        public ModbusDevice(string guid) : base(guid)
        {
        }

        public ModbusDevice(string guid, string host, int port) : base(guid, host, port)
        {
        }

        protected override bool SendSlaveRequest(SlaveRequest slaveRequest)
        {
            ModbusFrame frame = ModbusUtil.ParseModbusFrame(slaveRequest);
            if (frame == null) return false;
            return SendRawData(frame.Tag, frame.GetBytes());
        }

        /// <summary>
        /// A reply with a value raises ResponseParsed, tagged like its request. An exception reply
        /// is logged with its status and raises nothing.
        /// </summary>
        protected override bool ParseReceivedData(object tag, byte[] responseData, byte[] requestData)
        {
            SlaveRequest request = ModbusUtil.ParseSlaveRequest(ModbusUtil.ParseModbusFrame(requestData));
            SlaveResponse response = ModbusUtil.ParseSlaveResponse(ModbusUtil.ParseModbusFrame(responseData));
            if (request == null || response == null) return false;
            LastDataReceivedTimeStamp = DateTime.Now;

            if (response.HasError)
            {
                LogText(String.Format("Modbus {0} error from 0x{1:X2}: {2}", response.Function, response.Address, response.Status), Color.Red);
                return false;
            }

            ModBusSettings setting = tag as ModBusSettings;
            if (setting == null && tag is ExternalMeter) setting = ((ExternalMeter)tag).Settings as ModBusSettings;
            if (!ModbusUtil.ParseResponse(ref response, request, setting)) return false;

            ExternalDeviceResponse result = new ExternalDeviceResponse();
            result.Address = response.Address;
            result.DataType = response.DataType;
            result.DirectionType = response.DirectionType;
            result.LineType = response.LineType;
            result.TariffType = response.Tarifftype;
            result.Model = setting.Model;
            result.Tag = tag;
            result.Value = response.Value;

            HandleExternalDeviceResponseParsedEvent(this, new ExternalDeviceResponseParsedEventArgs(result));
            return true;
        }
    }
}
