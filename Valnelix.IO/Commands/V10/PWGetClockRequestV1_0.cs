/*
 * Sends a single-part get-clock request and waits for the matching reply. GetStringToSend builds
 * the frame from the protocol header, the command code, the data and a CRC16 over command plus
 * data, ending with CR LF. SendCurrentPart first fills Data from the sender's MacId through the
 * request protocol. It then sends with the configured get-clock timeout and a filter that routes
 * an IGetClockReply to ClockInfoReceived. ClockInfoReceived stores the reply's result and marks
 * the command successful. ReplyType and Version are virtual so a derived version can supply a
 * different reply class.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V10
{
    class PWGetClockRequestV1_0 : IGetClockRequest 
    {
        /// <summary>
        /// Always one part, since nothing in this class changes it.
        /// </summary>
        private ushort _partCount = 1;

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendGetClockDelay; } }

        public virtual Type ReplyType { get { return typeof(PWGetClockReplyV1_0); } }

        /// <summary>
        /// Empty until SendCurrentPart assigns it, so a frame built before that carries no MAC
        /// data.
        /// </summary>
        private string Data = string.Empty;

        private string Command = "003E";

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag,
                                                PartIndex, PartCount,
                                                RequestProtocol.Retries,
                                                RequestProtocol.CommandState,
                                                CommandResult,
                                                ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC covers only command and data, not the header or the CR LF terminator.
            return RequestProtocol.HeaderString +
                   Command + Data + 
                   CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt from the sender's MacId each time a part is sent.
            this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId); 
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendGetClockTimeout, true,
                new PWCommandFilterItem<IGetClockReply>(ClockInfoReceived));

            return false;
        }

        /// <summary>
        /// Runs when the filter matches an IGetClockReply. Setting CommandState to Success here is
        /// the only place this class completes the command.
        /// </summary>
        private void ClockInfoReceived(IGetClockReply pvCommand)
        {
            CommandResult = pvCommand.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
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

        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
    }
}
