/*
 * Queues outgoing commands for one network interface. There is one real-time queue and five
 * priority queues, and a worker thread drains them. Every instance registers in a shared static
 * list when it is constructed and leaves it on Dispose, so the static lookup and cancel methods
 * can reach all live queues. Producers call Enqueue or EnqueueRealTime, which signal the worker.
 * Dequeue always prefers real-time commands, then takes from the highest-priority normal queue
 * whose head is not already Sending. Dispose nulls both queues, and the null checks then make
 * later enqueue and dequeue calls return false or null.
 */
using System.Collections.Generic;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Workers;

namespace Valnelix.IO.Queue
{
    internal abstract class PWRequestQueue : PWAbstractWorkerThread
    {
        /// <summary>
        /// This is the registry of live queues, and it is also the lock for the static methods.
        /// Those methods take this lock first and then each instance's locker, so nothing should
        /// take them in the opposite order.
        /// </summary>
        protected static LinkedList<PWRequestQueue> _RequestQueueInstances = new LinkedList<PWRequestQueue>();

        /// <summary>
        /// Queues are searched in registration order, and the first command with a matching handle
        /// supplies fresh result event args. The method returns null when no queue holds that
        /// handle.
        /// </summary>
        public static PWCommandResultEventArgs GetRequestStatus(ulong CommandHandle)
        {
            lock (_RequestQueueInstances)
            {
                foreach (var q in _RequestQueueInstances)
                {
                    var cmd = q.GetRequest(CommandHandle);
                    if (cmd != null)
                        return cmd.GetNewResultEventArgs();
                }
                return null;
            }
        }

        /// <summary>
        /// The real-time queue is searched before the normal queues, and the first match is
        /// returned.
        /// </summary>
        protected virtual ISendableCommand GetRequest(ulong CommandHandle)
        {
            lock (locker)
            {
                ISendableCommand result = null;

                result = _RealTimeQueue.GetItemByHandler(CommandHandle);
                if (result != null)
                    return result;

                foreach (var q in _NormalQueues.Values)
                {
                    result = q.GetItemByHandler(CommandHandle);
                    if (result != null)
                        return result;
                }
                return null;

            }
        }

        /// <summary>
        /// The method stops at the first queue whose Cancel succeeds. It returns false when no
        /// queue removed a not-yet-cancelled command with this handle.
        /// </summary>
        public static bool CancelRequest(ulong CommandHandle)
        {
            lock (_RequestQueueInstances)
            {
                foreach (var q in _RequestQueueInstances)
                {
                    if (q.Cancel(CommandHandle))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Every registered queue has its normal queues drained. The method always returns true.
        /// </summary>
        public static bool CancelAll()
        {
            lock (_RequestQueueInstances)
            {
                foreach (var q in _RequestQueueInstances)
                {
                    q.CancelAllRequest();
                }
                return true;
            }
        }

        /// <summary>
        /// Only queues bound to this exact interface instance (reference equality) are drained. The
        /// method returns true even when none matched.
        /// </summary>
        public static bool CancelAll(PWNetworkInterface pvNetworkInterface)
        {
            lock (_RequestQueueInstances)
            {
                foreach (var q in _RequestQueueInstances)
                {
                    if (q.NetworkInterface == pvNetworkInterface)
                        q.CancelAllRequest();
                }
                return true;
            }
        }

        protected PWNetworkInterface NetworkInterface { get; private set; }

        protected object locker = new object();
        /// <summary>
        /// There is one bounded queue per priority, and all five are created in the constructor.
        /// Every priority reached through the dictionary indexer must be one of those five keys.
        /// </summary>
        protected Dictionary<PWRequestPriority, PWGenericQueue<ISendableCommand>> _NormalQueues = new Dictionary<PWRequestPriority, PWGenericQueue<ISendableCommand>>(5);
        protected PWGenericQueue<ISendableCommand> _RealTimeQueue = new PWGenericQueue<ISendableCommand>(0);
        /// <summary>
        /// This holds each priority's capacity. All of them are currently set to
        /// GlobalSettings.RequestQueueSize.
        /// </summary>
        protected Dictionary<PWRequestPriority, int> _maxQueueSize = new Dictionary<PWRequestPriority, int>();
        protected ISendableCommand _NormalCommand;
        protected ISendableCommand _RealTimeCommand;
        /// <summary>
        /// This is kept so that CancelAllRequest can restore it on each queue after draining.
        /// </summary>
        SkipMacOnDequeueTestDelegate _SkipMacOnDequeueTestDelegate;

        /// <summary>
        /// The queue joins the static registry before its own queues exist. Until the constructor
        /// finishes, a concurrent static call could therefore reach this instance.
        /// </summary>
        internal PWRequestQueue(PWNetworkInterface pvNetworkInterface)
        {
            lock (_RequestQueueInstances)
                _RequestQueueInstances.AddLast(this);
            NetworkInterface = pvNetworkInterface;
            _maxQueueSize.Add(PWRequestPriority.Immediately, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.High, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.Normal, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.Low, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.DoNotCare, GlobalSettings.RequestQueueSize);
            _NormalQueues.Add(PWRequestPriority.Immediately, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Immediately]));
            _NormalQueues.Add(PWRequestPriority.High, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.High]));
            _NormalQueues.Add(PWRequestPriority.Normal, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Normal]));
            _NormalQueues.Add(PWRequestPriority.Low, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Low]));
            _NormalQueues.Add(PWRequestPriority.DoNotCare, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.DoNotCare]));
        }

        internal bool Enqueue(ISendableCommand pvCommand)
        {
            lock (locker)
            {
                // This becomes null only after Dispose, and then the command is refused.
                if (_NormalQueues == null)
                    return false;
                // The command's protocol priority picks the queue. The worker is signalled even
                // when the queue refuses the command, and the queue's own result is returned.
                var ret = _NormalQueues[pvCommand.RequestProtocol.Priority].Enqueue(pvCommand);
                base.SignalConditionChanged();
                return ret;
            }
        }

        internal bool EnqueueRealTime(ISendableCommand pvCommand)
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                    return false;
                var result = _RealTimeQueue.Enqueue(pvCommand);
                base.SignalConditionChanged();
                return result;
            }
        }

        /// <summary>
        /// The two checks and the dequeue each take the lock separately. The result can therefore
        /// be null even after a check reported items, for example when the head is still Sending.
        /// </summary>
        internal ISendableCommand Dequeue()
        {
            ISendableCommand result = null;
            if (RealTimeHasItems())
                result = DequeueRealTime();
            else if (DefaultHasItems())
                result = DequeueNormal();
            return result;
        }

        internal ISendableCommand DequeueNormal()
        {
            lock (locker)
            {
                // The casts assume the priorities are the integers 0 through DoNotCare. Each one
                // indexes the dictionary, so a gap would throw KeyNotFoundException.
                for (int i = 0; i <= (int)PWRequestPriority.DoNotCare; i++)
                    if ((_NormalQueues[(PWRequestPriority)i]).HasItems)
                    {
                        // If a queue's head is still Sending, that queue is skipped and lower
                        // priorities are tried. A newer command may then overtake it.
                        if (_NormalQueues[(PWRequestPriority)i].Peek().RequestProtocol.CommandState != PWCommandState.Sending)
                        {
                            if (_NormalQueues != null)
                                return _NormalQueues[(PWRequestPriority)i].Dequeue();
                            else
                                return null;
                        }
                    }
                return null;
            }
        }

        internal ISendableCommand DequeueRealTime()
        {
            lock (locker)
            {
                if (_RealTimeQueue != null)
                {
                    // A head that is still Sending blocks the whole real-time queue, and the
                    // method returns null.
                    if (_RealTimeQueue.HasItems && _RealTimeQueue.Peek().RequestProtocol.CommandState != PWCommandState.Sending)
                        return (_RealTimeQueue.Dequeue());
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Setting this pushes the same delegate into the real-time queue and every normal queue,
        /// so all of them apply one dequeue test.
        /// </summary>
        public SkipMacOnDequeueTestDelegate SkipMacOnDequeue
        {
            get { return _SkipMacOnDequeueTestDelegate; }
            set
            {
                _SkipMacOnDequeueTestDelegate = value;
                _RealTimeQueue.SkipMacOnDequeue = _SkipMacOnDequeueTestDelegate;
                foreach (var cmdQ in _NormalQueues.Values)
                    if (cmdQ != null)
                        cmdQ.SkipMacOnDequeue = _SkipMacOnDequeueTestDelegate;
            }

        }

        /// <summary>
        /// Unlike the dequeue methods, this returns the head even when it is Sending. Real-time
        /// comes first, then normal queues in dictionary enumeration order.
        /// </summary>
        internal ISendableCommand Peek()
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                    return null;
                var result = _RealTimeQueue.Peek();
                if (result != null)
                    return result;
                foreach (var cmdQ in _NormalQueues.Values)
                    if (cmdQ != null)
                    {
                        result = cmdQ.Peek();
                        if (result != null)
                            return result;
                    }
                return null;
            }

        }

        internal bool RealTimeHasItems()
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                    return false;
                else
                    return _RealTimeQueue.HasItems;
            }
        }

        /// <summary>
        /// The method returns true as soon as any priority queue has items.
        /// </summary>
        internal bool DefaultHasItems()
        {
            lock (locker)
            {
                if (_NormalQueues == null)
                    return false;
                foreach (var cmdQ in _NormalQueues.Values)
                    if (cmdQ.HasItems)
                        return true;
                return false;
            }
        }

        internal bool HasItems()
        {
            lock (locker)
            {
                // The nested calls take locker again. Monitor locks are re-entrant on the same
                // thread, so this cannot deadlock.
                return RealTimeHasItems() || DefaultHasItems();
            }
        }

        internal bool HasItems(PWRequestPriority pvPriority)
        {
            lock (locker)
            {
                return _NormalQueues[pvPriority].HasItems;
            }
        }

        /// <summary>
        /// Only the normal queues are searched, so real-time commands are not cancelled here. A
        /// command that was already Canceled is still removed, but the search continues and may end
        /// with false.
        /// </summary>
        internal bool Cancel(ulong pvHandler)
        {
            lock (locker)
            {
                ISendableCommand cmd;
                foreach (var cmdQ in _NormalQueues.Values)
                {
                    cmd = cmdQ.RemoveItemByHandler(pvHandler);
                    if (cmd != null && cmd.RequestProtocol.CommandState != PWCommandState.Canceled)
                    {
                        cmd.RequestProtocol.CommandState = PWCommandState.Canceled;
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool CancelAllRequest()
        {
            lock (locker)
            {
                ISendableCommand cmd;
                foreach (var cmdQ in _NormalQueues.Values)
                {
                    // The dequeue test is detached while draining, so the loop's Dequeue calls run
                    // without it. It is reattached afterward.
                    cmdQ.SkipMacOnDequeue = null;
                    do
                    {
                        // The loop ends at the first null from Dequeue, which means that queue is
                        // empty.
                        cmd = cmdQ.Dequeue();
                        if (cmd != null && cmd.RequestProtocol != null && cmd.RequestProtocol.CommandState != PWCommandState.Canceled)
                            cmd.RequestProtocol.CommandState = PWCommandState.Canceled;
                    }
                    while (cmd != null);
                    cmdQ.SkipMacOnDequeue = _SkipMacOnDequeueTestDelegate;

                }
                return true;
            }
        }

        public override void Stop()
        {
            base.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            // The queue leaves the registry first, so static lookups and cancels stop reaching it
            // before its queues are nulled.
            if (_RequestQueueInstances != null)
            {
                lock (_RequestQueueInstances)
                    _RequestQueueInstances.Remove(this);
            }

            _RealTimeQueue = null;
            _NormalQueues = null;

            base.Dispose(disposing);
        }



    }
}
