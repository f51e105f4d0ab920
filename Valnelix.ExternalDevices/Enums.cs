/*
 * Defines byte-sized codes for measured quantities, energy direction, electrical line, tariff and
 * result, plus port kinds; most byte values set a single bit, and bit 0b10000000 marks an error or
 * a missing return status.
 */
namespace Valnelix.ExternalDevices
{
    public enum DataInfo
    {
        Unknown = 0,

        OutputSuccess = 1,
        OutputFail = 2,

        InputSuccess = 3,
        InputFail = 4,

        GeneralSuccess = 5,
        GeneralFail = 6
    }

    #region DataTypes

    public enum DataType : byte
    {
        Unknown = 0b00000000,
        A = 0b00000001,
        Hz = 0b00000010,
        kWh = 0b00000100,
        kW = 0b00001000,
        V = 0b00010000,
        Error = 0b10000000
    }

    public enum DirectionType : byte
    {
        /// <summary>
        /// Import is zero, so it is also the default value, and HasFlag(Import) is true for any
        /// value.
        /// </summary>
        Import = 0b00000000,
        Export = 0b01000000,
        Unknown = 0b00000001,
        NoReturnStatus = 0b10000000
    }

    public enum LineType : byte
    {
        Unknown = 0b00000000,
        L1 = 0b00000001,
        L2 = 0b00000010,
        L3 = 0b00000100,
        N = 0b00001000,
        PE = 0b00010000,
        /// <summary>
        /// Between two lines (line-to-line values).
        /// </summary>
        L12 = L1 | L2,
        /// <summary>
        /// L12 evaluates to 0b00000011 and L32 to 0b00000110, so a flag test against either needs
        /// both of its line bits set to match.
        /// </summary>
        L32 = L3 | L2,
        OneDimensional = 0b00100000,
        Total = 0b01000000,
        NoReturnStatus = 0b10000000
    }

    public enum TariffType : byte
    {
        Total = 0b00000000,
        Tariff1 = 0b00010000,
        Tariff2 = 0b00100000,
        Unknown = 0b00000001,
        NoReturnStatus = 0b10000000
    }
    #endregion

    public enum PortType
    {
        EthernetPort = 0,
        SerialPort = 1,
        PallelPort = 2
    }
}
