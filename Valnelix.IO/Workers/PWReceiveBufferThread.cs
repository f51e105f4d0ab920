/*
 * Runs the receive buffer on a worker thread and forwards the commands it decodes. The buffer
 * implementation can be swapped at runtime; the setter moves the OnCommandReceived subscription
 * from the old instance to the new one under a lock. AddDataToBuffer pushes text into the buffer
 * and signals the worker. The overridden Condition and WorkerMethod delegate to the buffer under
 * the same lock, so feeding, processing and swapping never overlap. Commands raised by the buffer
 * are raised again from this class, and handler exceptions are logged as warnings instead of
 * escaping.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;

namespace Valnelix.IO.Workers
{
    sealed class PWReceiveBufferThread : PWAbstractWorkerThread
    {
        #region param

        /// <summary>
        /// Null until assigned; AddDataToBuffer, Condition and WorkerMethod each check for null and
        /// do nothing in that case.
        /// </summary>
        private PWReceiveBuffer _ReceiveBufferImlementation = null;

        public event EventHandler<CommandReceivedEventArgs> OnCommandReceived;

        /// <summary>
        /// Guards both the buffer reference and every call into the buffer.
        /// </summary>
        object _ReceiveBufferImlLock = new object();
        PWNetworkInterface _NetworkInterface = null;
        #endregion

        #region constructor


        public PWReceiveBufferThread(PWNetworkInterface pvNetworkInterface)
        {
            _NetworkInterface = pvNetworkInterface;
        }
        #endregion

        internal PWReceiveBuffer ReceiveBufferImlementation
        {
            get
            {
                return _ReceiveBufferImlementation;
            }

            set
            {
                // Unsubscribing before replacing stops the old buffer from delivering into this
                // class's event. Assigning the same instance again removes and re-adds its
                // handler, leaving one subscription.
                lock (_ReceiveBufferImlLock)
                {
                    if (_ReceiveBufferImlementation != null)
                    {
                        _ReceiveBufferImlementation.OnCommandReceived -= _ReceiveBufferImlementation_OnCommandReceived;
                    }

                    _ReceiveBufferImlementation = value;

                    if (_ReceiveBufferImlementation != null)
                    {
                        _ReceiveBufferImlementation.OnCommandReceived += _ReceiveBufferImlementation_OnCommandReceived;
                    }
                }
            }
        }

        private void _ReceiveBufferImlementation_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            // An exception from any handler stops the remaining handlers of that invocation and is
            // logged, not rethrown.
            if (OnCommandReceived != null)
            {
                try
                {
                    OnCommandReceived(sender, e);
                }
                catch (Exception ex)
                {
                    // With no network interface, the exception is dropped without logging.
                    if (_NetworkInterface != null)
                    {
                        _NetworkInterface.LogMessage("Exception (receiveBuffer OnCommandReceived): " + ex.Message, PWMessageType.IOWarning);
                    }
                }
            }
        }

        public void AddDataToBuffer(string pvData)
        {
            bool lockTaken = false;

            // Tries for the lock for up to 1 s, then sleeps 500 ms before trying again, and stops
            // once _run turns false. The assignment inside the condition records whether the lock
            // was actually taken.
            while (_run && !(lockTaken = System.Threading.Monitor.TryEnter(_ReceiveBufferImlLock, 1000)))
            {
                System.Threading.Thread.Sleep(500);
            }

            // When stopped, the lock is released only if this call holds it, because Monitor.Exit
            // on a lock that is not held throws SynchronizationLockException.
            if (!_run)
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_ReceiveBufferImlLock);
                }

                return;
            }

            try
            {
                // The return inside try still runs the finally block, so the lock is released.
                if (_ReceiveBufferImlementation == null)
                {
                    return;
                }

                _ReceiveBufferImlementation.AddDataToBuffer(pvData);

                // The worker is signalled only after data was added, while the lock is still held.
                SignalConditionChanged();
            }
            finally
            {
                System.Threading.Monitor.Exit(_ReceiveBufferImlLock);
            }
        }

        protected override bool Condition()
        {
            // Returns false when no buffer is set; otherwise the buffer's own Condition decides.
            lock (_ReceiveBufferImlLock)
            {
                if (_ReceiveBufferImlementation == null)
                {
                    return false;
                }

                return _ReceiveBufferImlementation.Condition();
            }
        }

        protected override void WorkerMethod()
        {
            // The lock is held for the whole of the buffer's WorkerMethod, so AddDataToBuffer and
            // the setter wait until it finishes.
            lock (_ReceiveBufferImlLock)
            {
                if (_ReceiveBufferImlementation == null)
                {
                    return;
                }

                _ReceiveBufferImlementation.WorkerMethod();
            }
        }

        internal void ClearEventHandler()
        {
            if (OnCommandReceived == null)
            {
                return;
            }

            // Removing each handler and then assigning null both clear the same backing delegate,
            // so after this call no subscriber is invoked.
            foreach (var item in OnCommandReceived.GetInvocationList())
            {
                var handler = item as EventHandler<CommandReceivedEventArgs>;

                if (handler != null)
                {
                    this.OnCommandReceived -= handler;
                }
            }

            OnCommandReceived = null;
        }
    }
}
