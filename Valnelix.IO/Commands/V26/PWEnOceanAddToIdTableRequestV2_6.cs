/*
 * Builds and sends a single-part command that adds one 32-bit EnOcean id to the device's known-id
 * table, then records the outcome from the acknowledgement. SetExtraParameters must run first to
 * set Id. SendCurrentPart then fills Data from the sender's MAC and Id and sends with a filter
 * that hands IAckReply replies to AckReceived. AckReceived sets CommandState and ErrorMessage on
 * the shared RequestProtocol, which GetNewResultEventArgs copies into event arguments.
 */
using System;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V26{

    internal class PWEnOceanAddToIdTableRequestV2_6 : IEnOceanAddToIdTableRequest{
        private ushort _partCount = 1;
        /// <summary>
        /// Empty until SendCurrentPart runs, so a GetStringToSend call made earlier frames the
        /// command with no payload.
        /// </summary>
        private string Data = string.Empty;
        private string Command = "0114";

        #region IEnOceanAddToIdTableRequest Members

        public uint Id { get; private set; }

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone {
            get { return false; }
        }

        public ushort PartCount {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }

        #endregion

        #region IPWQueueable Members

        public ulong CommandHandle { get; set; }

        public int PostSendDelay {
            // Read from the sender's settings on every access rather than stored, and it needs
            // RequestProtocol to be set.
            get { return RequestProtocol.Sender.Settings.SendEnOceanAddToIdTableDelay; }
        }

        public Type ReplyType {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority {
            get { return PWRequestPriority.High; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs() {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex, this.PartCount, RequestProtocol.Retries,
                                    RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend() {
            // The CRC16 covers only Command and Data; the header and the trailing CR LF stay
            // outside the checksum.
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart() {
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId,Id);
            // The timeout comes from the sender's settings, and the filter hands IAckReply replies
            // to AckReceived.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanAddToIdTableTimeout, true, new PWCommandFilterItem<IAckReply>(this.AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand){
            // Only the id-table ACK code counts as success. The FULL NACK and any other code both
            // set Error and differ only in their message.
            switch (pvCommand.Ack_Code){
                case AckCode.HN_ACK_ENOCEAN_ADDTOIDTABLE_ACK:
                    RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_ACK_ENOCEAN_ADDTOIDTABLE_NACK_FULL:
                    ErrorMessage = "EnOcean Known Id table is full. Cannot add another Enocean device.";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                default:
                    ErrorMessage = "Failed to add the Enocean device.";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }

        public void PrepareNextPart() {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 1) { throw new ArgumentException("Invalid argument count. One argument expected"); }
            // The boxed value must be exactly uint: the int literal 5 fails this check, while 5u
            // passes.
            if (!(pvParameters[0] is uint)) { throw new ArgumentException("Invalid argument type. Argument [0] should be of type UInt32"); }
 
            this.Id = (uint)pvParameters[0];
        }

        public ulong GetHandle() {
            return this.CommandHandle;
        }

        #endregion

        #region IProtocolVersioned Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        #endregion
    }
}
