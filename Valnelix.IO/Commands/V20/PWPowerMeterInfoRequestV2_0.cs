/*
 * Builds and sends a power meter info request (command 0012) to one module and records the reply.
 * SendCurrentPart fills the payload from the sender's MAC id. It also hands the port a filter that
 * routes an IPowerMeterInfoReply to PowerMeterInfoReceived, which copies the reply's result and
 * sets the shared RequestProtocol state to Success. GetStringToSend builds the frame text, so the
 * payload it carries depends on SendCurrentPart having run first.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    internal class PWPowerMeterInfoRequestV2_0 : IPowerMeterInfoRequest
    {
        private ushort _partCount = 1;
        /// <summary>
        /// Payload text, empty until SendCurrentPart sets it from BuildData, so a frame built
        /// before that carries only the command code.
        /// </summary>
        private String Data = String.Empty;
        private String Command = "0012";

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public String ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return false; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex
        {
            get;
            private set;
        }


        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Read from the sender's settings on every access, so a settings change applies to the
        /// next send.
        /// </summary>
        public int PostSendDelay {
            get { return RequestProtocol.Sender.Settings.SendPowerMeterInfoDelay; }
        }

        public virtual Type ReplyType
        {
            get { return typeof(PWPowerMeterInfoReplyV2_0); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend() {
            // The CRC covers only the command code and payload, not the header, and the frame ends
            // with CR LF.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Rebuilt on every send, so a repeated send picks up the sender's current MAC id.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPowerMeterInfoRequestTimeout, true,
                                                new PWCommandFilterItem<IPowerMeterInfoReply>(PowerMeterInfoReceived));

            // No reply required
            return false;
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotImplementedException();
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion
        #region IPWVersion Members

        /// <summary>
        /// Virtual, like ReplyType, so a derived request can report another version and reply type.
        /// </summary>
        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(2, 0); } }
        #endregion

        #region IPowerMeterInfo Members

        public void PowerMeterInfoReceived(IPowerMeterInfoReply pvCommand)
        {
            // The reply's result is stored before the state is set to Success, so anything
            // reacting to Success sees the result.
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        #endregion
    }
}
