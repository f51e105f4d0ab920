/*
 * Builds the byte sequence of a meter-bus frame from its type, control, address and
 * control-information fields plus user data. The frame type picks one of three layouts in
 * GetByteArray, and MeterBusUtils.CalculateCheckSum computes the checksum from the control field
 * through the last user byte.
 */
using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus {
    public class CommunicationFrame {
        public CommunicationFrameType Type { get; set; }
        public ControlFunction ControlFunction { get; set; }
        public MeterAddress Address { get; set; }
        public ControlInformation CommandInfo { get; set; }
        public byte[] UserData { get; set; }

        public bool HasNextFrame { get; set; }

        /// <summary>
        /// UserData starts as an empty array so GetByteArray can read its Length without a null
        /// check.
        /// </summary>
        public CommunicationFrame() {
            if (this.UserData == null) {
                this.UserData = new byte[] { };
            }
        }

        public byte[] GetByteArray() {
            if (this.Type == CommunicationFrameType.SingleCharacter) {
                return new byte[] { (byte)CommunicationFrameType.SingleCharacter };
            }

            // Short layout: type byte, control, address, a checksum over control and address, then
            // the closing 0x16.
            if (this.Type == CommunicationFrameType.Short) {
                byte[] data = new byte[5];
                data[0] = (byte)this.Type;
                data[1] = (byte)this.ControlFunction;
                data[2] = (byte)this.Address;

                byte[] checksumData = new byte[2];
                Array.Copy(data, 1, checksumData, 0, checksumData.Length);

                data[3] = MeterBusUtils.CalculateCheckSum(checksumData);
                data[4] = 0x16;
                return data;
            } else if (this.Type == CommunicationFrameType.Control ||
                       this.Type == CommunicationFrameType.Control) {
                // Long layout: type byte, the length 3 + user data written twice, type again,
                // control, address, control information, user data, a checksum over control
                // through user data, then 0x16. With 2 user bytes the array has 11 bytes, both
                // lengths are 5, and the checksum at index 9 covers indices 4 to 8.
                byte[] data = new byte[9 + this.UserData.Length];
                data[0] = (byte)this.Type;
                data[1] = (byte)(3 + this.UserData.Length);
                data[2] = (byte)(3 + this.UserData.Length);
                data[3] = (byte)this.Type;
                data[4] = (byte)this.ControlFunction;
                data[5] = (byte)this.Address;
                data[6] = (byte)this.CommandInfo;

                byte[] checksumData = new byte[3 + this.UserData.Length];
                Array.Copy(this.UserData, 0, data, 7, this.UserData.Length);
                Array.Copy(data, 4, checksumData, 0, checksumData.Length);

                data[data.Length - 2] = MeterBusUtils.CalculateCheckSum(checksumData);
                data[data.Length - 1] = 0x16;
                return data;
            }

            // Any other frame type yields null.
            return null;
        }


    }
}
