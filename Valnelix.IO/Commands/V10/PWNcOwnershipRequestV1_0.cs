/*
 * Builds and sends a request that asks a network coordinator for ownership of a network. The
 * network info and ownership key must first be supplied through SetExtraParameters.
 * SendCurrentPart packs the key, the network index, the global network key and the coordinator MAC
 * into Data, then sends with two reply filters. An ownership reply stores a PWOwnershipResult and
 * sets success. An ack reply either extends the wait or marks an error. The command runs alone and
 * at Immediately priority.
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
    internal class PWNcOwnershipRequestV1_0 : INCOwnershipRequest
    {
        #region Properties
        
        public PWPublicNetworkInfo NetworkInfo { get; private set; }
        public PWOwnershipKey Key { get; private set; }

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return true; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendNCOwnershipRequestDelay; } }
        public Type ReplyType { get { return typeof(PWNcOwnershipReplyV1_0); } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Immediately; } }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount,
                this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0004";

        public bool SendCurrentPart()
        {
            // NetworkInfo is null until SetExtraParameters has run, so that call must come first
            // or this line throws.
            this.Data = this.RequestProtocol.BuildData((byte)Key, NetworkInfo.Index, GlobalSettings.NETWORK_KEY, NetworkInfo.NCMacId);

            // Either reply type can answer this request, and each is routed to its own handler.
            IPWCommandFilterItem[] filter = new IPWCommandFilterItem[2] {  new PWCommandFilterItem<INCOwnershipReply>(NCOwnershipReplyReceived), 
                                                                           new PWCommandFilterItem<IAckReply>(AckReceived) };

            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendNCOwnershipRequestTimeout, true, filter);

            return false;
        }

        public void NCOwnershipReplyReceived(INCOwnershipReply pvCommand)
        {
            // Any Result above 0 counts as ownership granted and 0 as refused. The command state
            // is Success in both cases, because a reply did arrive.
            CommandResult = new PWOwnershipResult(Key, (pvCommand.Result > 0), NetworkInfo);
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        private void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_CANNOT_JOIN_NETWORK)
            {
                // A cannot-join ack does not fail the command. It resets the wait to the separate
                // after-CJN timeout, so the ownership reply can still arrive.
                this.RequestProtocol.ResetTimeToWait(this.RequestProtocol.Sender.Settings.SendNCOwnershipRequestTimeoutAfterCJN);
            }
            else if (pvCommand.Ack_Code == AckCode.HN_EMBER_STACK_ERROR)
            {
                // Other ack codes fall through and leave the command state unchanged.
                this.ErrorMessage       = "Ember stack error, can't join network, please wait for a few seconds for the stack to restore itself";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly two arguments are required, network info first and key second. A wrong count
            // or wrong type throws ArgumentException, and the is-checks reject null as well.
            if (pvParameters.Length != 2)
                throw new ArgumentException("Invalid parameters provided");

            if (pvParameters[0] is PWPublicNetworkInfo && pvParameters[1] is PWOwnershipKey)
            {
                NetworkInfo         = (PWPublicNetworkInfo)pvParameters[0];
                Key                 = (PWOwnershipKey)pvParameters[1];
            }
            else
                throw new ArgumentException("Invalid parameters provided");
        }

        #endregion

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion         Version             { get { return new PWSimpleVersion(1, 0); } }
    }
}
