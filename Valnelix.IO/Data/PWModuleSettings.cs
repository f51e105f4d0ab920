/*
 * Holds timing settings in milliseconds for Valnelix messages, with a timeout and usually a delay
 * for each message kind, plus the module type that picks an extra timeout. Each timeout property
 * keeps a raw base in a private field and, when read, adds ExtraTimeout[ModuleType], so the value
 * a caller sees depends on the type passed to the internal constructor. Setters store the base
 * without the extra. Delay properties return their field unchanged for every module type. Timeout
 * getters depend on the table the constructor fills, and a module type with no entry there makes
 * the lookup throw KeyNotFoundException.
 */
using System.Collections.Generic;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Data
{
    /// <summary>
    /// Instances come only from code in the same assembly, through the internal constructor. Each
    /// instance builds its own ExtraTimeout table, so changing an entry on one object leaves every
    /// other object's timeouts as they were.
    /// </summary>
    public class PWModuleSettings
    {

        #region time-outs in ms for Valnelix messages

        /// <summary>
        /// Holds only the base. The extra is added on each read and never stored here, so for a
        /// slow module type the field and the value read back differ.
        /// </summary>
        private int m_SendSetMeasureIntervalTimeout = 6000;
        /// <summary>
        /// A read adds the module's extra and a write stores the raw base, so a set followed by a
        /// get is not a round trip. On a SEDSwitch module, writing 5000 reads back 5000 + 3000 =
        /// 8000, while an NC module reads the default as 6000 + 0 = 6000. Every timeout property
        /// from here down to SendSetSenseBoundariesTimeout follows this same pattern.
        /// </summary>
        public int SendSetMeasureIntervalTimeout { get { return m_SendSetMeasureIntervalTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetMeasureIntervalTimeout = value; } }
        
        private int m_SendSetHandlesOnOffTimeout = 6000;
        /// <summary>
        /// Uses the same 6000 base as the measure-interval timeout, but its delay,
        /// SendSetHandlesOnOffDelay, is preset to 2000, while SendSetMeasureIntervalDelay starts at
        /// 0.
        /// </summary>
        public int SendSetHandlesOnOffTimeout { get { return m_SendSetHandlesOnOffTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetHandlesOnOffTimeout = value; } }
        
        private int m_SendStackStatusRequestTimeout = 3000;
        /// <summary>
        /// This base is half the common 6000, so an Unknown module reads 3000 + 3000 = 6000, the
        /// same as the plain base of most other timeouts.
        /// </summary>
        public int SendStackStatusRequestTimeout { get { return m_SendStackStatusRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendStackStatusRequestTimeout = value; } }

        private int m_SendEswActivateTimeout = 30000;
        /// <summary>
        /// The 30000 base gives 33000 for a ThirdParty module. Its paired delay,
        /// SendEswActivateDelay, is only 500.
        /// </summary>
        public int SendEswActivateTimeout { get { return m_SendEswActivateTimeout + ExtraTimeout[ModuleType]; } set { m_SendEswActivateTimeout = value; } }
        
        private int m_SendNodeInfoRequestTimeout = 6000;
        public int SendNodeInfoRequestTimeout { get { return m_SendNodeInfoRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendNodeInfoRequestTimeout = value; } }

        private int m_SendAllowNewNodesToJoinTimeout = 6000;
        public int SendAllowNewNodesToJoinTimeout { get { return m_SendAllowNewNodesToJoinTimeout + ExtraTimeout[ModuleType]; } set { m_SendAllowNewNodesToJoinTimeout = value; } }

        private int m_SendPublicNetworkInfoTimeout = 20000;
        /// <summary>
        /// With a 20000 base, this reads 20000 for an MC module and 23000 for a CelsiusSED module.
        /// </summary>
        public int SendPublicNetworkInfoTimeout { get { return m_SendPublicNetworkInfoTimeout + ExtraTimeout[ModuleType]; } set { m_SendPublicNetworkInfoTimeout = value; } }

        private int m_SendPowerMeterInfoRequestTimeout = 6000;
        public int SendPowerMeterInfoRequestTimeout { get { return m_SendPowerMeterInfoRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendPowerMeterInfoRequestTimeout = value; } }

        private int m_SendPowerMeterLogRequestTimeout = 6000;
        public int SendPowerMeterLogRequestTimeout { get { return m_SendPowerMeterLogRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendPowerMeterLogRequestTimeout = value; } }

        private int m_SendModuleInfoRequestTimeout = 9000;
        /// <summary>
        /// The 9000 base reads 12000 on a SEDScan module.
        /// </summary>
        public int SendModuleInfoRequestTimeout { get { return m_SendModuleInfoRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendModuleInfoRequestTimeout = value; } }

        private int m_SendJoinPermissionReplyTimeout = 6000;
        public int SendJoinPermissionReplyTimeout { get { return m_SendJoinPermissionReplyTimeout + ExtraTimeout[ModuleType]; } set { m_SendJoinPermissionReplyTimeout = value; } }

        private int m_SendPopulateRequestTimeout = 6000;
        public int SendPopulateRequestTimeout { get { return m_SendPopulateRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendPopulateRequestTimeout = value; } }

        private int m_SendEswImagePrepareTimeout = 15000;
        /// <summary>
        /// Reads 15000 for zero-extra types and 18000 for the 3000 types. The paired
        /// SendPrepareEswImageDelay is preset to 5000.
        /// </summary>
        public int SendEswImagePrepareTimeout { get { return m_SendEswImagePrepareTimeout + ExtraTimeout[ModuleType]; } set { m_SendEswImagePrepareTimeout = value; } }

        private int m_SendEswImageSendTimeoutFlash = 60000;
        /// <summary>
        /// This 60000 base is separate from the between-blocks value below, and each of the two is
        /// set on its own.
        /// </summary>
        public int SendEswImageSendTimeoutFlash { get { return m_SendEswImageSendTimeoutFlash + ExtraTimeout[ModuleType]; } set { m_SendEswImageSendTimeoutFlash = value; } }

        private int m_SendEswImageSendTimeoutBetweenBlocks = 300000;
        /// <summary>
        /// This is the largest base in the class at 300000. The extra still adds only 3000, giving
        /// 303000 for a SEDUnknown module, so the module-type share is about one percent of the
        /// total.
        /// </summary>
        public int SendEswImageSendTimeoutBetweenBlocks { get { return m_SendEswImageSendTimeoutBetweenBlocks + ExtraTimeout[ModuleType]; } set { m_SendEswImageSendTimeoutBetweenBlocks = value; } }

        private int m_SendEswValidationTimeout = 16000;
        /// <summary>
        /// The 16000 base becomes 19000 on a SEDSense module. Its delay is read through
        /// SendEswValidationDelay.
        /// </summary>
        public int SendEswValidationTimeout { get { return m_SendEswValidationTimeout + ExtraTimeout[ModuleType]; } set { m_SendEswValidationTimeout = value; } }

        private int m_SendLogDataRequestTimeout = 30000;
        /// <summary>
        /// The 30000 base matches SendEswActivateTimeout, and both get the same extra.
        /// </summary>
        public int SendLogDataRequestTimeout { get { return m_SendLogDataRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendLogDataRequestTimeout = value; } }

        private int m_SendSetRelayTimeout = 6000;
        public int SendSetRelayTimeout { get { return m_SendSetRelayTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetRelayTimeout = value; } }

        private int m_SendSetClockTimeout = 6000;
        public int SendSetClockTimeout { get { return m_SendSetClockTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetClockTimeout = value; } }

        private int m_SendGetClockTimeout = 6000;
        public int SendGetClockTimeout { get { return m_SendGetClockTimeout + ExtraTimeout[ModuleType]; } set { m_SendGetClockTimeout = value; } }

        private int m_SendGetRTCTimeout = 6000;
        public int SendGetRTCTimeout { get { return m_SendGetRTCTimeout + ExtraTimeout[ModuleType]; } set { m_SendGetRTCTimeout = value; } }

        private int m_SendSetRTCTimeout = 6000;
        public int SendSetRTCTimeout { get { return m_SendSetRTCTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetRTCTimeout = value; } }

        private int m_SendPingRequestTimeout = 6000;
        public int SendPingRequestTimeout { get { return m_SendPingRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendPingRequestTimeout = value; } }

        private int m_SendResetRequestTimeout = 6000;
        public int SendResetRequestTimeout { get { return m_SendResetRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendResetRequestTimeout = value; } }

        private int m_SendNcOwnershipRequestTimeout = 50000;
        /// <summary>
        /// The property spells NC in capitals while the field uses Nc, so a search on one spelling
        /// misses the other. The 50000 base reads 53000 for a CelsiusSED module.
        /// </summary>
        public int SendNCOwnershipRequestTimeout { get { return m_SendNcOwnershipRequestTimeout + ExtraTimeout[ModuleType]; } set { m_SendNcOwnershipRequestTimeout = value; } }

        private int m_SendNcOwnershipRequestTimeoutAfterCJN = 15000;
        /// <summary>
        /// This is a separate base from the one above, starting at 15000. Setting either leaves the
        /// other untouched, and both receive the same extra.
        /// </summary>
        public int SendNCOwnershipRequestTimeoutAfterCJN { get { return m_SendNcOwnershipRequestTimeoutAfterCJN + ExtraTimeout[ModuleType]; } set { m_SendNcOwnershipRequestTimeoutAfterCJN = value; } }

        private int m_SendNewScheduleTimeout = 6000;
        public int SendNewScheduleTimeout { get { return m_SendNewScheduleTimeout + ExtraTimeout[ModuleType]; } set { m_SendNewScheduleTimeout = value; } }

        private int m_SendFillScheduleTimeout = 6000;
        /// <summary>
        /// The fill-schedule timeout keeps the common 6000 base. SendFillScheduleDelay is preset to
        /// 100 ms, while SendActivateScheduleDelay starts at 0.
        /// </summary>
        public int SendFillScheduleTimeout { get { return m_SendFillScheduleTimeout + ExtraTimeout[ModuleType]; } set { m_SendFillScheduleTimeout = value; } }
        
        private int m_SendActivateScheduleTimeout = 6000;
        public int SendActivateScheduleTimeout { get { return m_SendActivateScheduleTimeout + ExtraTimeout[ModuleType]; } set { m_SendActivateScheduleTimeout = value; } }

        private int m_SendModuleCalibrationInfoTimeout = 6000;
        public int SendModuleCalibrationInfoTimeout { get { return m_SendModuleCalibrationInfoTimeout + ExtraTimeout[ModuleType]; } set { m_SendModuleCalibrationInfoTimeout = value; } }

        private int m_SendRemoveNodeFromNetworkTimeout = 6000;
        public int SendRemoveNodeFromNetworkTimeout { get { return m_SendRemoveNodeFromNetworkTimeout + ExtraTimeout[ModuleType]; } set { m_SendRemoveNodeFromNetworkTimeout = value; } }

        private int m_SendAddToBroadcastGroupTimeout = 6000;
        public int SendAddToBroadcastGroupTimeout { get { return m_SendAddToBroadcastGroupTimeout + ExtraTimeout[ModuleType]; } set { m_SendAddToBroadcastGroupTimeout = value; } }

        private int m_SendRemoveFromBroadcastGroupTimeout = 6000;
        public int SendRemoveFromBroadcastGroupTimeout { get { return m_SendRemoveFromBroadcastGroupTimeout + ExtraTimeout[ModuleType]; } set { m_SendRemoveFromBroadcastGroupTimeout = value; } }

        private int m_SendSetBroadcastGroupRelayPositionTimeout = 6000;
        public int SendSetBroadcastGroupRelayPositionTimeout { get { return m_SendSetBroadcastGroupRelayPositionTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetBroadcastGroupRelayPositionTimeout = value; } }

        private int m_SendSetTimeBroadcastIntervalTimeout = 6000;
        public int SendSetTimeBroadcastIntervalTimeout { get { return m_SendSetTimeBroadcastIntervalTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetTimeBroadcastIntervalTimeout = value; } }

        private int m_SendGetTimeBroadcastIntervalTimeout = 6000;
        public int SendGetTimeBroadcastIntervalTimeout { get { return m_SendGetTimeBroadcastIntervalTimeout + ExtraTimeout[ModuleType]; } set { m_SendGetTimeBroadcastIntervalTimeout = value; } }

        private int m_SendSetCommunicationVersionTimeout = 6000;
        public int SendSetCommunicationVersionTimeout { get { return m_SendSetCommunicationVersionTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetCommunicationVersionTimeout = value; } }

        private int m_SendSetClockAndFlashAddressTimeout = 6000;
        /// <summary>
        /// The property name says YearMonth while the backing field says Clock, and the matching
        /// delay property has the same mismatch. Any rename must keep each property tied to its
        /// field.
        /// </summary>
        public int SendSetYearMonthAndFlashAddressTimeout { get { return m_SendSetClockAndFlashAddressTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetClockAndFlashAddressTimeout = value; } }

        private int m_SendSetSleepBehaviourTimeout = 12000;
        /// <summary>
        /// The 12000 base becomes 15000 for the 3000 types.
        /// </summary>
        public int SendSetSleepBehaviourTimeout { get { return m_SendSetSleepBehaviourTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetSleepBehaviourTimeout = value; } }

        private int m_SendSelfRemovalTimeout = 32000;
        /// <summary>
        /// The 32000 base reads 32000 for an NR module and 35000 for a SEDSwitch module.
        /// </summary>
        public int SendSelfRemovalTimeout { get { return m_SendSelfRemovalTimeout + ExtraTimeout[ModuleType]; } set { m_SendSelfRemovalTimeout = value; } }

        private int m_WaitForAckTimeout = 10000;
        /// <summary>
        /// The ack wait is scaled like the send timeouts, reading 10000 for NR and 13000 for
        /// SEDSense.
        /// </summary>
        public int WaitForAckTimeout { get { return m_WaitForAckTimeout + ExtraTimeout[ModuleType]; } set { m_WaitForAckTimeout = value; } }

        private int m_SendClearGroupMacTableTimeout = 6000;
        public int SendClearGroupMacTableTimeout { get { return m_SendClearGroupMacTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendClearGroupMacTableTimeout = value; } }
    
        private int m_SendGetFeatureSetTimeout = 6000;
        public int SendGetFeatureSetTimeout { get { return m_SendGetFeatureSetTimeout + ExtraTimeout[ModuleType]; } set { m_SendGetFeatureSetTimeout = value; } }

        private int m_SendEnOceanSendRawDataTimeout = 6000;
        /// <summary>
        /// Each EnOcean timeout from here to SendEnOceanGetParseTableEntriesTimeout uses a 6000
        /// base, so it reads 6000 or 9000 depending on module type. Their delays all start at 0.
        /// </summary>
        public int SendEnOceanSendRawDataTimeout { get { return m_SendEnOceanSendRawDataTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanSendRawDataTimeout = value; } }

        private int m_SendEnOceanClearIdTableTimeout = 6000;
        public int SendEnOceanClearIdTableTimeout { get { return m_SendEnOceanClearIdTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanClearIdTableTimeout = value; } }

        private int m_SendEnOceanAddToIdTableTimeout = 6000;
        public int SendEnOceanAddToIdTableTimeout { get { return m_SendEnOceanAddToIdTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanAddToIdTableTimeout = value; } }

        private int m_SendEnOceanDeleteFromIdTableTimeout = 6000;
        public int SendEnOceanDeleteFromIdTableTimeout { get { return m_SendEnOceanDeleteFromIdTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanDeleteFromIdTableTimeout = value; } }

        private int m_SendEnOceanGetIdTableTimeout = 6000;
        public int SendEnOceanGetIdTableTimeout { get { return m_SendEnOceanGetIdTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanGetIdTableTimeout = value; } }

        private int m_SendEnOceanSetTeachModeTimeout = 6000;
        public int SendEnOceanSetTeachModeTimeout { get { return m_SendEnOceanSetTeachModeTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanSetTeachModeTimeout = value; } }

        private int m_SendEnOceanClearParseTableTimeout = 6000;
        public int SendEnOceanClearParseTableTimeout { get { return m_SendEnOceanClearParseTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanClearParseTableTimeout = value; } }

        private int m_SendEnOceanAddToParseTableTimeout = 6000;
        public int SendEnOceanAddToParseTableTimeout { get { return m_SendEnOceanAddToParseTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanAddToParseTableTimeout = value; } }

        private int m_SendEnOceanDeleteFromParseTableTimeout = 6000;
        public int SendEnOceanDeleteFromParseTableTimeout { get { return m_SendEnOceanDeleteFromParseTableTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanDeleteFromParseTableTimeout = value; } }

        private int m_SendEnOceanGetParseTableEntriesTimeout = 6000;
        public int SendEnOceanGetParseTableEntriesTimeout { get { return m_SendEnOceanGetParseTableEntriesTimeout + ExtraTimeout[ModuleType]; } set { m_SendEnOceanGetParseTableEntriesTimeout = value; } }

        /// <summary>
        /// This field has no initializer, so the base starts at 0. Until a caller sets it, the
        /// getter returns only the extra: 0 for an NC module and 3000 for a SEDScan module. The two
        /// sense timeouts below behave the same way.
        /// </summary>
        private int m_SendSetScanParametersTimeout;
        public int SendSetScanParametersTimeout { get { return m_SendSetScanParametersTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetScanParametersTimeout = value; } }

        private int m_SendSetSenseIntervalTimeout;
        public int SendSetSenseIntervalTimeout { get { return m_SendSetSenseIntervalTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetSenseIntervalTimeout = value; } }

        private int m_SendSetSenseBoundariesTimeout;
        public int SendSetSenseBoundariesTimeout { get { return m_SendSetSenseBoundariesTimeout + ExtraTimeout[ModuleType]; } set { m_SendSetSenseBoundariesTimeout = value; } }

        /// <summary>
        /// Uses a fixed 6000 base plus the extra. The setter discards its value, so an assignment
        /// has no effect and a read still gives 6000 or 9000 depending on module type.
        /// </summary>
        public int StandardTimeout { get { return 6000 + ExtraTimeout[ModuleType]; } set { } }
        /// <summary>
        /// Always reads 0 and ignores assignment. Unlike StandardTimeout, it is not scaled by
        /// ExtraTimeout.
        /// </summary>
        public int ZeroDelay { get { return 0; } set { } }

        #endregion timeouts

        #region Delays in ms for Valnelix messages

        /// <summary>
        /// The delays that start with a nonzero value are declared together here, and their public
        /// properties appear further down, several under reordered names. For example,
        /// SendNCOwnershipRequestDelay reads this 30000 field.
        /// </summary>
        private int m_SendRequestNCOwnershipDelay = 30000;
        private int m_SendPrepareEswImageDelay = 5000;
        private int m_SendEswActivateDelay = 500;
        /// <summary>
        /// This field backs SendPowerMeterLogRequestDelay. It and the next two fields are 50 ms
        /// each, and they are exposed as SendPopulateRequestDelay and SendModuleInfoRequestDelay.
        /// </summary>
        private int m_SendPowerMeterLogDataDelay = 50;
        private int m_SendRequestPopulateDelay = 50;
        private int m_SendRequestModuleInfoDelay = 50;
        /// <summary>
        /// These four fields back SendLoadTableDelay, SendFillScheduleDelay, SendTableBlockDelay
        /// and SendGetClockDelay, in that order.
        /// </summary>
        private int m_SendLoadTableDelay = 150;
        private int m_SendFillScheduleDelay = 100;
        private int m_SendTableBlockDelay = 200;
        private int m_SendGetClockDelay = 200;
        /// <summary>
        /// The add, remove and clear-group-table delays are each 400 ms. The relay-position delay
        /// between them is 1500 ms.
        /// </summary>
        private int m_SendAddToBroadcastGroupDelay = 400;
        private int m_SendRemoveFromBroadcastGroupDelay = 400;
        private int m_SendSetBroadcastGroupRelayPositionDelay = 1500;
        private int m_SendClearGroupMacTableDelay = 400;
        private int m_SendSetHandlesOnOffDelay = 2000;

        /// <summary>
        /// A delay field with no initializer starts at 0. Delay properties add no module-type
        /// extra, so they read exactly what was last stored, which is 0 until set.
        /// </summary>
        private int m_SendSetScanParametersDelay;
        public int SendSetScanParametersDelay { get { return m_SendSetScanParametersDelay; } set { m_SendSetScanParametersDelay = value; } }

        private int m_SendSetSenseIntervalDelay;
        public int SendSetSenseIntervalDelay { get { return m_SendSetSenseIntervalDelay; } set { m_SendSetSenseIntervalDelay = value; } }

        private int m_SendSetSenseBoundariesDelay;
        public int SendSetSenseBoundariesDelay { get { return m_SendSetSenseBoundariesDelay; } set { m_SendSetSenseBoundariesDelay = value; } }

        /// <summary>
        /// Exposes the 2000 field from the preset block above. Unlike the matching timeout, this
        /// value is the same for every module type.
        /// </summary>
        public int SendSetHandlesOnOffDelay { get { return m_SendSetHandlesOnOffDelay; } set { m_SendSetHandlesOnOffDelay = value; } }

        private int m_SendSetMeasureIntervalDelay;
        public int SendSetMeasureIntervalDelay { get { return m_SendSetMeasureIntervalDelay; } set { m_SendSetMeasureIntervalDelay = value; } }

        private int m_SendSetClockAndFlashAddressDelay;
        /// <summary>
        /// Backed by the Clock-named field, which mirrors the naming of
        /// SendSetYearMonthAndFlashAddressTimeout. It starts at 0.
        /// </summary>
        public int SendSetYearMonthAndFlashAddressDelay { get { return m_SendSetClockAndFlashAddressDelay; } set { m_SendSetClockAndFlashAddressDelay = value; } }

        private int m_SendSetClockDelay;
        public int SendSetClockDelay { get { return m_SendSetClockDelay; } set { m_SendSetClockDelay = value; } }

        private int m_SendSetCommunicationVersionDelay;
        public int SendSetCommunicationVersionDelay { get { return m_SendSetCommunicationVersionDelay; } set { m_SendSetCommunicationVersionDelay = value; } }

        private int m_SendGetTimeBroadcastIntervalDelay;
        public int SendGetTimeBroadcastIntervalDelay { get { return m_SendGetTimeBroadcastIntervalDelay; } set { m_SendGetTimeBroadcastIntervalDelay = value; } }

        private int m_SendSetTimeBroadcastIntervalDelay;
        public int SendSetTimeBroadcastIntervalDelay { get { return m_SendSetTimeBroadcastIntervalDelay; } set {m_SendSetTimeBroadcastIntervalDelay = value; } }

        /// <summary>
        /// Reads the 1500 field, the longest of the broadcast-group delays.
        /// </summary>
        public int SendSetBroadcastGroupRelayPositionDelay { get { return m_SendSetBroadcastGroupRelayPositionDelay; } set { m_SendSetBroadcastGroupRelayPositionDelay = value; } }

        public int SendAddToBroadcastGroupDelay { get { return m_SendAddToBroadcastGroupDelay; } set { m_SendAddToBroadcastGroupDelay = value; } }

        public int SendRemoveFromBroadcastGroupDelay { get { return m_SendRemoveFromBroadcastGroupDelay; } set { m_SendRemoveFromBroadcastGroupDelay = value; } }

        private int m_SendPublicNetworkInfoDelay;
        public int SendPublicNetworkInfoDelay { get { return m_SendPublicNetworkInfoDelay; } set { m_SendPublicNetworkInfoDelay = value; } }

        /// <summary>
        /// Reads the 30000 field m_SendRequestNCOwnershipDelay. The word order differs from the
        /// property name, so searching for the property name alone will not find the field.
        /// </summary>
        public int SendNCOwnershipRequestDelay { get { return m_SendRequestNCOwnershipDelay; } set { m_SendRequestNCOwnershipDelay = value; } }

        private int m_SendReplyJoinPermissionDelay;
        public int SendReplyJoinPermissionDelay { get { return m_SendReplyJoinPermissionDelay; } set { m_SendReplyJoinPermissionDelay = value; } }

        private int m_SendAllowNewNodesToJoinDelay;
        public int SendAllowNewNodesToJoinDelay { get { return m_SendAllowNewNodesToJoinDelay; } set { m_SendAllowNewNodesToJoinDelay = value; } }

        private int m_SendRequestStackStatusDelay;
        /// <summary>
        /// Backed by m_SendRequestStackStatusDelay, whose words are also reordered. It has no
        /// initializer, so it reads 0 until set.
        /// </summary>
        public int SendStackStatusRequestDelay { get { return m_SendRequestStackStatusDelay; } set { m_SendRequestStackStatusDelay = value; } }

        /// <summary>
        /// Exposes the preset 5000 field. It is the only Esw delay that starts above 500.
        /// </summary>
        public int SendPrepareEswImageDelay { get { return m_SendPrepareEswImageDelay; } set { m_SendPrepareEswImageDelay = value; } }
        
        private int m_SendEswImageSendDelay;
        public int SendEswImageSendDelay { get { return m_SendEswImageSendDelay; } set { m_SendEswImageSendDelay = value; } }

        private int m_SendUserRequestStartImageVerificationDelay;
        /// <summary>
        /// The backing field is named for starting image verification rather than validation. It
        /// starts at 0.
        /// </summary>
        public int SendEswValidationDelay { get { return m_SendUserRequestStartImageVerificationDelay; } set { m_SendUserRequestStartImageVerificationDelay = value; } }

        private int m_SendPingRequestDelay;
        public int SendPingRequestDelay { get { return m_SendPingRequestDelay; } set { m_SendPingRequestDelay = value; } }

        private int m_SendResetRequestDelay;
        public int SendResetRequestDelay { get { return m_SendResetRequestDelay; } set { m_SendResetRequestDelay = value; } }

        /// <summary>
        /// Exposes the 500 field, which is much shorter than the 30000 base of the activate
        /// timeout.
        /// </summary>
        public int SendEswActivateDelay { get { return m_SendEswActivateDelay; } set { m_SendEswActivateDelay = value; } }

        private int m_SendPowerMeterInfoDelay;
        public int SendPowerMeterInfoDelay { get { return m_SendPowerMeterInfoDelay; } set { m_SendPowerMeterInfoDelay = value; } }

        /// <summary>
        /// Reads the 50 ms field named for log data rather than log request.
        /// </summary>
        public int SendPowerMeterLogRequestDelay { get { return m_SendPowerMeterLogDataDelay; } set { m_SendPowerMeterLogDataDelay = value; } }

        private int m_SendSetRelayPositionDelay;
        public int SendSetRelayPositionDelay { get { return m_SendSetRelayPositionDelay; } set { m_SendSetRelayPositionDelay = value; } }

        /// <summary>
        /// Reads m_SendRequestPopulateDelay, which is 50 ms.
        /// </summary>
        public int SendPopulateRequestDelay { get { return m_SendRequestPopulateDelay; } set { m_SendRequestPopulateDelay = value; } }

        private int m_SendRequestRemoveNodeFromNetworkDelay;
        /// <summary>
        /// This field is independent of SendRemoveNodeFromNetworkDelay further down. Setting one
        /// does not change the other, and both start at 0.
        /// </summary>
        public int SendRequestRemoveNodeFromNetworkDelay { get { return m_SendRequestRemoveNodeFromNetworkDelay; } set { m_SendRequestRemoveNodeFromNetworkDelay = value; } }

        /// <summary>
        /// Reads m_SendRequestModuleInfoDelay, which is 50 ms. The timeout for the same message has
        /// a 9000 base.
        /// </summary>
        public int SendModuleInfoRequestDelay { get { return m_SendRequestModuleInfoDelay; } set { m_SendRequestModuleInfoDelay = value; } }

        private int m_SendModuleCalibrationInfoDelay;
        public int SendModuleCalibrationInfoDelay { get { return m_SendModuleCalibrationInfoDelay; } set { m_SendModuleCalibrationInfoDelay = value; } }

        private int m_SendSetRTCDelay;
        public int SendSetRTCDelay { get { return m_SendSetRTCDelay; } set { m_SendSetRTCDelay = value; } }

        private int m_SendGetRTCDelay;
        public int SendGetRTCDelay { get { return m_SendGetRTCDelay; } set { m_SendGetRTCDelay = value; } }

        /// <summary>
        /// This and the next three properties expose the preset 150, 100, 200 and 200 ms fields.
        /// </summary>
        public int SendLoadTableDelay { get { return m_SendLoadTableDelay; } set { m_SendLoadTableDelay = value; } }

        public int SendFillScheduleDelay { get { return m_SendFillScheduleDelay; } set { m_SendFillScheduleDelay = value; } }

        public int SendTableBlockDelay { get { return m_SendTableBlockDelay; } set { m_SendTableBlockDelay = value; } }

        public int SendGetClockDelay { get { return m_SendGetClockDelay; } set { m_SendGetClockDelay = value; } }

        private int m_SendActivateScheduleDelay;
        public int SendActivateScheduleDelay { get { return m_SendActivateScheduleDelay; } set { m_SendActivateScheduleDelay = value; } }

        private int m_SendRemoveNodeFromNetworkDelay;
        /// <summary>
        /// Separate from SendRequestRemoveNodeFromNetworkDelay above, though both names refer to
        /// node removal.
        /// </summary>
        public int SendRemoveNodeFromNetworkDelay { get { return m_SendRemoveNodeFromNetworkDelay; } set { m_SendRemoveNodeFromNetworkDelay = value; } }

        private int m_SendSetSleepBehaviourDelay;
        public int SendSetSleepBehaviourDelay { get { return m_SendSetSleepBehaviourDelay; } set { m_SendSetSleepBehaviourDelay = value; } }

        private int m_SendSelfRemovalDelay;
        public int SendSelfRemovalDelay { get { return m_SendSelfRemovalDelay; } set { m_SendSelfRemovalDelay = value; } }

        /// <summary>
        /// Exposes the preset 400 ms field.
        /// </summary>
        public int SendClearGroupMacTableDelay { get { return m_SendClearGroupMacTableDelay; } set { m_SendClearGroupMacTableDelay = value; } }

        private int m_SendGetFeatureSetDelay;
        public int SendGetFeatureSetDelay { get { return m_SendGetFeatureSetDelay; } set { m_SendGetFeatureSetDelay = value; } }

        private int m_SendEnOceanSendRawDataDelay;
        /// <summary>
        /// Every EnOcean delay from here to the end of the region has no initializer and reads 0
        /// until a caller sets it.
        /// </summary>
        public int SendEnOceanSendRawDataDelay { get { return m_SendEnOceanSendRawDataDelay; } set { m_SendEnOceanSendRawDataDelay = value; } }

        private int m_SendEnOceanClearIdTableDelay;
        public int SendEnOceanClearIdTableDelay { get { return m_SendEnOceanClearIdTableDelay; } set { m_SendEnOceanClearIdTableDelay = value; } }

        private int m_SendEnOceanAddToIdTableDelay;
        public int SendEnOceanAddToIdTableDelay { get { return m_SendEnOceanAddToIdTableDelay; } set { m_SendEnOceanAddToIdTableDelay = value; } }

        private int m_SendEnOceanDeleteFromIdTableDelay;
        public int SendEnOceanDeleteFromIdTableDelay { get { return m_SendEnOceanDeleteFromIdTableDelay; } set { m_SendEnOceanDeleteFromIdTableDelay = value; } }

        private int m_SendEnOceanGetIdTableDelay;
        public int SendEnOceanGetIdTableDelay { get { return m_SendEnOceanGetIdTableDelay; } set { m_SendEnOceanGetIdTableDelay = value; } }

        private int m_SendEnOceanSetTeachModeDelay;
        public int SendEnOceanSetTeachModeDelay { get { return m_SendEnOceanSetTeachModeDelay; } set { m_SendEnOceanSetTeachModeDelay = value; } }

        private int m_SendEnOceanClearParseTableDelay;
        public int SendEnOceanClearParseTableDelay { get { return m_SendEnOceanClearParseTableDelay; } set { m_SendEnOceanClearParseTableDelay = value; } }

        private int m_SendEnOceanAddToParseTableDelay;
        public int SendEnOceanAddToParseTableDelay { get { return m_SendEnOceanAddToParseTableDelay; } set { m_SendEnOceanAddToParseTableDelay = value; } }

        private int m_SendEnOceanDeleteFromParseTableDelay;
        public int SendEnOceanDeleteFromParseTableDelay { get { return m_SendEnOceanDeleteFromParseTableDelay; } set { m_SendEnOceanDeleteFromParseTableDelay = value; } }

        private int m_SendEnOceanGetParseTableEntriesDelay;
        public int SendEnOceanGetParseTableEntriesDelay { get { return m_SendEnOceanGetParseTableEntriesDelay; } set { m_SendEnOceanGetParseTableEntriesDelay = value; } }

        #endregion Delays

        /// <summary>
        /// Set once by the constructor and private after that. Every timeout getter uses it as the
        /// key into ExtraTimeout, so it selects a 0 or 3000 extra for the whole object.
        /// </summary>
        public PWModuleType ModuleType { get; private set; }
        /// <summary>
        /// The setter is private, but the dictionary is returned by reference. A caller that writes
        /// ExtraTimeout[type] = n therefore changes every timeout read on this object whose
        /// ModuleType is that type, and removing its key makes those reads throw
        /// KeyNotFoundException. A base near int.MaxValue plus the extra wraps to a negative number
        /// in an unchecked context.
        /// </summary>
        public Dictionary<PWModuleType, int> ExtraTimeout { get; private set; }

        /// <summary>
        /// Stores the module type, then builds a fresh table of 15 entries, with eight types at 0
        /// and seven at 3000.
        /// </summary>
        internal PWModuleSettings(PWModuleType pvModuleType)
        {
            // Assigned before the table is filled. The table is only looked up when a timeout is
            // read, so the order of these two steps does not change any result.
            ModuleType = pvModuleType;
            /*
             * Sleeping and unknown modules get circa 3 seconds extra on every time-out,
             * which is slightly slower but more reliable.
            */
            ExtraTimeout = new Dictionary<PWModuleType, int>();
            // Types listed with 0 read each timeout at its bare base. For example,
            // SendPingRequestTimeout is 6000 for NR.
            ExtraTimeout[PWModuleType.MC] = 0;
            ExtraTimeout[PWModuleType.NC] = 0;
            ExtraTimeout[PWModuleType.NR] = 0;
            ExtraTimeout[PWModuleType.StealthZE] = 0;
            ExtraTimeout[PWModuleType.CelsiusNR] = 0;
            ExtraTimeout[PWModuleType.NRSwitch] = 0;
            ExtraTimeout[PWModuleType.MSPBootload] = 0;
            ExtraTimeout[PWModuleType.Star] = 0;
            // Each type from here on reads every timeout 3000 higher, so SendSelfRemovalTimeout is
            // 35000 for SEDSwitch. Entries are set through the indexer, so listing a type twice
            // would keep the later value instead of throwing, unlike Dictionary.Add.
            ExtraTimeout[PWModuleType.Unknown] = 3000;
            ExtraTimeout[PWModuleType.SEDUnknown] = 3000;
            ExtraTimeout[PWModuleType.SEDSwitch] = 3000;
            ExtraTimeout[PWModuleType.SEDScan] = 3000;
            ExtraTimeout[PWModuleType.SEDSense] = 3000;
            ExtraTimeout[PWModuleType.CelsiusSED] = 3000;
            ExtraTimeout[PWModuleType.ThirdParty] = 3000;

        }
    }
}
