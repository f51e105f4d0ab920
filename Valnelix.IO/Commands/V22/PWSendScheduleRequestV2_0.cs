/*
 * Uploads an 84-block schedule and then sends 42 send-table blocks addressed to the module's MAC,
 * all as one request of 126 parts. The first 84 parts use the load-table command: each carries an
 * offset and eight schedule entries and waits for an acknowledgement. When the index reaches 84,
 * PrepareNextPart switches to the send-table command. Each of the remaining 42 parts names a block
 * number and waits for a reply, which sets that block's entry in a flag array. The final part
 * succeeds only if every flag is set.
 */
namespace Valnelix.IO.Commands.V22
{
    using System;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Protocols.Base.ReceivedProto;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal class PWSendScheduleRequestV2_0 : ISendScheduleRequest 
    {
        #region Fields (10) 

        private const int _loadTableSize    = 84;
        private const int _sendTableSize    = 42;

        private const string _loadTableCommand = "003B";
        private const string _sendTableCommand = "003C";

        /// <summary>
        /// Block number of the current send-table part, from 1 to 42, kept so that the reply can be
        /// matched against it.
        /// </summary>
        private int _CurrentIndex;
        private ushort _partCount       = _loadTableSize + _sendTableSize;
        private ushort _partIndex;

        private string Data = string.Empty;
        private string Command = _loadTableCommand;

        /// <summary>
        /// One flag per send-table block, with index 0 for block 1; all of them are checked on the
        /// last part.
        /// </summary>
        private bool[] reply;

        #endregion

        #region Constructors (1) 

        public PWSendScheduleRequestV2_0()
        { 
            reply = new bool[_sendTableSize];
        }

        #endregion

        #region Properties (11) 

        public string[][] Schedule { get; private set; }
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>Value determining if the command can will be executed <seealso cref="PWPendingAsyncList"/></summary>
        public bool ExecuteAlone
        {
            get
            {
                return true;
            }
        }
        public ushort PartCount
        { 
            get
            { 
                return this._partCount;
            }
        }

        public ushort PartIndex
        { 
            get
            { 
                return this._partIndex;
            }
        }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay 
        { 
            get 
            {
                // The delay follows the current phase, so it changes once PrepareNextPart switches
                // the command.
                if (this.Command == _loadTableCommand)
                {
                    return this.RequestProtocol.Sender.Settings.SendLoadTableDelay;
                }

                return this.RequestProtocol.Sender.Settings.SendTableBlockDelay;
            }
        }

        public Type ReplyType
        {
            get { return typeof(PWSendScheduleReplyV2_0); }
        }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        #endregion

        #region Methods (10) 

        public PWCommandResultEventArgs GetNewResultEventArgs()
        { 
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + this.Data + CRC16.GetCRC16(Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            if (this.Command == _loadTableCommand)
            {
                // The offset is the part index times 16, so part 3 gives 48; the part's eight
                // schedule entries are appended after it in order.
                this.Data = PWHexEncoding.UInt16ToHexString((ushort)(this.PartIndex * 16));
                
                for (int i = 0; i < 8; i++)
                {
                    this.Data += this.Schedule[this.PartIndex][i];
                }

                // Load-table parts wait for an acknowledgement, which AckReceived handles.
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendNewScheduleTimeout, false, 
                                                  new PWCommandFilterItem<IAckReply>(this.AckReceived));
            }

            if (this.Command == _sendTableCommand)
            {
                // Maps part 84 to block 1 and part 125 to block 42.
                this._CurrentIndex = this.PartIndex - _loadTableSize + 1;
                this.Data = RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, (byte)this._CurrentIndex);
 
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendNewScheduleTimeout, true, 
                                                  new PWCommandFilterItem<ISendScheduleReply>(this.ReplyReceived));
            }

            // True for every part except the last one, index 125.
            return this.PartIndex < this.PartCount - 1;
        }

        private void AckReceived(IAckReply pvCommand)
        { 
            // An OK acknowledgement counts only during the load-table phase; any other code, or an
            // acknowledgement arriving at index 84 or later, fails the whole request.
            if ((pvCommand.Ack_Code == AckCode.HN_OK) && (this.PartIndex < _loadTableSize))
            {
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
            else
            {
                ErrorMessage = "Part not acked by MC";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        void ReplyReceived(ISendScheduleReply pvCommand)
        {
            // A reply for a different block is logged as a warning and ignored, and the state
            // stays unchanged.
            if (pvCommand.BlockIndex != this._CurrentIndex)
            {
                this.RequestProtocol.Sender.NetworkInterface.LogMessage(string.Format("(Schedule) Expecting Ack for: {0} Ack for {1} ignored", this._CurrentIndex, pvCommand.BlockIndex), PWMessageType.IOWarning);
                return;    
            }

            if (this.PartIndex >= _loadTableSize && this.PartIndex < this.PartCount - 1)
            {
                this.reply[pvCommand.BlockIndex - 1] = true;
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
            else if (this.PartIndex == this.PartCount - 1)
            {
                this.reply[pvCommand.BlockIndex - 1] = true;
                for (int i = 0; i < this.reply.Length; i++)
                {
                    if (!this.reply[i])
                    { 
                        this.ErrorMessage = "Part " + i + " not acked by module";
                        RequestProtocol.CommandState = PWCommandState.Error;
                        return; 
                    }
                }

                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Invalid partcount received";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            this._partIndex ++;

            // After this switch, the next SendCurrentPart and PostSendDelay use the send-table
            // command.
            if (this._partIndex == _loadTableSize)
            { 
                this.Command = _sendTableCommand;
            }
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly 84 blocks are required. The argument array is cast whole to string[][], so
            // it must itself be a string[][], and each block needs at least eight entries for
            // SendCurrentPart.
            if (pvParameters.Length != _loadTableSize)
            {
                throw new ArgumentException("Argument count invalid. Array of 84 blocks expected");
            }

            this.Schedule = (string[][])pvParameters;
        }

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        /// <summary>Implemented to comply with the <seealso cref="ICommand"/> interface</summary>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }
        #endregion
    }
}
