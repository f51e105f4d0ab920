/*
 * Sends a schedule to the sender module in 105 parts. The first 84 parts each load one block of
 * eight schedule strings with the load-table command. The last 21 ask the module to send table
 * blocks 1 to 21. SetExtraParameters must supply the 84 blocks first; the caller then alternates
 * SendCurrentPart and PrepareNextPart, which switches the command when the part index reaches 84.
 * Load parts are confirmed by an ack. Send parts are confirmed by a schedule reply whose block
 * index must match the block just sent; success is set only on the last part, and only when every
 * send block was confirmed.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V10
{
    internal class PWSendScheduleRequestV1_0 : ISendScheduleRequest 
    {
        private const int _loadTableSize = 84;        
        private const int _sendTableSize = 21;        
        /// <summary>
        /// 84 + 21 = 105 parts, indexed 0 to 104.
        /// </summary>
        private ushort _partCount = (ushort)(_loadTableSize + _sendTableSize);
        private ushort _partIndex = 0;
        private String Data = String.Empty;
        private const string _loadTableCommand = "003B";
        private const string _sendTableCommand = "003C";
        /// <summary>
        /// Holds the load command for parts 0 to 83 and the send command from part 84 on;
        /// PostSendDelay and SendCurrentPart both branch on it.
        /// </summary>
        private string Command = _loadTableCommand;
        /// <summary>
        /// One flag per send block, at the block index minus one.
        /// </summary>
        private bool[] reply;
        /// <summary>
        /// Block index sent in the current send part; ReplyReceived compares incoming replies
        /// against it.
        /// </summary>
        private int _CurrentIndex;

        public String[][] Schedule
        {
            get;
            private set;
        }

        public IRequestProtocol RequestProtocol
        {
            get;
            set;
        }

        public PWCommandResult CommandResult
        {
            get;
            set;
        }

        public String ErrorMessage
        {
            get;
            set;
        }

        public bool ExecuteAlone
        {
            get
            { 
                return true; 
            }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex
        {
            get { return _partIndex; }
        }

        public ulong CommandHandle
        {
            get;
            set;
        }

        public int PostSendDelay
        {
            get 
            {
                if (Command == _loadTableCommand)
                {
                    return RequestProtocol.Sender.Settings.SendLoadTableDelay;
                }
                return RequestProtocol.Sender.Settings.SendTableBlockDelay;
            }
        }

        public Type ReplyType
        {
            get { return typeof(PWSendScheduleReplyV1_0); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWSendScheduleRequestV1_0() 
        {
            reply = new bool[_sendTableSize];
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            if (Command == _loadTableCommand)
            {
                // Data starts with the part index times 16 as a hex-encoded UInt16, for example 48
                // for part 3, followed by all eight strings of that block.
                Data = PWHexEncoding.UInt16ToHexString((UInt16)(PartIndex * 16));
                for (int i = 0; i < 8; i++)
                {
                    Data += Schedule[PartIndex][i];
                }
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendNewScheduleTimeout, false, new PWCommandFilterItem<IAckReply>(AckReceived));
            }
            if (Command == _sendTableCommand)
            {
                // Example: part 84 sends block 1, and part 104 sends block 21.
                _CurrentIndex = PartIndex - _loadTableSize + 1;
                Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)_CurrentIndex);
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendNewScheduleTimeout, true, new PWCommandFilterItem<ISendScheduleReply>(ReplyReceived));

            }

            // True while more parts remain; false only for the last part, 104.
            return PartIndex < PartCount - 1;
        }

        private void AckReceived(IAckReply pvCommand)
        {
            // An OK ack is accepted only during load parts. Any other code, or an ack arriving
            // during send parts, fails the whole command.
            if (pvCommand.Ack_Code == AckCode.HN_OK && PartIndex < _loadTableSize)
            {
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
            else
            {
                ErrorMessage = "Part not acked by MC";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        private void ReplyReceived(ISendScheduleReply pvCommand)
        {
            // A reply for any other block is logged and ignored, and the command state is left as
            // it is.
            if (pvCommand.BlockIndex != _CurrentIndex)
            {
                RequestProtocol.Sender.NetworkInterface.LogMessage(string.Format("(Schedule) Expecting Ack for: {0} Ack for {1} ignored", _CurrentIndex, pvCommand.BlockIndex), PWMessageType.IOWarning);
                return;
            }
            // Intermediate send parts (84 to 103) record their block and let sending go on.
            if (PartIndex >= _loadTableSize && PartIndex < PartCount - 1)
            {
                reply[pvCommand.BlockIndex - 1] = true;
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
            else if (PartIndex == PartCount - 1)
            {
                reply[pvCommand.BlockIndex - 1] = true;
                // On the last part every flag must be set. The message reports the first unset
                // zero-based index i, which is block i + 1.
                for (int i = 0;i< reply.Length;i++)
                {
                    if (!reply[i])
                    {
                        ErrorMessage = "Part " + i + " not acked by module";
                        RequestProtocol.CommandState = PWCommandState.Error;
                        return;
                    }
                }
                RequestProtocol.CommandState = PWCommandState.Success;

            }
            else
            {
                // Reached when a schedule reply arrives while still in the load parts.
                ErrorMessage = "Invalid partcount received";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }


        public void PrepareNextPart()
        {
            _partIndex++;
            // The index only grows, so the switch to the send command happens once, right after
            // part 83.
            if (_partIndex == _loadTableSize)
            {
                Command = _sendTableCommand;
            }
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Only the count is checked. The cast below succeeds only when the caller passes a
            // string[][] itself, which C# hands over as the params array unchanged; separate
            // arguments would arrive as an object[] and the cast would throw. Each block also
            // needs at least eight strings for SendCurrentPart.
            if (pvParameters.Length != _loadTableSize)
            {
                throw new ArgumentException("Argument count invalid. Array of 84 blocks expected");
            }
            else
            {
                Schedule = (string[][])pvParameters;
            }
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
