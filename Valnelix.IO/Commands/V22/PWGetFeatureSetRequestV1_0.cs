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

namespace Valnelix.IO.Commands.V22
{
    /// <summary>
    /// The protocol command used for requesting the feature set of the given module
    /// From Device to Module
    /// </summary>
    internal class PWGetFeatureSetRequestV1_0 : IGetFeatureSetRequest
    {
        /// <summary>
        /// Request total parts needed for the command send action,
        /// This field must be set in the ctor
        /// </summary>
        private ushort _partCount = 1;

        /// <summary>
        /// Filled in by SendCurrentPart; it stays empty until then, so GetStringToSend before a
        /// send carries no MAC.
        /// </summary>
        private String Data = String.Empty;
        private String Command = "005F";

        public PWGetFeatureSetRequestV1_0()
        {
        }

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
            // Sender must be set before this is read.
            get { return RequestProtocol.Sender.Settings.SendGetFeatureSetDelay; }
        }

        /// <summary>
        /// Returns the type of reply command
        /// </summary>
        public Type ReplyType
        {
            get { return typeof (PWGetFeatureSetReplyV1_0); }
        }

        /// <summary>
        /// Returns the default request priority
        /// </summary>
        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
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
            // Layout: header, command, data, the CRC16 over command plus data only, then CR LF.
            return this.RequestProtocol.HeaderString + this.Command + this.Data +
                   CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current part to the module instance
        /// </summary>
        /// <returns>False if failed to send the command</returns>
        public Boolean SendCurrentPart()
        {
            // The data is rebuilt on every send, so it always uses the sender's current MAC.
            this.Data = this.RequestProtocol.BuildData(RequestProtocol.Sender.MacId);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendGetFeatureSetTimeout,
                                              true,
                                              new IPWCommandFilterItem[]
                                                  {
                                                      new PWCommandFilterItem<IGetFeatureSetReply>(
                                                          ReplyReceived)
                                                  });
            // Always returns false, whether or not the send went through; success arrives later,
            // through ReplyReceived.
            return false;
        }

        /// <summary>
        /// Called on reply received
        /// </summary>
        private void ReplyReceived(IGetFeatureSetReply pvReply)
        {
            // Any reply that passes the filter counts as success; its content is not checked.
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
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
    }
}
