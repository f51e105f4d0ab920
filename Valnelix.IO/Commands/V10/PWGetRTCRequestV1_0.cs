/*
 * Builds and sends a single-part request that asks a module for its real-time clock.
 * SendCurrentPart fills Data with the sender's MAC id. It then sends through RequestProtocol,
 * using a timeout from the sender's settings and a filter that routes an IGetRTCReply to
 * RTCReceived. RTCReceived copies the reply's result into CommandResult and marks the command
 * successful. GetNewResultEventArgs then packages that state, together with tag, part and retry
 * details, for the result handler.
 */
using System;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Commands.V10
{
    internal class PWGetRTCRequestV1_0 : IGetRTCRequest 
    {
        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendGetRTCDelay; } }
        public Type ReplyType { get { return typeof(PWGetRTCReplyV1_0); } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount,
                this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The frame is the protocol header, then the command code and data, then a CRC16
            // computed over the code and data only, then CR LF. Data stays empty until
            // SendCurrentPart runs, so calling this earlier sends no payload.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0029";

        public bool SendCurrentPart()
        {
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);

            // Completion is signalled by RTCReceived setting the command state, not by this
            // method's return value, which is always false.
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendGetRTCTimeout, true, new PWCommandFilterItem<IGetRTCReply>(this.RTCReceived));

            return false;
        }

        private void RTCReceived(IGetRTCReply pvCommand)
        {
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void PrepareNextPart()
        {
            // PartCount is fixed at 1, so there is never a next part; extra parameters are
            // rejected the same way.
            throw new NotSupportedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotSupportedException();
        }

        #endregion

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        /// <summary>
        /// Returns 0 instead of throwing when either the protocol or its sender is missing.
        /// </summary>
        public ulong GetTargetMacId()
        {
            if (this.RequestProtocol != null)
            {
                if (this.RequestProtocol.Sender != null)
                    return RequestProtocol.Sender.MacId;
                else return 0;
            }
            else return 0;
        }

        public PWSimpleVersion         Version             { get { return new PWSimpleVersion(1, 0); } }
    }
} 
