/*
 * Sends raw EnOcean data, given as hex strings, to the device as one high-priority request and
 * reports success from an acknowledgement code. SetExtraParameters must run first: it validates
 * the data and optional-data strings and derives a header from their byte counts. SendCurrentPart
 * wraps the header, data and optional data in PWStringData, builds the payload with the sender's
 * MAC id, and sends with an IAckReply filter. AckReceived sets Success for the raw-message ack
 * code and Error otherwise.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V26
{
    class PWEnOceanSendRawDataRequestV2_6 : IEnOceanSendRawDataRequest
    {
        #region IEnOceanSendRawDataRequest Members

        /// <summary>
        /// Set only by SetExtraParameters. It is eight hex characters: the data length, the
        /// optional length and a trailing 01.
        /// </summary>
        public string EnoceanHeader { get; private set; }

        public string EnoceanSendData { get; private set; }

        public string EnoceanOptionalData { get; private set; }

        #endregion
        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public UInt64 CommandHandle { get; set; }

        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendEnOceanSendRawDataDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }
        #endregion

        #region ISendableCommand Members

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(
                RequestProtocol.Tag,
                PartIndex,
                PartCount,
                RequestProtocol.Retries,
                RequestProtocol.CommandState,
                CommandResult,
                ErrorMessage
            );
        }

        private ushort _partCount = 1;
        private string Data = String.Empty;
        private string Command = "0110";

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Each field is sized by its character count before its text is set. BuildData
            // receives them in the order header, data, optional data, which differs from the order
            // they are built here.
            var lEnoceanSendData = new PWStringData(EnoceanSendData.Length);
            lEnoceanSendData.SetData(EnoceanSendData);

            var lEnoceanOptionalData = new PWStringData(EnoceanOptionalData.Length);
            lEnoceanOptionalData.SetData(EnoceanOptionalData);

            var lEnoceanHeader = new PWStringData(EnoceanHeader.Length);
            lEnoceanHeader.SetData(EnoceanHeader);

            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, lEnoceanHeader, lEnoceanSendData,
                lEnoceanOptionalData);
            // The timeout, like the post-send delay, comes from the sender's EnOcean raw-data
            // settings.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanSendRawDataTimeout, true,
                new PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // Any other ack code sets a fixed error message and the Error state.
            if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_SENDRAWMESSAGE_ACK)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Failed to send EnOcean data";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 2)
                throw new ArgumentException("Invalid argument count. Two arguments expected");

            // Checks run in order, so the first failing argument decides the exception.
            // EnoceanSendData is already assigned if a later check throws.
            if (!(pvParameters[0] is string))
                throw new ArgumentException("Invalid argument type. Argument [0] should be of type String");

            EnoceanSendData = (string) pvParameters[0];

            // Both strings need an even character count because each pair of characters is counted
            // as one byte when the header is derived.
            if (EnoceanSendData.Length%2 != 0)
                throw new ArgumentException("Invalid argument value. Argument [0] should have a even number of characters");

            if (!(pvParameters[1] is string))
                throw new ArgumentException("Invalid argument type. Argument [1] should be of type String");

            EnoceanOptionalData = (string) pvParameters[1];

            if (EnoceanOptionalData.Length%2 != 0)
                throw new ArgumentException("Invalid argument value. Argument [1] should have a even number of characters");

            UInt16 numDataBytes = (UInt16) (EnoceanSendData.Length/2);
            Byte numOptionalBytes = (Byte) (EnoceanOptionalData.Length/2);

            // Example: data "A5B6C7" (3 bytes) with empty optional data gives "0003" + "00" + "01"
            // = "00030001".
            EnoceanHeader = numDataBytes.ToString("X4") + numOptionalBytes.ToString("X2") + "01";
        }

        public UInt64 GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
        #endregion
    }
}
