/*
 * Defines codes for the ABB meter family as enums: the model, event kinds stored as bytes, and the
 * byte identifiers used to request data.
 */
namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    public enum AbbModel
    {
        Unknown = 0,

        AbbDeltaMax = 1
    }

    public enum EventType : byte
    {
        NoEventAvailable,
        TotalPowerOutage,
        PowerOutagePhase1,
        PowerOutagePhase2,
        PowerOutagePhase3,
        OverVoltagePhase1,
        OverVoltagePhase2,
        OverVoltagePhase3,
        UnderVoltagePhase1Level1,
        UnderVoltagePhase2Level1,
        /// <summary>
        /// Members up to here take the implicit values 0 to 9; this one jumps to 0x10 (16), which
        /// leaves 10 to 15 unnamed.
        /// </summary>
        UnderVoltagePhase3Level1 = 0x10,

        /// <summary>
        /// Members after the jump continue from 17, so ThdCurrentAboveTripLevel is 22; inserting a
        /// member here shifts every later value.
        /// </summary>
        UnderVoltagePhase1Level2,
        UnderVoltagePhase2Level2,
        UnderVoltagePhase3Level2,
        NotUsed,
        AbnormalNegativePower,
        ThdCurrentAboveTripLevel
    }

    public enum RequestData : byte
    {
        DateInformation = 0x01,
        QuantityMaximumDemand = 0x02,
        QuantityPreviousValues = 0x03,
        QuantityLoadprofile = 0x04,
        QuantityEventLog = 0x05,
        TariffSource = 0x06,
        LcdErrorSuppressMask = 0x07,
        /// <summary>
        /// Codes 0x08 to 0x0F are unassigned, and the readout codes run without gaps from 0x10 to
        /// 0x1F.
        /// </summary>
        ReadoutActiveImportRegisterValuesAtIntervalEnd = 0x10,
        ReadOutActiveImportConsumptionPerInterval = 0x11,
        ReadoutReactiveImportRegisterValuesAtIntervalEnd = 0x12,
        ReadoutReactiveImportConsumptionPerInterval = 0x13,
        ReadoutInput1RegisterValuesAtIntervalEnd = 0x14,
        ReadoutInput1CountsPerInterval = 0x15,
        ReadoutInput2RegisterValuesAtIntervalEnd = 0x16,
        ReadoutInput2CountsPerInterval = 0x17,
        ReadoutMaximumDemand = 0x18,
        ReadoutPreviousValues = 0x19,
        ReadoutEventLog = 0x1A,
        ReadoutCurrentHarmonics = 0x1B,
        ReadoutActiveExportRegisterValuesAtIntervalEnd = 0x1C,
        ReadoutActiveExportConsumptionPerInterval = 0x1D,
        ReadoutReactiveExportRegisterValuesAtIntervalEnd = 0x1E,
        ReadoutReactiveExportConsumptionPerInterval = 0x1F
    }
}
