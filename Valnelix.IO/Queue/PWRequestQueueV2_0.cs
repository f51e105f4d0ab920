/*
 * Schedules queued commands either one at a time or, in parallel mode, across a pool of up to
 * three sender threads. In parallel mode the worker moves commands from the base queues into
 * _SendingQueue and records each sender MAC in _CommandsOnline; a head command whose MAC is
 * already listed is left queued. AssignAndSend then hands one part of a command to a free pool
 * thread and waits for that thread's network callback. When a pool thread finishes a part,
 * ProcessNextPartCallback either requeues the command for its next part or frees its MAC and
 * applies its post-send delay. Commands that must run alone, or come from NR modules, skip the
 * pool and run every part on the worker thread once nothing else is online.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
    internal class PWRequestQueueV2_0 : PWRequestQueue
    {
        /// <summary>
        /// Number of sender MACs that may have commands in flight at once, and also the number of
        /// pool threads created.
        /// </summary>
        const int _MaxOnline = 3;
        /// <summary>
        /// Set only by the constructor for PWSendingMode.Parallel; it picks the branch taken by
        /// Condition and WorkerMethod.
        /// </summary>
        private bool SendingParallel = false;
        /// <summary>
        /// Created only in parallel mode; holds both newly dequeued commands and commands requeued
        /// for their next part.
        /// </summary>
        private PWGenericQueue<ISendableCommand> _SendingQueue;
        
        /// <summary>
        /// Reset before each assignment and set by NetworkHandleCallback; AssignAndSend waits on it
        /// to learn that the pool thread reached its network handle.
        /// </summary>
        private ManualResetEvent _NetworkLock;
        /// <summary>
        /// Set by AssignAndSend once AssignCommand has returned; NetworkHandleCallback waits for
        /// it, up to 1000 ms, before releasing _NetworkLock.
        /// </summary>
        private ManualResetEvent _AckSyncLock;
        private SendPool _WorkerPool;
        /// <summary>
        /// MACs of pooled commands in flight, locked on itself; added when dequeued and removed
        /// after the last part.
        /// </summary>
        private List<ulong> _CommandsOnline = new List<ulong>();

        internal PWRequestQueueV2_0(Valnelix.IO.Network.PWNetworkInterface pvNetworkInterface, PWSendingMode pvSendingMode)
            : base(pvNetworkInterface)
        {
            if (pvSendingMode == PWSendingMode.Parallel)
                SendingParallel = true;

            if (SendingParallel)
            {
                InitParallelSending();
            }                
        }        

        /// <summary>
        /// In parallel mode this is true when _SendingQueue has items, or when fewer than
        /// _MaxOnline MACs are online and a base queue has items. Otherwise only a head command
        /// that must run alone or comes from an NR module can make it true, and only while nothing
        /// is online.
        /// </summary>
        protected override bool Condition()
        {
            if (SendingParallel)
            {
                if (_SendingQueue == null)
                    return false;
                    
                ISendableCommand c = null;
                lock (locker)
                {
                    c = Peek();
                }

                if (_SendingQueue.HasItems == false &&
                    (_CommandsOnline.Count >= _MaxOnline ||
                    (DefaultHasItems() == false &&  RealTimeHasItems() == false)))
                {
                    if ((c == null) ||
                        (!c.ExecuteAlone && c.RequestProtocol.Sender.ModuleType != PWModuleType.NR))
                        return false;
                    else
                        return (_CommandsOnline.Count == 0 || _SendingQueue.HasItems);
                }
                    
                return true;
            }
            else
                return (_NormalCommand != null) || DefaultHasItems() || (_RealTimeCommand != null) || RealTimeHasItems();
        }

        protected override void WorkerMethod()
        {
            if (SendingParallel)
                WorkerMethodParallel();
            else
                WorkerMethodSerial();
        }

        public override void Stop()
        {
            // Pool threads are stopped before the base worker stops.
            if (_WorkerPool != null) 
                _WorkerPool.Stop();
            
            base.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both events are created together, and only in parallel mode, so one null check
                // covers both.
                if (_NetworkLock != null)
                {
                    _NetworkLock.Close();
                    _NetworkLock = null;
                    _AckSyncLock.Close();
                    _AckSyncLock = null;
                }
            }
            base.Dispose(disposing);
        }
      
        private void InitParallelSending()
        {
            _SendingQueue = new PWGenericQueue<ISendableCommand>(6);
            // When the global setting is on, SkipMacOnDequeue gets a test that reports whether a
            // MAC is in _CommandsOnline.
            if (GlobalSettings.SkipActiveModuleOnDequeue) SkipMacOnDequeue = new SkipMacOnDequeueTestDelegate(OnSkipMacOnDequeueTest);
            // _NetworkLock starts signaled and _AckSyncLock unsignaled; AssignAndSend resets both
            // before every assignment anyway.
            _NetworkLock = new ManualResetEvent(true);
            _WorkerPool = new SendPool(_MaxOnline);
            _AckSyncLock = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs one scheduling step per call. Example: with MACs A and B online and a command for A
        /// at the head, the peek matches A, so nothing is dequeued and only AssignAndSend runs; a
        /// head command for a new MAC C is dequeued, C is recorded and the command goes to
        /// _SendingQueue, bringing the count to three.
        /// </summary>
        protected void WorkerMethodParallel()
        {
            // With three MACs online nothing new is taken; the step only feeds pending parts to
            // the pool.
            if (_CommandsOnline.Count < _MaxOnline)
            {
                var cmd = Peek();
                // The head command stays queued while its MAC is busy, or while it must run alone
                // and others are online.
                if (cmd != null && 
                    (
                        _CommandsOnline.Contains(cmd.RequestProtocol.Sender.MacId) || 
                        ((cmd.ExecuteAlone || cmd.RequestProtocol.Sender.ModuleType == PWModuleType.NR) &&  _CommandsOnline.Count > 0)
                    ))                    
                {
                    AssignAndSend();
                    return;
                }
               
                cmd = null;
                cmd = Dequeue();
               
                if (cmd != null)
                {
                   
                    // Alone and NR commands run all their parts synchronously on this thread,
                    // outside the pool and _CommandsOnline.
                    if (cmd.ExecuteAlone || cmd.RequestProtocol.Sender.ModuleType == PWModuleType.NR)
                    {
                        while (cmd.RequestProtocol.ProcessNextPart())
                        {
                            System.Diagnostics.Trace.WriteLine("ProcessNextPart: Part Alone ");
                        }
                        // The delay both blocks pool assignment and stalls this thread; for
                        // example, 200 ms blocks assignment until now plus 200 ms.
                        if(cmd.PostSendDelay>0)
                        {
                            _WorkerPool.CantAssignUntil = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, cmd.PostSendDelay));
                            Thread.Sleep(cmd.PostSendDelay);
                        }
                    }
                    else
                    {
                        // Recorded here and removed only by ProcessNextPartCallback after the
                        // command's last part.
                        lock (_CommandsOnline)
                            _CommandsOnline.Add(cmd.RequestProtocol.Sender.MacId);
                        _SendingQueue.Enqueue(cmd);
                        SignalConditionChanged();
                    }
                }

            }

            AssignAndSend();
        }

        /// <summary>
        /// Hands at most one part to the pool per call and blocks until the pool thread reports its
        /// network handle or the sender's WaitForAckTimeout passes. The _WorkerPool lock stays held
        /// during that wait, so ProcessNextPartCallback, which takes the same lock, runs after it.
        /// With nothing to assign it sleeps 20 ms before returning.
        /// </summary>
        private void AssignAndSend()
        {
            ISendableCommand cmd = null;
            if (_SendingQueue.HasItems)
            {
                lock (_WorkerPool)
                {
                    
                    if (_WorkerPool.CanAssignCommand)
                    {
                        cmd = _SendingQueue.Dequeue();
                        NetworkHandleCallbackDelegate netHandler = new NetworkHandleCallbackDelegate(NetworkHandleCallback);
                        ProcessNextPartCallbackDelegate procesHandler = new ProcessNextPartCallbackDelegate(ProcessNextPartCallback);
                        
                        // Both events are reset before assignment so that the callback for this
                        // part is what releases the wait below.
                        _AckSyncLock.Reset();
                        _NetworkLock.Reset();
                        _WorkerPool.AssignCommand(cmd, netHandler, procesHandler);
                        System.Diagnostics.Trace.WriteLine("Waiting Netw");
                        // Lets NetworkHandleCallback proceed now that AssignCommand has returned.
                        _AckSyncLock.Set();
                        // A timeout is only traced; the method then returns without the extra
                        // post-handle delay.
                        if (!_NetworkLock.WaitOne(cmd.RequestProtocol.Sender.Settings.WaitForAckTimeout, false))
                        {
                            System.Diagnostics.Trace.WriteLine(cmd.CommandHandle.ToString() + "ERROR! Waiting Netw");
                        }
                        else
                        {
                            Thread.Sleep(GlobalSettings.DelayAfterNetworkHandleReceived);
                        }
                        System.Diagnostics.Trace.WriteLine("done Waiting Netw");
                        return;
                    }
                   
                }
            }
            Thread.Sleep(20);
        }
        
        /// <summary>
        /// Used as SkipMacOnDequeue; true while the MAC has a pooled command in flight.
        /// </summary>
        private bool OnSkipMacOnDequeueTest(ulong pvMac)
        {
            lock (_CommandsOnline)
                return _CommandsOnline.Contains(pvMac);
        }
        
        /// <summary>
        /// Called by a pool thread after each part, including one that threw. With more parts the
        /// command goes back to the tail of _SendingQueue and its MAC stays online. After the last
        /// part the MAC is freed and a positive PostSendDelay blocks assignment for that many
        /// milliseconds.
        /// </summary>
        private void ProcessNextPartCallback(ISendableCommand pvSubject, bool pvMoreParts)
        {
            if (_WorkerPool != null)
            {
                lock (_WorkerPool)
                {
                    if (pvMoreParts)
                    {
                        _SendingQueue.Enqueue(pvSubject);
                    }
                    else
                    {

                        lock (_CommandsOnline) 
                            _CommandsOnline.Remove(pvSubject.RequestProtocol.Sender.MacId);
                        if (pvSubject.PostSendDelay > 0)
                            _WorkerPool.CantAssignUntil = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, pvSubject.PostSendDelay));
                    }
                    SignalConditionChanged();
                }
            }
            else
            {
                NetworkInterface.LogMessage("Workerpool is null", PWMessageType.IOException);
            }
        }
                
        /// <summary>
        /// Runs on the pool thread when the protocol reaches its network handle; waits up to 1000
        /// ms for AssignAndSend to finish assigning, then releases its wait.
        /// </summary>
        private void NetworkHandleCallback()
        {           
            _AckSyncLock.WaitOne(1000, true);
            _NetworkLock.Set();
        }
    
        #region Serial sending

        /// <summary>
        /// Fills empty real-time and normal slots from their queues, then advances one part,
        /// real-time first. A slot is cleared when ProcessNextPart returns false. A command whose
        /// state is still Init is not advanced here; if neither slot can advance, the step sleeps
        /// 50 ms.
        /// </summary>
        protected void WorkerMethodSerial()
        {
            if (_RealTimeCommand == null && RealTimeHasItems())
                _RealTimeCommand = DequeueRealTime();
            if (_NormalCommand == null && DefaultHasItems())
                _NormalCommand = DequeueNormal();

            if (_RealTimeCommand != null && _RealTimeCommand.RequestProtocol.CommandState != PWCommandState.Init)
                _RealTimeCommand = _RealTimeCommand.RequestProtocol.ProcessNextPart() ? _RealTimeCommand : null;
            else if (_NormalCommand != null && _NormalCommand.RequestProtocol.CommandState != PWCommandState.Init)
                _NormalCommand = _NormalCommand.RequestProtocol.ProcessNextPart() ? _NormalCommand : null;
            else
                Thread.Sleep(50);
        }

        #endregion

        #region Nested types
        
        /// <summary>
        /// Fixed set of started worker threads; _lock guards the thread list and the assignment
        /// deadline.
        /// </summary>
        internal class SendPool
        {
            private List<SendPoolThread> _Pool;
            private DateTime _CantAssignUntil;
           

            public void Stop()
            {
                if (_Pool != null)
                {
                    // Iterates a copy because entries are removed from _Pool inside the loop.
                    List<SendPoolThread> l = new List<SendPoolThread>(_Pool);

                    for (int i = 0; i < l.Count; i++)
                    {
                        if (l[i] != null)
                        {
                            l[i].Stop();
                            lock (_lock)
                                _Pool.Remove(l[i]);
                        }
                    }
                }
            }

            internal IList<SendPoolThread> Pool
            {
                get { return _Pool; }
            }

            private int _Max = 1;

            private object _lock = new object();

            /// <summary>
            /// Creates and starts pvMax threads named "Send-Pool, 0" onward.
            /// </summary>
            public SendPool(int pvMax)
            {
                _Max = pvMax;
                _Pool = new List<SendPoolThread>();
                for (int i = 0; i < _Max; i++)
                {
                    SendPoolThread t = new SendPoolThread();
                    t.Start("Send-Pool, " + i);
                    _Pool.Add(t);
                }                
            }

            /// <summary>
            /// Assignment is refused until this moment passes; setting it traces the start, the end
            /// and the remaining span.
            /// </summary>
            internal DateTime CantAssignUntil
            {
                get { return _CantAssignUntil; }
                set {
                        _CantAssignUntil = value;
                    System.Diagnostics.Trace.WriteLine(string.Format("Post delay ({2:mm\\:ss\\.fff}): Start: {0:mm:ss.fff} Until {1:mm:ss.fff}", DateTime.Now, value,(value-DateTime.Now) ));
                }
            }

            public bool CanAssignCommand
            {
                get            
                {
                    lock (_lock)
                    {
                        // CompareTo returning zero or more means the deadline is now or later, so
                        // nothing may be assigned yet.
                        int cantAssignUntil = _CantAssignUntil.CompareTo(DateTime.Now);
                        if (cantAssignUntil >= 0) return false;

                        if (_Pool == null) return false;
                        for (int i = 0; i < _Pool.Count; i++)
                        {
                            // A thread counts as free only if it is running and not processing a
                            // part.
                            if (_Pool[i] != null && _Pool[i].Active == false) return true;
                        }
                        return false;
                    }
                }
            }

            /// <summary>
            /// Gives the command to the first free thread; if none is free the command is not
            /// assigned and no error is raised, so callers check CanAssignCommand first under the
            /// _WorkerPool lock.
            /// </summary>
            public void AssignCommand(ISendableCommand pvCommand, NetworkHandleCallbackDelegate pvNetHandler, ProcessNextPartCallbackDelegate pvProcesHandler)
            {
                int i;
                lock (_lock)
                {
                    for (i = 0; i < _Pool.Count; i++)
                    {
                        if (_Pool[i].Active == false)
                        {

                            _Pool[i].AssignCommand(pvCommand, pvNetHandler, pvProcesHandler);
                            break;

                        }
                    }
                }
            }
            
            /// <summary>
            /// Runs exactly one part of each assigned command, then reports the outcome through the
            /// process callback.
            /// </summary>
            internal class SendPoolThread : Workers.PWAbstractWorkerThread
            {
                private object _locked = new object();
                private ISendableCommand _command;
                private NetworkHandleCallbackDelegate _NetHandler;
                private ProcessNextPartCallbackDelegate _ProcesHandler;
                private bool _Active = false;

                public void AssignCommand(ISendableCommand pvCommand, NetworkHandleCallbackDelegate pvNetHandler, ProcessNextPartCallbackDelegate pvProcesHandler)
                {
                    lock (_locked)
                    {
                        _command = pvCommand;
                        _NetHandler = pvNetHandler;
                        _ProcesHandler = pvProcesHandler;
                    }
                    // Wakes this thread so that Condition sees the new command.
                    SignalConditionChanged();
                
                }

                protected override bool Condition()
                {
                    bool retVal;
                    lock (_locked)
                    {
                        retVal = _command != null;
                    }

                    return retVal;

                }

                public bool Active
                {
                    // A stopped thread reports itself as active, so it is never picked for
                    // assignment.
                    get { return (_Active || !base.Running); }
                    private set { _Active=value; }
                }
                protected override void WorkerMethod()
                {
                    if (Condition())
                    {
                        bool moreParts = false;
                        try
                        {
                            Active = true;
                            // Passing _NetHandler lets the protocol call NetworkHandleCallback
                            // partway through the part.
                            moreParts = _command.RequestProtocol.ProcessNextPart(_NetHandler);
                        }
                        catch
                        { 
                            moreParts = false;
                            throw; 
                        }
                        finally
                        {
                            // The fields and Active are cleared only after the callback has run,
                            // which frees the thread for its next assignment.
                            _ProcesHandler(_command, moreParts);       
                            _command = null;
                            _ProcesHandler = null;
                            _NetHandler = null;
                            Active = false;
                            
                        }

                    }
                }
            }
        }

        #endregion
    }
}
