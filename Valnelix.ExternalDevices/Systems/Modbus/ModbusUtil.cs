/*
 * Converts between raw Modbus bytes, ModbusFrame, SlaveRequest and SlaveResponse, and turns a
 * read-holding-registers response into a scaled reading. Incoming bytes go through
 * ParseModbusFrame(byte[]) and then ParseSlaveResponse. ParseResponse matches the response against
 * the request's starting register and the registers in ModBusSettings.
 */
using System;
using Valnelix.ExternalDevices.Protocols.ModBus;

namespace Valnelix.ExternalDevices.Systems.Modbus {
    public static class ModbusUtil {
        /// <summary>
        /// Returns false for null arguments, response data under 2 bytes, other functions or
        /// unmatched registers. The request's Data must hold at least 2 bytes. Registers are
        /// checked in the order energy usage, power usage, energy production, power production, and
        /// the first match sets DataType, DirectionType and Value.
        /// </summary>
        public static bool ParseResponse(ref SlaveResponse slaveResponse, SlaveRequest slaveRequest, ModBusSettings setting) {
            if (slaveResponse == null ||
                slaveRequest == null ||
                setting == null) {
                return false;
            }

            if (slaveResponse.Data == null || slaveResponse.Data.Length < 2) {
                return false;
            }

            if (slaveRequest.Function == ModBusFunction.ReadHoldingRegisters) {
                // Swapping the two bytes lets BitConverter read Data[0] as the high byte on a
                // little-endian machine, so {0x00, 0x10} becomes 16.
                byte[] regarr = new byte[] {slaveRequest.Data[1], slaveRequest.Data[0]};
                ushort reg = BitConverter.ToUInt16(regarr, 0);

                if (reg == setting.EnergyUsageRegister) {
                    slaveResponse.DataType = DataType.kWh;
                    slaveResponse.DirectionType = DirectionType.Import;
                    byte[] valuearr = slaveResponse.Data;
                    // Reverses slaveResponse.Data in place, not a copy, putting
                    // most-significant-first bytes into little-endian order. Calling ParseResponse
                    // twice on the same response reverses the data back. Example: Int32 bytes
                    // {0x00,0x00,0x01,0x00} become {0x00,0x01,0x00,0x00}, which reads as 256.
                    Array.Reverse(valuearr);
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(valuearr, setting.EnergyUsageDataType, setting.EnergyUsageMultiplier);
                    return true;
                }

                if (reg == setting.PowerUsageRegister) {
                    slaveResponse.DataType = DataType.kW;
                    slaveResponse.DirectionType = DirectionType.Import;
                    byte[] valuearr = slaveResponse.Data;
                    Array.Reverse(valuearr);                    
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(valuearr, setting.PowerUsageDataType, setting.PowerUsageMultiplier);
                    return true;
                }

                if (reg == setting.EnergyProductionRegister) {
                    slaveResponse.DataType = DataType.kWh;
                    slaveResponse.DirectionType = DirectionType.Export;
                    byte[] valuearr = slaveResponse.Data;
                    Array.Reverse(valuearr);                    
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(valuearr, setting.EnergyProductionDataType, setting.EnergyProductionMultiplier);
                    return true;
                }

                if (reg == setting.PowerProductionRegister) {
                    slaveResponse.DataType = DataType.kW;
                    slaveResponse.DirectionType = DirectionType.Export;
                    byte[] valuearr = slaveResponse.Data;
                    Array.Reverse(valuearr);                    
                    slaveResponse.Value = ExternalDeviceUtil.ParseValue(valuearr, setting.PowerProductionDataType, setting.PowerProductionMultiplier);
                    return true;
                }
            }
            return false;
        }
        
        public static ModbusFrame ParseModbusFrame(byte[] data) {
            // Needs at least 6 bytes. Byte 5 counts the bytes after the first six, and input
            // holding more bytes than that count is rejected.
            if (data == null || data.Length < 6) {
                return null;
            }
            int bytecount = data[5];
            if ((data.Length - 6) > bytecount) {
                return null;
            }
            ModbusFrame modbusFrame = new ModbusFrame();            
            // Data is sized by the count but filled from the bytes present, so a short buffer
            // leaves zero bytes at the end: 10 bytes with count 6 copy 4 bytes and pad 2.
            modbusFrame.Data = new byte[bytecount];
            Array.Copy(data, 6, modbusFrame.Data, 0, data.Length - 6);
            return modbusFrame;
        }

        /// <summary>
        /// Wraps the request's serialized bytes and its Tag in a new frame; returns null when the
        /// request or its bytes are null.
        /// </summary>
        public static ModbusFrame ParseModbusFrame(SlaveRequest slaverequest) {
            if (slaverequest == null) {
                return null;
            }
            byte[] temp = slaverequest.GetBytes();
            if (temp == null) {
                return null;
            }
            ModbusFrame modbusFrame = new ModbusFrame();
            modbusFrame.Tag = slaverequest.Tag;
            modbusFrame.Data = temp;
            return modbusFrame;
        }

        public static SlaveRequest ParseSlaveRequest(ModbusFrame modbusFrame) {
            if (modbusFrame == null) {
                return null;
            }
            byte[] data = modbusFrame.Data;
            if (data == null || data.Length < 2) {
                return null;
            }

            // Byte 0 is the address and byte 1 the function; any remaining bytes become Data,
            // which exactly 2 bytes leave as constructed.
            SlaveRequest request = new SlaveRequest();
            request.Address = data[0];
            request.Function = (ModBusFunction)data[1];
            if (data.Length == 2) {
                return request;
            }
            request.Data = new byte[data.Length - 2];
            Array.Copy(data, 2, request.Data, 0, data.Length-2);
            return request;
        }

        public static SlaveResponse ParseSlaveResponse(ModbusFrame modbusFrame) {
            if (modbusFrame == null) {
                return null;
            }
            byte[] data = modbusFrame.Data;
            if (data == null || data.Length < 2) {
                return null;
            }

            SlaveResponse response = new SlaveResponse();
            response.Address = data[0];
            // The high bit of byte 1 flags an exception reply and is masked off the function: 0x83
            // gives function 0x03 with HasError set.
            response.Function = (ModBusFunction)(byte)(data[1] & 0x7F);
            response.HasError = ((data[1] & 0x80) == 0x80);
            if (response.HasError) {
                response.DataType = ExternalDevices.DataType.Error;
                // An error response needs a third byte, the exception code. A 2-byte error frame
                // is rejected.
                if (data.Length < 3) {
                    return null;
                }
                response.Status = (ReturnStatus)data[2];
                return response;
            }
            if (data.Length < 3) {
                return response;
            }
            // Byte 2 is the byte count. More bytes than that are rejected, while fewer are
            // accepted and Data holds only the bytes present, unlike the padding in
            // ParseModbusFrame.
            int bytecount = data[2];
            if ((data.Length - 3) > bytecount) {
                return null;
            }
            response.Data = new byte[data.Length - 3];
            Array.Copy(data, 3, response.Data, 0, data.Length - 3);
            return response;
        }
    }
}
