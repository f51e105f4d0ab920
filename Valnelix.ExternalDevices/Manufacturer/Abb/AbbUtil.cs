/*
 * Turns the value-information bytes of one decoded M-Bus data record into readable text for ABB
 * meters, and fills the ExternalDeviceResponse passed in as it goes. ParseResponseRecord walks the
 * bytes. It sends the first byte to the standard MeterBusUtils parser, each byte right after 0xFF
 * to the manufacturer table in GetValueInformation, and the other bytes to the MeterBusUtils
 * extension parser. Every parser gets the same response by ref, so line flags gather across one
 * record, and a frequency code fills Value and DataType. AbbDevice makes a fresh response for each
 * record before calling in.
 */
using System;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Valnelix.Utils;
using Valnelix.Utils.Conversions;


namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    /// <summary>
    /// Stateless: all results go out through the return text and the ref response.
    /// </summary>
    public static class AbbUtil
    {
        /// <summary>
        /// Reads a manufacturer-specific VIFE that follows 0xFF. Bit 7 is masked off before
        /// matching. Line codes are ORed into LineType, so one record can gather several lines.
        /// Only frequency sets Value and DataType; the other codes just give text.
        /// </summary>
        public static string GetValueInformation(byte vif, DataRecord record, ref ExternalDeviceResponse deviceResponse)
        {
            // A null return becomes nothing when the caller appends it to its string, so 0xFF adds
            // no text.
            if (vif == 0xFF)
            {
                return null;
            }

            // From here on, record.Data must be non-null for most codes, or ToString throws.
            byte vifCode = (byte)(vif & 0x7F);
            // Because bit 7 is cleared first, 0x81 and 0x01 both reach the L1 branch. The
            // extension bit only marks that more bytes follow.
            if (vifCode == 0x00)
            {
                deviceResponse.LineType |= LineType.Total;
                return "(Total)";
            }
            else if (vifCode == 0x01)
            {
                deviceResponse.LineType |= LineType.L1;
                return "(L1)";
            }
            else if (vifCode == 0x02)
            {
                deviceResponse.LineType |= LineType.L2;
                return "(L2)";
            }
            else if (vifCode == 0x03)
            {
                deviceResponse.LineType |= LineType.L3;
                return "(L3)";
            }
            else if (vifCode == 0x05)
            {
                deviceResponse.LineType |= LineType.L12;
                return "(L1 - L2)";
            }
            else if (vifCode == 0x06)
            {
                deviceResponse.LineType |= LineType.L32;
                return "(L3 - L2)";
            }
            else if (vifCode == 0x10)
            {
                // Exact codes are tested before the masked ranges below. Those ranges ignore the
                // low three bits, so for example 0x40 to 0x47 all read as voltage phase angle.
                return "Pulse frequency: " + record.Data.ToString();
            }
            else if (vifCode == 0x12)
            {
                return "Transformer ratio (CT * VT): " + record.Data.ToString();
            }
            else if (vifCode == 0x13)
            {
                return "Tariff: " + record.Data.ToString();
            }
            else if (vifCode == 0x14)
            {
                return "Installation Check: " + record.Data.ToString();
            }
            else if (vifCode == 0x15)
            {
                return "Status of record.Datas: " + record.Data.ToString();
            }
            else if (vifCode == 0x17)
            {
                return "Current quadrant: " + record.Data.ToString();
            }
            else if (vifCode == 0x18)
            {
                return "Power fail counter: " + record.Data.ToString();
            }
            else if ((vifCode & 0x78) == 0x40)
            {
                return "Phase angle voltage: " + record.Data.ToString();
            }
            else if ((vifCode & 0x78) == 0x48)
            {
                return "Phase angle current: " + record.Data.ToString();
            }
            else if ((vifCode & 0x78) == 0x50)
            {
                return "Phase angle power: " + record.Data.ToString();
            }
            else if ((vifCode & 0x78) == 0x58)
            {
                // frequency
                // 1mHz x 10^E-3
                int exponent = (vifCode & 0x07) - 3;
                // The low three bits minus 3 give exponents from -3 at 0x58 to 4 at 0x5F. For
                // example 0x5B gives exponent 0, so an Int32 of 50 becomes Value "50".
                Type type = record.Data.GetType();
                deviceResponse.DataType = DataType.Hz;
                deviceResponse.LineType |= LineType.Total;
                string result = "Frequency: ";
                // Types other than Int16, Int32 and Int64 leave Value as it was, so the event may
                // not be raised.
                if (type == typeof(Int64))
                {
                    // Value is stored as text of the scaled double. This is the only branch in
                    // this table that sets Value, which is what lets AbbDevice raise
                    // ResponseParsed for the record.
                    deviceResponse.Value = ((Int64)record.Data * Math.Pow(10d, exponent)).ToString();
                }
                else if (type == typeof(Int32))
                {
                    deviceResponse.Value = ((Int32)record.Data * Math.Pow(10d, exponent)).ToString();
                }
                else if (type == typeof(Int16))
                {
                    deviceResponse.Value = ((Int16)record.Data * Math.Pow(10d, exponent)).ToString();
                }
                // If Data was none of the three integer types, this appends whatever Value already
                // held, possibly nothing.
                result += deviceResponse.Value;
                return result + " Hz";
            }
            else if ((vifCode & 0x78) == 0x60)
            {
                return "Power factor: " + record.Data.ToString();
            }
            else if (vifCode == 0x68)
            {
                return "Current transformer ratio (CT ratio): " + record.Data.ToString();
            }
            else if (vifCode == 0x69)
            {
                return "Voltage transformer ratio (VT ratio): " + record.Data.ToString();
            }
            else if (vifCode == 0x6A)
            {
                return "Change communication write access level: " + record.Data.ToString();
            }
            else if (vifCode == 0x6B)
            {
                return "Change primary time for internal clock: " + record.Data.ToString();
            }
            else if (vifCode == 0x6C)
            {
                return "Total power outage time: " + record.Data.ToString();
            }
            else if (vifCode == 0x6F)
            {
                // A numeric Data outside 0 to 255 makes Convert.ToByte throw. The byte is then
                // shown as its EventType name, or as the number if no member matches.
                byte value = Convert.ToByte(record.Data);
                return "Event type: " + ((EventType)value).ToString();
            }
            else if (vifCode == 0x70)
            {
                return "Measurement period";
            }
            else if (vifCode == 0x78)
            {
                return "Extension of manufacturer specific VIFE’s, next VIFE(s) used for numbering";
            }
            else if (vifCode == 0x79)
            {
                return "Extension of manufacturer specific VIFE’s, next VIFE(s) specifies actual meaning";
            }
            else if (vifCode == 0x7E)
            {
                return "Extension of manufacturer specific vife’s, next vife(s) used for manufacturer specific record errors/status";
            }
            else if (vifCode == 0x15)
            {
                return string.Empty;
            }
            else if (vifCode == 0x18)
            {
                return "Data error";
            }
            return "Unknown MF VIFE (0x" + vifCode.ToString("X2") + ")";
        }

        /// <summary>
        /// Decodes the VIF/VIFE bytes of one record. The first byte goes to the standard parser,
        /// and a byte after 0xFF goes to the manufacturer table. Returns the pieces joined by
        /// spaces, or an empty string when there is no value information.
        /// </summary>
        public static string ParseResponseRecord(DataRecord record, ref ExternalDeviceResponse deviceResponse)
        {
            // Stays empty when ValueInformation is null, so a record without value bytes yields ""
            // and leaves the response untouched.
            string result = string.Empty;

            if (record.ValueInformation != null)
            {
                string s = string.Empty;
                for (int i = 0; i < record.ValueInformation.Length; i++)
                {
                    byte b = record.ValueInformation[i];
                    // 0xFF is only a marker that switches the next byte to the manufacturer table.
                    if (b == 0xff)
                    {
                        continue;
                    }
                    string t = string.Empty;
                    // The check looks at the raw previous byte, so only the byte directly after a
                    // 0xFF uses the ABB table. For example, with bytes {X, 0xFF, 0x81}, X goes to
                    // the standard parser, 0xFF is skipped, and 0x81 gives "(L1)".
                    if (i > 0 && record.ValueInformation[i - 1] == 0xFF)
                    {
                        t += AbbUtil.GetValueInformation(b, record, ref deviceResponse);
                    }
                    else if (i == 0)
                    {
                        // Only index 0 reaches the standard VIF parser. Any later byte not
                        // preceded by 0xFF takes one of the two extension branches below, which
                        // make the same call.
                        t += MeterBusUtils.GetValueInformation(b, record, ref deviceResponse);
                    }
                    else if (i < record.ValueInformation.Length - 2)
                    {
                        t += MeterBusUtils.GetValueInformationExtension(b, record, ref deviceResponse);
                    }
                    else
                    {
                        t += MeterBusUtils.GetValueInformationExtension(b, record, ref deviceResponse);
                    }
                    // A space is added only after a non-empty piece, so empty or null pieces leave
                    // no double gaps. The result still ends with one trailing space when any piece
                    // was added.
                    if (t != string.Empty)
                    {
                        t += " ";
                    }
                    s += t;
                }
                result += s;
            }

            // The caller writes this text to the log; the values themselves reach the caller
            // through deviceResponse.
            return result;

        }

    }
}
