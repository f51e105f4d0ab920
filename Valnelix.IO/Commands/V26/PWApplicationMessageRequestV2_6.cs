/*
 * Builds and sends a single-part application message request that carries a byte payload supplied
 * by the caller, either to one node or as a broadcast. SetExtraParameters must be called first to
 * set Broadcast and copy the payload. SendCurrentPart then encodes the payload through the request
 * protocol into m_Data and hands the command to the port. GetStringToSend frames m_Data with the
 * command id and a CRC. For non-broadcast sends, the reply handler stores the reply's result and
 * marks the command successful.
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
    class PWApplicationMessageRequestV2_6 : IApplicationMessageRequest
    {
        #region IApplicationMessageRequest Members

        private const String CommandId = "0135";
        /// <summary>
        /// Encoded payload, empty until SendCurrentPart fills it, so a frame built before that call
        /// carries only the command id.
        /// </summary>
        private String m_Data = String.Empty;

        public bool Broadcast { get; private set; }

        public byte[] Message { get; private set; }

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return 1; } }

        public ushort PartIndex { get; private set; }

        public UInt64 CommandHandle { get; set; }

        public int PostSendDelay
        {
            // No extra wait follows this command; the value comes from the sender's ZeroDelay
            // setting.
            get { return RequestProtocol.Sender.Settings.ZeroDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWApplicationMessageReplyV2_6); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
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

        public string GetStringToSend()
        {
            // Frame layout is protocol header, command id, payload, then CRC16 of command id plus
            // payload, then CR LF; the header is not covered by the CRC.
            return RequestProtocol.HeaderString + CommandId + m_Data + CRC16.GetCRC16(CommandId + m_Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            PWStringData lMessage = new PWStringData(Message);
            // The sender's own MAC id and the broadcast flag are encoded into the payload together
            // with the message.
            m_Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, Broadcast, lMessage);

            // Only non-broadcast sends register a reply filter. A broadcast passes false and no
            // handler, so StarApplicationMessageReceived never runs for it and CommandResult stays
            // unset.
            if (!Broadcast)
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true,
                    new PWCommandFilterItem<IApplicationMessageReply>(StarApplicationMessageReceived));
            else
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, false);

            return false;
        }

        /// <summary>
        /// Reached through the filter item only for replies of type IApplicationMessageReply; it
        /// copies their result and sets the protocol state to Success.
        /// </summary>
        private void StarApplicationMessageReceived(IApplicationMessageReply pvCommand)
        {
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void PrepareNextPart()
        {
            PartIndex++;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Expects exactly (bool broadcast, byte[] message). The payload is copied into a new
            // array, so later changes to the caller's array do not alter what is sent.
            if (pvParameters.Length != 2) throw new ArgumentException("Exactly two parameters expected", "pvParameters");
            if (!(pvParameters[0] is bool)) throw new ArgumentException("Type Conflict: first argument must be boolean", "pvParameters[0]");
            if (pvParameters[1] != null && !(pvParameters[1] is byte[])) throw new ArgumentException("Type Conflict: second argument must be byte[]", "pvParameters[0]");
            
            Broadcast = (bool)pvParameters[0];
            Message = new byte[((byte[])pvParameters[1]).Length];
            ((byte[])pvParameters[1]).CopyTo(Message, 0);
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
