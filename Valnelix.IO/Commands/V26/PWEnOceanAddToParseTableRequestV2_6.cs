/*
 * Builds and sends a single-part command that adds an entry to the EnOcean parse table. The entry
 * holds an id, expected data and status bytes with their masks, a delay, a port id and a broadcast
 * status. SetExtraParameters fills these eight values, and SendCurrentPart passes them with the
 * sender's MAC to BuildData and sends with an acknowledgement filter. AckReceived turns the reply
 * code into CommandState and ErrorMessage on the shared RequestProtocol, and GetNewResultEventArgs
 * then snapshots that state for result reporting.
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

    internal class PWEnOceanAddToParseTableRequestV2_6 : IEnOceanAddToParseTableRequest{
        private ushort _partCount = 1;
        /// <summary>
        /// Holds the payload built by the last SendCurrentPart and stays empty before the first
        /// send.
        /// </summary>
        private string Data = string.Empty;
        private string Command = "0119";

        #region IEnOceanAddToParseTableRequest Members

        public uint Id { get; private set; }
        /// <summary>
        /// Set only through SetExtraParameters; each of these keeps its default of 0 until then.
        /// </summary>
        public byte ExpectedData { get; private set; }
        public byte DataMask { get; private set; }
        public byte ExpectedStatus { get; private set; }
        public byte StatusMask { get; private set; }
        public byte Delay { get; private set; }
        public byte PortId { get; private set; }
        public byte BroadcastStatus { get; private set; }

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone {get { return false; }}
        /// <summary>
        /// Always 1, so the command goes out as one part and PartIndex stays at its default of 0.
        /// </summary>
        public ushort PartCount {get { return _partCount; }}
        public ushort PartIndex { get; private set; }

        #endregion

        #region IPWQueueable Members

        public ulong CommandHandle { get; set; }
        /// <summary>
        /// Read from the sender's settings on every access rather than cached.
        /// </summary>
        public int PostSendDelay {get { return RequestProtocol.Sender.Settings.SendEnOceanAddToParseTableDelay; }}
        public Type ReplyType {	get { return null; }}
        public PWRequestPriority DefaultPriority {get { return PWRequestPriority.High; }}

        public PWCommandResultEventArgs GetNewResultEventArgs() {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex, this.PartCount, RequestProtocol.Retries,
                                    RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend() {
            // The frame is header, command code, payload, the CRC16 of command plus payload, then
            // CR LF; the header is left out of the CRC.
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart() {
            // The argument order follows the positions checked in SetExtraParameters, from Id at
            // [0] to BroadcastStatus at [7], with the sending interface's MAC placed first.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId,Id,ExpectedData,DataMask,ExpectedStatus,StatusMask,Delay,PortId, BroadcastStatus);
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanAddToParseTableTimeout,true,new PWCommandFilterItem<IAckReply>(this.AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand){
            // Success needs the parse-table ACK code. The FULL NACK gets its own message and every
            // other code a generic one, and both end in Error.
            switch (pvCommand.Ack_Code){
                case AckCode.HN_ACK_ENOCEAN_ADDTOPARSETABLE_ACK:
                    RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_ACK_ENOCEAN_ADDTOPARSETABLE_NACK_FULL:
                    ErrorMessage = "EnOcean Parse table is full. Cannot add another EnOcean device.";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                default:
                    ErrorMessage = "Failed to add the EnOcean parse table entry";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }

        public void PrepareNextPart() {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Each element is checked and assigned in turn, so a bad type at [3] throws after Id,
            // ExpectedData and DataMask have already been overwritten.
            if (pvParameters.Length != 8) { throw new ArgumentException("Invalid argument count. Eight arguments expected"); }
            if (!(pvParameters[0] is uint)) { throw new ArgumentException("Invalid argument type. Argument [0] should be of type UInt32"); }
            this.Id = (uint)pvParameters[0];
            // Byte slots need boxed bytes exactly: an int such as 0x0F fails, while (byte)0x0F
            // passes.
            if (!(pvParameters[1] is byte)) { throw new ArgumentException("Invalid argument type. Argument [1] should be of type byte"); }
            this.ExpectedData = (byte)pvParameters[1];
            if (!(pvParameters[2] is byte)) { throw new ArgumentException("Invalid argument type. Argument [2] should be of type byte"); }
            this.DataMask = (byte)pvParameters[2];
            if (!(pvParameters[3] is byte)) { throw new ArgumentException("Invalid argument type. Argument [3] should be of type byte"); }
            this.ExpectedStatus = (byte)pvParameters[3];
            if (!(pvParameters[4] is byte)) { throw new ArgumentException("Invalid argument type. Argument [4] should be of type byte"); }
            this.StatusMask = (byte)pvParameters[4];
            if (!(pvParameters[5] is byte)) { throw new ArgumentException("Invalid argument type. Argument [5] should be of type byte"); }
            this.Delay = (byte)pvParameters[5];
            if (!(pvParameters[6] is byte)) { throw new ArgumentException("Invalid argument type. Argument [6] should be of type byte"); }
            this.PortId = (byte)pvParameters[6];
            if (!(pvParameters[7] is byte)) { throw new ArgumentException("Invalid argument type. Argument [7] should be of type byte"); }
            this.BroadcastStatus = (byte)pvParameters[7];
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
