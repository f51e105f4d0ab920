/*
 * Sends an image to the target module in blocks and tracks progress from the replies.
 * SendCurrentPart derives the block count from the network interface's last prepared image size,
 * builds Data from the sender's MAC id and registers two filters: AckReceived for acknowledgements
 * and BlockReceived for per-block replies. Each block reply moves PartIndex and reports progress
 * to the handler delegate, while acknowledgements either extend the wait or end the command in
 * success or error. The request runs alone in the queue with immediate priority, and its delay and
 * timeouts come from the sender's settings.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{

    internal class PWEswImageSendRequestV1_0 : IESWSendRequest
    {

        #region private members

        /// <summary>
        /// Serves as the block count only while no image size is known; SendCurrentPart overwrites
        /// it once LastPreparedImageSize is positive.
        /// </summary>
        private ushort _partCount = 17;
        private string Data = string.Empty;
        private string Command = "000B";

        #endregion

        #region c'tor

        public PWEswImageSendRequestV1_0 () { }

        #endregion

        #region ICommand implementation

        public Protocols.Interfaces.IRequestProtocol RequestProtocol { get; set; }

        public Results.PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        #endregion

        #region IPWQueueable implementation

        public bool ExecuteAlone { get { return true; } }

        public ushort PartCount { get { return this._partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendEswImageSendDelay; } }

        public Type ReplyType { get { return typeof(PWEswImageSendReplyV1_0); } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Immediately; } }

        public Results.PWCommandResultEventArgs GetNewResultEventArgs() { return new Results.PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage); }

        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            if (this.RequestProtocol.NetworkInterface.LastPreparedImageSize > 0)
            {
                // Rounds up to whole 6400-byte blocks: 70000 bytes gives 10.9375, so 11 parts, and
                // exactly 12800 bytes gives 2.
                this._partCount = (ushort) Math.Ceiling((double) (this.RequestProtocol.NetworkInterface.LastPreparedImageSize / 6400.0));
            }
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);
            // Starts with the flash timeout; later erase acknowledgements and block replies switch
            // the wait to the between-blocks timeout.
            this.RequestProtocol.SendCommandToPort(
                this.RequestProtocol.Sender.Settings.SendEswImageSendTimeoutFlash,
                true,
                new Protocols.Base.ReceivedProto.PWCommandFilterItem<IAckReply>(AckReceived),
                new Protocols.Base.ReceivedProto.PWCommandFilterItem<IESWSendReply>(BlockReceived));
            return false;
        }

        public void PrepareNextPart() { throw new NotImplementedException(); }

        /// <summary>
        /// Extra parameters are ignored; the target comes only from the sender's MAC id.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters) { }

        public ulong GetHandle() { return this.CommandHandle; }

        #endregion

        #region ICommandVersion implementation

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion

        #region private methods

        private void BlockReceived(IESWSendReply pvCommand)
        {
            // Each block reply restarts the wait, so the whole transfer may exceed one timeout as
            // long as blocks keep arriving.
            this.RequestProtocol.ResetTimeToWait(this.RequestProtocol.Sender.Settings.SendEswImageSendTimeoutBetweenBlocks);
            // PartIndex follows the block number the module reports, not a local counter, so the
            // progress in the event args matches the reply.
            this.PartIndex = pvCommand.BlockNr;
            if (this.RequestProtocol.HandlerDelegate != null)
            {
                // A throwing handler is caught and logged so it cannot stop the transfer; when
                // NetworkInterface is null the exception is dropped without logging.
                try
                {
                    this.RequestProtocol.HandlerDelegate(this.RequestProtocol.Sender, this.CommandHandle, GetNewResultEventArgs());
                }
                catch (Exception ex)
                {
                    if (this.RequestProtocol.NetworkInterface != null)
                        this.RequestProtocol.NetworkInterface.LogMessage("Delegate error: " + ex.Message, PWMessageType.HostException);
                }
            }
        }

        private void AckReceived(IAckReply pvCommand)
        {
            switch (pvCommand.Ack_Code)
            {
                // Erasing the flash is a step, not completion; it only restarts the wait timer.
                case AckCode.HN_REMOTE_FLASH_ERASED:
                    this.RequestProtocol.ResetTimeToWait(this.RequestProtocol.Sender.Settings.SendEswImageSendTimeoutBetweenBlocks);
                    break;
                case AckCode.HN_BOOTLOAD_ABORTED:
                    ErrorMessage = "BOOTLOAD ABORTED";
                    this.RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                case AckCode.HN_BOOTLOAD_DONE:
                    this.RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                // Any other code leaves CommandState untouched, so the command keeps waiting for
                // blocks or a final code.
                default:
                    break;
            }

        }
        #endregion
    }
}
