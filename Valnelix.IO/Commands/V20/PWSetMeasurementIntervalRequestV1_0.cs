using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// Sends command 0057 with a consumption and a production interval to the sending module, in
    /// one part.
    /// </summary>
    class PWSetMeasurementIntervalRequestV1_0 : ISetMeasurementIntervalRequest
    {
        /// <summary>
        /// Always 1, so PrepareNextPart is never reached and throws if it is.
        /// </summary>
        private UInt16 _partCount = 1;
        public UInt16 ConsumptionInterval { get; private set; }
        public UInt16 ProductionInterval { get; private set; }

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
                return false;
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
                // Delay after sending comes from the sender's settings, not a constant, so it can
                // be tuned per installation.
                return this.RequestProtocol.Sender.Settings.SendSetMeasureIntervalDelay;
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
                // No typed reply object is used; the outcome is decided only in AckReceived from
                // the ack code.
                return null;
            }
        }

        private String Data = String.Empty;
        private String Command = "0057";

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
            // Frame is header, command, data, then a CRC16 over command plus data (the header is
            // not included), ended by CRLF.
            return this.RequestProtocol.HeaderString +
                this.Command +
                this.Data +
                CRC16.GetCRC16(this.Command + this.Data) +
                "\r\n";
        }

        /// <summary>
        /// Sends the current part.
        /// </summary>
        /// <returns></returns>
        public Boolean SendCurrentPart()
        {
            // Data is built at send time from the sender MAC and both intervals, so
            // SetExtraParameters must have run first.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.ConsumptionInterval, this.ProductionInterval);
            this.RequestProtocol.SendCommandToPort(
                this.RequestProtocol.Sender.Settings.SendSetMeasureIntervalTimeout,
                true,
                new PWCommandFilterItem<IAckReply>(AckReceived));

            // Returns false; success or failure is reported later through CommandState in
            // AckReceived.
            return false;
        }

        /// <summary>
        /// Acks the received.
        /// </summary>
        /// <param name="pvCommand">The command.</param>
        public void AckReceived(IAckReply pvCommand)
        {
            // Only HN_ACKSETPOWERRECORDING counts as success; any other ack code is treated as an
            // error.
            if (pvCommand.Ack_Code == AckCode.HN_ACKSETPOWERRECORDING)
            {
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.ErrorMessage = "Invalid ACK reply";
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
        /// <param name="pvParameters">The consumption and production intervals.</param>
        public void SetExtraParameters(params object[] pvParameters)
        {
            // Unboxing needs exactly UInt16 in positions 0 and 1; an int or a shorter array
            // throws.
            this.ConsumptionInterval = (UInt16)pvParameters[0];
            this.ProductionInterval = (UInt16)pvParameters[1];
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
