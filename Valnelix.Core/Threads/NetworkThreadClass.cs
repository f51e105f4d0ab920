/*
 * Keeps one live worker thread per pair of subclass type and network, and offers static helpers to
 * find, kick, pause, resume or stop that worker. Registration happens in the constructor before
 * Start, so a new worker for the same pair first stops the old one and replaces its entry. The run
 * loop in _Thread calls _initThread once, then repeats _subthread and _pauseThread until stopped
 * or the network closes. On exit, _exitThread and RemoveThread run, and RemoveThread only drops
 * the entry if it still points to the exiting instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.Settings;
using Valnelix.IO.Network;
using Valnelix.Dal;
using Valnelix.Utils;
using System.IO;

namespace Valnelix.Core.Threads
{
    public abstract class NetworkThreadClass : PWThread
    {
        /// <summary>
        /// Registry keyed first by concrete subclass type, then by network; GetThreadList creates
        /// the inner dictionary on first use.
        /// </summary>
        private static Dictionary<Type, Dictionary<PWNetwork, NetworkThreadClass>> _instances = new Dictionary<Type, Dictionary<PWNetwork, NetworkThreadClass>>();
        /// <summary>
        /// Created alongside each _instances entry, so GetThread can index it by type without a
        /// missing-key check; only read in the code shown.
        /// </summary>
        private static Dictionary<Type, Dictionary<PWNetwork, NetworkThreadClass>> _inactiveInstances = new Dictionary<Type, Dictionary<PWNetwork, NetworkThreadClass>>();
        protected PWNetwork _network = null;
        /// <summary>
        /// Locks the outer dictionary while it creates both inner dictionaries, so the two always
        /// get keys for the same types. Callers lock the returned inner dictionary themselves.
        /// </summary>
        public static Dictionary<PWNetwork, NetworkThreadClass> GetThreadList(Type tp)
        {
            lock(_instances)
            {
                Dictionary<PWNetwork, NetworkThreadClass> instances;
                if(!_instances.TryGetValue(tp, out instances))
                {
                    instances = _instances[tp] = new Dictionary<PWNetwork, NetworkThreadClass>();
                    _inactiveInstances[tp] = new Dictionary<PWNetwork, NetworkThreadClass>();
                }
                return instances;
            }
        }
        /// <summary>
        /// Returns a thread only if it is still alive, looking in the active list first and then
        /// the inactive one. Exceptions during lookup are swallowed and give null.
        /// </summary>
        internal static NetworkThreadClass GetThread(Type tp, PWNetwork netw)
        {
            if(netw == null)
                return null;
            Dictionary<PWNetwork, NetworkThreadClass> instances = GetThreadList(tp);
            lock(instances)
            {
                NetworkThreadClass th = null;
                try
                {
                    if(instances.TryGetValue(netw, out th) && th.IsAlive)
                        return th;
                    if(_inactiveInstances[tp].TryGetValue(netw, out th) && th.IsAlive)
                        return th;
                }catch {}
                // A failed TryGetValue resets th to null, so the entry is removed from the active
                // list only when th is still set after the lookups.
                if(netw != null && th != null)
                    instances.Remove(netw);
                return null;
            }
        }
        public static bool IsThreadRunning(Type tp, PWNetwork netw)
        {
            return null != GetThread(tp, netw);
        }
        public static void KickThread(Type tp, PWNetwork netw)
        {
            NetworkThreadClass th = GetThread(tp, netw);
            try
            {
                if(th != null)
                    th.KickOnce();
            }catch{}
        }
		public static void StopThread(Type tp, PWNetwork netw)
		{
            NetworkThreadClass th = GetThread(tp, netw);
            try
            {
                if (th != null)
                    th.Stop();
            }
            catch { }
		}
        public static void PauseThread(Type tp, PWNetwork netw)
        {
            NetworkThreadClass th = GetThread(tp, netw);
            try
            {
                if(th != null)
                    th.Pause(3600000);
            }catch{}
        }
        public static void ResumeThread(Type tp, PWNetwork netw)
        {
            NetworkThreadClass th = GetThread(tp, netw);
            try
            {
                if(th != null)
                    th.Resume();
            }catch{}
        }
        public static void StopThreads(Type tp)
        {
            foreach(PWNetwork netw in PWCore.OpenNetworks)
                StopThread(tp, netw);
        }
        internal static NetworkThreadClass GetThread(Type tp, PWModule mod)
        {
            return GetThread(tp, mod.Network);
        }
		protected DateTime _startDate = DateTime.MaxValue;
        /// <summary>
        /// In C# the derived class's field initializers run before this base constructor, so
        /// subclass lists already exist when Start is called here.
        /// </summary>
        protected NetworkThreadClass(PWNetwork netw)
		{
			_network = netw;
			_startDate = DateTime.Now;
            // A live worker for the same type and network is stopped before this one takes its
            // place in the registry.
            NetworkThreadClass thread = GetThread(GetType(), netw);
            if(thread != null)
                thread.Stop();
            Dictionary<PWNetwork, NetworkThreadClass> instances = GetThreadList(GetType());
            lock(instances)
            {
                // Remove before Add, because Add throws if the network key is already present.
                instances.Remove(netw);
                instances.Add(netw, this);
            }
			Start();
		}
		public virtual int Age
		{
			get
			{
				// Whole seconds since _startDate; _Thread resets that date when the thread body
				// actually begins.
				return (int)DateTime.Now.Subtract(_startDate).TotalSeconds;
			}
		}
        protected void RemoveThread()
        {
            try
            {
                Dictionary<PWNetwork, NetworkThreadClass> instances = GetThreadList(GetType());
                lock(instances)
                {
                    NetworkThreadClass th;
                    // Checks identity so that an older worker finishing after its replacement was
                    // registered does not unregister the new one.
                    if(instances.TryGetValue(_network, out th) && th == this)
                        instances.Remove(_network);
                }
            }catch{}
        }
		/// <summary>
		/// The default returns false, so a subclass that does not override this never enters the
		/// loop.
		/// </summary>
		protected virtual bool _initThread() { return false;}
        protected virtual void _exitThread()
        {
            base.Remove();
        }
        protected virtual void _pauseThread()
        {
            Thread.Sleep(10);
        }
        /// <summary>
        /// Returning false ends the loop. The default therefore stops after the first step.
        /// </summary>
        protected virtual bool _subthread()
        {
			return false;
        }
        override protected void _Thread()
		{
            _thread.Priority = ThreadPriority.Lowest;
            _startDate = DateTime.Now;
            PWCore.dbgWrite("Starting {0} {1}", GetType().Name, _network.Name);
            if (PWSettings.TraceErrors && _network.TraceFile != null)
                File.AppendAllText(_network.TraceFile, String.Format("{0} Starting {1} {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now),GetType().Name, _network.Name));
			try
			{
                if (!_initThread())
                    return;
                // Stops when _stopThread is set, when the network is no longer open, or when
                // _subthread returns false.
                for (; !_stopThread && PWCore.IsNetworkOpen(_network); )
                {
                    try
                    {
                        if (!_subthread())
                            break;
                        _pauseThread();
                    }
                    catch (Exception x)
                    {
                        // ResetAbort cancels the abort so that the finally block below can run its
                        // cleanup normally, after which the loop ends.
                        if (x is ThreadAbortException)
                        {
                            Thread.ResetAbort();
                            break;
                        }
                        if (_stopThread) break;
                        PWCore.dbgWrite("Exception in {0} {1}: {2}", GetType().Name, _network.Name, x.Message);
                        if (PWSettings.TraceErrors && _network.TraceFile != null)
                            File.AppendAllText(_network.TraceFile, String.Format("{0}: Exception in {1} {2}: {3} - {4}\r\n", PWFormat.ISODateTimeString(DateTime.Now), GetType().Name, _network.Name, x.Message, x.StackTrace));
                        // After any other exception, the loop waits 500 ms and then retries, so a
                        // repeating error does not spin.
                        Thread.Sleep(500);
                    }
                }
            }
			finally
			{
                try
                {
                    // Each cleanup step is guarded on its own, so a failure in _exitThread or in
                    // logging still lets RemoveThread run.
                    _exitThread();
                }catch{}
                try
                {
			        PWCore.dbgWrite("Ending {0} {1}", GetType().Name, _network.Name);
			        if (PWSettings.TraceErrors && _network.TraceFile != null)
				        File.AppendAllText(_network.TraceFile, String.Format("{0} Ending {1} {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), GetType().Name, _network.Name));
                } catch {}
                RemoveThread();
			}
		}
    }
}
