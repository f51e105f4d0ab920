/*
 * Builds and sends a single-part request that sets whether new nodes may join, then turns the
 * acknowledgement into a command state. The caller first passes the wanted setting through
 * SetExtraParameters, and RequestProtocol must be assigned before any member that reads it is
 * used. SendCurrentPart fills Data from AllowToJoin and hands the request to the protocol with
 * AckReceived registered as the acknowledgement filter, while GetStringToSend frames Command and
 * Data. AckReceived moves the shared CommandState to success, waiting or error, and
 * GetNewResultEventArgs reports that state.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    internal class PWAllowNewNodesToJoinRequestV1_0 : IAllowNewNodesToJoinRequest
    {
        private ushort _partCount = 1;
        /// <summary>
        /// Empty until SendCurrentPart builds it, so a frame built earlier holds only the header,
        /// command code, checksum and line end.
        /// </summary>
        private string Data = string.Empty;
        private string Command = "0008";

        #region Properties

        /// <summary>
        /// Defaults to false until SetExtraParameters sets it, so sending without parameters
        /// encodes false.
        /// </summary>
        public bool AllowToJoin { get; private set; }

        #endregion

        #region ICommand implementation

        public Protocols.Interfaces.IRequestProtocol RequestProtocol { get; set; }

        public Results.PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        #endregion

        #region IPWQueueable implementation

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return this._partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Read from the sender's settings on each access, so it throws NullReferenceException
        /// while RequestProtocol is unset.
        /// </summary>
        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendAllowNewNodesToJoinDelay; } }

        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.High; } }

        public PWCommandResultEventArgs GetNewResultEventArgs() { return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage); }

        public string GetStringToSend()
        {
            // Frame layout is header, command code, payload, CRC16 over command and payload only
            // (the header is not covered), then CR LF.
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data must be rebuilt here, before SendCommandToPort, because GetStringToSend reads
            // it and it must hold the current AllowToJoin value.
            this.Data = this.RequestProtocol.BuildData(this.AllowToJoin);
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendAllowNewNodesToJoinTimeout, true, new Protocols.Base.ReceivedProto.PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void AckReceived (IAckReply pvCommand)
        {
            // Success needs the acknowledgement to match the requested value: ACK_0 for false,
            // ACK_1 for true. For example, AllowToJoin true answered with ACK_0 falls through to
            // the error branch.
            if ((pvCommand.Ack_Code == AckCode.HN_ALLOWNEWNODESTOJOIN_ACK_0 && !AllowToJoin) ||
                (pvCommand.Ack_Code == AckCode.HN_ALLOWNEWNODESTOJOIN_ACK_1 && AllowToJoin))
            {
                this.CommandResult = new PWAllowNewNodesResult(AllowToJoin);
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                // A plain HN_OK is treated as interim and leaves the command pending for a later
                // acknowledgement.
                RequestProtocol.CommandState = PWCommandState.WaitingResponse;
            }
            else
            {
                this.ErrorMessage = "Permission not set";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart() { throw new NotImplementedException(); }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one boxed bool is accepted; any other count or type throws before
            // AllowToJoin changes.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count. One argument expected");
            if (!(pvParameters[0] is bool))
                throw new ArgumentException("Invalid argument type. Argument should be of type bool");
            this.AllowToJoin = (bool) pvParameters[0];
        }

        public ulong GetHandle() { return this.CommandHandle; }

        #endregion

        #region ICommandVersion implementation

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion
    }
}
