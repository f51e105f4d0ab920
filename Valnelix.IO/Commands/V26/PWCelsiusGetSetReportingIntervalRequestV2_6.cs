/*
 * Builds and sends a one-part request that either reads (get) or sets a reporting interval in
 * minutes for the sender's module, then tracks the outcome through reply callbacks.
 * SetExtraParameters fixes IsGet and IntervalMinutes first. SendCurrentPart then builds the
 * payload through the request protocol, stores it in Data and sends it with filters that route an
 * ack to AckReceived and a typed reply to ResponseReceived. Those callbacks set
 * RequestProtocol.CommandState, which GetNewResultEventArgs packs together with the result and
 * error text.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCelsiusGetSetReportingIntervalRequestV2_6 : ICelsiusGetSetReportingIntervalRequest
    {
        #region Properties

        #region Interface ICelsiusGetSetReportingIntervalRequest

        public bool IsGet { get; private set; }

        public byte IntervalMinutes { get; private set; }

        #endregion

        #region Interface ICommand

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        #endregion

        #region Interface ISendable

        public bool ExecuteAlone
        {
            get { return false; }
        }

        public ushort PartCount
        {
            get { return this._partCount; }
        }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            // Reads the delay from the sender's settings, so RequestProtocol and its Sender must
            // be set before this is queried.
            get { return this.RequestProtocol.Sender.Settings.ZeroDelay; }
        }

        public Type ReplyType
        {
            // Only a get names a reply type; a set returns null and relies on the ack alone.
            get
            {
                if (this.IsGet)
                    return typeof(PWCelsiusSetReportingIntervalReplyV2_6);
                return null;
            }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Stays 1, matching SendCurrentPart and PrepareNextPart, which treat the command as a
        /// single part.
        /// </summary>
        private ushort _partCount = 1;
        /// <summary>
        /// Empty until SendCurrentPart fills it, so a string built before that holds only the
        /// header, command code and CRC.
        /// </summary>
        private string Data = string.Empty;

        #endregion

        #region Interface ICelsiusGetSetReportingIntervalRequest

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            // Snapshots the protocol's tag, retries and state together with this command's part
            // position, result and error text at the moment of the call.
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC covers command code plus data but not the header; for example, with Data "X"
            // it is computed over "0129X", and CRLF ends the line.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Send command...
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.IsGet, this.IntervalMinutes);
            this.RequestProtocol.SendCommandToPort(
                this.RequestProtocol.Sender.Settings.StandardTimeout,
                true,
                new PWCommandFilterItem<IAckReply>(this.AckReceived),
                new PWCommandFilterItem<ICelsiusSetReportingIntervalReply>(this.ResponseReceived)
                );
            return false; // This is a one part command
        }

        private string Command = "0129";

        /// <summary>
        /// A null reply still marks success but leaves CommandResult unchanged.
        /// </summary>
        public void ResponseReceived(ICelsiusSetReportingIntervalReply pvCommand)
        {
            if (pvCommand != null)
                this.CommandResult = pvCommand.CelsiusSetReportingIntervalResult;
            this.RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // A default ack completes the command as success; HN_OK leaves the state alone so the
            // typed reply can finish it; NACK and any other code end in Error.
            switch (pvCommand.Ack_Code)
            {
                case AckCode.HN_DEFAULT_ACK:
                    {
                        this.RequestProtocol.CommandState = PWCommandState.Success;
                        break;
                    }
                case AckCode.HN_DEFAULT_NACK:
                    {
                        this.ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
                        this.RequestProtocol.CommandState = PWCommandState.Error;
                        break;
                    }
                case AckCode.HN_OK:
                    {
                        // OK request received
                        // Wait for response!
                        break;
                    }
                default:
                    {
                        this.ErrorMessage = "Invalid ACK reply";
                        this.RequestProtocol.CommandState = PWCommandState.Error;
                        break;
                    }
            }
        }

        public void PrepareNextPart()
        {
            // This is a one part command
            throw new NotSupportedException();
        }

        /// <summary>
        /// One parameter must be boxed true (get); two must start with false (set) followed by the
        /// interval; more than two throw.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length == 1)
            {
                // This has to be a GET
                if (!(pvParameters[0] is bool) || !(bool)pvParameters[0])
                    throw new ArgumentException("Only one parameter allowed if TRUE (GET)", "pvParameters");
            }
            if (pvParameters.Length == 2)
            {
                // This has to be a SET
                if (!(pvParameters[0] is bool) || (bool)pvParameters[0])
                    throw new ArgumentException("Only two parameter allowed if first FALSE (SET)", "pvParameters");
            }
            if (pvParameters.Length > 2)
                throw new ArgumentException("To many parameters.", "pvParameters");

            // With an empty array none of the checks above apply, and reading the first element
            // throws IndexOutOfRangeException.
            this.IsGet = (bool)pvParameters[0];
            if (pvParameters.Length == 2)
                this.IntervalMinutes = (byte)pvParameters[1];
        }

        #endregion

        #region Interface IPWQueueable

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion

        #region Interface IVersionedItem

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        #endregion
    }
}
