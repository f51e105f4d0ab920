/*
 * Matches incoming packets to one outstanding sendable command and wakes the thread waiting on it.
 * The owner registers filter items, and NotifyFilter runs once per received packet. It drops the
 * packet unless the request protocol is WaitingResponse, checks acks by source MAC and replies by
 * reply type and MAC, and passes accepted commands to every filter item. Two manual-reset events
 * separate the ack phase (WaitCommandAck/CommandAckReceived) from the final state
 * (WaitForFinalState/FinalStateReached). ResetResetEvents clears both before the filter is reused,
 * and FilterSyncObject on the request protocol guards the filter list.
 */
namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Commands.Interfaces;
    using Commands.Interfaces.Receivable;
    using DataTypes;
    using Interfaces;
    using RequestProto;
    using Utilities;

    internal class PWCommandFilterV1_0 : IDisposable
    {
        /// <summary>
        /// Slice length in milliseconds used by WaitForFinalState, so the port state and the
        /// remaining time are rechecked at least once per slice.
        /// </summary>
        protected const int PART_SIZE = 1000;
        protected ISendableCommand _owner;
        private readonly List<IPWCommandFilterItem> _Filters = new List<IPWCommandFilterItem>(capacity: 3);
        protected ManualResetEvent _CommandDone = new ManualResetEvent(initialState: false);
        protected ManualResetEvent _CommandAckDone = new ManualResetEvent(initialState: false);
        private bool disposed;
        /// <summary>
        /// Remaining wait time in milliseconds; WaitForFinalState counts it down, and
        /// ResetTimeToWait can change it from another thread during the wait to extend or shorten
        /// it.
        /// </summary>
        protected int _WaitForFinalStateTimeout = 1000;

        public PWCommandFilterV1_0(ISendableCommand pvOwner)
        {
            this._owner = pvOwner;
        }
        public void ResetResetEvents()
        {
            this._CommandDone.Reset();
            this._CommandAckDone.Reset();
        }

        /// <summary>
        /// Waits in slices of up to PART_SIZE until FinalStateReached is called, the port closes or
        /// the time runs out. Example: 2500 waits 1000, 1000, then 500, and returns false after the
        /// third slice unless signalled. A zero or negative timeout returns false at once without
        /// looking at the event.
        /// </summary>
        public bool WaitForFinalState(int pvTimeout)
        {
            this._WaitForFinalStateTimeout = pvTimeout;

            while (this._WaitForFinalStateTimeout > 0)
            {
                if (GlobalSettings.WriteTimeoutDataToDebug
                    && this._owner != null
                    && this._owner.RequestProtocol.NetworkInterface != null)
                {
                    RequestProtoV2_0 pw = this._owner.RequestProtocol as RequestProtoV2_0;
                    this._owner.RequestProtocol.NetworkInterface.LogMessage(
                        string.Format("TTL L{0} N{1}: {2}",
                        this._owner.CommandHandle,
                        pw != null ? pw.NetworkHandle.ToString() : "-1",
                        this._WaitForFinalStateTimeout),
                    PWMessageType.DebugRequestStateTTL);
                }

                // A closed port ends the wait early with false rather than sleeping out the rest
                // of the timeout.
                if (!this._owner.RequestProtocol.NetworkInterface.IsPortOpen)
                {
                    return false;
                }

                if (this._CommandDone.WaitOne(Math.Min(this._WaitForFinalStateTimeout, PART_SIZE), false))
                {
                    return true;
                }

                // Clamping at zero ends the loop; because the field is used rather than a local, a
                // ResetTimeToWait call takes effect on the next pass.
                this._WaitForFinalStateTimeout = Math.Max(this._WaitForFinalStateTimeout - PART_SIZE, 0);
            }

            return false;
        }
        public void ResetTimeToWait(int pvNewTimeToWait)
        {
            this._WaitForFinalStateTimeout = pvNewTimeToWait;
        }

        public bool WaitCommandAck(int pvTimeout)
        {
            return this._CommandAckDone.WaitOne(pvTimeout, false);
        }

        public void FinalStateReached()
        {
            this._CommandDone.Set();
        }

        public void CommandAckReceived()
        {
            this._CommandAckDone.Set();
        }

        /// <summary>
        /// The state lock is held only for the WaitingResponse check, so the state can change while
        /// the packet is processed afterwards; packets arriving in any other state are ignored.
        /// </summary>
        public virtual void NotifyFilter(IReceivedProtocol pvReceived)
        {
            lock (this._owner.RequestProtocol.CommandStateLock)
            {
                if (this._owner.RequestProtocol.CommandState != PWCommandState.WaitingResponse)
                {
                    return;
                }
            }

            // Ack path: the packet is bound to this command and parsed; a parse failure or a
            // result that is not an IAckReply puts the command into the Error state.
            if (pvReceived.CommandInterface == typeof(IAckReply))
            {
                RequestProtoV1_0 r = this._owner.RequestProtocol as RequestProtoV1_0;

                pvReceived.FillSentAndReceived(pvReceived.CommandInterface, this._owner);

                try
                {
                    pvReceived.ReceivedCommand.ParseData();
                }
                catch (Exception e)
                {
                    this._owner.RequestProtocol.NetworkInterface.LogMessage("Parsing the packet failed. Packet dropped. Exception: " + e.Message, PWMessageType.IOException);
                    this._owner.ErrorMessage = "Parsing the packet failed. Packet dropped.";
                    this._owner.RequestProtocol.CommandState = PWCommandState.Error;

                    return;
                }

                IAckReply ack = pvReceived.ReceivedCommand as IAckReply;
                bool acceptCommand = false;

                if (ack == null)
                {
                    this._owner.RequestProtocol.NetworkInterface.LogMessage("Ack could not be casted. This should not happen", PWMessageType.IOException);
                    this._owner.ErrorMessage = "Ack could not be casted.";
                    this._owner.RequestProtocol.CommandState = PWCommandState.Error;

                    return;
                }

                //sender's mac is given
                if (ack.SourceMac != null)
                {
                    //sent macs are equal
                    if (r.Sender.MacId == ack.SourceMac.Value)
                    {
                        // An ack whose source MAC equals the sender's MAC is accepted, as is an
                        // ack with no source MAC at all.
                        acceptCommand = true;
                    }
                    else if (TypeChecking.ClassImplementsInterface(r.SendableCommand.GetType(), typeof(ISetHandlesOn))
                        || TypeChecking.ClassImplementsInterface(r.SendableCommand.GetType(), typeof(ISetHandlesOff)))
                    {
                        //Exception Circle + setseperatehandles => do not check the source mac, 
                        acceptCommand = true;
                    }
                    else
                    {
                        // Any other source MAC is ignored: the ack has been parsed, but no filter
                        // item runs and the command state is left as it is.
                        acceptCommand = false;
                    }
                }
                else
                {
                    acceptCommand = true;
                }

                if (acceptCommand)
                {
                    // Filter items run under FilterSyncObject so the list cannot change while they
                    // are being called.
                    lock (this._owner.RequestProtocol.FilterSyncObject)
                    {
                        foreach (IPWCommandFilterItem filteritem in this._Filters)
                        {
                            filteritem.CallDelegate(pvReceived.ReceivedCommand);
                        }
                    }
                }
            }else if (this._owner.ReplyType != null && TypeChecking.ClassImplementsInterface(this._owner.ReplyType, pvReceived.CommandInterface))
            {
                // Reply path, taken when the owner's expected ReplyType implements the packet's
                // command interface; a packet that matches neither path is ignored.
                pvReceived.FillSentAndReceived(pvReceived.CommandInterface, this._owner);

                try
                {
                    pvReceived.ReceivedCommand.ParseData();
                }
                catch (Exception e)
                {
                    this._owner.RequestProtocol.NetworkInterface.LogMessage("Parsing the packet failed. Packet dropped. Exception: " + e.Message, PWMessageType.IOException);
                    this._owner.ErrorMessage = "Parsing the packet failed. Packet dropped.";
                    this._owner.RequestProtocol.CommandState = PWCommandState.Error;

                    return;
                }
                
                //If received mac is 0000000000000000 this indicates receiving part of double responses for non circle 2.0 device (e.g. Switch)
                //Don't drop packet! For example in case power module switch command c000 returns two responses in which second response has 0000000000000000 mac
                if (!(pvReceived.ReceivedMac == 0UL || pvReceived.SentCommand.RequestProtocol.Sender.MacId == 0UL))
                {
                    // The MACs are compared only when both are nonzero; a mismatch drops the
                    // packet with a warning and leaves the command state unchanged.
                    if (pvReceived.ReceivedMac != pvReceived.SentCommand.RequestProtocol.Sender.MacId)
                    {
                        this._owner.RequestProtocol.NetworkInterface.LogMessage("Packet dropped because sent mac didnt match with received mac", PWMessageType.IOWarning);
                        return;
                    }
                }

                lock (this._owner.RequestProtocol.FilterSyncObject)
                {
                    // A reply can arrive before the result handlers are registered, while the list
                    // is empty or holds only the ack handler. The lock is released while
                    // WaitAckReply blocks so that AddFilterItem can take it and add handlers, and
                    // it is reacquired before the list is walked.
                    if (this._Filters.Count == 0 || (this._Filters.Count == 1 && this._Filters[0].GetFilterType() == typeof(IAckReply)))
                    {
                        System.Diagnostics.Trace.WriteLine("Filter's not set, command received!!! Waiting until filter filled.");

                        System.Threading.Monitor.Exit(this._owner.RequestProtocol.FilterSyncObject);
                        this._owner.RequestProtocol.WaitAckReply();
                        System.Threading.Monitor.Enter(this._owner.RequestProtocol.FilterSyncObject);

                        System.Diagnostics.Trace.WriteLine("End wait");
                    }
                    foreach (IPWCommandFilterItem filteritem in this._Filters)
                    {
                        filteritem.CallDelegate(pvReceived.ReceivedCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Every change to the filter list takes FilterSyncObject; the lock is reentrant, so
        /// AddFilterItems can call this while already holding it.
        /// </summary>
        public virtual void AddFilterItem(IPWCommandFilterItem pvFilterItem)
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                this._Filters.Add(pvFilterItem);
            }
        }
        public virtual void AddFilterItems(IPWCommandFilterItem[] pvFilterItems)
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                foreach (IPWCommandFilterItem item in pvFilterItems)
                {
                    this.AddFilterItem(item);
                }
            }
        }

        public virtual void Clear()
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                this._Filters.Clear();
            }
        }

        public void Dispose()
        {
            this.DisposeFilter(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both events are closed only on explicit disposal and then set to null, so any wait or
        /// signal after Dispose fails; the disposed flag makes later calls do nothing.
        /// </summary>
        protected virtual void DisposeFilter(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this._CommandAckDone.Close();
                    this._CommandDone.Close();
                    this._CommandAckDone = null;
                    this._CommandDone = null;
                }

                this.disposed = true;
            }
        }
    }
}
