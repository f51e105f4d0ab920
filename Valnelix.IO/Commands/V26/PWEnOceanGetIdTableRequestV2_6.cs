/*
 * Sends a one-part EnOcean 'get ID table' command addressed with the sender's own MAC and stores
 * the typed reply. SendCurrentPart builds Data from RequestProtocol.Sender.MacId and registers a
 * filter that routes an IEnOceanGetIdTableReply to EnOceanGetIdTableReceived. That handler copies
 * the reply's Result into CommandResult and marks the command successful. GetStringToSend frames
 * the header, command code, Data, a CRC16 of code plus Data, and a closing CRLF. AckReceived and
 * SetExtraParameters do nothing, so the caller passes no parameters and an ack alone does not
 * change the state.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V26
{
    using Valnelix.IO.Commands.Interfaces;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Protocols.Base.ReceivedProto;
    using Valnelix.IO.Queue;
    using Valnelix.IO.Results;

    internal class PWEnOceanGetIdTableRequestV2_6 : IEnOceanGetIdTableRequest
    {

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return false; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            // Read from the sender settings on each access, so RequestProtocol and its Sender must
            // be assigned first.
            get { return RequestProtocol.Sender.Settings.SendEnOceanGetIdTableDelay; }
        }

        public Type ReplyType
        {
            // Names a concrete reply type, unlike commands whose completion rests on an ack alone.
            get { return typeof(PWEnOceanGetIdTableReplyV2_6); }
        }
        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data +
                Valnelix.IO.Utilities.CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt from the sender's MAC on every send, so it is empty until this call
            // and does not grow on repeats.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanGetIdTableTimeout, true,
                new PWCommandFilterItem<IEnOceanGetIdTableReply>(EnOceanGetIdTableReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
        }

        public void PrepareNextPart() { }

        public void SetExtraParameters(params object[] pvParameters)
        {
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        private ushort _partCount = 1;
        private string Data = String.Empty;
        private string Command = "0117";

        public PWEnOceanGetIdTableRequestV2_6() { }

        /// <summary>
        /// Received reply on the EnOcean 'get ID table' command
        /// </summary>
        public void EnOceanGetIdTableReceived(IEnOceanGetIdTableReply pvCommand)
        {
            // The reply's result is taken as given; no check here chooses between success and
            // error.
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
