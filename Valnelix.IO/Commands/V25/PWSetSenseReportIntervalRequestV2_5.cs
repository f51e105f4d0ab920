/*
 * Sets the sense report interval of the sender's module through the shared sendable-command base.
 * SetExtraParameters stores the interval as a byte and must be called before BuildData, which
 * packs the sender's MacId and that interval into the data. The single ack filter ignores HN_OK
 * and succeeds on HN_ACKSETSENSEINTERVAL_ACK. It fails with an error message on the NACK or on any
 * other code.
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
    class PWSetSenseReportIntervalRequestV2_5 : PWBaseSendableCommand, ISetSenseReportIntervalRequest
    {

        /// <summary>
        /// Stays zero until SetExtraParameters is called, so building data earlier sends an
        /// interval of 0.
        /// </summary>
        private byte _Interval;

        #region properties

        public override int SendTimeout { get { return RequestProtocol.Sender.Settings.SendSetSenseIntervalTimeout; } }

        public override int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendSetSenseIntervalDelay; } }

        public override PWSimpleVersion Version { get { return new PWSimpleVersion(2, 5); } }

        protected override string Command { get { return "0103"; } }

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

        #endregion

        #region method

        public override void SetExtraParameters(params object[] pvParameters)
        {
            // The first argument must be a boxed byte. An int such as 5 fails the unboxing cast,
            // and an empty array throws on the index.
            _Interval = (byte)pvParameters[0];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId,_Interval);
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // HN_OK returns without changing the state or the error message, so only a later ack
            // can finish the command.
            if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                return;
            }

            if (pvCommand.Ack_Code == AckCode.HN_ACKSETSENSEINTERVAL_ACK)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvCommand.Ack_Code == AckCode.HN_ACKSETSENSEINTERVAL_NACK)
            {
                // The NACK gets its own message so it can be told apart from unexpected codes.
                ErrorMessage = "Invalid ACK reply (HN_ACKSETSENSEINTERVAL_NACK)";
                RequestProtocol.CommandState = PWCommandState.Error;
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
