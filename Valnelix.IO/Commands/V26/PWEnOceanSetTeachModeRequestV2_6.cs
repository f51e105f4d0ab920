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
    /// Switches the device's wireless switch teach mode on or off. It expects only an
    /// acknowledgement, so no reply type is given.
    /// </summary>
    class PWEnOceanSetTeachModeRequestV2_6 : IEnOceanSetTeachModeRequest
    {
        /// <summary>
        /// string for holding command data
        /// </summary>
        string Data = string.Empty;
        /// <summary>
        /// string for holding command number
        /// </summary>
        string Command = "0112";
        /// <summary>
        /// This command is sent as one part.
        /// </summary>
        ushort _partCount = 1;

        /// <summary>
        /// The value sent to the device; it is set only through SetExtraParameters.
        /// </summary>
        public bool IsEnabled { get; private set; }


        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether this command must be executed alone (without other commands, also not when they are complex commands) in the queueing system.
        /// </summary>
        /// <value><c>true</c> if execute alone; otherwise, <c>false</c>.</value>
        public bool ExecuteAlone
        {
            // Can share the queue with other commands.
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
            // Pauses sending after transmission, using the teach-mode delay from settings.
            get { return RequestProtocol.Sender.Settings.SendEnOceanSetTeachModeDelay; }
        }

        /// <summary>
        /// Gets the type of the reply. 
        /// This reply will be returned by the gateway if the gateway receives the correct response from the destination module.
        /// </summary>
        /// <value>The type(inheriting ICommands requested from the communication stick.</value>
        public Type ReplyType { get { return null; } }

        /// <summary>
        /// Gets the default priority of a request
        /// </summary>
        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Default; } }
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
            // The CRC16 covers the command number and data, not the header.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current command part.
        /// </summary>
        public bool SendCurrentPart()
        {
            // The flag is encoded together with the sender's mac every time the command is sent,
            // including retries.
            this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, this.IsEnabled);
            // Any acknowledgement reaches AckReceived; only the teach-mode ack code counts as
            // success.
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendEnOceanSetTeachModeTimeout, true, new PWCommandFilterItem<IAckReply>(this.AckReceived));
            return false;
        }

        /// <summary>
        /// Callback for AckReceived command
        /// </summary>
        /// <param name="pvCommand">The PW command.</param>
        public void AckReceived(IAckReply pvCommand)
        {
            // Every other ack code is treated as an error, not a result still to come.
            if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_TEACH_ACK)
                this.RequestProtocol.CommandState = PWCommandState.Success;
            else
            {
                ErrorMessage = "EnOcean Teachmode not set";
                this.RequestProtocol.CommandState = PWCommandState.Error;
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
            // Exactly one argument is required, despite what the error text says.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count. Two arguments expected");

            // Must be a boxed bool; other types are rejected.
            if (!(pvParameters[0] is bool))
                throw new ArgumentException("Invalid argument type. Argument [0] should be of type Boolean");


            this.IsEnabled = (bool)pvParameters[0];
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
    }
}
