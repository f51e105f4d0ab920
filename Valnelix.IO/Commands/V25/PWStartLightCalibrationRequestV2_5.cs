/*
 * Starts light calibration on the sender's module using the sendable-command base. It takes no
 * extra parameters, so the data is only the sender's MacId. Its one ack filter ignores HN_OK and
 * marks success on HN_STARTLIGHTCALIBRATION_STARTED. Every other code sets an error with a
 * message. Timeout and delay are read from the scan-parameter settings.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Commands.V25
{
    class PWStartLightCalibrationRequestV2_5 : PWBaseSendableCommand, IStartLightCalibrationRequest
    {
        #region properties

        public override int SendTimeout { get { return RequestProtocol.Sender.Settings.SendSetScanParametersTimeout; } }

        /// <summary>
        /// Returns the base reply type unchanged.
        /// </summary>
        public override Type ReplyType { get { return base.ReplyType; } }

        public override int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendSetScanParametersDelay; } }

        public override PWSimpleVersion Version { get { return new PWSimpleVersion(2, 5); } }

        protected override string Command { get { return "0102"; } }

        #endregion

        #region method

        /// <summary>
        /// Arguments are accepted and ignored; the data needs nothing beyond the sender's MAC.
        /// </summary>
        public override void SetExtraParameters(params object[] pvParameters)
        {
      
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
        }

        #endregion

        #region Reply Related

        protected override IPWCommandFilterItem[] FilterItems
        {
            get
            {
                return new IPWCommandFilterItem[]
                {
                    new PWCommandFilterItem<IAckReply>(AckReceived)
                };
            }
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // HN_OK leaves the state untouched, so only the started code or a different code can
            // finish the command.
            if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                return;
            }

            if (pvCommand.Ack_Code == AckCode.HN_STARTLIGHTCALIBRATION_STARTED)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Invalid ACK reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        #endregion
    }
}
