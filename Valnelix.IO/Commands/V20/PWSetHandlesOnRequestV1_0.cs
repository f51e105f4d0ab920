using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// Command 004E sent alone in the queue, with the NC module MAC as its only data.
    /// </summary>
    class PWSetHandlesOnRequestV1_0 : ISetHandlesOnRequest
    {
        private UInt16 _partCount = 1;

        #region ISendableCommand Members

        /// <summary>
        /// Gets or sets the request protocol.
        /// </summary>
        /// <value>The request protocol.</value>
        public IRequestProtocol RequestProtocol { get; set; }

        /// <summary>
        /// Gets or sets the command result.
        /// </summary>
        /// <value>The command result.</value>
        public PWCommandResult CommandResult { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public String ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether [execute alone].
        /// </summary>
        /// <value><c>true</c> if [execute alone]; otherwise, <c>false</c>.</value>
        public Boolean ExecuteAlone
        {
            get
            {
                // True, so the queue runs this command with nothing else in flight.
                return true;
            }
        }

        /// <summary>
        /// Gets the count of parts required to send this command
        /// </summary>
        /// <value>The part count.</value>
        public UInt16 PartCount
        {
            get
            {
                return this._partCount;
            }
        }

        /// <summary>
        /// Gets or sets the index of the part.
        /// </summary>
        /// <value>The index of the part.</value>
        public UInt16 PartIndex { get; private set; }

        /// <summary>
        /// Gets or sets the command handle.
        /// </summary>
        /// <value>The command handle.</value>
        public UInt64 CommandHandle { get; set; }

        /// <summary>
        /// Gets the delay in ms
        /// </summary>
        /// <value>The post send delay.</value>
        public int PostSendDelay
        {
            get
            {
                return this.RequestProtocol.Sender.Settings.SendSetHandlesOnOffDelay;
            }
        }

        /// <summary>
        /// Gets the type of the reply.
        /// </summary>
        /// <value>The type of the reply.</value>
        public Type ReplyType
        {
            get
            {
                return null;
            }
        }

        private String Data = String.Empty;
        private String Command = "004E";

        /// <summary>
        /// Gets the default priority.
        /// </summary>
        /// <value>The default priority.</value>
        public PWRequestPriority DefaultPriority
        {
            get
            {
                return PWRequestPriority.Normal;
            }
        }

        /// <summary>
        /// Gets the new result event args.
        /// </summary>
        /// <returns></returns>
        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs
                (this.RequestProtocol.Tag,
                this.PartIndex,
                this.PartCount,
                this.RequestProtocol.Retries,
                this.RequestProtocol.CommandState,
                this.CommandResult,
                this.ErrorMessage);
        }

        /// <summary>
        /// Gets the string to send.
        /// </summary>
        /// <returns>The string to send.</returns>
        public String GetStringToSend()
        {
            return this.RequestProtocol.HeaderString +
                this.Command + this.Data +
                CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        /// <summary>
        /// Sends the current part.
        /// </summary>
        /// <returns></returns>
        public Boolean SendCurrentPart()
        {
            ulong MacId;
            // Without an NC module the MAC falls back to 0 rather than failing the send.
            if (this.RequestProtocol.Sender.NetworkInterface.NCModule == null)
            {
                MacId = 0;
            }
            else
            {
                MacId = this.RequestProtocol.Sender.NetworkInterface.NCModule.MacId;
            }
            this.Data = this.RequestProtocol.BuildData(MacId);
            this.RequestProtocol.SendCommandToPort(
                this.RequestProtocol.Sender.Settings.SendSetHandlesOnOffTimeout,
                false, 
                new PWCommandFilterItem<IAckReply>(AckReceived));

            return false;
        }

        /// <summary>
        /// Acks the received.
        /// </summary>
        /// <param name="pvCommand">The command.</param>
        /// <exception cref="System.FormatException">Invalid data format</exception>
        public void AckReceived(IAckReply pvCommand)
        {
            AckCode AckCode;
            // The ack code sits at offset 4 when data is 8 or 24 characters long, and at offset 0
            // when it is 4 or 20 (each code is 4 hex chars).
            if (pvCommand.ReceivedProtocol.Data.Length == 8 || pvCommand.ReceivedProtocol.Data.Length == 24)
            {
                AckCode = (AckCode)PWHexEncoding.HexStringToInt16((pvCommand.ReceivedProtocol.Data.Substring(4, 4)));
            }
            else if (pvCommand.ReceivedProtocol.Data.Length == 4 || pvCommand.ReceivedProtocol.Data.Length == 20)
            {
                AckCode = (AckCode)PWHexEncoding.HexStringToInt16((pvCommand.ReceivedProtocol.Data.Substring(0, 4)));
            }
            else if (pvCommand.ReceivedProtocol.NetworkHandle != null || pvCommand.ReceivedProtocol.NetworkHandle != null && pvCommand.ReceivedProtocol.Data.Length == 16)
            {
                AckCode = (AckCode)pvCommand.ReceivedProtocol.NetworkHandle;
            }
            else
            {
                // Data of any other length with no network handle throws instead of setting an
                // error state.
                throw new FormatException("Invalid data format");
            }
            
            // HN_OK leaves CommandState as it is, so the command keeps waiting until the timeout
            // or a later ack.
            if (AckCode == AckCode.HN_OK)
            {
                // This is sometimes directly send by the stick. In that case we wait for more data, which will probably be ACKSETHANDLESON.
            }
            else if (AckCode == AckCode.HN_ACKSETHANDLESON)
            {
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                // Any code other than HN_OK or HN_ACKSETHANDLESON ends the command with an error.
                this.ErrorMessage = "Handles not switched off";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        /// <summary>
        /// Prepares the next part.
        /// </summary>
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the extra parameters.
        /// </summary>
        /// <param name="pvParameters">The PV parameters.</param>
        public void SetExtraParameters(params object[] pvParameters)
        {
            // Takes no parameters; calling this always throws, so callers must not pass extras for
            // this command.
            throw new NotSupportedException();
        }

        #endregion
        
        #region IPWQueueable Members

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <returns></returns>
        public UInt64 GetHandle()
        {
            return this.CommandHandle;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        #endregion

    }

}
