/*
 * Lists the status byte values of a Modbus response: zero for success, then exception codes 0x01
 * to 0x0B, with 0x09 left unnamed.
 */
namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    public enum ReturnStatus : byte
    {
        Success = 0x00,
        IllegalFunction = 0x01,
        IllegalDataAddress = 0x02,
        IllegalDataValue = 0x03,
        SlaveDeviceFailure = 0x04,
        AckNowLedge = 0x05,
        SlaveDeviceBusy = 0x06,
        NegativeAcknowledge = 0x07,
        MemoryParityError = 0x08,
        GatewayPathUnavailable = 0x0A,
        GatewayTargetDeviceFailedToRespond = 0x0B
    }
}
