/*
 * Extends the command filter for version 2.0 request protocols, adding network-handle matching to
 * both acks and replies. NotifyFilter repeats the WaitingResponse check, then sends acks to
 * NotifyFilterAckPart and every other packet to NotifyFilterCommandPart. Accepted packets go to
 * the _resultHandlers list, which takes the place of the base list in AddFilterItem and Clear. The
 * base wait and event methods are used unchanged. A 102 status ack can end the command with
 * Timeout; for an NC sender, only the second such ack does.
 */
namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    using System;
    using System.Collections.Generic;
    using Commands.Interfaces;
    using Commands.Interfaces.Receivable;
    using DataTypes;
    using Interfaces;
    using RequestProto;
    using Utilities;

    internal class PWCommandFilterV2_0 : PWCommandFilterV1_0
    {
        private readonly List<IPWCommandFilterItem> _resultHandlers;
        /// <summary>
        /// Counts 102 status acks that carry this command's handle and come from an NC sender; it
        /// is reset to zero when the Timeout state is set.
        /// </summary>
        private int m_102AckCount;

        public PWCommandFilterV2_0(ISendableCommand pvOwner) : base(pvOwner)
        {
            this._resultHandlers = new List<IPWCommandFilterItem>();
        }

        public override void NotifyFilter(IReceivedProtocol pvReceived)
        {
            lock (this._owner.RequestProtocol.CommandStateLock)
            {
                if (this._owner.RequestProtocol.CommandState != PWCommandState.WaitingResponse)
                {
                    return;
                }
            }

            if (pvReceived.CommandInterface == typeof(IAckReply))
            {
                this.NotifyFilterAckPart(pvReceived);
            }
            else
            {
                this.NotifyFilterCommandPart(pvReceived);
            }
        }

        /// <summary>
        /// Parses the ack and decides whether it belongs to this command. It then either handles a
        /// 102 status or passes the ack to the result handlers; a rejected ack is unparsed and
        /// unbound from the packet.
        /// </summary>
        private void NotifyFilterAckPart(IReceivedProtocol pvReceived)
        {
            RequestProtoV2_0 r = this._owner.RequestProtocol as RequestProtoV2_0;

            pvReceived.FillSentAndReceived(pvReceived.CommandInterface, this._owner);

            try
            {
                pvReceived.ReceivedCommand.ParseData();
            }
            catch (Exception e)
            {
                r.NetworkInterface.LogMessage("Error occured when parsing the received ack. Exception: " + e.Message, PWMessageType.IOException);
                this._owner.ErrorMessage = "Error occured when parsing the received ack";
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
                //sent macs are equal ad network handle equal (network handle is allways !=0 here) In case of poll station commands received ack is 8 byte only having target mac of Circle
                if ((r.Sender.MacId == ack.SourceMac.Value) && (r.NetworkHandle != null && ack.ReceivedProtocol.NetworkHandle == r.NetworkHandle.Value))
                {
                    // With a source MAC, both the MAC and the network handle must match, unless
                    // the command turns handles on or off, in which case any ack is accepted.
                    acceptCommand = true;
                }
                else if (TypeChecking.ClassImplementsInterface(r.SendableCommand.GetType(), typeof(ISetHandlesOn)) || TypeChecking.ClassImplementsInterface(r.SendableCommand.GetType(), typeof(ISetHandlesOff)))
                {
                    //Exception Circle + setseperatehandles => do not check the source mac or network handle,
                    acceptCommand = true;
                }
                else
                {
                    acceptCommand = false;
                }
            }
            else // sender's mac isn't given
            {
                // Without a source MAC, the ack is accepted when this command has no handle or a
                // zero handle, or when the packet's handle equals the command's handle.
                if (r.NetworkHandle == null || r.NetworkHandle.Value == 0) //if command is circle broadcast or network handle isn't set for this command => accept command
                {
                    acceptCommand = true;
                }
                else if (r.NetworkHandle != null && pvReceived.NetworkHandle != null && pvReceived.NetworkHandle.Value == r.NetworkHandle.Value) //if 2.0
                {
                    acceptCommand = true;
                }
                else
                {
                    acceptCommand = false;
                }
            }

            if (acceptCommand)
            {
                lock (this._owner.RequestProtocol.FilterSyncObject)
                {
                    //Check if the 102 ack contains the current command's network handle (that's more safe and not enforced by the protocol)
                    if (GlobalSettings.CheckTimeoutAck && r.NetworkHandle != null
                        && pvReceived.NetworkHandle != null && pvReceived.NetworkHandle == r.NetworkHandle.Value
                        && (pvReceived.ReceivedCommand as IAckReply).Ack_Code == AckCode.HN_STATUS_102)
                    {
                        // A 102 ack carrying this command's handle, with CheckTimeoutAck on, ends
                        // the command with Timeout. For an NC sender the first one is absorbed:
                        // the count goes from 0 to 1 and returns, and the next ack makes it 2 and
                        // times out.
                        if (this._owner.RequestProtocol.Sender.ModuleType == PWModuleType.NC)
                        {
                            this.m_102AckCount++;
                            if (this.m_102AckCount < 2)
                            {
                                return;
                            }
                        }

                        this._owner.ErrorMessage = "MC reported undeliverable";
                        this.m_102AckCount = 0;
                        this._owner.RequestProtocol.CommandState = PWCommandState.Timeout;
                    }
                    else
                    {
                        // With CheckTimeoutAck off, 102 acks are dropped before reaching the
                        // handlers; with it on, a 102 ack that failed the handle test above
                        // reaches the handlers like any other ack.
                        if (!GlobalSettings.CheckTimeoutAck && ack.Ack_Code == AckCode.HN_STATUS_102)
                        {
                            return;
                        }

                        foreach (IPWCommandFilterItem item in this._resultHandlers)
                        {
                            item.CallDelegate(pvReceived.ReceivedCommand);
                        }
                    }
                }
            }
            else
            {
                //UndoParseData called to reset the ack received for the next request-reply processing. NetworkHandle is already set above in Ack, so ok to set it below as null
                ack.UndoParseData();
                // Clearing both command references undoes the FillSentAndReceived binding made
                // above.
                pvReceived.SentCommand = null;
                pvReceived.ReceivedCommand = null;
            }
        }

        private void NotifyFilterCommandPart(IReceivedProtocol pvReceived)
        {
            // A reply must match the expected ReplyType and carry a network handle; a reply
            // without a handle is only traced.
            if (this._owner.ReplyType != null && TypeChecking.ClassImplementsInterface(this._owner.ReplyType, pvReceived.CommandInterface))
            {
                if (pvReceived.NetworkHandle != null)
                {
                    RequestProtoV2_0 r = this._owner.RequestProtocol as RequestProtoV2_0;

                    // The reply's handle must equal this command's handle, except when the reply
                    // type is an IESWSendReply, which skips the handle check.
                    if ((r.NetworkHandle != null && r.NetworkHandle == pvReceived.NetworkHandle) || TypeChecking.ClassImplementsInterface(this._owner.ReplyType, typeof(IESWSendReply)))
                    {
                        pvReceived.FillSentAndReceived(pvReceived.CommandInterface, this._owner);

                        try
                        {
                            pvReceived.ReceivedCommand.ParseData();
                        }
                        catch (Exception e)
                        {
                            r.NetworkInterface.LogMessage("Error occured when parsing the received command. Exception: " + e.Message, PWMessageType.IOException);
                            this._owner.ErrorMessage = "Error occured when parsing the received command";
                            this._owner.RequestProtocol.CommandState = PWCommandState.Error;

                            return;
                        }

                        lock (this._owner.RequestProtocol.FilterSyncObject)
                        {
                            // As in the base class, the lock is released while WaitAckReply blocks
                            // so that handlers can be registered, and it is retaken before they
                            // are called.
                            if (this._resultHandlers.Count == 0 || (this._resultHandlers.Count == 1 && this._resultHandlers[0].GetFilterType() == typeof(IAckReply)))
                            {
                                System.Diagnostics.Trace.WriteLine("Filter's not set, command received!!! Waiting until filter filled.");

                                System.Threading.Monitor.Exit(this._owner.RequestProtocol.FilterSyncObject);
                                this._owner.RequestProtocol.WaitAckReply();
                                System.Threading.Monitor.Enter(this._owner.RequestProtocol.FilterSyncObject);

                                System.Diagnostics.Trace.WriteLine("End wait");
                            }

                            foreach (IPWCommandFilterItem filteritem in this._resultHandlers)
                            {
                                filteritem.CallDelegate(pvReceived.ReceivedCommand);
                            }
                        }
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Filter: Received command has no network handle");
                }
            }
        }

        public override void AddFilterItems(IPWCommandFilterItem[] pvFilterItems)
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                foreach (IPWCommandFilterItem item in pvFilterItems)
                {
                    this.AddFilterItem(item);
                }
            }
        }

        /// <summary>
        /// Handlers are accepted only when the request protocol is a RequestProtoV2_0; otherwise
        /// the command goes to Error and the item is not added.
        /// </summary>
        public override void AddFilterItem(IPWCommandFilterItem pvFilterItem)
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                RequestProtoV2_0 r = this._owner.RequestProtocol as RequestProtoV2_0;

                if (r == null)
                {
                    this._owner.RequestProtocol.NetworkInterface.LogMessage("Request protocol must be of version 2.0", PWMessageType.IOException);
                    this._owner.RequestProtocol.CommandState = PWCommandState.Error;

                    return;
                }

                this._resultHandlers.Add(pvFilterItem);
            }
        }

        /// <summary>
        /// Clears only this class's handler list; this class never adds to the base list.
        /// </summary>
        public override void Clear()
        {
            lock (this._owner.RequestProtocol.FilterSyncObject)
            {
                this._resultHandlers.Clear();
            }
        }

        protected override void DisposeFilter(bool disposing)
        {
            base.DisposeFilter(disposing);
        }
    }
}
