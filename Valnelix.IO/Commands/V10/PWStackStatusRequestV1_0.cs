/*
 * Sends the stack-status request, command 000A with an empty payload, and waits for the matching
 * reply. SendCurrentPart registers a filter for IStackStatusReply with the send. When such a reply
 * arrives, StackstatusReceived copies its Result into CommandResult and marks the request protocol
 * as succeeded, and GetNewResultEventArgs packages that state for the caller. The request asks to
 * execute alone, is queued at high priority, and names the V1.0 stack-status reply as its
 * ReplyType.
 */
namespace Valnelix.IO.Commands.V10
{
    using System;
    using Valnelix.IO.Commands.Interfaces;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Base.ReceivedProto;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Queue;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal partial class PWStackStatusRequestV1_0 : IStackStatusRequest
    {
        #region Constructors
        public PWStackStatusRequestV1_0()
        {
        }
        #endregion

        #region Properties
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone { get { return true; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }
        ///////////////
        // Fields    //
        ///////////////
        ushort _partCount = 1;

        string Data = string.Empty;
        /// <summary>
        /// Data is never assigned here, so the frame is the header, "000A", the CRC16 of "000A" and
        /// a line end.
        /// </summary>
        string Command = "000A";

        #endregion

        //////////////
        // Methods  //
        //////////////
        #region Methods
        public bool SendCurrentPart()
        {
            // The filter ties any incoming IStackStatusReply to StackstatusReceived, which is the
            // only place this request reaches Success.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendStackStatusRequestTimeout, false,
                new PWCommandFilterItem<IStackStatusReply>(StackstatusReceived));
            return false;
        }

        private void StackstatusReceived(IStackStatusReply pvCommand)
        {
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }
        #endregion

        #region ISendableCommand Members

        public int PostSendDelay
        {
            get
            {
                // Missing settings give a delay of 0 instead of failing.
                if (RequestProtocol.Sender.Settings == null)
                {
                    return 0;
                }
                return RequestProtocol.Sender.Settings.SendStackStatusRequestDelay;
            }
        }
        #endregion

        #region IPWQueueable Members

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        #endregion
        #region ICommand Members

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region IVersionable Members

        public PWSimpleVersion Version
        {
            get
            {
                return new PWSimpleVersion(1, 0);
            }
        }

        #endregion

        public Type ReplyType
        {
            // Unlike the reset and group requests, this names a concrete parser type for the
            // reply.
            get { return typeof(PWStackStatusReplyV1_0); }
        }
    }
}
