/*
 * Sends a single-part reset request addressed only by the sender's MAC id and maps the
 * acknowledgement to a command state. SendCurrentPart builds Data, then sends with the standard
 * timeout and AckReceived registered as the acknowledgement filter, and GetStringToSend frames
 * Command and Data with a CRC16. The request takes no extra parameters and produces no result
 * object, so callers learn the outcome from CommandState and ErrorMessage in the event args.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCircleOverloadResetRequestV2_6 : IPWCircleOverloadResetRequest
    {
        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "013C";

        #region ICommandVersion implementation

        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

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
        /// Uses the ZeroDelay setting from the sender's settings and, like the other settings-based
        /// members, needs RequestProtocol set first.
        /// </summary>
        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.ZeroDelay; } }

        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWCommandResultEventArgs GetNewResultEventArgs() { return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage); }

        public string GetStringToSend()
        {
            // The CRC16 covers the command code and payload but not the header.
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data must be filled before SendCommandToPort, because GetStringToSend reads it to
            // carry the target MAC id.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.StandardTimeout, true, new Protocols.Base.ReceivedProto.PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            switch (pvCommand.Ack_Code)
            {
                // The default ACK means success and the default NACK means error, while HN_OK
                // leaves the state unchanged so the command keeps waiting for a final code.
                case AckCode.HN_DEFAULT_ACK :
                    this.RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_DEFAULT_NACK :
                    this.ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
                    this.RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                case AckCode.HN_OK :
                    break;
                // Any unexpected code ends the command in error.
                default :
                    this.ErrorMessage = "Invalid ACK reply";
                    this.RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }

        public void PrepareNextPart() { throw new NotImplementedException(); }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Throws only when more than one parameter is passed; zero or one are accepted and
            // ignored.
            if (pvParameters.Length > 1)
                throw new ArgumentException("No Parameters expected", "pvParameters");
        }

        public ulong GetHandle() { return CommandHandle; }


        #endregion
    }
}
