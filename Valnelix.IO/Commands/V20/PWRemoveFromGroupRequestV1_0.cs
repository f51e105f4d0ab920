/*
 * Sends a single-part request that removes the target module from a broadcast group and maps the
 * acknowledgement to a command state. SetExtraParameters must supply the group MAC id and task id
 * before SendCurrentPart, which packs the sender's MAC id, those two values and a trailing zero
 * into Data and registers AckReceived for acknowledgements. No result object is produced; success
 * or failure is carried only by CommandState and ErrorMessage. GetTargetMacId exposes the sender's
 * MAC id without throwing while the protocol is not yet attached.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V20
{
    internal class PWRemoveFromGroupRequestV1_0 : IRemoveFromGroupRequest
    {

        #region Private members
        
        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0046";

        #endregion

        #region Properties

        /// <summary>
        /// Zero until SetExtraParameters runs, as is TaskId.
        /// </summary>
        public UInt64 GroupMacId { get; private set; }

        public byte TaskId { get; private set; }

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

        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendRemoveFromBroadcastGroupDelay; } }

        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWCommandResultEventArgs GetNewResultEventArgs() { return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage); }

        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // The fourth value is always zero, cast explicitly so a UInt64 rather than an int is
            // passed to BuildData.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.GroupMacId, this.TaskId, (UInt64) 0);
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendRemoveFromBroadcastGroupTimeout, true, new Protocols.Base.ReceivedProto.PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void PrepareNextPart() { throw new NotImplementedException(); }

        public void SetExtraParameters(params object[] pvParameters) 
        {
            // Type checks use the exact boxed type, so the caller must pass a UInt64 and a byte;
            // an int literal such as 5 for the task id is rejected.
            if (pvParameters.Length != 2)
                throw new ArgumentException("Invalid argument count, two arguments expected");
            if (!(pvParameters[0] is UInt64))
                throw new ArgumentException("Invalid argument type. First argument should be of type UInt64");
            if (!(pvParameters[1] is byte))
                throw new ArgumentException("Invalid argument type. First argument should be of type UInt64");

            this.GroupMacId = (UInt64)pvParameters[0];
            this.TaskId = (byte)pvParameters[1];
        }

        public UInt64 GetTargetMacId()
        {
            // Returns 0 instead of throwing while RequestProtocol or its Sender is unset.
            if (RequestProtocol != null)
                if (RequestProtocol.Sender != null)
                    return RequestProtocol.Sender.MacId;
            return 0;
        }

        public ulong GetHandle() { return this.CommandHandle; }

        #endregion

        #region ICommandVersion implementation

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion

        private void AckReceived(IAckReply pvAck)
        {
            // Only HN_GROUPMAC_REMOVED counts as success, and CommandResult is cleared in every
            // branch.
            if (pvAck.Ack_Code == AckCode.HN_GROUPMAC_REMOVED)
            {
                this.CommandResult = null;
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvAck.Ack_Code == AckCode.HN_GROUPMAC_NOT_REMOVED)
            {
                this.CommandResult = null;
                this.ErrorMessage = "Module not removed from broadcast group";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
            else
            {
                // Any other code, HN_OK included, ends the command in error instead of leaving it
                // waiting.
                this.CommandResult = null;
                this.ErrorMessage = "Invalid ACK reply";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }
    }
}
