/*
 * Sends a single-part request that deletes one entry, chosen by index, from the module's EnOcean
 * parse table and maps the acknowledgement to a command state. SetExtraParameters sets the index,
 * SendCurrentPart packs the sender's MAC id and that index into Data and registers AckReceived,
 * and GetStringToSend frames the command with a CRC16 over command and payload. The request runs
 * at high priority and takes its delay and timeout from the sender's settings, so RequestProtocol
 * must be set before those members are read.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{

    internal class PWEnOceanDeleteFromParseTableRequestV2_6 : IEnOceanDeleteFromParseTableRequest
    {

        #region Private members

        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0120";

        #endregion

        #region Properties

        /// <summary>
        /// Zero until SetExtraParameters sets it, so sending without parameters packs index 0.
        /// </summary>
        public byte index { get; private set; }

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

        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendEnOceanDeleteFromParseTableDelay; } }

        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.High; } }

        public Results.PWCommandResultEventArgs GetNewResultEventArgs() { return new Results.PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage); }

        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // The order is MAC id first, then the index byte.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.index);
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendEnOceanDeleteFromParseTableTimeout, true, new Protocols.Base.ReceivedProto.PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // Only the delete-specific acknowledgement succeeds; every other code, HN_OK included,
            // ends in error, so there is no interim waiting state.
            if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_DELETEFROMPARSETABLE_ACK)
                this.RequestProtocol.CommandState = PWCommandState.Success;
            else
            {
                this.ErrorMessage = "Failed to delete entry from EnOcean parse table";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart() { throw new NotImplementedException(); }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one value boxed as a byte is accepted; an int such as 3 is rejected, so the
            // caller must cast it to byte.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count. Two arguments expected");
            if (!(pvParameters[0] is byte))
                throw new ArgumentException("Invalid argument type. Argument [0] should be of type byte");
            this.index = (byte)pvParameters[0];
        }

        public ulong GetHandle() { return this.CommandHandle; }

        #endregion

        #region ICommandVersion implementation

        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

        #endregion
    }
}
