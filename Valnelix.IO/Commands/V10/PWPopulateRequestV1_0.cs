/*
 * Requests a device's node table one entry per part under command "0018", and collects the
 * returned MAC ids into a PWPopulateCommandResult. SendCurrentPart sets Data to the sender's MAC
 * id plus the current PartIndex and sends it with a filter that routes populate replies to
 * PopulateResponseReceived. That handler records the entry for the matching index and sets the
 * command state, and PrepareNextPart moves to the next index. GetStringToSend frames whatever Data
 * the last SendCurrentPart call set. PartCount is GlobalSettings.NCNodeTableSize, so indexes run
 * from 0 to that size minus one.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWPopulateRequestV1_0 : IPopulateRequest
    {
        private string Data = string.Empty;

        private string Command = "0018";

        #region ICommand

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        #endregion
        #region IPWSendable

        #region IPWQueueable

        public bool ExecuteAlone { get { return true; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get { return _partIndex; } }
        public ulong CommandHandle { get; set; }
        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendPopulateRequestDelay; } }
        public Type ReplyType { get { return typeof(PWPopulateReplyV1_0); } }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                    RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        #endregion



        public string GetStringToSend()
        {
            // The CRC16 covers only the command and data, not the header, and CRLF ends the frame.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        ushort _partIndex;
        /// <summary>
        /// One part per node table entry, taken once from GlobalSettings.NCNodeTableSize when the
        /// object is built.
        /// </summary>
        private ushort _partCount = (ushort)GlobalSettings.NCNodeTableSize;

        public bool SendCurrentPart()
        {
            // The index is cast to a byte, so the table index field holds values 0 to 255 only.
            Data = PWHexEncoding.UInt64ToHexString(RequestProtocol.Sender.MacId) + PWHexEncoding.UInt8ToHexString((Byte)this.PartIndex);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPopulateRequestTimeout, true, new PWCommandFilterItem<IPopulateReply>(PopulateResponseReceived));

            // Reports whether more entries remain after this one; with a table size of 32, index
            // 31 returns false.
            return PartIndex < GlobalSettings.NCNodeTableSize - 1;
        }

        public void PopulateResponseReceived(IPopulateReply pvCommand)
        {
            //Check index
            if (pvCommand.Index != this.PartIndex)
            {
                // A reply for another index is ignored, so the command state stays as it was and
                // the current part keeps waiting.
                return;
            }

            ((PWPopulateCommandResult)CommandResult).addTableEntry(pvCommand.Index, pvCommand.MacId);
            
            
            // Every entry but the last puts the command back into Sending for the next part, and
            // the last entry ends the whole command with Success.
            if (PartIndex < GlobalSettings.NCNodeTableSize - 1)
            {
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
            else
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
        }


        public void PrepareNextPart()
        {
            _partIndex++;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }
        #endregion

        #region IPWReceivable
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
        #endregion

        public PWPopulateRequestV1_0()
        {
            // PopulateResponseReceived casts CommandResult to PWPopulateCommandResult, so any
            // other type assigned through the setter makes that cast throw.
            CommandResult = new PWPopulateCommandResult();
        }

    }
}
