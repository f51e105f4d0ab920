namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// ModBus function codes (the second byte of a request or reply).
    /// </summary>
    public enum ModBusFunction : byte
    {
        ReadHoldingRegisters = 0x03
    }
}
