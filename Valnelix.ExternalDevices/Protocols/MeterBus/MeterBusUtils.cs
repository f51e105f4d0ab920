/*
 * Decodes and encodes meter-bus style byte data. ParseFrame checks a raw frame's length,
 * terminator byte 0x16 and checksum, and splits it into control function, address, control
 * information and user data. ParseUserData reads a user-data array: the first 12 bytes become a
 * DataHeader, and GetUserDataRecords walks the rest byte by byte, building DataRecord objects and
 * converting their values. GetValueInformation and GetValueInformationExtension turn a record's
 * VIF and VIFE bytes into display text. For energy, power, voltage and current they also write a
 * scaled value, data type and line type into the caller's ExternalDeviceResponse passed by ref.
 * GetDataTypeF and GetDataTypeG go the other way, packing a DateTime's fields into bit positions
 * of four- and two-byte arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Utils;
using Valnelix.Utils.Conversions;
using System.Text;
using System.Globalization;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    public static class MeterBusUtils
    {
        #region Calculate Check Sum

        /// <summary>
        /// Calculates the checksum of a given bytearray
        /// </summary>
        /// <param name="data">The bytearray that has to be checksummed</param>
        /// <returns>The checksum of the data</returns>
        public static byte CalculateCheckSum(byte[] data)
        {
            // Null yields 0, the same value an empty array gives, so a caller cannot tell the two
            // apart from the result.
            if (data == null)
                return 0x00;

            // The sum is kept in an Int32 so no carry is lost while adding; only its low byte is
            // used at the end.
            Int32 checkSum = 0x00;

            foreach (byte b in data)
            {
                checkSum += b;
            }

            // BitConverter uses the machine's byte order; on a little-endian platform index 0 is
            // the low byte, so the result is the sum modulo 256. Example: bytes 0x08 and 0xFE sum
            // to 0x106 and give 0x06.
            return BitConverter.GetBytes(checkSum)[0];
        }

        #endregion

        #region Parse Frames

        #region Header & Record IO

        /// <summary>
        /// Builds the column heading line for a text dump of records: VIF(E) and DIF(E) padded to
        /// 33 characters, RAW padded to 32, then Data, ended with CR LF.
        /// </summary>
        public static string GetStringOfHeader()
        {
            string s = String.Empty;

            s += "VIF(E)".PadRight(33, ' ');
            s += "DIF(E)".PadRight(33, ' ');
            s += "RAW".PadRight(32, ' ');
            s += "Data";

            return s + "\r\n";
        }

        #region Information

        /// <summary>
        /// Decodes a primary VIF byte into one text line. As a side effect it writes direction and
        /// tariff into deviceResponse and, for energy and power, the scaled value, data type and
        /// line type. The record's Data, RecordData and DataInformationFieldExtension must already
        /// be filled in by GetUserDataRecords. On the energy and power paths record.Data must not
        /// be null, because GetType is called on it.
        /// </summary>
        public static string GetValueInformation(byte vif, DataRecord record, ref ExternalDeviceResponse deviceResponse)
        {
            #region Direction & Tariff

            DirectionType directionType = DirectionType.Import; // Default = Power/Gas
            TariffType tariffType = TariffType.Unknown;

            // Any DIFE byte switches the direction to Export, whatever its value. The tariff comes
            // from bits 4 and 5 of the first DIFE, so it is 0x00, 0x10, 0x20 or 0x30 cast to
            // TariffType. With no DIFE the tariff stays Unknown.
            if (record.DataInformationFieldExtension != null &&
                record.DataInformationFieldExtension.Length >= 1)
            {
                directionType = DirectionType.Export; // Override, only in case of Power
                tariffType = (TariffType)(record.DataInformationFieldExtension[0] & 0x30);
            }

            // Direction and tariff are written for every VIF, before the branches below, so even
            // an unknown VIF overwrites earlier values in deviceResponse.
            deviceResponse.DirectionType = directionType;
            deviceResponse.TariffType = tariffType;

            #endregion

            // Clear all values except first bit which is an extension bit
            byte vifCode = (byte)(vif & 0x7F);
            // Flag bits 6 to 3
            if ((vifCode & 0x78) == 0x00)
            {
                // Bits 3 to 6 clear means codes 0x00 to 0x07, with or without the extension bit
                // since vifCode is masked. The low three bits give a power of ten offset by -6.
                // Example: VIF 0x04 gives exponent -2, so Int32 data 12345 becomes 123.45.
                int exponent = (vifCode & 0x07) - 6;
                // Only Int64, Int32 and Int16 data are scaled. For any other type Value keeps
                // whatever it held before, and that text is appended below.
                Type type = record.Data.GetType();

                deviceResponse.DataType = DataType.kWh;
                // LineType is OR-ed, keeping any flags already set on the response.
                deviceResponse.LineType |= LineType.OneDimensional;

                string str = "Energy: ";

                // Value is the double result's ToString, so its decimal separator follows the
                // current culture.
                if (type == typeof(Int64))
                    deviceResponse.Value = ((Int64)record.Data * (Math.Pow(10, exponent))).ToString();
                else if (type == typeof(Int32))
                    deviceResponse.Value = ((Int32)record.Data * (Math.Pow(10, exponent))).ToString();
                else if (type == typeof(Int16))
                    deviceResponse.Value = ((Int16)record.Data * (Math.Pow(10, exponent))).ToString();

                // The returned text is label, value and unit, e.g. Energy: 123.45 KiloWatt / Hour
                // (kWh) for the example above.
                str += deviceResponse.Value;
                return str + " KiloWatt / Hour (kWh)";
            }
            else
            {
                // Codes 0x28 to 0x2F are power, with the same exponent rule as energy. Example:
                // VIF 0x2B gives exponent -3, so Int32 data 1500 becomes 1.5.
                if ((vifCode & 0x78) == 0x28)
                {
                    int exponent = (vifCode & 0x07) - 6;
                    Type type = record.Data.GetType();

                    deviceResponse.DataType = DataType.kW;
                    deviceResponse.LineType |= LineType.OneDimensional;

                    string str = "Power: ";

                    if (type == typeof(Int64))
                        deviceResponse.Value = ((Int64)record.Data * (Math.Pow(10, exponent))).ToString();
                    else if (type == typeof(Int32))
                        deviceResponse.Value = ((Int32)record.Data * (Math.Pow(10, exponent))).ToString();
                    else if (type == typeof(Int16))
                        deviceResponse.Value = ((Int16)record.Data * (Math.Pow(10, exponent))).ToString();

                    str += deviceResponse.Value;
                    return str + " KiloWatt (Kw)";
                }
                else
                {
                    // Codes 0x20 to 0x23 are durations. The low two bits pick seconds, minutes,
                    // hours or days, and the data is printed as stored, without scaling.
                    if ((vifCode & 0x7C) == 0x20)
                    {
                        // Duration
                        if ((vifCode & 0x03) == 0x00)
                            return "On time (duration in seconds): " + record.Data.ToString();
                        else
                        {
                            if ((vifCode & 0x03) == 0x01)
                                return "On time (duration in minutes): " + record.Data.ToString();
                            else
                            {
                                if ((vifCode & 0x03) == 0x02)
                                    return "On time (duration in hours): " + record.Data.ToString();
                                else
                                {
                                    if ((vifCode & 0x03) == 0x03)
                                        return "On time (duration in days): " + record.Data.ToString();
                                    else
                                        return "On time (duration): " + record.Data.ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Time points
                        if ((vifCode & 0x7E) == 0x6C)
                        {
                            // Codes 0x6C and 0x6D. For 0x6C the text is record.Data as built by
                            // GetUserDataRecords; for a six-byte record that is a DateTime, or the
                            // integer 0 when its first three bytes are zero.
                            if ((vifCode & 0x01) == 0x00)
                                return "Time point (date only): " + record.Data.ToString();
                            else
                            {
                                if ((vifCode & 0x01) == 0x01)
                                {
                                    string s = "Time point (date / time): ";

                                    // For 0x6D the date is rebuilt from the six raw bytes rather
                                    // than taken from record.Data. When those bytes are missing,
                                    // not six long, or all zero, only the label is returned.
                                    if (record.RecordData != null && 
                                        record.RecordData.Length == 6 &&
                                        record.RecordData[0] + record.RecordData[1] +
                                        record.RecordData[2] + record.RecordData[3] +
                                        record.RecordData[4] + record.RecordData[5] > 0)
                                    {
                                        // The bytes are printed in reverse order as yy-MM-dd
                                        // HH:mm:ss and parsed as such in any culture.
                                        string parse = string.Format("{2:X2}-{1:X2}-{0:X2} {3:X2}:{4:X2}:{5:X2}",
                                                                      record.RecordData[5],
                                                                      record.RecordData[4],
                                                                      record.RecordData[3],
                                                                      record.RecordData[2],
                                                                      record.RecordData[1],
                                                                      record.RecordData[0]);

                                        // RecordData[3], [4] and [5] supply yy, MM and dd, and
                                        // [2], [1] and [0] supply HH, mm and ss. Each byte is
                                        // written as two hex digits, so BCD byte 0x59 becomes the
                                        // text 59. ParseExact throws FormatException when a byte
                                        // is not valid BCD or a field is out of range. The
                                        // resulting DateTime is printed in the current culture's
                                        // format.
                                        s += DateTime.ParseExact(parse, "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString();
                                    }

                                    return s;
                                }
                                else
                                    return "Time point: " + record.Data.ToString();
                            }
                        }
                        else
                        {
                            // Fabrication No
                            if (vifCode == 0x78)
                                return "Fabrication No: " + record.Data.ToString();
                            else
                            {
                                // Bus Adress
                                if (vifCode == 0x7A)
                                {
                                    // Convert.ToByte throws OverflowException when the data is
                                    // negative or above 255. The address is stored on the response
                                    // before the text is returned.
                                    deviceResponse.Address = Convert.ToByte(record.Data);
                                    return "Bus address: " + record.Data.ToString();
                                }
                                else
                                {
                                    // From here the raw vif, extension bit included, is compared.
                                    // 0xFB yields a fixed label, while 0xFD and 0xFF yield an
                                    // empty string; none of the masked branches above match these
                                    // three bytes. Anything else, such as 0x7B without the
                                    // extension bit, is reported with its masked code in hex.
                                    if (vif == 0xFB)
                                        return "Extension of VIF codes";
                                    else
                                    {
                                        if (vif == 0xFD)
                                            return string.Empty;
                                        else
                                        {
                                            if (vif == 0xFF)
                                                return string.Empty;
                                            else
                                                return "Unknown VIF (0x" + vifCode.ToString("X2") + ")";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one VIFE byte into one text line. Only the voltage and current codes write to
        /// deviceResponse; direction and tariff are left as GetValueInformation set them. Every
        /// other code labels record.Data without scaling.
        /// </summary>
        public static string GetValueInformationExtension(byte vife, DataRecord record, ref ExternalDeviceResponse deviceResponse)
        {
            // Clear first bit, removing the Extension flag
            byte vifeCode = (byte)(vife & 0x7F);

            // Codes from 0x0A to 0x1C are matched exactly after the extension bit is masked off.
            if (vifeCode == 0x0A)
                return "Manufacturer: " + record.Data.ToString();
            else
            {
                if (vifeCode == 0x0C)
                    return "Version: " + record.Data.ToString();
                else
                {
                    if (vifeCode == 0x0E)
                        return "Firmware Version: " + record.Data.ToString();
                    else
                    {
                        if (vifeCode == 0x17)
                            return "Status Flags: " + record.Data.ToString();
                        else
                        {
                            if (vifeCode == 0x1A)
                                return "Digital Output (binary): " + record.Data.ToString();
                            else
                            {
                                if (vifeCode == 0x1B)
                                    return "Digital Input (binary): " + record.Data.ToString();
                                else
                                {
                                    if (vifeCode == 0x1C)
                                        return "Baud rate: " + record.Data.ToString();
                                    else
                                    {
                                        // Codes 0x24 to 0x27 are interval lengths. The low two
                                        // bits pick seconds, minutes, hours or days.
                                        if ((vifeCode & 0x7c) == 0x24)
                                        {
                                            // Duration
                                            if ((vifeCode & 0x03) == 0x00)
                                                return "Interval length in seconds: " + record.Data.ToString();
                                            else
                                            {
                                                if ((vifeCode & 0x03) == 0x01)
                                                    return "Interval length in minutes: " + record.Data.ToString();
                                                else
                                                {
                                                    if ((vifeCode & 0x03) == 0x02)
                                                        return "Interval length in hours: " + record.Data.ToString();
                                                    else
                                                    {
                                                        if ((vifeCode & 0x03) == 0x03)
                                                            return "Interval length in days: " + record.Data.ToString();
                                                        else
                                                            return "Interval length: " + record.Data.ToString();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Voltage
                                            if ((vifeCode & 0x70) == 0x40)
                                            {
                                                // Codes 0x40 to 0x4F are voltage, with the low four
                                                // bits as a power of ten offset by -9. Example: VIFE
                                                // 0x48 gives exponent -1, so Int32 data 2305 becomes
                                                // 230.5. Data of any other type leaves Value
                                                // unchanged.
                                                int exponent = (vifeCode & 0x0F) - 9;
                                                Type type = record.Data.GetType();

                                                deviceResponse.DataType = DataType.V;
                                                deviceResponse.LineType |= LineType.OneDimensional;

                                                string str = "Voltage: ";

                                                if (type == typeof(Int64))
                                                    deviceResponse.Value = ((Int64)record.Data * (Math.Pow(10, exponent))).ToString();
                                                else if (type == typeof(Int32))
                                                    deviceResponse.Value = ((Int32)record.Data * (Math.Pow(10, exponent))).ToString();
                                                else if (type == typeof(Int16))
                                                    deviceResponse.Value = ((Int16)record.Data * (Math.Pow(10, exponent))).ToString();

                                                str += deviceResponse.Value;
                                                return str + " Volt";
                                            }
                                            else
                                            {
                                                if ((vifeCode & 0x70) == 0x50)
                                                {
                                                    // Codes 0x50 to 0x5F are current, with the low four
                                                    // bits offset by -12. Example: VIFE 0x59 gives
                                                    // exponent -3, so 1250 becomes 1.25.
                                                    int exponent = (vifeCode & 0x0F) - 12;
                                                    Type type = record.Data.GetType();

                                                    deviceResponse.DataType = DataType.A;
                                                    // LineType is assigned here rather than OR-ed, so
                                                    // any other flags already on the response are
                                                    // cleared.
                                                    deviceResponse.LineType = LineType.OneDimensional;

                                                    string str = "Electric Current: ";

                                                    if (type == typeof(Int64))
                                                        deviceResponse.Value = ((Int64)record.Data * (Math.Pow(10, exponent))).ToString();
                                                    else if (type == typeof(Int32))
                                                        deviceResponse.Value = ((Int32)record.Data * (Math.Pow(10, exponent))).ToString();
                                                    else if (type == typeof(Int16))
                                                        deviceResponse.Value = ((Int16)record.Data * (Math.Pow(10, exponent))).ToString();

                                                    str += deviceResponse.Value;
                                                    return str + " Ampère";
                                                }
                                                else
                                                {
                                                    // 0x61, 0x16 and 0x39 are matched exactly and, like
                                                    // the other labels, print record.Data without
                                                    // scaling.
                                                    if (vifeCode == 0x61)
                                                        return "Cumulating Counter: " + record.Data.ToString();
                                                    else
                                                    {
                                                        if (vifeCode == 0x16)
                                                            return "Password: " + record.Data.ToString();
                                                        else
                                                        {
                                                            if (vifeCode == 0x27)
                                                                return "Per measurement (interval): " + record.Data.ToString();
                                                            else
                                                            {
                                                                if (vifeCode == 0x39)
                                                                    return "Start date(/time) of: " + record.Data.ToString();
                                                                else
                                                                {
                                                                    // Matches 0x6A, 0x6B, 0x6E and 0x6F. The low bit
                                                                    // picks end (0) or begin (1).
                                                                    if ((vifeCode & 0x7A) == 0x6A)
                                                                    {
                                                                        if ((vifeCode & 0x01) == 0x00)
                                                                            return "Date(/time) of end: " + record.Data.ToString();
                                                                        else
                                                                        {
                                                                            if ((vifeCode & 0x01) == 0x01)
                                                                                return "Date(/time) of begin: " + record.Data.ToString();
                                                                            else
                                                                                return "Date(/time): " + record.Data.ToString();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // 0xFF is compared unmasked and gives an empty
                                                                        // string. Masked 0x00 gives None, 0x15 an empty
                                                                        // string and 0x18 a data error label. Any other code
                                                                        // gives an unknown label with its masked hex value.
                                                                        if (vife == 0xFF)
                                                                            return string.Empty;
                                                                        else
                                                                        {
                                                                            if (vifeCode == 0x00)
                                                                                return "None";
                                                                            else
                                                                            {
                                                                                if (vifeCode == 0x15)
                                                                                    return string.Empty;
                                                                                else
                                                                                {
                                                                                    if (vifeCode == 0x18)
                                                                                        return "Data error";
                                                                                    else
                                                                                        return "Unknown VIFE (0x" + vifeCode.ToString("X2") + ")";
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Checks one received frame and returns it split into type, control function, address,
        /// control information and user data, or null for a null or empty array.
        /// InvalidFrameException is thrown on any length, terminator, length-field or checksum
        /// mismatch. It is also thrown when the first byte is not a single-character, short or
        /// control type.
        /// </summary>
        public static CommunicationFrame ParseFrame(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            #region Check validity of frame

            // Create instanatie of communication frame
            CommunicationFrame frame = new CommunicationFrame();

            // Set Frame Type
            frame.Type = (CommunicationFrameType)data[0];

            // Single character or acknowledge
            if (frame.Type == CommunicationFrameType.SingleCharacter)
            {
                // Check length for single character and acknowledge
                if (data.Length != 1)
                    throw new InvalidFrameException("Invalid input length, length for Single Character should be one");
            }
            // Short Frame
            else if (frame.Type == CommunicationFrameType.Short)
            {
                // Check length for short command
                if (data.Length != 5)
                    throw new InvalidFrameException("Invalid input length, length for Short Frames should be five");

                // Check terminator bit
                if (data[data.Length - 1] != 0x16)
                    throw new InvalidFrameException("Last byte is no terminate byte (0x16)");

                // Set commandbyte
                frame.ControlFunction = (ControlFunction)data[1];

                // Set Data Link Layer Address
                frame.Address = (MeterAddress)data[2];

                // Get data for checksumtest
                byte[] checksumData = new byte[2];
                // Short frame layout is start, control, address, checksum, 0x16, and the checksum
                // covers only data[1] and data[2]. Example: control 0x5B and address 0x01 need
                // checksum byte 0x5C.
                Array.Copy(data, 1, checksumData, 0, checksumData.Length);

                // Check checksum bit
                // Has to be done after Control & Address are set
                if (data[data.Length - 2] != CalculateCheckSum(checksumData))
                    throw new InvalidFrameException("Checksum does not match data");
            }

            // Normal Frame
            else if (frame.Type == CommunicationFrameType.Control
                  || frame.Type == CommunicationFrameType.Control)
            {
                // Check length
                if (data.Length < 9)
                    throw new InvalidFrameException("Invalid input length, length for Control- & Long Frames should be at least nine");

                // Check terminator bit
                if (data[data.Length - 1] != 0x16)
                    throw new InvalidFrameException("Last byte is no terminate byte (0x16)");

                // Check if both inputbytes are the same
                if (data[1] != data[2])
                    throw new InvalidFrameException("Input bytes don't match");

                // Check that the length field fits within the received data
                if (data[1] + 6 > data.Length)
                    throw new InvalidFrameException("Length field exceeds input length");

                // Set commandbyte
                frame.ControlFunction = (ControlFunction)data[4];

                // Set Data Link Layer Address
                frame.Address = (MeterAddress)data[5];

                // Set Application Layer CommandInfo
                frame.CommandInfo = (ControlInformation)data[6];

                // Copy the data section
                int userDataLength = data[1] - 3; // Control,  Address, Control Information
                // Control frame layout as read here: data[1] and data[2] both hold the length L,
                // and data[3] is not examined. data[4] is control, data[5] address and data[6]
                // control information, followed by user data, checksum and 0x16. UserData is
                // always a fresh 1024-byte array, so its length does not tell how many bytes were
                // copied; the tail stays zero.
                frame.UserData = new byte[1024];
                // data.Length - 9 counts every byte between the control information and the
                // checksum. It is taken from the received length, not from L.
                if (data.Length - 9 > frame.UserData.Length)
                    throw new InvalidFrameException("Invalid input length, user data exceeds maximum length");
                Array.Copy(data, 7, frame.UserData, 0, data.Length - 9);

                // Get data for checksumtest
                byte[] checksumData = new byte[userDataLength + 3];
                // The checksum covers exactly L bytes starting at the control byte, and the
                // earlier L + 6 check keeps them inside the array. Example: L = 3 in a nine-byte
                // frame checks control, address and control information only, and copies no user
                // data.
                Array.Copy(data, 4, checksumData, 0, checksumData.Length);

                // Check checksum bit
                if (data[data.Length - 2] != CalculateCheckSum(checksumData))
                    throw new InvalidFrameException("Checksum does not match data");

            } // Unknown type
            else
                throw new InvalidFrameException("Unknown frame");

            #endregion

            // A single-character frame returns with only Type set.
            return frame;
        }

        /// <summary>
        /// Gets the header of the UserData section of a message.
        /// The header of a packet
        /// Is 12 bytes of length
        /// </summary>
        /// <param name="data">The bytearray containing the user data</param>
        /// <returns>The device header object</returns>
        public static DataHeader GetUserDataHeader(byte[] data)
        {
            // Error check
            if (data == null || data.Length < 0x0c)
                return null;

            // Strip the packet of the header length
            byte[] packet = new byte[12];
            // Only the first 12 bytes go to DataHeader; GetUserDataRecords reads the rest from
            // offset 12.
            Array.Copy(data, packet, packet.Length);

            // Create the header instance
            return new DataHeader(packet);
        }

        /// <summary>
        /// Parses the data records that follow the header
        /// in the UserData part of data frames
        /// </summary>
        /// <param name="data">The bytearray of the data frame</param>
        /// <returns>The parsed records</returns>
        public static List<DataRecord> GetUserDataRecords(byte[] data, ref bool hasNextPage)
        {
            // hasNextPage is cleared first, so it is false on every return unless a 0x1F byte was
            // met.
            hasNextPage = false;

            // Error check
            if (data == null || data.Length < 0x0e)
                return null;

            List<DataRecord> records = new List<DataRecord>();

            // Records start after the 12-byte header. At least 14 bytes in total are required,
            // otherwise null is returned rather than an empty list.
            byte[] packetData = new byte[data.Length - 0x0c];
            Array.Copy(data, 0x0c, packetData, 0, packetData.Length);

            DataPart currentPart = DataPart.Dif; // {type(4)ext(1)fcb(1)funccode(2)} (funccode can order >8 - 128 byte chunks have to be discarded)
            // DifExtension {H(1)ext(1)cnt(5)} (H is higher bits or t/f flag)
            // VIF {measure type(7)ext(1)}
            // VIFExtension {mul(4)id(3)ext(1)}
            // Data {8/16/32/64}
            byte dataInformationField = 0x00;
            // Scratch buffers are reused across records: up to 10 DIFE bytes, 10 VIFE bytes, and
            // 234 data or raw bytes per record. Overrunning any of them ends parsing and returns
            // the records completed so far.
            byte[] dataInformationFieldExtension = new byte[10];
            byte valueInformationField = 0x00;
            byte[] valueInformationFieldExtension = new byte[10];
            byte[] recordData = new byte[234];
            // Expected data length of the current record: a fixed count from the DIF type, -1
            // while a variable-length record waits for its length byte, or 0 when there is nothing
            // to read.
            int recordDataLength = 0x00;
            byte[] rawData = new byte[234];
            int rawDataLength = 0x00;

            // Index of the next byte within the current DIFE, VIFE or data run. It is reset to 0
            // at each change of part.
            int field = 0x00;

            DataRecord record = new DataRecord();

            // One state step per byte. The order is Dif, then DifExtension while bit 7 is set,
            // then Vif, then VifExtension while bit 7 is set, then RecordData, and back to Dif
            // once the record is complete.
            for (int i = 0; i < packetData.Length; i++)
            {
                byte current = packetData[i];

                // No data
                if (current == 0x0F)
                {
                    // 0x0F and 0x1F are checked before the state switch, so they end parsing in
                    // any state, even as a VIF or data byte. 0x1F also reports through hasNextPage
                    // that more data follows. A record still in progress is not added.
                    return records;
                }

                if (current == 0x1F)
                {
                  hasNextPage = true;
                  return records;
                }

                // The raw copy of one record is limited to 234 bytes; a longer record stops
                // parsing.
                if (rawDataLength >= rawData.Length)
                    return records;

                rawData[rawDataLength] = current;
                rawDataLength++;

                switch (currentPart)
                {
                    case DataPart.Dif:
                        dataInformationField = current;

                        // A fresh record is created for each DIF. The extension arrays start
                        // empty, so a record without extensions never carries null there.
                        record = new DataRecord();

                        record.DataInformation = new byte[0];
                        record.DataInformationFieldExtension = new byte[0];
                        record.ValueInformation = new byte[0];
                        record.ValueInformationFieldExtension = new byte[0];

                        record.DataInformation = new byte[] { dataInformationField };
                        record.DataInformationField = dataInformationField;

                        // Bit 7 of the DIF says whether DIFE bytes follow; without it the VIF
                        // comes next.
                        if ((current & 0x80) == 0x80)
                        {
                            currentPart = DataPart.DifExtension;
                            field = 0x00;
                        }
                        else
                        {
                            currentPart = DataPart.Vif;
                            field = 0x00;
                        }

                        // The low four bits pick the data type, which fixes how many data bytes to
                        // read.
                        record.Type = (DataRecordType)(byte)(current & 0xF);

                        // Int8 reads 1 byte, Int16 and Bcd4 read 2, Bcd6 3, Int32 and Bcd8 4,
                        // Bcd12 6 and Int64 8. NoData and unlisted types read none. Ascii uses -1
                        // so that the first data byte is taken as the length.
                        switch(record.Type)
                        {
                            case DataRecordType.NoData: //No data ?
                                recordDataLength = 0x00;
                                break;

                            case DataRecordType.Int8: //8 Bit Int
                                recordDataLength = 0x01;
                                break;

                            case DataRecordType.Int16: //16 Bit Int
                                recordDataLength = 0x02;
                                break;

                            case DataRecordType.Int32: //32 Bit Int
                                recordDataLength = 0x04;
                                break;

                            case DataRecordType.Int64: //64 Bit Int
                                recordDataLength = 0x08;
                                break;

                            case DataRecordType.Bcd4: //BCD Byte / 4 Bits
                                recordDataLength = 0x02;
                                break;

                            case DataRecordType.Bcd6: //Bcd 24 bit / 2 Byte 4 bit
                                recordDataLength = 0x03;
                                break;

                            case DataRecordType.Bcd8: //Bcd 32 bit / 4 byte
                                recordDataLength = 0x04;
                                break;

                            case DataRecordType.Ascii: //String
                                recordDataLength = -0x01;
                                break;

                            case DataRecordType.Bcd12: //Bcd 48 / 6 byte
                                recordDataLength = 0x06;
                                break;

                            default:
                                recordDataLength = 0x00;
                                break;
                        }

                        break;
                    case DataPart.DifExtension:
                        // An eleventh DIFE byte would overflow the 10-byte buffer, so parsing
                        // ends.
                        if (field >= dataInformationFieldExtension.Length)
                            return records;

                        dataInformationFieldExtension[field] = current;

                        // field advances only on DIFE bytes with bit 7 set, so field + 1 is the
                        // DIFE count when the chain ends.
                        if ((current & 0x80) == 0x80)
                        {
                            currentPart = DataPart.DifExtension;
                            field++;
                        }
                        else
                        {
                            currentPart = DataPart.Vif;

                            // On the last DIFE the extensions are copied out, and DataInformation
                            // becomes the DIF followed by every DIFE. Example: DIF 0x84 then DIFE
                            // 0x10 gives DataInformation {0x84, 0x10} and
                            // DataInformationFieldExtension {0x10}.
                            record.DataInformationFieldExtension = new byte[field + 0x01];
                            Array.Copy(dataInformationFieldExtension, 0x00, record.DataInformationFieldExtension, 0x00, field + 0x01);

                            record.DataInformation = new byte[field + 0x02];
                            record.DataInformation[0x00] = dataInformationField;
                            Array.Copy(dataInformationFieldExtension, 0x00, record.DataInformation, 0x01, field + 0x01);

                            field = 0x00;
                        }

                        break;
                    case DataPart.Vif:
                        valueInformationField = current;
                        // ValueInformation holds the VIF alone until VIFE bytes extend it.
                        // ValueInformationFieldExtension stays the empty array when bit 7 is
                        // clear.
                        record.ValueInformation = new byte[] { valueInformationField };
                        record.ValueInformationField = valueInformationField;

                        if ((current & 0x80) == 0x80)
                        {
                            currentPart = DataPart.VifExtension;
                            field = 0x00;
                        }
                        else
                        {
                            currentPart = DataPart.RecordData;
                            field = 0x00;
                        }

                        break;
                    case DataPart.VifExtension:
                        // The same ten-byte limit as the DIFE buffer applies.
                        if (field >= valueInformationFieldExtension.Length)
                            return records;

                        valueInformationFieldExtension[field] = current;

                        if ((current & 0x80) == 0x80)
                        {
                            currentPart = DataPart.VifExtension;
                            field++;
                        }
                        else
                        {
                            currentPart = DataPart.RecordData;
                            // ValueInformation becomes the VIF followed by every VIFE, so its last
                            // element is the final VIFE, which the status-flag check below reads.
                            record.ValueInformationFieldExtension = new byte[field + 0x01];
                            Array.Copy(valueInformationFieldExtension, 0x00, record.ValueInformationFieldExtension, 0x00, field + 0x01);

                            record.ValueInformation = new byte[field + 0x02];
                            record.ValueInformation[0x00] = valueInformationField;
                            Array.Copy(valueInformationFieldExtension, 0x00, record.ValueInformation, 0x01, field + 0x01);
                            field = 0x00;
                        }

                        break;
                    case DataPart.RecordData:
                        // A variable-length record whose length byte exceeds 234 fills the buffer
                        // and ends parsing here.
                        if (field >= recordData.Length)
                            return records;

                        // With length n, bytes at field 0 to n-2 are stored here, and the byte at
                        // n-1 completes the record in the third branch. For Int8 (n = 1) the first
                        // data byte goes straight to the third branch.
                        if ((field < recordDataLength - 0x01) && (recordDataLength >= 0x00))
                        {
                            recordData[field] = current;
                            field++;
                        }
                        else if (field == 0x00 && recordDataLength == -0x01)
                        {
                            // For the variable-length type the first data byte is the length. It
                            // is not stored in RecordData but stays in RawData, and field stays 0
                            // so the next byte starts the payload. Example: length byte 5 followed
                            // by five bytes gives a five-byte RecordData.
                            recordDataLength = current;
                        }
                        else if ((field == recordDataLength - 0x01) && (recordDataLength > 0x00))
                        {
                            recordData[field] = current;

                            // RecordData holds only the value bytes. RawData holds every byte of
                            // the record from the DIF on, and the raw counter is reset for the
                            // next record.
                            record.RecordData = new byte[recordDataLength];
                            Array.Copy(recordData, 0x00, record.RecordData, 0x00, recordDataLength);

                            record.RawData = new byte[rawDataLength];
                            Array.Copy(rawData, record.RawData, rawDataLength);
                            rawDataLength = 0x00;

                            // MBus LAM Patch

                            if(record.RecordData.Length == 0x06 && ((record.ValueInformationField & 0x7F) == 0x6C))
                            {
                                // Six data bytes with VIF 0x6C, extension bit ignored, become a
                                // DateTime built from the first three bytes: RecordData[0] as yy,
                                // [1] as MM and [2] as dd, each printed as two hex digits. When
                                // those three bytes are zero, Data stays the integer 0.
                                record.Data = 0x00;

                                if(record.RecordData[0x00] + record.RecordData[0x01] + record.RecordData[0x02] > 0x00)
                                {
                                    string parse = string.Format("{2:X2}-{1:X2}-{0:X2}", 
                                            record.RecordData[0x02], 
                                            record.RecordData[0x01], 
                                            record.RecordData[0x00]);

                                    // ParseExact reads the text as yy-MM-dd in any culture and
                                    // throws FormatException when the text is not a valid date.
                                    record.Data = DateTime.ParseExact(parse, "yy-MM-dd", CultureInfo.InvariantCulture);
                                }

                            }
                            else if (record.RecordData.Length == 0x06 && ((record.ValueInformationField & 0x7F) == 0x6D))
                            {
                                // VIF 0x6D with six bytes uses the same mapping as
                                // GetValueInformation: [3], [4] and [5] as yy, MM and dd, and [2],
                                // [1] and [0] as HH, mm and ss. All six bytes zero leaves Data as
                                // the integer 0. A FormatException from ParseExact leaves this
                                // method.
                                record.Data = 0x00;

                                if(record.RecordData[0x00] + record.RecordData[0x01] + record.RecordData[0x02] + record.RecordData[0x03] + record.RecordData[0x04] + record.RecordData[0x05] > 0x00)
                                {
                                    string parse = string.Format("{2:X2}-{1:X2}-{0:X2} {3:X2}:{4:X2}:{5:X2}", 
                                            record.RecordData[0x05], 
                                            record.RecordData[0x04], 
                                            record.RecordData[0x03],
                                            record.RecordData[0x02],
                                            record.RecordData[0x01],
                                            record.RecordData[0x00]);

                                    record.Data = DateTime.ParseExact(parse, "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                            }
                            else if ((record.ValueInformation.Length >= 0x02) && (record.ValueInformation[record.ValueInformation.Length - 1] == 0x17))
                            {
                                // Status flags are chosen when at least one VIFE exists and the
                                // final VIFE is exactly 0x17.
                                record.Data = new StatusFlags(record.RecordData);
                            }
                            else
                            {
                                // Otherwise the DIF type decides the conversion. BitConverter
                                // reads in the machine's byte order.
                                switch(record.Type)
                                {
                                    case DataRecordType.NoData: //no data
                                        record.Data = null;
                                        break;
                                    case DataRecordType.Int8:
                                        // An 8-bit value is widened to two bytes with a zero high
                                        // byte, so on a little-endian machine 0xFF becomes Int16
                                        // 255, not -1.
                                        byte[] add = new byte[0x02];
                                        add[0x00] = record.RecordData[0x00];
                                        record.Data = BitConverter.ToInt16(add, 0x00);
                                        break;
                                    case DataRecordType.Int16: //16 bit int
                                        record.Data = BitConverter.ToInt16(record.RecordData, 0x00);
                                        break;
                                    case DataRecordType.Int32: //32 bit int
                                        record.Data = BitConverter.ToInt32(record.RecordData, 0x00);
                                        break;
                                    case DataRecordType.Int64: //64 bit int
                                        record.Data = BitConverter.ToInt64(record.RecordData, 0x00);
                                        break;
                                    case DataRecordType.Bcd4: //Bcd 16 bit
                                        // All four BCD widths pass the whole RecordData array to
                                        // Conversion.GetLongFromBcd.
                                        record.Data = Conversion.GetLongFromBcd(record.RecordData);
                                        break;
                                    case DataRecordType.Bcd6:
                                        record.Data = Conversion.GetLongFromBcd(record.RecordData);
                                        break;
                                    case DataRecordType.Bcd8:
                                        record.Data = Conversion.GetLongFromBcd(record.RecordData);
                                        break;
                                    case DataRecordType.Ascii:
                                        // ASCIIEncoding replaces bytes above 0x7F with '?'.
                                        ASCIIEncoding encoder = new ASCIIEncoding();
                                        record.Data = encoder.GetString(record.RecordData);
                                        break;
                                    case DataRecordType.Bcd12:
                                        record.Data = Conversion.GetLongFromBcd(record.RecordData);
                                        break;
                                }
                            }


                            // Only records that reach their last data byte are added. The state
                            // returns to Dif for the next byte.
                            records.Add(record);
                            record = null;
                            currentPart = DataPart.Dif;
                            field = 0x00;
                        }
                        else
                        {
                            // Reached for a record with zero expected length: NoData, an unlisted
                            // type, or a variable-length record whose length byte was 0. That
                            // record is dropped instead of added, and the loop steps back so that
                            // the byte after its VIF is parsed as the next DIF.
                            record = null;
                            currentPart = DataPart.Dif;
                            field = 0x00;
                            // The byte belongs to the next record, so it is read again as a DIF.
                            rawDataLength--;
                            i--;
                        }

                        break;
                } 
            }

            // Reaching the end of the array mid-record drops that record; only completed records
            // are returned.
            return records;
        }

        /// <summary>
        /// Parses the UserData section of a message
        /// into its header and data records
        /// </summary>
        /// <param name="data">The bytearray containing the userData</param>
        /// <returns>The parsed data</returns>
        public static DataFrame ParseUserData(byte[] data)
        {
            // Always returns a DataFrame. Header is null below 12 bytes and Records is null below
            // 14 bytes. HasNextFrame mirrors the 0x1F marker found by GetUserDataRecords.
            DataFrame frame = new DataFrame();

            bool hasNextFrames = false;

            // The same array goes to both calls: the header reader takes bytes 0 to 11 and the
            // record reader skips them.
            frame.Header = GetUserDataHeader(data);

            if (frame.Header == null)
                return frame;

            frame.Records = GetUserDataRecords(data, ref hasNextFrames);
            frame.HasNextFrame = hasNextFrames;

            if (frame.Records == null)
                return frame;

            return frame;
        }

        #endregion

        /// <summary>
        /// Builds a four-byte date-and-time value: bytes 0 and 1 are the date from GetDataTypeG,
        /// and bytes 2 and 3 the packed minute and hour. Seconds and anything finer are dropped.
        /// </summary>
        public static byte[] GetDataTypeF(DateTime dt)
        {
            BitArray byteDatePart1 = new BitArray(16);
            // Each BitArray wraps the Int32's bytes, so on a little-endian machine index 0 is the
            // least significant bit of the value.
            BitArray datePart1 = new BitArray(BitConverter.GetBytes(dt.Minute));
            BitArray datePart2 = new BitArray(BitConverter.GetBytes(dt.Hour));

            // Minute bits 0 to 5 go to indexes 15 down to 10, and hour bits 0 to 4 to indexes 7
            // down to 3, each in reverse order. Indexes 9, 8 and 2 to 0 stay false. Six bits hold
            // minutes 0 to 59 and five bits hold hours 0 to 23.
            byteDatePart1[15] = datePart1[0];
            byteDatePart1[14] = datePart1[1];
            byteDatePart1[13] = datePart1[2];
            byteDatePart1[12] = datePart1[3];
            byteDatePart1[11] = datePart1[4];
            byteDatePart1[10] = datePart1[5];
            byteDatePart1[7] = datePart2[0];
            byteDatePart1[6] = datePart2[1];
            byteDatePart1[5] = datePart2[2];
            byteDatePart1[4] = datePart2[3];
            byteDatePart1[3] = datePart2[4];

            // How the 16 flags become bytes is left to Conversion.BitArrayToByteArray; the first
            // two bytes it returns are copied.
            byte[] datePartb1 = Conversion.BitArrayToByteArray(byteDatePart1);
            byte[] datePartb2 = GetDataTypeG(dt);

            byte[] outdate = new byte[4];
            Array.Copy(datePartb2, 0, outdate, 0, 2);
            Array.Copy(datePartb1, 0, outdate, 2, 2);

            return outdate;
        }

        /// <summary>
        /// Packs day, month and two-digit year into a 16-flag BitArray, then into bytes through
        /// Conversion.BitArrayToByteArray.
        /// </summary>
        public static byte[] GetDataTypeG(DateTime dt)
        {
            BitArray byteDate = new BitArray(16);

            BitArray day = new BitArray(BitConverter.GetBytes(dt.Day));
            BitArray month = new BitArray(BitConverter.GetBytes(dt.Month));
            // Year % 100 is 0 to 99, which fits the seven bits read below; the century is lost.
            BitArray year = new BitArray(BitConverter.GetBytes(dt.Year % 100));

            // Day bits 0 to 4 go to indexes 15 down to 11, reversed. Example: day 17 (binary
            // 10001) sets indexes 15 and 11 and clears 14 to 12.
            byteDate[15] = day[0];
            byteDate[14] = day[1];
            byteDate[13] = day[2];
            byteDate[12] = day[3];
            byteDate[11] = day[4];
            // Month bits 0 to 3 go to indexes 7 down to 4. Example: month 9 (binary 1001) sets
            // indexes 7 and 4 and clears 6 and 5.
            byteDate[7] = month[0];
            byteDate[6] = month[1];
            byteDate[5] = month[2];
            byteDate[4] = month[3];
            // Year bits 0 to 2 are written to indexes 10 down to 8, and year bits 3 to 6 to
            // indexes 3 down to 0.
            byteDate[10] = year[0];
            byteDate[9] = year[1];
            byteDate[8] = year[2];
            byteDate[3] = year[3];
            byteDate[2] = year[4];
            byteDate[1] = year[5];
            byteDate[0] = year[6];

            return Conversion.BitArrayToByteArray(byteDate);
        }

        #endregion
    }
}
