/*
 * Requests power meter log data for the range given by FromAbs and ToAbs, collects the replies,
 * and turns acknowledgement codes into a final command state. SetExtraParameters must supply the
 * range first, because SendCurrentPart builds the payload from the sender's MacId and both bounds.
 * SendCurrentPart then sends the frame with two reply filters. Log replies go to LogdataReceived,
 * which adds entries it has not seen to the shared PWCircleLogDataResult. AckReceived decides when
 * the command ends in success, error or timeout. The request has a single part.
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

namespace Valnelix.IO.Commands.V10
{
    internal class PWPowerMeterLogDataRequestV1_0 : IPowerMeterLogDataByAbsRequest
    {
        /// <summary>
        /// Fixed at one part and never changed in this class; PartIndex is never assigned either,
        /// so it stays 0.
        /// </summary>
        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0014";
        /// <summary>
        /// Counts the entries accepted since the last SendCurrentPart; a duplicate flash address
        /// does not increment it.
        /// </summary>
        private int _offset;

        public uint FromAbs { get; private set; }
        public uint ToAbs { get; private set; }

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

        #region ISendPendingCommand Members

        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendPowerMeterLogRequestDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWPowerMeterLogDataReplyV1_0); }
        }

        #endregion



        public PWPowerMeterLogDataRequestV1_0()
        {
            // Gives GetNewResultEventArgs a non-null result object before any part has been sent.
            CommandResult = new PWCircleLogDataResult();
        }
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
            // The CRC16 covers only the command code and payload, not the header, and CRLF ends
            // the frame.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // A fresh result and a zeroed _offset on each send keep entries from an earlier
            // attempt out of this one.
            CommandResult = new PWCircleLogDataResult();

            _offset = 0;
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, FromAbs, ToAbs);
            // Both reply types go through filters: log data to LogdataReceived and
            // acknowledgements to AckReceived.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPowerMeterLogRequestTimeout, true,
                                              new PWCommandFilterItem<IPowerMeterLogDataByAbsReply>(
                                                  LogdataReceived),
                                              new PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }


        public void LogdataReceived(IPowerMeterLogDataByAbsReply pvCommand)
        {

            PWCircleLogDataResult result = CommandResult as PWCircleLogDataResult;
            // Scans the collected entries for one with the same flash address; replies with
            // addresses A, B, A leave two entries and _offset at 2.
            for (int i = 0; i < result.LogData.Count; i++)
            {
                if (result.LogData[i].FlashAddress == pvCommand.Result.FlashAddress)
                    return;
            }
            ((PWCircleLogDataResult)CommandResult).AddEntry(pvCommand.Result);
            _offset++;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // HN_OK only acknowledges the request itself, so the state stays as it is. The other
            // known codes end the command, and an unknown code also discards the collected entries
            // by nulling CommandResult.
            if (pvCommand.Ack_Code == AckCode.HN_OK)
            {
                //do nothing, this is an ack_reply for previous request
            }
            else if (pvCommand.Ack_Code == AckCode.HN_DONE_READING_POWERMETERINFO_LOGDATA)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvCommand.Ack_Code == AckCode.HN_CANCEL_READ_POWERMETERINFO_LOGDATA)
            {
                ErrorMessage = "Error reading logdata, probably no logdata available at requested hour";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
            else if (pvCommand.Ack_Code == AckCode.HN_TIMEOUT_POWERMETERINFO_LOGDATA)
            {
                RequestProtocol.CommandState = PWCommandState.Timeout;
            }
            else
            {
                CommandResult = null;

                ErrorMessage = "Unkown error occured. Unexpected reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly two values are required, each boxed as uint: an int such as 5 fails the
            // is-uint test and throws, while 5u passes.
            if (pvParameters.Length != 2)
                throw new ArgumentException("Invalid argument count. One argument expected");
            if (!(pvParameters[0] is uint))
                throw new ArgumentException("Invalid argument type. Argument should have type uint");
            if (!(pvParameters[1] is uint))
                throw new ArgumentException("Invalid argument type. Argument should have type uint");
            FromAbs = (uint)pvParameters[0];
            ToAbs = (uint)pvParameters[1];
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region IPWSendAbleCommand Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion
    }
}
