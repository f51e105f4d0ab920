/*
 * Sends a routed command's reply back over the network as command 0134. SetExtraParameters takes
 * one PWRoutedCommandResult and copies its module MAC, command handle, reply command id and reply
 * data. SendCurrentPart then packs those into the payload and sends with the standard timeout,
 * registering no reply filters. ReplyType is null, and the command always has one part.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Communication;
using Valnelix.IO.Commands;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V26
{
    internal class PWRouteCommandReplyV2_6 : IRouteCommandReply
    {
        private const string CommandId = "0134";

        public ulong SourceMac { get; private set; }
        public ushort OriginalHandle { get; private set; }
        public ushort ReplyCommandId { get; private set; }
        public byte[] ReplyData { get; private set; }
        /// <summary>
        /// Payload text, empty until SendCurrentPart builds it; GetStringToSend uses whatever is
        /// here at that moment.
        /// </summary>
        private string m_Data = string.Empty;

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
            get { return 1; }
        }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay {
            get { return RequestProtocol.Sender.Settings.ZeroDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }        

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }
        
        public PWCommandResultEventArgs GetNewResultEventArgs() {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend() {
            // The CRC covers only the command id and payload, not the header, and CR LF is
            // appended.
            return RequestProtocol.HeaderString + CommandId + m_Data + CRC16.GetCRC16(CommandId + m_Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // ReplyData stays null until SetExtraParameters has run, so that call must come first.
            PWStringData replydata = new PWStringData(ReplyData);

            m_Data = RequestProtocol.BuildData(SourceMac, OriginalHandle, ReplyCommandId, replydata);
            
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout);

            // No reply required
            return false;
        }

        public void PrepareNextPart()
        {
            // Only advances the index; PartCount stays fixed at 1.
            PartIndex++;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // A wrong count or type throws before any field is touched, so a failed call keeps the
            // earlier values.
            if ((pvParameters.Length != 1) || (!(pvParameters[0] is PWRoutedCommandResult)))
            {
                throw new ArgumentException("Only the PWStarRoutedCommandResult expected as parameter", "pvParameters");
            }

            PWRoutedCommandResult Result = pvParameters[0] as PWRoutedCommandResult;
            this.SourceMac = Result.Module;
            this.OriginalHandle = Result.CommandHandle;
            this.ReplyCommandId = Result.ReplyCommandId;
            // Copies into a new array, so later changes to the caller's ReplyData don't alter what
            // gets sent. A null ReplyData throws NullReferenceException here.
            this.ReplyData = new byte[Result.ReplyData.Length];
            Result.ReplyData.CopyTo(this.ReplyData, 0);
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region IPWVersion Members
        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }
        #endregion
    }

}
