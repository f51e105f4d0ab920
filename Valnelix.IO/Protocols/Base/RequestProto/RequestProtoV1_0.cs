using System;
using System.Text;
using System.Threading;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Protocols.Base.RequestProto
{
    /// <summary>
    /// Sends one command for version 1.0 of the base protocol and follows it to its final state:
    /// queue, send the frame, wait for the stick's acknowledgement (one of FirstMCAcks), hand the
    /// replies to the command's filter items through PWCommandFilterV1_0, and time out when no
    /// final state is reached. A result handler may ask for a retry; the command is then queued
    /// again.
    /// </summary>
    internal class RequestProtoV1_0 : ProtoV1_0, IRequestProtocol
    {
        /// <summary>
        /// Frame start; the receive buffers look for the same four bytes.
        /// </summary>
        private const string HEADER = "\x05\x05\x03\x03";

        private readonly object _filterSyncObject = new object();
        private readonly object _listenLock = new object();
        private readonly object _commandStateLock = new object();
        private readonly ManualResetEvent _ackSyncObject = new ManualResetEvent(false);
        private PWCommandState _commandState = PWCommandState.Init;
        private PWCommandFilterV1_0 _filter;
        private bool _listening;
        private bool _checkCommandAck;
        private volatile bool _partDone;
        private int _timeToWait;
        private NetworkHandleCallbackDelegate _netHandler;

        public RequestProtoV1_0(PWModuleInterface pvSender, ISendableCommand pvCommand)
        {
            Sender = pvSender;
            SendableCommand = pvCommand;
            NetworkInterface = pvSender.NetworkInterface;
            Priority = pvCommand.DefaultPriority;
        }

        #region IRequestProtocol properties

        public ISendableCommand SendableCommand { get; set; }

        public PWModuleInterface Sender { get; set; }

        public object Tag { get; set; }

        public PWRequestPriority Priority { get; set; }

        public ushort Retries { get; set; }

        public bool Retry { get; set; }

        public PWCommandResultHandler HandlerDelegate { get; set; }

        public PWNetworkInterface NetworkInterface { get; set; }

        public string HeaderString
        {
            get { return HEADER; }
        }

        public object FilterSyncObject
        {
            get { return _filterSyncObject; }
        }

        public ManualResetEvent AckSyncObject
        {
            get { return _ackSyncObject; }
        }

        public object CommandStateLock
        {
            get { return _commandStateLock; }
        }

        /// <summary>
        /// Setting the state reports it to the result handlers. A final state, or Sending while
        /// waiting for a response (a multi-part command's part is answered), first releases the
        /// wait in ProcessNextPart; when a handler sets Retry on a failed state the command is
        /// queued again.
        /// </summary>
        public PWCommandState CommandState
        {
            get
            {
                lock (_commandStateLock)
                {
                    return _commandState;
                }
            }
            set
            {
                PWCommandResultEventArgs lvArgs;
                lock (_commandStateLock)
                {
                    if (_commandState == value && IsFinal(value))
                    {
                        return;
                    }
                    if (value == PWCommandState.Sending && _commandState == PWCommandState.WaitingResponse)
                    {
                        _partDone = true;
                    }
                    _commandState = value;
                    lvArgs = SendableCommand.GetNewResultEventArgs();
                }

                if (IsFinal(value) || _partDone)
                {
                    Filter.FinalStateReached();
                }

                if (GlobalSettings.WriteCommandStateChangesToDebug && NetworkInterface != null)
                {
                    NetworkInterface.LogMessage(string.Format("{0} {1}: {2}", SendableCommand.GetType().Name, SendableCommand.CommandHandle, value), PWMessageType.DebugRequestStateChange);
                }

                PWCommandResultHandler lvHandler = HandlerDelegate;
                if (lvHandler != null)
                {
                    try
                    {
                        lvHandler(Sender, SendableCommand.CommandHandle, lvArgs);
                    }
                    catch (Exception ex)
                    {
                        if (NetworkInterface != null)
                        {
                            NetworkInterface.LogMessage("Delegate error: " + ex.Message, PWMessageType.HostException);
                        }
                    }
                }

                Retry = lvArgs.Retry;
                if (Retry && (value == PWCommandState.Timeout || value == PWCommandState.Error))
                {
                    Retries++;
                    Enqueue(NetworkInterface);
                }
            }
        }

        #endregion

        /// <summary>
        /// The filter that matches replies for this command; created on first use.
        /// </summary>
        protected PWCommandFilterV1_0 Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = CreateFilter();
                }
                return _filter;
            }
        }

        protected virtual PWCommandFilterV1_0 CreateFilter()
        {
            return new PWCommandFilterV1_0(SendableCommand);
        }

        internal static bool IsFinal(PWCommandState pvState)
        {
            return pvState == PWCommandState.Success || pvState == PWCommandState.Timeout || pvState == PWCommandState.Error
                || pvState == PWCommandState.Canceled || pvState == PWCommandState.ErrorQueuing;
        }

        #region Queueing

        public void SetDefaultParameters(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            Tag = tag;
            HandlerDelegate = resultHandler;
            Priority = priority == PWRequestPriority.Default ? SendableCommand.DefaultPriority : priority;
        }

        public void Enqueue(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            CommandState = PWCommandState.Queued;
            if (!pvNetworkInterface.EnqueueRequest(SendableCommand))
            {
                SendableCommand.ErrorMessage = "Request queue refused the command";
                CommandState = PWCommandState.ErrorQueuing;
            }
        }

        public void EnqueueRealTime(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            CommandState = PWCommandState.Queued;
            if (!pvNetworkInterface.EnqueueRequestRealTime(SendableCommand))
            {
                SendableCommand.ErrorMessage = "Request queue refused the command";
                CommandState = PWCommandState.ErrorQueuing;
            }
        }

        #endregion

        #region Sending

        public bool ProcessNextPart()
        {
            bool lvMoreParts = ProcessPart();
            // In parallel mode the request queue keeps the post-send delay itself.
            if (!lvMoreParts && SendableCommand.PostSendDelay > 0 && NetworkInterface != null && NetworkInterface.SendingMode == PWSendingMode.Serial)
            {
                Thread.Sleep(SendableCommand.PostSendDelay);
            }
            return lvMoreParts;
        }

        public bool ProcessNextPart(NetworkHandleCallbackDelegate _NetHandler)
        {
            _netHandler = _NetHandler;
            try
            {
                return ProcessPart();
            }
            finally
            {
                // The queue waits for this call; a command that never reached the stick still
                // releases it.
                CallNetHandler();
            }
        }

        /// <summary>
        /// Sends the current part and waits until the command reaches a final state or the time
        /// given to SendCommandToPort passes. True when another part follows.
        /// </summary>
        private bool ProcessPart()
        {
            if (CommandState == PWCommandState.Canceled)
            {
                return false;
            }

            bool lvMoreParts;
            try
            {
                lvMoreParts = SendableCommand.SendCurrentPart();
            }
            catch (Exception ex)
            {
                StopListening();
                if (!IsFinal(CommandState))
                {
                    SendableCommand.ErrorMessage = ex.Message;
                    CommandState = PWCommandState.Error;
                }
                return false;
            }

            if (!IsFinal(CommandState) && !_partDone && !Filter.WaitForFinalState(_timeToWait) && !IsFinal(CommandState) && !_partDone)
            {
                if (string.IsNullOrEmpty(SendableCommand.ErrorMessage))
                {
                    SendableCommand.ErrorMessage = NetworkInterface.IsPortOpen ? "No reply received in time" : "Port closed";
                }
                CommandState = PWCommandState.Timeout;
            }
            StopListening();

            if (lvMoreParts && (_partDone || CommandState == PWCommandState.Success))
            {
                SendableCommand.PrepareNextPart();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the command's frame. With pvCheckCommandAck the stick must acknowledge it before
        /// replies are accepted; without, replies are accepted at once. pvTimeout is the time the
        /// command then has to reach its final state.
        /// </summary>
        public void SendCommandToPort(int pvTimeout, bool pvCheckCommandAck = true, params IPWCommandFilterItem[] pvItems)
        {
            _timeToWait = pvTimeout;
            _checkCommandAck = pvCheckCommandAck;
            _partDone = false;

            _ackSyncObject.Reset();
            Filter.Clear();
            Filter.ResetResetEvents();
            if (pvItems != null)
            {
                Filter.AddFilterItems(pvItems);
            }
            // Replies that came in before the filter items were added may go on now.
            ReleaseAckReply();

            StartListening();
            BeforeSend();
            CommandState = PWCommandState.Sending;
            if (!pvCheckCommandAck)
            {
                // Set before the frame goes out, since the reply may come in at once.
                CommandState = PWCommandState.WaitingResponse;
                NetworkInterface.SendCommandToPort(SendableCommand);
                // Without a reply to wait for, the frame sent is the whole command.
                if (pvItems == null || pvItems.Length == 0)
                    CommandState = PWCommandState.Success;
                CallNetHandler();
                return;
            }
            NetworkInterface.SendCommandToPort(SendableCommand);

            if (!Filter.WaitCommandAck(Sender.Settings.WaitForAckTimeout))
            {
                lock (_commandStateLock)
                {
                    if (_commandState != PWCommandState.Sending)
                    {
                        return;
                    }
                }
                SendableCommand.ErrorMessage = NetworkInterface.IsPortOpen ? "No acknowledge from the stick (" + AckCode.MC_NO_ACK + ")" : "Port closed (" + AckCode.MC_PORT_CLOSED + ")";
                CommandState = PWCommandState.Timeout;
            }
            CallNetHandler();
        }

        /// <summary>
        /// Called by the reply handling when the stick has acknowledged the frame.
        /// </summary>
        public void CommandAckReceived()
        {
            Filter.CommandAckReceived();
        }

        public void ResetTimeToWait(int pvNewTimeToWait)
        {
            _timeToWait = pvNewTimeToWait;
            Filter.ResetTimeToWait(pvNewTimeToWait);
        }

        public void WaitAckReply()
        {
            _ackSyncObject.WaitOne(Sender.Settings.WaitForAckTimeout, false);
        }

        public void ReleaseAckReply()
        {
            _ackSyncObject.Set();
        }

        /// <summary>
        /// Hook for protocol versions that keep per-send state.
        /// </summary>
        protected virtual void BeforeSend()
        {
        }

        /// <summary>
        /// Hook for protocol versions that read more from the stick's acknowledgement.
        /// </summary>
        protected virtual void OnStickAck(IReceivedProtocol pvReceived)
        {
        }

        private void CallNetHandler()
        {
            NetworkHandleCallbackDelegate lvHandler = _netHandler;
            _netHandler = null;
            if (lvHandler != null)
            {
                lvHandler();
            }
        }

        private void StartListening()
        {
            lock (_listenLock)
            {
                if (!_listening)
                {
                    NetworkInterface.OnCommandReceived += NetworkInterface_OnCommandReceived;
                    _listening = true;
                }
            }
        }

        private void StopListening()
        {
            // Not the filter lock: result handlers run under that one on the receiving thread.
            lock (_listenLock)
            {
                if (_listening && NetworkInterface != null)
                {
                    NetworkInterface.OnCommandReceived -= NetworkInterface_OnCommandReceived;
                }
                _listening = false;
            }
        }

        /// <summary>
        /// While the frame waits for the stick's acknowledgement an ack with one of FirstMCAcks is
        /// that acknowledgement; everything else goes to the filter.
        /// </summary>
        private void NetworkInterface_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            IReceivedProtocol lvReceived = e.ReceivedProtocol;
            if (_checkCommandAck && CommandState == PWCommandState.Sending && lvReceived.CommandInterface == typeof(IAckReply))
            {
                lvReceived.FillSentAndReceived(typeof(IAckReply), SendableCommand);
                IAckReply lvAck = lvReceived.ReceivedCommand as IAckReply;
                if (lvAck != null && FirstMCAcks.Contains(lvAck.Ack_Code))
                {
                    if (lvAck.Ack_Code == AckCode.HN_OK)
                    {
                        OnStickAck(lvReceived);
                        CommandState = PWCommandState.WaitingResponse;
                    }
                    else
                    {
                        SendableCommand.ErrorMessage = "Stick refused the command: " + lvAck.Ack_Code;
                        CommandState = PWCommandState.Error;
                    }
                    CommandAckReceived();
                    return;
                }
                lvReceived.SentCommand = null;
                lvReceived.ReceivedCommand = null;
            }

            Filter.NotifyFilter(lvReceived);
        }

        #endregion

        /// <summary>
        /// Writes each value as hex text the way the command expects it: unsigned integers big
        /// endian at their full width, bool as 01/00, BCD and string data as they are.
        /// </summary>
        public string BuildData(params object[] pvObjects)
        {
            StringBuilder lvBuilder = new StringBuilder();
            foreach (object lvObject in pvObjects)
            {
                if (lvObject is ulong)
                    lvBuilder.Append(PWHexEncoding.UInt64ToHexString((ulong)lvObject));
                else if (lvObject is uint)
                    lvBuilder.Append(PWHexEncoding.UInt32ToHexString((uint)lvObject));
                else if (lvObject is int)
                    lvBuilder.Append(PWHexEncoding.UInt32ToHexString(unchecked((uint)(int)lvObject)));
                else if (lvObject is ushort)
                    lvBuilder.Append(PWHexEncoding.UInt16ToHexString((ushort)lvObject));
                else if (lvObject is short)
                    lvBuilder.Append(PWHexEncoding.UInt16ToHexString(unchecked((ushort)(short)lvObject)));
                else if (lvObject is byte)
                    lvBuilder.Append(PWHexEncoding.UInt8ToHexString((byte)lvObject));
                else if (lvObject is sbyte)
                    lvBuilder.Append(PWHexEncoding.UInt8ToHexString(unchecked((byte)(sbyte)lvObject)));
                else if (lvObject is bool)
                    lvBuilder.Append((bool)lvObject ? "01" : "00");
                else if (lvObject is BCD)
                    lvBuilder.Append(((BCD)lvObject).Data);
                else if (lvObject is PWStringData)
                    lvBuilder.Append(((PWStringData)lvObject).StringValue);
                else if (lvObject is string)
                    lvBuilder.Append((string)lvObject);
                else if (lvObject is byte[])
                    lvBuilder.Append(BitConverter.ToString((byte[])lvObject).Replace("-", string.Empty));
                else
                    throw new ArgumentException("Unknown type for (BuildData): " + (lvObject == null ? "null" : lvObject.GetType().Name));
            }
            return lvBuilder.ToString();
        }

        new public string ToString()
        {
            return PWToStringObject.TypeToString(this);
        }
    }
}
