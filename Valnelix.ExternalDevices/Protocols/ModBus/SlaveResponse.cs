/*
 * One ModBus slave reply held as separate fields, with GetBytes to rebuild the wire form and
 * ToString for a multi-line log dump.
 */
using System;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
	public class SlaveResponse
	{
        public byte Address { get; set; }

        /// <summary>
        /// Derived on every read, so it always matches Data and is zero when Data is null.
        /// </summary>
        public int ByteCount 
        { 
            get 
            { 
                if (Data != null) 
                { 
                    return Data.Length; 
                } 
                return 0; 
            } 
        }

        public byte[] Data { get; set; }

        public DataType DataType { get; set; }

        public DirectionType DirectionType { get; set; }

        public byte[] CheckSum { get; set; }

        public ModBusFunction Function { get; set; }

        public bool HasError { get; set; }

        public LineType LineType { get; set; }

        public ReturnStatus Status{ get; set; }

        public object Tag{ get; set; }

        public TariffType Tarifftype { get; set; }

        public object Value { get; set; }

        public ModBusSettings Setting { get; set; }

        public byte[] GetBytes()
        {
            // Returns null when Data or CheckSum is missing; CheckSum needs at least two bytes,
            // and only the first two are used.
            if (Data == null || CheckSum == null) { return null; }
            // The layout is address, function, byte count, data, then two checksum bytes: 4 data
            // bytes give 9 bytes, with the checksum at positions 7 and 8.
            byte[] bytes = new byte[5 + Data.Length];
            bytes[0] = Address;
            bytes[1] = (byte) Function;
            // Cast to byte, so a Data length above 255 is written modulo 256.
            bytes[2] = (byte) ByteCount;
            Array.Copy(Data, 0, bytes, 3, Data.Length);
            bytes[bytes.Length - 2] = CheckSum[0];
            bytes[bytes.Length - 1] = CheckSum[1];
            return bytes;
        }

        public override String ToString()
        {

            // Null Data, Value and CheckSum print as "null" instead of throwing.
            String unit = "SlaveResponse {\r\n";
            unit += "\tAddress: 0x" + Address.ToString("X2") + "\r\n";
            unit += "\tFunction: " + Function.ToString() + "\r\n";
            unit += "\tByteCount: " + ByteCount.ToString() + "\r\n";
            unit += "\tData: ";
            if(Data == null)
            {
                unit += "null\r\n";
            }
            else
            {
                unit += Conversion.ByteArrayToString(Data) + "\r\n";
            }
            unit += "\tDataType: " + DataType.ToString() + "\r\n";
            unit += "\tValue: ";
            if (Value == null)
            {
                unit += "null\r\n";
            }
            else
            {
                unit += Value.ToString() + "\r\n";
            }
            unit += "\tCheckSum: ";
            if (CheckSum == null)
            {
                unit += "null\r\n";
            }
            else
            {
                unit += Conversion.ByteArrayToString(CheckSum) + "\r\n";
            }
            unit += "\tHasError: " + HasError + "\r\n";
            unit += "\tStatus: " + Status.ToString() + "\r\n";
            unit += "}";

            return unit;
        }
	}
}
