/*
 * Turns flag enum values into readable text and raw byte buffers into scaled numbers. The three
 * enum methods share one pattern, and ParseValue is what ModbusUtil.ParseResponse uses to turn
 * register bytes into a reading.
 */
using System;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.ExternalDevices.Protocols.ModBus;

namespace Valnelix.ExternalDevices {
    public static class ExternalDeviceUtil {

        /// <summary>
        /// Returns the NoReturnStatus name alone when the input equals it. Otherwise it joins the
        /// names of every other member whose bits are all set in the input, each followed by a
        /// space. The result keeps a trailing space and is empty when nothing matches.
        /// </summary>
        public static string ParseLineType(LineType lineType) {
            string result = string.Empty;
            if (lineType == LineType.NoReturnStatus) {
                return lineType.ToString();
            }
            foreach (LineType type in Enum.GetValues(typeof(LineType))) {
                if (type == LineType.NoReturnStatus) {
                    continue;
                }
                if ((lineType & type) == type) {
                    result += type.ToString() + " ";
                }
            }
            return result;
        }

        /// <summary>
        /// Same scheme as ParseLineType, applied to DirectionType.
        /// </summary>
        public static string ParseDirectionType(DirectionType directionType) {
            string result = string.Empty;
            if (directionType == DirectionType.NoReturnStatus) {
                return directionType.ToString();
            }
            foreach (DirectionType type in Enum.GetValues(typeof(DirectionType))) {
                if (type == DirectionType.NoReturnStatus) {
                    continue;
                }
                if ((directionType & type) == type) {
                    result += type.ToString() + " ";
                }
            }
            return result;
        }

        /// <summary>
        /// Same scheme as ParseLineType, applied to TariffType.
        /// </summary>
        public static string ParseTariffType(TariffType tariffType) {
            string result = string.Empty;
            if (tariffType == TariffType.NoReturnStatus) {
                return tariffType.ToString();
            }
            foreach (TariffType type in Enum.GetValues(typeof(TariffType))) {
                if (type == TariffType.NoReturnStatus) {
                    continue;
                }
                if ((tariffType & type) == type) {
                    result += type.ToString() + " ";
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes the value at index 0 of data as the given numeric type, in the machine's byte
        /// order, and multiplies it by multiplier. Data shorter than that type throws, and an
        /// unlisted type yields 0.0. Example: Int16 bytes {0x10, 0x00} on a little-endian machine
        /// give 16, and times 0.1 that is 1.6.
        /// </summary>
        public static double ParseValue(byte[] data, Type type, double multiplier) {
            if (type == typeof(double)) {
                return BitConverter.ToDouble(data, 0) * multiplier;
            } else if (type == typeof(Int16)) {
                return BitConverter.ToInt16(data, 0) * multiplier;
            } else if (type == typeof(Int32)) {
                return BitConverter.ToInt32(data, 0) * multiplier;
            } else if (type == typeof(Int64)) {
                return BitConverter.ToInt64(data, 0) * multiplier;
            } else if (type == typeof(float)) {
                return BitConverter.ToSingle(data, 0) * multiplier;
            } else if (type == typeof(UInt16)) {
                return BitConverter.ToUInt16(data, 0) * multiplier;
            } else if (type == typeof(UInt32)) {
                return BitConverter.ToUInt32(data, 0) * multiplier;
            } else if (type == typeof(UInt64)) {
                return BitConverter.ToUInt64(data, 0) * multiplier;
            }
            return 0.0;
        }
    }
}
