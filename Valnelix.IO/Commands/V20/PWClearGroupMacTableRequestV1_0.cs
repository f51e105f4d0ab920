#region
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

#endregion

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// The protocol command used for cleaning group mac table
    /// From Device to Module
    /// </summary>
    internal class PWClearGroupMacTableRequestV1_0 : IClearGroupMacTableRequest
    {
        /// <summary>
        /// Request total parts needed for the command send action,
        /// This field must be set in the ctor
        /// </summary>
        private ushort _partCount = 1;

        /// <summary>
        /// Filled in by SendCurrentPart from the sender MAC and TaskId.
        /// </summary>
        private String Data = String.Empty;
        private String Command = "0058";

        public PWClearGroupMacTableRequestV1_0()
        {
        }

        /// <summary>
        /// Set only through SetExtraParameters; it stays 0 if that is never called.
        /// </summary>
        public byte TaskId { get; private set; }

        /// <summary>
        /// Returns the sender request protocol instance
        /// </summary>
        public IRequestProtocol RequestProtocol { get; set; }

        /// <summary>
        /// Returns the command result instance
        /// </summary>
        public PWCommandResult CommandResult { get; set; }

        /// <summary>
        /// Returns the error message in failures
        /// </summary>
        public String ErrorMessage { get; set; }

        /// <summary>
        /// Retrns true when this command needs to be send and processed alone ( no other interaction with execute other commands )
        /// </summary>
        public Boolean ExecuteAlone
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the maximum parts required for the full part action
        /// </summary>
        public ushort PartCount
        {
            get { return this._partCount; }
        }

        /// <summary>
        /// Returns the current part index ( 0 or higher )
        /// </summary>
        public ushort PartIndex { get; private set; }

        /// <summary>
        /// Returns the command handle
        /// </summary>
        public UInt64 CommandHandle { get; set; }

        /// <summary>
        /// Returns the delay in ms after the command was send
        /// </summary>
        public Int32 PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendClearGroupMacTableDelay; }
        }

        /// <summary>
        /// Returns the type of reply command
        /// </summary>
        public Type ReplyType
        {
            // No reply type; completion depends only on the ack passed to AckReceived.
            get { return null; }
        }

        /// <summary>
        /// Returns the default request priority
        /// </summary>
        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        /// <summary>
        /// Returns a new CommandResult instance
        /// </summary>
        /// <returns>Result instance</returns>
        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                                RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        /// <summary>
        /// Returns the command in a full string representation
        /// </summary>
        /// <returns>String to send</returns>
        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + this.Command + this.Data +
                   CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current part to the module instance
        /// </summary>
        /// <returns>False if failed to send the command</returns>
        public Boolean SendCurrentPart()
        {
            // The data carries the target MAC followed by the task id.
            this.Data = this.RequestProtocol.BuildData(RequestProtocol.Sender.MacId, TaskId);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendClearGroupMacTableTimeout,
                                              true,
                                              new IPWCommandFilterItem[]
                                                  {
                                                      new PWCommandFilterItem<IAckReply>(AckReceived)
                                                  });
            // Always returns false; the final state is set later, when the ack arrives.
            return false;
        }

        /// <summary>
        /// Prepares next part
        /// </summary>
        public void PrepareNextPart()
        {
        }

        /// <summary>
        /// Additional non static parameters
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one byte argument is required; anything else throws before TaskId changes.
            if (pvParameters.Length != 1)
            {
                throw new ArgumentException("Invalid argument count, one arguments expected");
            }
            if (!(pvParameters[0] is Byte))
            {
                throw new ArgumentException("Invalid argument type. First argument should be of type UInt64");
            }

            TaskId = (byte)pvParameters[0];
        }

        /// <summary>
        /// Returns the target mac id
        /// </summary>
        public UInt64 GetTargetMacId()
        {
            // Returns 0 when there is no request protocol or sender yet, instead of throwing.
            if (this.RequestProtocol != null)
            {
                return this.RequestProtocol.Sender != null ? this.RequestProtocol.Sender.MacId : 0UL;
            }
            return 0UL;
        }

        /// <summary>
        /// Returns the command handle
        /// </summary>
        public UInt64 GetHandle()
        {
            return CommandHandle;
        }

        /// <summary>
        /// Return the execution version
        /// </summary>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        /// <summary>
        /// Called on ack received
        /// </summary>
        private void AckReceived(IAckReply pvCommand)
        {
            // Only the clear-group-table ack means success; any other ack code that reaches this
            // filter marks the request as an error.
            if (pvCommand.Ack_Code == AckCode.HN_ACKCLEARGROUPMACTABLE)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.ErrorMessage = "Invalid ack received";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }
    }
}
