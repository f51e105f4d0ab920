using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// This class implements the remove node protocol functionality
    /// </summary>
    class PWRemoveNodeRequestV1_0 : IRemoveNodeRequest
    {
        /// <summary>
        /// string for holding command data
        /// </summary>
        string Data = string.Empty;
        /// <summary>
        /// string for holding command number
        /// </summary>
        string Command = "001C";
        /// <summary>
        /// This request is sent as one part, so PrepareNextPart is never expected to run.
        /// </summary>
        ushort _partCount = 1;

        /// <summary>
        /// Gets the Unique device Identifier of the valnelix module to be removed.
        /// </summary>
        /// <value>The module mac (Unique device Identifier).</value>
        public ulong MacId { get; private set; }

        /// <summary>
        /// Holds the reply result so GetNewResultEventArgs can report it, whether the removal
        /// succeeded or failed.
        /// </summary>
        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether this command must be executed alone (without other commands, also not when they are complex commands) in the queueing system.
        /// </summary>
        /// <value><c>true</c> if execute alone; otherwise, <c>false</c>.</value>
        public bool ExecuteAlone
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the number of parts that're to be sent and received for this command to complete.
        /// </summary>
        /// <value>The part count.</value>
        public ushort PartCount
        {
            get { return _partCount; }
        }

        /// <summary>
        /// Gets the index of the command part used for sending protocol implementations.
        /// </summary>
        /// <value>The index of the sending command part.</value>
        public ushort PartIndex { get; private set; }
        /// <summary>
        /// Gets the command handle.
        /// </summary>
        /// <value>The command handle.</value>
        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        public IRequestProtocol RequestProtocol { get; set; }

        /// <summary>
        /// Gets the amount of time (milliseconds) that the sending system will be paused (not sending commands) after this command is transmitted successfully, giving the module the opportunity to complete the update. Usable for requests only.
        /// </summary>
        /// <value>The post send delay in milliseconds.</value>
        public int PostSendDelay
        {
            // Sending pauses for the configured remove-node delay after transmission, giving the
            // network time to drop the node before the next command goes out.
            get { return RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkDelay; }
        }

        /// <summary>
        /// Gets the type of the reply. 
        /// This reply will be returned by the gateway if the gateway receives the correct response from the destination module.
        /// </summary>
        /// <value>The type(inheriting ICommands requested from the communication stick.</value>
        public Type ReplyType { get { return typeof(PWRemoveNodeReplyV1_0); } }

        /// <summary>
        /// Gets the default priority of a request
        /// </summary>
        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
        /// <summary>
        /// Gets the Result class.
        /// </summary>
        /// <returns></returns>
        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex, this.PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }
        /// <summary>
        /// Gets the string to send for this command and part
        /// </summary>
        /// <returns>string containing command data and header</returns>
        public string GetStringToSend()
        {
            // Frame layout is header, command number, data, CRC16 over command and data only, then
            // CRLF. The header is not part of the checksum.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current command part.
        /// </summary>
        public bool SendCurrentPart()
        {
            // Data is rebuilt on every send from the coordinator module mac followed by the mac to
            // remove, so a retry always carries the current values.
            this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.NetworkInterface.NCModule.MacId, this.MacId);
            // Waits for the remove-node reply using the remove-node timeout; RemoveNodeReceived
            // decides whether the command succeeded.
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkTimeout, true, new PWCommandFilterItem<IRemoveNodeReply>(RemoveNodeReceived));
            // Returns false, as the other single-part requests in this library do.
            return false;
        }

        public void RemoveNodeReceived(IRemoveNodeReply pvCommand)
        {
            // The result is stored in both branches, so callers can inspect the reply even when
            // the node was not removed.
            if (pvCommand.Result.Removed == true)
            {
                this.CommandResult = pvCommand.Result;
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.CommandResult = pvCommand.Result;
                this.ErrorMessage = "Could not remove node from network for unkown reason";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        /// <summary>
        /// Prepares the next command part.
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public void PrepareNextPart()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Sets the extra parameters that're required for this command part.
        /// </summary>
        /// <param name="pvParameters">The parameters.</param>
        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one argument is required: the mac of the node to remove, boxed as a ulong.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count");

            // Another integer type boxed in the array fails here, even if its value would fit in a
            // ulong.
            if (!(pvParameters[0] is ulong))
                throw new ArgumentException("Invalid argument type(s). UInt64 expected");

            this.MacId = (ulong)pvParameters[0];
        }


        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <returns></returns>
        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        /// <summary>
        /// Gets the version that this command class implements.
        /// </summary>
        /// <value>The version.</value>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
