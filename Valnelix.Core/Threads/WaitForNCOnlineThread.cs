/*
 * Runs two background workers. WaitForNCOnlineThread keeps at most one registered thread per
 * network in a static dictionary. Each thread switches protocols and queries the network's MC and
 * NC until the NC reports fresh info, the stack goes down, a stop is requested or 300 seconds
 * pass. DelayedCommandThread keeps one static instance that waits, then checks for updates and
 * triggers an upload each time its flag is set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    public class WaitForNCOnlineThread : PWThread
    {
        /// <summary>
        /// The constructor, the worker and the static helpers all lock this dictionary itself
        /// before adding or removing entries.
        /// </summary>
        private static Dictionary<PWNetwork, WaitForNCOnlineThread> _instances = new Dictionary<PWNetwork, WaitForNCOnlineThread>();

        public static bool IsAnyRunning
        {
            get { return _instances.Count > 0; }
        }

        /// <summary>
        /// Returns true only for a registered, live thread. An absent or dead entry, or a lookup
        /// that throws, falls through and is removed.
        /// </summary>
        public static bool IsThreadRunning(PWNetwork netw)
        {
            lock (_instances)
            {
                try
                {
                    WaitForNCOnlineThread thread;
                    if (_instances.TryGetValue(netw, out thread) && thread.IsAlive)
                        return true;
                }
                catch { }
                _instances.Remove(netw);
            }
            return false;
        }

        public static void StartThread(PWNetwork netw)
        {
            new WaitForNCOnlineThread(netw);
        }

        public static void StopThread(PWNetwork netw)
        {
            WaitForNCOnlineThread thread;
            lock (_instances)
            {
                if (!_instances.TryGetValue(netw, out thread))
                    return;
                _instances.Remove(netw);
            }
            // Stop is called after the lock is released, so the lock is not held while stopping;
            // the worker's finally block takes the same lock.
            try
            {
                thread.Stop();
            }
            catch (Exception) { }
        }

        public static void StopThreads()
        {
            List<WaitForNCOnlineThread> threads;
            lock (_instances)
            {
                // Stopping a copy taken under the lock means threads that remove themselves while
                // finishing don't change the collection being walked.
                threads = new List<WaitForNCOnlineThread>(_instances.Values);
            }
            foreach (WaitForNCOnlineThread thread in threads)
                thread.Stop();
        }

        /// <summary>
        /// Skips starting when the network already has an entry; otherwise registers this thread
        /// under the lock before starting it.
        /// </summary>
        private WaitForNCOnlineThread(PWNetwork netw)
        {
            lock (_instances)
            {
                if (_instances.ContainsKey(netw))
                    return;
                // A network with Id 0 is never registered; its thread still starts but returns at
                // once.
                if (netw.Id != 0)
                    _instances.Add(netw, this);
                Start(new object[] { netw });
            }
        }

        protected override void _ParameterizedThread(object data)
        {
            object[] args = data as object[];
            if (args == null || args.Length != 1)
                return;

            _thread.Priority = ThreadPriority.Lowest;
            PWNetwork netw = (PWNetwork)args[0];
            if (netw.Id == 0)
                return;

            // Registers this thread when no entry is present; the finally block removes it again.
            lock (_instances)
            {
                if (!_instances.ContainsKey(netw))
                    _instances.Add(netw, this);
            }

            // The counter is raised after the early returns and lowered in finally, so it stays
            // balanced even when a query throws.
            netw.DoBusy += 1;
            try
            {
                PWCore.dbgWrite("Starting WaitForNCOnlineThread for {0}", netw.Name);
                DateTime start = DateTime.Now;
                PWModuleInterface moduleInterface;
                // Rounds can start at 0, 3, …, 297 seconds, so the 3-second sleep allows at most
                // 100 rounds, fewer once query time is counted.
                while (!_stopThread && netw.NC.LastInfoSeconds > 60 && DateTime.Now.Subtract(start).TotalSeconds < 300d)
                {
                    // Each round first queries the MC under the negated MC major version and gives
                    // up if the stack is down.
                    PWCore.SwitchProtocol(netw, -netw.MC.ProtocolMajorVersionNumber);
                    QueryNodeThread.QueryNodeDirect(netw.MC, 4, 1);
                    if (!PWCore.IsStackUp(netw))
                    {
                        PWCore.dbgWrite("WaitForNCOnlineThread: Stack is down: {0}", netw.Name);
                        break;
                    }

                    // The NC is then tried under three protocol values: the negated NC version,
                    // -1, and the negated MC version. The loop stops at the first one that yields
                    // a Specialized interface and info under 60 seconds old.
                    PWIO.SwitchProtocol(netw, -netw.NC.ProtocolMajorVersionNumber);
                    QueryNodeThread.QueryNodeDirect(netw.NC, 4, 5);
                    moduleInterface = PWIO.GetInterface(netw.NC);
                    if (moduleInterface != null && moduleInterface.Specialized != null && netw.NC.LastInfoSeconds < 60)
                        break;

                    PWIO.SwitchProtocol(netw, -1);
                    QueryNodeThread.QueryNodeDirect(netw.NC, 4, 5);
                    moduleInterface = PWIO.GetInterface(netw.NC);
                    if (moduleInterface != null && moduleInterface.Specialized != null && netw.NC.LastInfoSeconds < 60)
                        break;

                    PWIO.SwitchProtocol(netw, -netw.MC.ProtocolMajorVersionNumber);
                    QueryNodeThread.QueryNodeDirect(netw.NC, 4, 5);
                    moduleInterface = PWIO.GetInterface(netw.NC);
                    if (moduleInterface != null && moduleInterface.Specialized != null && netw.NC.LastInfoSeconds < 60)
                        break;

                    Thread.Sleep(3000);
                }

                // The NC's protocol is set only if the NC became current; otherwise the last
                // switch made in the loop stays.
                if (netw.NC.LastInfoSeconds < 60)
                    PWCore.SwitchProtocol(netw, -netw.NC.ProtocolMajorVersionNumber);
            }
            finally
            {
                PWIO.dbgWrite("Ending WaitForNCOnline");
                lock (_instances)
                {
                    WaitForNCOnlineThread current;
                    // The entry is removed only if it still points to this thread, so a newer
                    // thread registered for the same network is kept.
                    if (_instances.TryGetValue(netw, out current) && current == this)
                        _instances.Remove(netw);
                }
                netw.DoBusy -= 1;
            }
        }
    }

    public class DelayedCommandThread : PWThread
    {
        private static DelayedCommandThread _instance;
        protected static bool _doCheckUpdate = false;
        protected static bool _updateChecked = false;

        public static bool IsRunning
        {
            get
            {
                try
                {
                    return _instance != null && _instance.IsAlive;
                }
                catch (Exception) { }
                return false;
            }
        }

        public static void StartThread()
        {
            if (!IsRunning)
                new DelayedCommandThread();
        }

        public static void StopThread()
        {
            if (IsRunning)
                _instance.Stop();
            _instance = null;
        }

        internal DelayedCommandThread()
        {
            // The instance is assigned before Start, so a quickly finishing worker's finally
            // clears it afterwards instead of being overwritten.
            _instance = this;
            Start();
        }

        protected override void _Thread()
        {
            try
            {
                // The first wait is skipped when a check is already requested. Minutes are scaled
                // by 60000, so 5 becomes 300000.
                if (!_doCheckUpdate)
                {
                    Wait(Constant.UPLOAD_DATA_DELAY_MINUTES * 60000);
                }

                while (!_stopThread)
                {
                    while (!_stopThread && _doCheckUpdate)
                    {
                        Clear();
                        try
                        {
                            // Firmware is checked only when no software update is found, and the
                            // upload is triggered either way. Exceptions are swallowed so the
                            // flags are still reset, giving one pass per request.
                            if (PWPortal.CheckForSoftwareUpdate(null) == PWEnum.UpdateType.None)
                                PWPortal.CheckForFirmwareUpdate(null, true);
                            PortalUploadThread.TriggerUpload();
                        }
                        catch (Exception) { }
                        _updateChecked = true;
                        _doCheckUpdate = false;
                    }
                    
                    if (_stopThread)
                        break;

                    Wait(Constant.UPLOAD_DATA_INTERVAL_MINUTES * 60000);
                }
            }
            catch (Exception) { }
            finally
            {
                // This drops any pending request and lets IsRunning report false.
                _doCheckUpdate = false;
                _instance = null;
            }
        }
    }
}
