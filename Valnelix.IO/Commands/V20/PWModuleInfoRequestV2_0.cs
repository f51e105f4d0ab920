/*
 * Asks a module for its module information and hands back the result carried by the reply.
 * SendCurrentPart builds the payload from the sender's MacId and registers one filter, so only a
 * module info reply reaches ModuleInfoReceived. That method stores the reply's Result as
 * CommandResult and marks the command successful. ReplyType and Version are virtual, so derived
 * request classes can substitute their own reply type and version.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    internal class PWModuleInfoRequestV2_0 : IModuleInfoRequest
    {
        /// <summary>
        /// Single-part request; PartIndex is never set, so the event args report part 0 of 1.
        /// </summary>
        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0023";

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return false; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }

        #endregion

        #region ICommand Members

        public ulong CommandHandle { get; set; }

        #endregion

        #region IPendingCommand Members

        public int PostSendDelay
        {
            // Read from the sender's settings on each access, so RequestProtocol and its Sender
            // must already be set.
            get { return RequestProtocol.Sender.Settings.SendModuleInfoRequestDelay; }
        }

        public virtual Type ReplyType
        {
            get { return typeof(PWModuleInfoReplyV2_0); }
        }

        #endregion

        #region IQueueable Members

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        #endregion

        #region ICommand Members

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                                RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The header is added outside the CRC16, which is computed over the command code and
            // payload only.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            bool wantModuleInfoAck = true;
            // The flag passed to SendCommandToPort is true unless the network interface's base
            // version has a major number below 2; a 1.x base gives false and 2.0 gives true.
            if (RequestProtocol.Sender.NetworkInterface.BaseVersion.Major < 2)
            {
                wantModuleInfoAck = false;
            }

            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendModuleInfoRequestTimeout,wantModuleInfoAck,
                                              new PWCommandFilterItem<IModuleInfoReply>(ModuleInfoReceived));

            return false;
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotImplementedException();
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region IPWSendAbleCommand Members

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        #endregion

        #region Custom

        private void ModuleInfoReceived(IModuleInfoReply pvCommand)
        {
            // No acknowledgement filter is registered for this request, so this reply alone
            // decides the outcome, and its result object becomes the command's result.
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        #endregion
    }
}
