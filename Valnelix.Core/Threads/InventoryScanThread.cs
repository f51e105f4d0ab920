/*
 * Runs a background scan per network that reads the network controller's module tables. It keeps a
 * static registry of live scan threads keyed by network and a shared list that collects modules
 * found by every scan until cleared. StartThread reuses a live registered thread or constructs
 * one. The constructor cancels pending API commands and starts the thread body. The body registers
 * itself, then makes up to five attempts to get an interface, wait for the controller to come
 * online and read the tables, and finally unregisters and flushes the storage cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Threads
{
    public class InventoryScanThread : PWThread
    {
		#region static

		/// <summary>
		/// Locked on itself. Entries are added by the thread body and removed when it ends, by
		/// StopThread, or by GetThread once the thread is no longer alive.
		/// </summary>
		private static Dictionary<PWNetwork, InventoryScanThread> _instances = new Dictionary<PWNetwork, InventoryScanThread>();
		/// <summary>
		/// Modules are merged in without duplicates, as judged by Contains.
		/// </summary>
		private static List<PWModule> _allfoundmodules = new List<PWModule>();

		public static void ClearFoundModules()
		{
			_allfoundmodules.Clear();
		}

		/// <summary>
		/// Return total Found modules from all networks with an Inventory scan
		/// </summary>
		public static IList<PWModule> AllFoundModules
		{
			get { return _allfoundmodules; }
		}

		public static bool IsAnyRunning
		{
			get { return _instances.Count > 0; }
		}

		/// <summary>
		/// Returns the registered thread only while it IsAlive; otherwise the entry, if any, is
		/// removed and null is returned, as it is for a null network.
		/// </summary>
		public static InventoryScanThread GetThread(PWNetwork netw)
		{
			if (null == netw)
				return null;

			lock (_instances)
			{
				try
				{
					InventoryScanThread thread;
					if (_instances.TryGetValue(netw, out thread))
					{
						// threads dat stop niet netjes kunnen removen we bij de check
						if (thread.IsAlive)
							return thread;
					}
				}
				catch
				{
				}
				// hier komen we als deze thread niet bestaat (meer) of niet meer IsAlive is
				_instances.Remove(netw);
			}

			return null;
		}

		public static bool IsThreadRunning(PWNetwork netw)
		{
            return null != GetThread(netw);
		}

        /// <summary>
        /// A newly constructed thread appears in the registry only once its body has run.
        /// </summary>
        public static InventoryScanThread StartThread(PWNetwork netw)
        {
			if (null == netw)
				return null;

			InventoryScanThread thr = GetThread(netw);
			if (null == thr)
			{
				thr = new InventoryScanThread(netw);
			}
			return thr;
		}

        /// <summary>
        /// Stop errors are swallowed, and the entry is removed regardless, so GetThread and
        /// IsAnyRunning stop reporting this network.
        /// </summary>
        public static void StopThread(PWNetwork netw)
        {
            try
            {
                var thr = GetThread(netw);
                if (null != thr)
                {
                    thr.Stop();
                }
            }
            catch (Exception)
            {
            }
            lock (_instances)
            {
                _instances.Remove(netw);
            }
        }

        public static void StopThread()
        {
            foreach (var netw in PWCore.OpenNetworks)
				StopThread(netw);
        }

		#endregion

        /// <summary>
        /// Replaced as a whole on a successful read, and empty until then.
        /// </summary>
        public IList<PWModule> FoundModules
        {
            get { return _foundModules; }
        }

        private List<PWModule> _foundModules = new List<PWModule>();

        /// <summary>
        /// Filled from the second table of the read: modules that belong to other networks.
        /// </summary>
        public IList<PWModule> WrongNetworkModules
        {
            get { return _otherNetworkModules; }
        }

        private List<PWModule> _otherNetworkModules = new List<PWModule>();

		#region thread

		internal InventoryScanThread(PWNetwork netw)
        {
			Valnelix.Core.Commands.ApiCommand.CancelAll(netw);
		    // The network is wrapped in a one-element array, which the body checks and unpacks.
		    Start(new object[] {netw});
		    Thread.Sleep(100);
        }

        protected override void _ParameterizedThread(object data)
        {
			// Any other argument ends the body before it registers or touches the busy counters.
			if (!(data is object[]) || 1 != ((object[])data).Length)
				return;	// niken te doen!

			PWNetwork netw = (PWNetwork)((object[])data)[0];
	        // Removing before adding replaces an earlier entry for this network instead of
	        // throwing on a duplicate key.
	        lock (_instances)
	        {
	            _instances.Remove(netw);
	            _instances.Add(netw,this);
	        }
            PWCore.dbgWrite("Starting InventoryScanThread for {0}", netw.Name);
	        PWClassObject.FlushStorageCache(String.Format("InventoryScanThread.Start('{0}')", netw.Name));

			try
            {
                PWCore.DoBusy++;
				netw.DoBusy += 1;
				// Since the test uses the value before decrementing, c runs 5, 4, 3, 2, 1, giving
				// five attempts.
				int c = 5;
                while (0 < c--)
                {
                    try
                    {
                        Valnelix.Core.Commands.ApiCommand.CancelAll(netw);

                        var iface = PWIO.GetInterface(netw);
                        if (null == iface)
                        {
                            // The network check is polled every 500 ms and stopped as soon as an
                            // interface appears. Waiting also ends if that thread stops on its
                            // own.
                            CheckNetworkThread.StartThread(false);
                            while (CheckNetworkThread.IsRunning)
                            {
                                Thread.Sleep(500);
                                if (null != PWIO.GetInterface(netw))
                                    CheckNetworkThread.StopThread();
                            }
                        }

                        int wait = 10;
                        // At most 11 one-second checks, with wait running 10 down to 0. The loop
                        // leaves early when CheckStackStatus succeeds. If the controller is still
                        // offline, the attempt is spent.
                        while (!netw.NC.Online && 0 <= wait--)
                        {
                            if (PWIO.CheckStackStatus(netw))
                                break;
                            Thread.Sleep(1000);
                        }
                        if (!netw.NC.Online)
                            continue;
                        var gtTables = PWIO.GetNCTable(netw);

                        _foundModules = gtTables[0];
                        _otherNetworkModules = gtTables[1];
                        // ReSharper disable InconsistentlySynchronizedField
                        lock (_allfoundmodules)
                        {
                            // Only this network's modules go into the shared list, never the
                            // other-network ones.
                            foreach (var pwModule in _foundModules)
                            {
                                if (!_allfoundmodules.Contains(pwModule))
                                {
                                    _allfoundmodules.Add(pwModule);
                                }
                            }
                        }
                        // ReSharper restore InconsistentlySynchronizedField
                        break;
                    }
                    catch (Exception ex2)
                    {
                        if (ex2 is ThreadAbortException)
                        {
                            // Cancels the pending abort so the thread ends by returning. The
                            // finally block still does its cleanup.
                            Thread.ResetAbort();
                            return;
                        }
                        else
                        {
                            // A requested stop ends the scan without retrying. Other errors are
                            // logged, followed by a 5 s pause before the next attempt.
                            if (_stopThread)
                                return;
                            PWCore.dbgWrite("Exception in InventoryScanThread for {0}: {1}", netw.Name, ex2.Message);
                        }
                        Thread.Sleep(5000);
                    }
                }
			}
            finally
            {
				PWCore.dbgWrite("Ending InventoryScanThread for {0}", netw.Name);
				netw.DoBusy -= 1;
                PWCore.DoBusy--;
				// Unregisters whether the scan succeeded, failed or was aborted.
				lock (_instances)
				{
					_instances.Remove(netw);
				}
				PWClassObject.FlushStorageCache(String.Format("InventoryScanThread.Finish('{0}')", netw.Name));
			}
        }

		#endregion
    }
}
