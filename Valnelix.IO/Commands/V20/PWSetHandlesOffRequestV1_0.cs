/*
 * Sends a set-handles-off request addressed to the network interface's NCModule and waits for an
 * acknowledgement that confirms it. SendCurrentPart builds the payload from that module's MacId,
 * or from 0 when there is no NCModule, and registers only an acknowledgement filter. AckReceived
 * finds the code in the raw payload by the payload's length, or falls back to the network handle,
 * and maps the code to a command state. ExecuteAlone returns true and ReplyType returns null.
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
using Valnelix.IO.Network;

namespace Valnelix.IO.Commands.V20
{
    internal class PWSetHandlesOffRequestV1_0 : ISetHandlesOffRequest
    {
        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "004D";

        #region ISendableCommand Members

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

        #endregion

        #region ICommand Members

        public ulong CommandHandle { get; set; }

        #endregion

        #region IPendingCommand Members

        public int PostSendDelay
        {
            // Uses the SendSetMeasureIntervalDelay setting, so changing that setting also changes
            // this delay.
            get { return RequestProtocol.Sender.Settings.SendSetMeasureIntervalDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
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
            // CommandResult is never assigned in this class, so these args carry whatever a caller
            // set, which is null by default.
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                                RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            ulong macAddress = 0;
            // Without an NCModule the request is still sent, addressed with MAC 0.
            if (RequestProtocol.Sender.NetworkInterface.NCModule != null)
            {
                macAddress = RequestProtocol.Sender.NetworkInterface.NCModule.MacId;
            }
            Data = RequestProtocol.BuildData(macAddress);

            // False goes in the position where PWModuleInfoRequestV2_0 passes its
            // wantModuleInfoAck flag, and only acknowledgements are filtered.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetHandlesOnOffTimeout, false,
                                              new PWCommandFilterItem<IAckReply>(AckReceived));

            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
           
            AckCode code;
            // The payload length in hex characters decides where the four-character code sits: at
            // offset 4 for 8 or 24 characters, at offset 0 for 4 or 20. A 24-character payload,
            // for example, gives its code from characters 4 to 7.
            if (pvCommand.ReceivedProtocol.Data.Length == 8 || pvCommand.ReceivedProtocol.Data.Length == 24)
            {
                code =
                    (AckCode)
                    PWHexEncoding.
                        HexStringToInt16(
                            pvCommand.ReceivedProtocol.Data.
                                Substring(4, 4));
            }
            else if (pvCommand.ReceivedProtocol.Data.Length == 4 || pvCommand.ReceivedProtocol.Data.Length == 20)
            {
                code =
                    (AckCode)
                    PWHexEncoding.
                        HexStringToInt16(
                            pvCommand.ReceivedProtocol.Data.
                                Substring(0, 4));
            }
            else if (pvCommand.ReceivedProtocol.NetworkHandle != null)
            {
               
                // Used when the payload length matches none of those cases: the network handle
                // value, converted to ushort, is taken as the code.
                code = (AckCode)(ushort)pvCommand.ReceivedProtocol.NetworkHandle;
            }
            else
            {
                // Any other payload shape leaves no code to read, so the command fails at once.
                pvCommand.NetworkInterface.LogMessage("Invalid data format", PWMessageType.IOException);
                ErrorMessage = "Invalid data length";
                RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }


            // HN_OK only acknowledges receipt and leaves the state unchanged. HN_ACKSETHANDLESOFF
            // means success, and every other code is an error.
            if (code == AckCode.HN_OK)
            {
                //do nothing, this is an ack-reply for the set-handle-off request we send
            }
            else if (code == AckCode.HN_ACKSETHANDLESOFF)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Invalid ACK reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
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

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        #endregion
    }
}
