/*
 * Sends the version 2.5 set-scan-parameters command, code 0101, and interprets its
 * acknowledgement. The caller first passes sensitivity mode, daylight override and switch delay
 * through SetExtraParameters. BuildData then packs them as bytes after the sender's MacId. The
 * filter item routes replies of type IAckReply to AckReceived, which sets the protocol's
 * CommandState to Success or Error, or leaves it unchanged. The send timeout and the post-send
 * delay both come from the sender's settings.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V25
{
    class PWSetScanParametersRequestV2_5 : PWBaseSendableCommand, ISetScanParametersRequest
    {
        /// <summary>
        /// These three fields keep their default values if SetExtraParameters was never called, and
        /// BuildData then sends those defaults as they are.
        /// </summary>
        private PWScanSensitivityMode _SensitivityMode;
        private PWScanDaylightOverride _DaylightOverride;
        private byte _SwitchDelay;


        public override int SendTimeout
        {
            get { return this.RequestProtocol.Sender.Settings.SendSetScanParametersTimeout; }
        }

        public override Type ReplyType
        {
            get
            {
                return base.ReplyType;
            }
        }


        public override int PostSendDelay
        {
            get
            {
                return this.RequestProtocol.Sender.Settings.SendSetScanParametersDelay;
            }
        }
        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 5); }
        }


        protected override string Command
        {
            get { return("0101"); }
        }

        public override void SetExtraParameters(params Object[] pvParameters)
        {
            // The argument count is checked first and then each position's type, so the first
            // failing check decides the message. Nothing is stored unless every check passes.
            if (pvParameters.Length != 3) 
            { 
                throw new ArgumentException("Invalid argument count. 3 arguments expected");
            }
            if (!(pvParameters[0] is PWScanSensitivityMode)) 
            { 
                throw new ArgumentException("Invalid argument type. Argument should have type PWScanSensitivityMode");
            }
            if (!(pvParameters[1] is PWScanDaylightOverride))
            {
                throw new ArgumentException("Invalid argument type. Argument should have type PWScanDaylightOverride");
            }
            // The type test needs a boxed byte, so a plain int literal 5 fails while (byte)5
            // passes.
            if (!(pvParameters[2] is byte))
            {
                throw new ArgumentException("Invalid argument type. Argument should have type byte");
            }
            _SensitivityMode = (PWScanSensitivityMode)pvParameters[0];
            _DaylightOverride = (PWScanDaylightOverride) pvParameters[1];
            _SwitchDelay = (byte) pvParameters[2];
        }

        public override string BuildData()
        {
            // The enum values are cast to byte and sent in the order MacId, sensitivity, daylight
            // override, switch delay.
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)_SensitivityMode, (byte)_DaylightOverride, _SwitchDelay);
        }


        protected override IPWCommandFilterItem[] FilterItems
        {
            get
            {
                // A new array is created on each read, and its single item hands any IAckReply to
                // AckReceived.
                return new IPWCommandFilterItem[] 
                { 
                    new PWCommandFilterItem<IAckReply>(AckReceived)
                };
            }
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // HN_OK returns without touching CommandState or ErrorMessage, so neither success nor
            // error is recorded for that reply.
            if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                /* We should not accept this ack here. But it appears like Valnelix terminal acks (on new firmware)
                 * this kind of command with HN_OK
                 */
                return;
            }
            #region Check positive ack
            if (pvCommand.Ack_Code == AckCode.HN_ACKSETSCANPARAMS_ACK)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
                return;
            }
            #endregion
            #region false negative
            // The explicit NACK and any other ack code both end in Error, and only the message
            // differs between them.
            if (pvCommand.Ack_Code == AckCode.HN_ACKSETSCANPARAMS_NACK)
            {
                ErrorMessage = "Invalid ACK reply (HN_ACKSETSCANPARAMS_NACK)";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
            else
            {
                ErrorMessage = "Invalid ACK reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
            #endregion
        }
    }
}
