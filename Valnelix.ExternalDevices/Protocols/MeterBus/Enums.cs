/*
 * Names the byte values of M-Bus frames: start bytes, control and control-information fields,
 * address values, data record parts and types, and the medium of the variable data header.
 */
using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    #region Constants

    public enum CommunicationFrameType : byte
    {
        SingleCharacter = 0xE5,
        Short = 0x10,
        Control = 0x68,
        /// <summary>
        /// Control and Long share 0x68, so ToString on that byte may give either name, and both
        /// cannot be case labels in one switch.
        /// </summary>
        Long = 0x68,
    }

    public enum ControlFunction : byte
    {
        SendInitialize = 0x40,
        SendUserDataA = 0x53,
        /// <summary>
        /// Each A/B pair differs only in bit 0x20, for example 0x53 versus 0x73.
        /// </summary>
        SendUserDataB = 0x73,
        ReqUserData1A = 0x5A,
        ReqUserData1B = 0x7A,
        ReqUserData2A = 0x5B,
        ReqUserData2B = 0x7B,
        RespUserData = 0x08
    }

    public enum ControlInformation : byte
    {
        DataSend = 0x51,
        SlaveSelect = 0x52,
        SetBaud300 = 0xB8,
        SetBaud600 = 0xB9,
        SetBaud1200 = 0xBA,
        SetBaud2400 = 0xBB,
        SetBaud4800 = 0xBC,
        SetBaud9600 = 0xBD,
        DataResponse = 0x72
    }

    public enum DataPart : byte
    {
        Dif = 0x00,
        DifExtension = 0x01,
        Vif = 0x02,
        VifExtension = 0x03,
        RecordData = 0x04,
    }

    public enum DataRecordType : byte
    {
        NoData = 0x00,

        /// <summary>
        /// Codes 0x03, 0x05, 0x06, 0x08 and 0x09 have no member, so casting them to this enum gives
        /// an unnamed value.
        /// </summary>
        Int8 = 0x01,
        Int16 = 0x02,
        Int32 = 0x04,
        Int64 = 0x07,
        Bcd4 = 0x0A,
        Bcd6 = 0x0B,
        Bcd8 = 0x0C,
        Ascii = 0x0D,
        Bcd12 = 0x0E
    }

    public enum MeterAddress : byte
    {
        Default = 0x00,
        /// <summary>
        /// Only 0x00 and 0xFB to 0xFF are named; any other address cast to this enum is an unnamed
        /// value.
        /// </summary>
        Reserved1 = 0xFB,
        Reserved2 = 0xFC,
        Secondary = 0xFD,
        Point2Point = 0xFE,
        Broadcast = 0xFF
    }

    /// <summary>
    /// Medium byte of the variable data header.
    /// </summary>
    public enum MediumType : byte
    {
        Other = 0x00,
        Oil = 0x01,
        Electricity = 0x02,
        Gas = 0x03,
        Heat = 0x04,
        Steam = 0x05,
        HotWater = 0x06,
        Water = 0x07,
        HeatCostAllocator = 0x08,
        CompressedAir = 0x09,
        CoolingOutlet = 0x0A,
        CoolingInlet = 0x0B,
        HeatInlet = 0x0C,
        HeatAndCooling = 0x0D,
        Bus = 0x0E,
        Unknown = 0x0F
    }
    #endregion
}
