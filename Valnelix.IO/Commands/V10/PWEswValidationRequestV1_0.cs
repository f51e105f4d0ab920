/*
 * Builds a one-part request that asks the sender module to validate its ESW image, sends it, and
 * turns the module's answer into a command state. SendCurrentPart fills Data from the sender's MAC
 * id and registers two reply filters with the request protocol, one for acks and one for
 * validation replies. GetStringToSend frames the header, command code and data, followed by a CRC
 * and a CRLF terminator. The two handlers set ErrorMessage, CommandResult and
 * RequestProtocol.CommandState, and GetNewResultEventArgs later packs these into the event
 * arguments.
 */
using System;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Queue;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO;
using Valnelix.IO.Commands.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    internal class PWEswValidationRequestV1_0 : IESWValidateRequest
    {
        private ushort _partCount = 1;
        private string Data = string.Empty;
        /// <summary>
        /// The CRC in GetStringToSend is computed over this code together with Data.
        /// </summary>
        private string Command = "000C";

        #region Constructor

        public PWEswValidationRequestV1_0()
            : base()
        {
        }

        #endregion

        #region IESWValidateRequest Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone
        {
            get { return true; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            // Read from the sender's settings on every access, so RequestProtocol and its Sender
            // must already be set.
            get { return RequestProtocol.Sender.Settings.SendEswValidationDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWEswValidationReplyV1_0); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag,
                                            PartIndex,
                                            PartCount,
                                            RequestProtocol.Retries,
                                            RequestProtocol.CommandState,
                                            CommandResult,
                                            ErrorMessage);
        }

        /// <summary>
        /// The header is left out of the CRC. For example, header "H" and data "D" give "H000CD" +
        /// CRC16("000CD") + "\r\n". Data is empty until SendCurrentPart has run.
        /// </summary>
        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data +
                   CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt on every send from the sender's current MAC id.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            // Both filters are registered, so either an ack or a validation reply can settle the
            // command.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEswValidationTimeout, 
                                              true, 
                                              new PWCommandFilterItem<IAckReply>(AckReceived),
                                              new PWCommandFilterItem<IESWValidateReply>(EswValidationReceived));
            // Always returns false. PartCount stays 1 and PrepareNextPart throws.
            return false;
        }
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Takes no extra parameters; anything passed is ignored.
        /// </summary>
        public void SetExtraParameters(params Object[] pvParameters)
        {
        }
        #endregion

        #region IPWQueueable Members

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region ICommand Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// A null result is reported as an invalid image, and a result whose MAC id differs from
        /// the sender's is rejected. The result is stored and the state set to Success only when
        /// both checks pass.
        /// </summary>
        private void EswValidationReceived(IESWValidateReply pvCommand)
        {
            if (pvCommand.Result == null)
            {
                ErrorMessage = "Image Invalid";
                RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            if (pvCommand.Result.MacId != RequestProtocol.Sender.MacId)
            {
                ErrorMessage = "Validation received from invalid module";
                RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        private void AckReceived(IAckReply pvCommand)
        {
            // Only this ack code changes the state. Any other ack leaves it as it was, so the
            // validation reply can still settle the command.
            if (pvCommand.Ack_Code == AckCode.HN_IMAGE_CHECK_TIMEOUT)
            {
                RequestProtocol.CommandState = PWCommandState.Timeout;
            }
        }
        #endregion
    }
}
