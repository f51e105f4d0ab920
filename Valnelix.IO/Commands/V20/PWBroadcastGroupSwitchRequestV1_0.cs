/*
 * Builds and sends a one-part broadcast group switch command that carries a group MAC, up to four
 * port entries and a relay flag, and turns the device's ack into the command state.
 * SetExtraParameters must run first, because it checks and stores the MAC, relay flag and port
 * mask. SendCurrentPart then fills Data and hands the command to RequestProtocol with a filter
 * that routes an IAckReply to AckReceived, which sets Success or Error. GetStringToSend frames the
 * header, command code, Data, a CRC16 of code plus Data, and a closing CRLF. ReplyType is null, so
 * only the ack decides the outcome.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V20
{
    internal class PWBroadcastGroupSwitchRequestV1_0 : IBroadcastGroupSwitchRequest
    {
        private ushort _partCount = 1;
        /// <summary>
        /// Stays empty until SendCurrentPart runs, so a string framed before that carries only the
        /// command code and its CRC.
        /// </summary>
        private string Data = String.Empty;
        private string Command = "0047";

        public PWBroadcastGroupSwitchRequestV1_0() { }

        #region IBroadcastGroupSwitchRequest Members

        public bool RelayOpen { get; private set; }

        public ulong GroupMac { get; private set; }

        public PWPortMask PortMask { get; private set; }

        #endregion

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

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            // Read from the sender settings on every access, so RequestProtocol and its Sender
            // must be set before the delay is queried.
            get { return RequestProtocol.Sender.Settings.SendSetBroadcastGroupRelayPositionDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }
        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data +
                CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt from scratch on each call, so a repeated send does not append the
            // ports twice; the MAC comes first, then one entry per active port.
            Data = RequestProtocol.BuildData(GroupMac);
            int i = 0;
            foreach (byte portNumber in PortMaskCalculator.ActivePortNumbers(PortMask))
            {
                // The counter caps the payload at four port entries; SetExtraParameters already
                // rejects masks with more, so for accepted input every active port is written.
                if (i < 4)
                {
                    // The relay flag is inverted before encoding: RelayOpen true sends false for
                    // each port, and RelayOpen false sends true.
                    Data += RequestProtocol.BuildData(portNumber, !RelayOpen);
                    i++;
                }
            }
            RequestProtocol.SendCommandToPort(
                RequestProtocol.Sender.Settings.SendSetBroadcastGroupRelayPositionTimeout, false,
                new PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Invalid ack received";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart() { }

        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 3) throw new ArgumentException("Invalid argument count. Three arguments expected");
            if (!(pvParameters[0] is ulong)) throw new ArgumentException("Invalid first argument type. Expecting UInt64");
            if (!(pvParameters[1] is bool)) throw new ArgumentException("Invalid second argument type. Expecting bool");
            if (!(pvParameters[2] is PWPortMask)) throw new ArgumentException("Invalid third argument type. Expecting PWPortMask");
            // The values are stored before the mask checks below, so when those checks throw, the
            // properties already hold the rejected values.
            GroupMac = (ulong)pvParameters[0];
            RelayOpen = (bool)pvParameters[1];
            PortMask = (PWPortMask)pvParameters[2];
            if (PortMask == PWPortMask.None)
                throw new ArgumentException("Invalid portmask argument. Specify at least one valid portmask");
            // Example: a mask with five active ports gives a count of five and throws, while one
            // to four ports pass.
            if (PortMaskCalculator.ActivePortNumbers(PortMask).Count > 4)
                throw new ArgumentException("Too many portmasks entered. Maximum is four");
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }

}
