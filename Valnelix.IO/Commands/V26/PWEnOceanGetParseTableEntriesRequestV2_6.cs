using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V26
{
    /// <summary>
    /// Reads one entry from the parse table, chosen by index; the reply carries the result.
    /// </summary>
    class PWEnOceanGetParseTableEntriesRequestV2_6 : IEnOceanGetParseTableEntriesRequest
    {
        /// <summary>
        /// string for holding command data
        /// </summary>
        string Data = string.Empty;
        /// <summary>
        /// string for holding command number
        /// </summary>
        string Command = "0122";
        /// <summary>
        /// A single request and reply pair.
        /// </summary>
        ushort _partCount = 1;

        /// <summary>
        /// The table index sent in the request; it is set only through SetExtraParameters.
        /// </summary>
        public Byte Index { get; private set; }


        public IRequestProtocol RequestProtocol { get; set; }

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
        /// Gets the amount of time (milliseconds) that the sending system will be paused (not sending commands) after this command is transmitted successfully, giving the module the opportunity to complete the update. Usable for requests only.
        /// </summary>
        /// <value>The post send delay in milliseconds.</value>
        public int PostSendDelay
        {
            // Pauses sending after transmission, using the parse-table delay from settings.
            get { return RequestProtocol.Sender.Settings.SendEnOceanGetParseTableEntriesDelay; }
        }

        /// <summary>
        /// Gets the type of the reply. 
        /// This reply will be returned by the gateway if the gateway receives the correct response from the destination module.
        /// </summary>
        /// <value>The type(inheriting ICommands requested from the communication stick.</value>
        public Type ReplyType { get { return typeof(PWEnOceanGetParseTableEntriesReplyV2_6); } }

        /// <summary>
        /// Gets the default priority of a request
        /// </summary>
        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.High; } }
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
            // Frame layout is header, command number, data, CRC16 over command and data, then
            // CRLF.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current command part.
        /// </summary>
        public bool SendCurrentPart()
        {
            // The payload is the sender's mac followed by the table index.
            this.Data = RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.Index);
            // The reply filter is registered for the entries reply, not for an acknowledgement;
            // AckReceived is not wired to it here.
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendEnOceanGetParseTableEntriesTimeout, true, new PWCommandFilterItem<IEnOceanGetParseTableEntriesReply>(this.EnOceanGetParseTableEntriesReceived));
            return false;
        }

        /// <summary>
        /// Callback for AckReceived command
        /// </summary>
        /// <param name="pvCommand">The PW command.</param>
        public void AckReceived(IAckReply pvCommand)
        {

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
            // Exactly one argument: the table index, as a byte.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count. One arguments expected");

            // An int holding a small value is rejected; the argument must be a boxed byte.
            if (!(pvParameters[0] is byte))
                throw new ArgumentException("Invalid argument type. Argument [0] should be of type byte");


            this.Index = (byte)pvParameters[0];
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
            get { return new PWSimpleVersion(2, 6); }
        }

        public void EnOceanGetParseTableEntriesReceived(IEnOceanGetParseTableEntriesReply pvCommand)
        {
            // Any matching reply marks success; its contents are not checked here.
            this.CommandResult = pvCommand.Result;
            this.RequestProtocol.CommandState = PWCommandState.Success;

        }
    }
}
