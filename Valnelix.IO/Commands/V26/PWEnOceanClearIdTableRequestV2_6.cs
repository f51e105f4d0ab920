/*
 * Sends a single-part, high-priority request asking the device to clear its EnOcean id table, then
 * waits for an acknowledgement. SendCurrentPart builds the payload from the sender's MAC id alone
 * and passes the command to the port with an IAckReply filter. AckReceived sets the protocol state
 * to Success only for the matching ack code and to Error for any other code. No reply type is
 * declared, so the outcome comes entirely from the ack.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V26
{
    class PWEnOceanClearIdTableRequestV2_6 : IEnOceanClearIdTableRequest
    {
        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public UInt64 CommandHandle { get; set; }

        public int PostSendDelay
        {
            // The delay and the send timeout both come from the sender's dedicated EnOcean
            // clear-table settings.
            get { return RequestProtocol.Sender.Settings.SendEnOceanClearIdTableDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }
        #endregion

        #region ISendableCommand Members

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(
                RequestProtocol.Tag,
                PartIndex,
                PartCount,
                RequestProtocol.Retries,
                RequestProtocol.CommandState,
                CommandResult,
                ErrorMessage
            );
        }

        private ushort _partCount = 1;
        private string Data = String.Empty;
        private string Command = "0116";

        public string GetStringToSend()
        {
            // Header, command, payload, then CRC16 over command plus payload, ended by CR LF. Data
            // stays empty until SendCurrentPart runs.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanClearIdTableTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        /// <summary>
        /// An ack with any code other than the clear-table ack sets a fixed error message and the
        /// Error state.
        /// </summary>
        public void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_CLEARIDTABLE_ACK)
                RequestProtocol.CommandState = PWCommandState.Success;
            else
            {
                ErrorMessage = "Failed to clear EnOcean Id Table.";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes no parameters; any arguments passed in are ignored.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
        }

        public UInt64 GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
        #endregion
    }
}
