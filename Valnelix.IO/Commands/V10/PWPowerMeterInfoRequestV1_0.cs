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
    /// Requests power meter information from the module that sends it; the request carries only
    /// that module's mac.
    /// </summary>
    class PWPowerMeterInfoRequestV1_0 : IPowerMeterInfoRequest
    {
        /// <summary>
        /// string for holding command data
        /// </summary>
        string Data = string.Empty;
        /// <summary>
        /// string for holding command number
        /// </summary>
        string Command = "0012";

        /// <summary>
        /// Set by the factory; every member below that reads settings or the sender depends on it
        /// being assigned.
        /// </summary>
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
        /// A single part: one request gets one reply.
        /// </summary>
        private ushort _partCount = 1;
        /// <summary>
        /// Gets the number of parts that're to be sent and received for this command to complete.
        /// </summary>
        /// <value>The part count.</value>
        public ushort PartCount
        {
            get { return this._partCount; }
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
            // Pause after transmission, taken from the sender's settings.
            get { return RequestProtocol.Sender.Settings.SendPowerMeterInfoDelay; }
        }

        /// <summary>
        /// Gets the type of the reply. 
        /// This reply will be returned by the gateway if the gateway receives the correct response from the destination module.
        /// </summary>
        /// <value>The type(inheriting ICommands requested from the communication stick.</value>
        public Type ReplyType { get { return typeof(PWPowerMeterInfoReplyV1_0); } }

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
            // Same framing as the other requests: the CRC16 covers the command number and data,
            // not the header.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current command part.
        /// </summary>
        public bool SendCurrentPart()
        {
            // The payload is only the sender's mac; no extra parameters are used.
            this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            // The command completes only when a power meter info reply arrives, or when the
            // configured timeout runs out.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPowerMeterInfoRequestTimeout, true, new PWCommandFilterItem<IPowerMeterInfoReply>(PowerMeterInfoReceived));
            return false;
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
            // This command takes no extra parameters.
            throw new NotImplementedException();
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

        public void PowerMeterInfoReceived(IPowerMeterInfoReply pvCommand)
        {
            // Any reply that matches the filter counts as success; its contents are not checked
            // here.
            this.CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
