using System;
using System.Diagnostics;
using System.Threading;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Base for the background workers (request queues, send pool, receive buffer): one thread
    /// that runs WorkerMethod while Condition holds, and otherwise sleeps until
    /// SignalConditionChanged is called or a short poll interval passes.
    /// </summary>
    internal abstract class PWAbstractWorkerThread : IDisposable
    {
        /// <summary>
        /// Conditions that depend on time (post-send delays) are checked again after this many ms.
        /// </summary>
        private const int POLL_INTERVAL = 50;

        private readonly AutoResetEvent _conditionChanged = new AutoResetEvent(false);
        private Thread _thread;
        private bool _disposed;

        /// <summary>
        /// True from Start until Stop; subclasses read it to end their own waits.
        /// </summary>
        protected volatile bool _run;

        /// <summary>
        /// True while the worker thread is started and not stopped.
        /// </summary>
        public bool Running
        {
            get { return _run && _thread != null && _thread.IsAlive; }
        }

        /// <summary>
        /// Starts the worker thread; a second call while it runs does nothing.
        /// </summary>
        public void Start(string pvName)
        {
            if (Running)
            {
                return;
            }

            _run = true;
            _thread = new Thread(Run);
            _thread.Name = pvName;
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Ends the worker loop, waits a while for the current WorkerMethod to return and releases
        /// the worker. Called from the worker thread itself it does not wait.
        /// </summary>
        public virtual void Stop()
        {
            _run = false;
            SignalConditionChanged();

            Thread lvThread = _thread;
            if (lvThread != null && lvThread != Thread.CurrentThread && lvThread.IsAlive)
            {
                lvThread.Join(2000);
            }

            Dispose(true);
        }

        /// <summary>
        /// Wakes the worker so Condition is checked at once.
        /// </summary>
        protected void SignalConditionChanged()
        {
            if (!_disposed)
            {
                _conditionChanged.Set();
            }
        }

        /// <summary>
        /// True when WorkerMethod has work to do.
        /// </summary>
        protected abstract bool Condition();

        /// <summary>
        /// One unit of work; called repeatedly while Condition holds.
        /// </summary>
        protected abstract void WorkerMethod();

        private void Run()
        {
            while (_run)
            {
                try
                {
                    if (Condition())
                    {
                        WorkerMethod();
                    }
                    else
                    {
                        _conditionChanged.WaitOne(POLL_INTERVAL, false);
                    }
                }
                catch (Exception ex)
                {
                    // An error in one unit of work must not end the worker.
                    Trace.WriteLine(string.Format("{0}: {1}", Thread.CurrentThread.Name, ex));
                }
            }
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }
    }
}
