/*
 * Requests public network information, which arrives as any number of info replies followed by an
 * acknowledgement. The constructor creates an empty PWPublicNetworkInfoResult. Each
 * IPublicNetworkInfoReply matched by the send filter is added to it through NetworkInfoReceived.
 * Only an IAckReply with code HN_PUBLIC_NETWORK_INFO_COMPLETE publishes the collected result as
 * CommandResult and marks the command successful. The frame is the protocol header, the command
 * code, an empty data field and a CRC16 over command and data, ending with CR LF.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V10
{
    class PWPublicNetworkInfoRequestV1_0 : IPublicNetworkInfoRequest
    {
        private ushort _partCount = 1;

        /// <summary>
        /// Created once in the constructor and never replaced, so every reply seen by this instance
        /// goes into the same object.
        /// </summary>
        private PWPublicNetworkInfoResult _Result = null;

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendPublicNetworkInfoDelay; } }

        /// <summary>
        /// Nothing in this class assigns it, so the frame carries only the command code between
        /// header and CRC.
        /// </summary>
        private string Data = string.Empty;

        private string Command = "0001";

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        public Type ReplyType { get { return typeof(PWPublicNetworkInfoReplyV1_0); } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWPublicNetworkInfoRequestV1_0()
        {
            _Result = new PWPublicNetworkInfoResult();
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag,
                                                PartIndex, PartCount, 
                                                RequestProtocol.Retries,
                                                RequestProtocol.CommandState, 
                                                CommandResult, 
                                                ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString +
                   Command + Data + 
                   CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
          
            // Two filters are registered: info replies add to the result, and the ack marks the
            // end of the list.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPublicNetworkInfoTimeout, true,  
                                                new PWCommandFilterItem<IPublicNetworkInfoReply>(NetworkInfoReceived),
                                                new PWCommandFilterItem<IAckReply>(AckReceived));

            return false;
        }

        public void NetworkInfoReceived(IPublicNetworkInfoReply pvCommand)
        {
            _Result.AddInfo(pvCommand.Result);
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // Any other ack code leaves both the command state and CommandResult untouched.
            if (pvCommand.Ack_Code == AckCode.HN_PUBLIC_NETWORK_INFO_COMPLETE)
            {
                // The result is published only here, after the info replies that came before the
                // completion ack have been added.
                CommandResult = _Result;
                RequestProtocol.CommandState = PWCommandState.Success;
            }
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
    }
}
