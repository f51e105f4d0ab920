namespace Valnelix.IO.Commands
{
    /// <summary>
    /// The module settings that hold the post-send delay of a request.
    /// </summary>
    internal enum ConfigurationArgumentType
    {
        ActivateScheduleDelay,
        AddToGroupDelay,
        BroadcastGroupSwitchDelay,
        CelsiusGetSetDeviceTypeDelay,
        CelsiusReportingIntervalDelay,
        CelsiusSendI2CDelay,
        ESWActivateDelay,
        ESWPrepareDelay,
        EnOceanAddToIdDelay,
        EnOceanAddToParseDelay,
        EnOceanDeleteFromIdDelay,
        EnOceanGetParseDelay,
        EnOceanSendRawDelay,
        EnOceanTeachModeDelay,
        FillScheduleDelay,
        MSPSendImageDelay,
        ResetDelay,
        ScanParseDelay,
        SetMeasurementDelay
    }
}
