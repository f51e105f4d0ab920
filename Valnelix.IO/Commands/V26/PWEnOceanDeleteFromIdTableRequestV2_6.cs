/*
 * Builds and sends a version 2.6 request that asks a module to delete one EnOcean id from its id
 * table, then turns the acknowledge that comes back into a command state. The caller first
 * supplies the id through SetExtraParameters, and RequestProtocol must be set before
 * SendCurrentPart runs. SendCurrentPart encodes the sender MAC and the id into Data and passes the
 * port a filter, so a matching IAckReply reaches AckReceived. GetStringToSend frames the command
 * and that Data with a CRC. The request always has one part, so there is never a next part to
 * prepare.
 */
using System;
using System.Linq;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
namespace Valnelix.IO.Commands.V26
{
    [ProtocolVersionAttribute(2.6)]
    [CommandNumberAttribute("0015")]
    [ReplyType(null)]
    internal class PWEnOceanDeleteFromIdTableRequestV2_6 : IEnOceanDeleteFromIdTableRequest
    {
        #region IPWQueueable Members

        public UInt32 Id { get; private set; }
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

        #endregion

        #region AssemblableBase Members


        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(
                this.RequestProtocol.Tag,
                this.PartIndex,
                this.PartCount,
                this.RequestProtocol.Retries,
                this.RequestProtocol.CommandState,
                CommandResult,
                this.ErrorMessage);
        }

        #endregion


        public string GetStringToSend()
        {
            // The frame is the protocol header, then the command, then the data, then a CRC16 over
            // the command and data only, then a carriage return and line feed. Data stays empty
            // until SendCurrentPart fills it, so a frame built before then carries only the
            // command.
            return this.RequestProtocol.HeaderString + this.Command + Data + CRC16.GetCRC16(this.Command + Data) + "\r\n";
        }

        #region PWISendableCommand Members

        /// <summary>
        /// Not really MAX want PostSendDelay could vary
        /// </summary>
        public int PostSendDelay
        {
            // The delay comes from the sender's settings on each read, so changing the setting
            // takes effect on the next send.
            get { return this.RequestProtocol.Sender.Settings.SendEnOceanDeleteFromIdTableDelay; }
        }

        public Type ReplyType
        { 
            get { return null; } 
        }

        public PWRequestPriority DefaultPriority
        {
            get
            {
                return PWRequestPriority.High;
            }
        }

        /// <summary>
        /// Fixed at one, so GetNewResultEventArgs always reports a single-part command.
        /// </summary>
        private UInt16 _partCount = 1;
        #region private fields
        string Data = string.Empty;
        #endregion


        private string Command = "0115";
        #endregion

        #region ISendableCommand Members


        public bool SendCurrentPart()
        {
            this.Data = this.RequestProtocol.BuildData(RequestProtocol.Sender.MacId, this.Id);
            // The IAckReply filter sends the reply to AckReceived, which decides success or error.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanDeleteFromIdTableTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
            // Returns false after a single send.
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // Only this specific acknowledge code counts as success; any other code sets the error
            // message and the Error state.
            if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_DELETEFROMIDTABLE_ACK)
                this.RequestProtocol.CommandState = PWCommandState.Success;
            else
            {
                this.ErrorMessage = "Failed to delete EnOcean device from Id table";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }

        }


        public void PrepareNextPart()
        {
            // With one part there is no next part, so this throws.
            throw new NotSupportedException();
        }

        #endregion

        #region IPWExtraParameterCommand Members

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one boxed UInt32 is accepted. A plain int literal such as 5 fails the type
            // check and throws, so callers must pass 5u or cast to UInt32.
            if (pvParameters.Length != 1) throw new ArgumentException("Invalid argument count. One argument expected");
            if (!(pvParameters[0] is UInt32)) throw new ArgumentException("Invalid argument type. Argument [0] should be of type UInt32");
            this.Id = (UInt32)pvParameters[0];
        }

        #endregion

        #region IAssemblableCommand Members


        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion

        #region IPWIProtocolVersioning Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        #endregion
    }
}
