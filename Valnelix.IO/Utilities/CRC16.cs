using System;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Provides CRC16 (Cyclic redundancy check) methods for the serial communication
    /// </summary>
    public static class CRC16
    {
        /// <summary>
        /// Gives the cyclic redundancy check for a "command and data" string.
        /// </summary>
        /// <param name="pvCommandAndData">"command and data" string</param>
        /// <returns>CRC16 string</returns>
        public static string GetCRC16(string pvCommandAndData)
        {
            // The CRC starts from 0 and the same start value is used in every overload, so the
            // results only match when the same input bytes are fed in the same order.
            ushort crc = 0;

            // Each char is passed whole, and halCommonCrc16 XORs it in as a 16-bit value, so only
            // characters below 256 behave like single bytes.
            foreach (char lvChar in pvCommandAndData.ToCharArray())
            {
                crc = halCommonCrc16(lvChar, crc);
            }
            // The checksum is sent as hex text, not as raw bytes.
            return PWHexEncoding.UInt16ToHexString(crc);
        }

        /// <summary>
        /// Gives the cyclic redundancy check for a data byte array.
        /// </summary>
        /// <param name="data">Data byte array</param>
        /// <returns>CRC16 string</returns>
        public static string GetCRC16(byte[] data)
        {
            ushort crc = 0;

            for (int i = 0; i < data.Length; i++)
            {
                crc = halCommonCrc16((char)data[i], crc);
            }

            return PWHexEncoding.UInt16ToHexString(crc);
        }

        /// <summary>
        /// Gives the cyclic redundancy check for a data integer array.
        /// </summary>
        /// <param name="data">Data integer array.</param>
        /// <returns>CRC16 string</returns>
        /// <remarks>This method is used for message send to Valnelix.io plugins.
        /// </remarks>
        public static string GetCRC16String(int[] data)
        {
            // This is the same calculation as GetCRC16(int[]), returned as a hex string.
            return PWHexEncoding.UInt16ToHexString(GetCRC16(data));
        }

        /// <summary>
        /// Gives the cyclic redundancy check for a data integer array.
        /// </summary>
        /// <param name="data">Data integer array.</param>
        /// <returns>CRC16 value</returns>
        /// <remarks>This method is used for message send to Valnelix.io plugins.
        /// </remarks>
        public static ushort GetCRC16(int[] data)
        {
            // strDebug is built up but never returned or used afterwards.
            string strDebug = string.Empty;
            ushort localCRC16 = 0;
            for (int i = 0; i < data.Length; i++)
            {
                strDebug += PWHexEncoding.UInt16ToHexString((ushort)data[i]);

                // Each int is cut down to 16 bits; higher bits are dropped, so for example 0x12345
                // and 0x2345 give the same CRC.
                byte[] lvDataAsBytes = BitConverter.GetBytes((UInt16)data[i]);
                // BitConverter yields little-endian bytes on the usual platforms; walking j from 1
                // down to 0 feeds the high byte first, i.e. big-endian order on the wire.
                for (int j = 1; j >= 0; j--)
                {
                    localCRC16 = halCommonCrc16((char)lvDataAsBytes[j], localCRC16);

                }
            }
            return localCRC16;
        }

        /// <summary>
        /// Calculates the cyclic redundancy check (Crc16)
        /// </summary>
        /// <param name="pvByte">Data byte</param>
        /// <param name="pvCrc">Current Crc16 value</param>
        /// <returns>new Crc16 value</returns>
        /// <remarks>This routine is directly coming from Scan embedded software</remarks>
        static private ushort halCommonCrc16(char pvByte, System.UInt16 pvCrc)
        {
            // The two bytes of the CRC are swapped before the new byte is mixed in; the shifts
            // that follow are the table-free form of the same routine, so their order matters.
            pvCrc = (System.UInt16)((pvCrc >> 8) | (pvCrc << 8));
            pvCrc ^= (System.UInt16)pvByte;
            pvCrc ^= (System.UInt16)((pvCrc & 0xFF) >> 4);
            // The inner cast to UInt16 drops the bits shifted out above bit 15 before the second
            // shift.
            pvCrc ^= (System.UInt16)(((UInt16)(pvCrc << 8)) << 4);
            pvCrc ^= (System.UInt16)(((System.UInt16)((pvCrc & 0xFF) << 5)) | ((System.UInt16)(((pvCrc & 255) >> 3) << 8)));
            return pvCrc;
        }
    }
}
