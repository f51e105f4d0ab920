/*
 * A single-part request that asks the network to accept or refuse new joining nodes, with a second
 * flag for third-party nodes. SetExtraParameters validates and stores both flags. SendCurrentPart
 * encodes them and waits for acks. The ack handler succeeds only when the ack code confirms the
 * requested join setting. A plain OK keeps the command waiting, and any other code fails it.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V26
{
    internal class PWAllowNewNodesToJoinRequestV2_6 : IAllowNewNodesToJoinRequest 
    {
        private ushort _partCount = 1;
        private String Data = String.Empty;
        private string Command = "0008";

        public bool AllowToJoin
        {
            get;
            private set;
        }

        public bool AllowThirdParty
        {
            get;
            private set;
        }

        public IRequestProtocol RequestProtocol
        {
            get;
            set;
        }

        public PWCommandResult CommandResult
        {
            get;
            set;
        }

        public String ErrorMessage
        {
            get;
            set;
        }

        public bool ExecuteAlone
        {
            get
            {
                return false;
            }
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

        public ulong CommandHandle
        {
            get;
            set;
        }

        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendAllowNewNodesToJoinDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority
        {
            // High priority, unlike the Normal priority of the V1.0 requests in this document.
            get { return PWRequestPriority.High; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Both flags are encoded in order: join first, then third party.
            Data = RequestProtocol.BuildData(AllowToJoin, AllowThirdParty);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendAllowNewNodesToJoinTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));      

            return false;

        }
        public void AckReceived(IAckReply pvCommand)
        {
            // ACK_0 confirms joining switched off and ACK_1 confirms it switched on. For example,
            // asking for AllowToJoin true and receiving ACK_0 falls to the error branch. Success
            // also stores a result holding both flags.
            if ((pvCommand.Ack_Code == AckCode.HN_ALLOWNEWNODESTOJOIN_ACK_0 && AllowToJoin == false)
                || (pvCommand.Ack_Code == AckCode.HN_ALLOWNEWNODESTOJOIN_ACK_1 && AllowToJoin == true))
            {
                CommandResult = new PWAllowNewNodesResult(AllowToJoin, AllowThirdParty);
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                // A plain OK is an intermediate ack: the command stays open until a confirming
                // code arrives.
                RequestProtocol.CommandState = PWCommandState.WaitingResponse;
            }
            else
            {
                ErrorMessage = "Permission not set";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
        }
        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly two bools are required. All checks run before any assignment, so a rejected
            // call leaves the earlier values in place.
            if (pvParameters.Length != 2)
            {
                throw new ArgumentException("Invalid argument count. Two arguments expected");
            }
            if (!(pvParameters[0] is bool))
            {
                throw new ArgumentException("Invalid argument type. Argument [0] should be of type bool");
            }
            if (!(pvParameters[1] is bool))
            {
                throw new ArgumentException("Invalid argument type. Argument [1] should be of type bool");
            }

            AllowToJoin = (bool)pvParameters[0];
            AllowThirdParty = (bool)pvParameters[1];
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
    }
}
