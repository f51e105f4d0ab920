/*
 * Wraps a payload, and GetBytes builds a packet with a six-byte prefix; Tag is carried for the
 * caller and not used here.
 */
using System;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    public class ModbusFrame
    {
        #region Properties
        public byte[] Data{ get; set;}
        #endregion

        #region Fields
        public object Tag;
        #endregion

        #region Methods
        public int Length { get { if (Data == null) { return 0; } return Data.Length; } }
        public byte[] GetBytes()
        {
            if (Data == null || Data == null) { return null; }
            byte[] sendPacket = Data;
            // Example: a 6-byte payload gives a 12-byte packet with bytes 0 to 4 zero, byte 5 set
            // to 6 and the payload copied into positions 6 to 11; lengths above 255 are stored
            // modulo 256.
            byte[] managedPacket = new byte[6 + sendPacket.Length];
            managedPacket[5] = (byte)sendPacket.Length;
            Array.Copy(sendPacket, 0, managedPacket, 6, sendPacket.Length);
            
            return managedPacket;
        }

        public override String ToString()
        {
            String unit = "SlaveResponse {\r\n";
            unit += "\tLength: 0x" + Length.ToString() + "\r\n";
            unit += "\tData: ";
            if (Data == null)
            {
                unit += "null\r\n";
            }
            else
            {
                unit += Conversion.ByteArrayToString(Data) + "\r\n";
            }            
            unit += "}";
            return unit;

        }
        #endregion
    }
}
