/*
 * Serves as a base class for worker threads that subclasses drive by overriding _Thread or
 * _ParameterizedThread. Inside the worker, Wait blocks until another thread calls Kick or
 * KickOnce, CheckPause honours Pause and Resume, and ShouldStop reports a stop request. Every
 * instance joins the static _threads list when constructed, which lets StopAll reach it. Start
 * records the wrapper and its system thread in two maps so SetExitHandler can find one from the
 * other. Stop sets the stop flag and keeps kicking for about a second, then aborts a thread that
 * is still alive. Finally it fires OnThreadExit and drops the map entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Valnelix.Util
{
    public abstract class PWThread
    {
        private static Dictionary<PWThread, Thread> _threadsMap = new Dictionary<PWThread,Thread>();
        /// <summary>
        /// This map is kept in step with _threadsMap and guarded by the same lock when entries are
        /// added. SetExitHandler uses it to find the wrapper from a system thread.
        /// </summary>
        private static Dictionary<Thread, PWThread> _sysThreadsMap = new Dictionary<Thread, PWThread>();
        private static List<PWThread> _threads = new List<PWThread>();
        private static List<PWThread> _stoppingThreads = new List<PWThread>();

        public delegate void ThreadExitHandler(PWThread pwtrd, Thread systhrd);
        public delegate void ExeptionHandler(object sender, Exception e);

        public static void StopAll()
        {
            try
            {
                lock(_threads)
                {
                    // Stop throws for a thread that never started; the threads after it are still stopped.
                    foreach (PWThread thrd in _threads)
                        try { thrd.Stop(); } catch { }
                }
            }
            catch { }
            FlushStoppingThreads();
        }

        public static void FlushStoppingThreads()
        {
            // Works on a copy of the list, and an exception from one thread's Stop does not skip
            // the rest.
            List<PWThread> threads = new List<PWThread>(_stoppingThreads);
            foreach (PWThread thrd in threads)
            {
                try
                {
                    thrd.Stop();
                    thrd.Stop();
                }
                catch { }
            }
        }

        public event ThreadExitHandler OnThreadExit;

        public static void SetExitHandler(Thread thrd, ThreadExitHandler handler)
        {
            PWThread objThrd;
            lock (_threadsMap)
            {
                // A thread that was not started through a PWThread is ignored.
                if(!_sysThreadsMap.TryGetValue(thrd, out objThrd)) 
                    return;
                objThrd.OnThreadExit += handler;
            }
        }

        protected Thread _thread;
        /// <summary>
        /// The event starts signalled, and Start sets it again, so the worker's first Wait()
        /// returns at once.
        /// </summary>
        protected AutoResetEvent _threadTrigger = new AutoResetEvent(true);
        protected AutoResetEvent _pauseTrigger = new AutoResetEvent(false);
        protected int _pauseTimeout;
        protected bool _stopThread;
        protected int _sema;
        public Exception _exception;

        public PWThread()
        {
            lock (_threads)
            {
                _threads.Add(this);
            }
        }

        ~PWThread()
        {
            // When the object is finalized, the handler receives the mapped system thread, or null
            // if none is recorded.
            if (OnThreadExit != null)
                OnThreadExit(this, _threadsMap.ContainsKey(this) ? _threadsMap[this] : null);
        }

        public bool IsAlive
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        public virtual bool Start()
        {
            // Always returns true. An instance that is already running is not restarted.
            if (IsAlive) return true;

            _thread = new Thread(new ThreadStart(_Thread));
            _thread.IsBackground = true;
            _stopThread = false;
            _threadTrigger.Set();
            _pauseTrigger.Reset();
            lock (_threadsMap)
            {
                // The mappings are stored before the thread starts, so lookups work from its first
                // instruction. The 200 ms sleep below gives it time to begin.
                _threadsMap[this] = _thread;
                _sysThreadsMap[_thread] = this;
            }
            _thread.Start();
            Thread.Sleep(200);

            return true;
        }

        public virtual bool Start(object data)
        {
            if (IsAlive) return true;

            _stopThread = false;
            _thread = new Thread(new ParameterizedThreadStart(_ParameterizedThread));
            _thread.IsBackground = true;
            _threadTrigger.Set();
            _pauseTrigger.Reset();
			lock (_threadsMap)
			{
				_threadsMap[this] = _thread;
				_sysThreadsMap[_thread] = this;
			}
			// The data object is passed to _ParameterizedThread on the new thread.
			_thread.Start(data);
            Thread.Sleep(200);

            return true;
        }

        public void Pause(int milliseconds)
        {
            // The worker's next CheckPause blocks for up to this many milliseconds unless Resume
            // is called.
            _pauseTimeout = milliseconds;
            _pauseTrigger.Reset();
        }

        public void Resume()
        {
            // The non-zero timeout makes the next CheckPause consume the signal and return true at
            // once, even if the worker was not yet waiting.
            _pauseTimeout = 100;
            _pauseTrigger.Set();
        }

        public bool CheckPause(string tag)
        {
            if (_stopThread)
                return false;
            if (_pauseTimeout == 0)
                return false;
            // Returns true if Resume signalled and false on timeout. Setting the timeout back to
            // zero means later calls do not wait until Pause is called again.
            bool shouldstop = _pauseTrigger.WaitOne(_pauseTimeout, true);
            _pauseTimeout = 0;
            return shouldstop;
        }

        public bool Wait(int milliseconds)
        {
            if (_stopThread) return false;
            // Pending counted kicks and any signal are discarded, so only a Kick arriving after
            // this call ends the wait early. Returns false on timeout or when stopping.
            _sema = 0;
            _threadTrigger.Reset();
            return _threadTrigger.WaitOne(milliseconds, true);
        }

        public bool Wait()
        {
            if (_stopThread) return false;
            // Kicks counted in _sema are used up one per call before blocking. The event may still
            // be set from the last Kick, so one more call can return immediately.
            if (_sema > 0)
            {
                _sema--;
                return true;
            }
            return _threadTrigger.WaitOne(-1, false);
        }

        public void Clear()
        {
            _sema = 0;
            _threadTrigger.Reset();
        }

        public void Remove()
        {
            try
            {
                // Unregisters the instance without stopping the thread. With _thread set to null,
                // IsAlive reports false from then on.
                _threadsMap.Remove(this);
                _sysThreadsMap.Remove(_thread);
                _pauseTrigger = null;
                _thread = null;
            }
            catch
            {
            }
        }

        public bool KickOnce()
        {
            try
            {
                if (!IsAlive) return false;
                // Wakes the worker without adding to the count that Wait() consumes.
                _threadTrigger.Set();
                return true;
            }
            catch { }
            return false;
        }

        public bool Kick()
        {
            try
            {
                if (!IsAlive) return false;
                // Each counted kick lets one later Wait() return without blocking.
                _sema++;
                _threadTrigger.Set();
                return true;
            }
            catch { }
            return false;
        }

        public virtual void Stop()
        {
            try
            {
                _stopThread = true;
                // With pre-decrement the loop runs at most 99 times, kicking every 10 ms. That
                // gives about one second for a worker that is in Wait to see the stop flag.
                int tries = 100;
                while (IsAlive && --tries > 0)
                {
                    Kick();
                    Thread.Sleep(10);
                }
                if (IsAlive)
                {
                    Kick();
                    _thread.Abort();
                    Thread.Sleep(100);
                }
                try
                {
                    if (OnThreadExit != null)
                        OnThreadExit(this, _threadsMap[this]);
                }
                catch { }
            }
            catch { }
            finally
            {
                _threadsMap.Remove(this);
                if (_thread != null)
                    _sysThreadsMap.Remove(_thread);
            }
        }

        public bool Sleeping
        {
            // Reads the system thread's state, so it needs a started instance.
            get { return ((_thread.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin); }
        }

        public bool ShouldStop
        {
            get { return _stopThread; }
        }

        /// <summary>
        /// Runs on the worker thread after Start(). It is empty here, so a subclass supplies the
        /// body.
        /// </summary>
        protected virtual void _Thread()
        {
        }

        protected virtual void _ParameterizedThread(object data)
        {
        }
    }
}
