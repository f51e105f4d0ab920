/*
 * Keeps applications alive by checking their heartbeats. RunThread stores the settings in static
 * fields, takes the start info of the first app id that has one, starts the watchdog thread, and
 * then polls for a stop request on the calling thread. When every app is stale, the watchdog
 * thread stops all apps and restarts from that one start info, setting _killingApp so the polling
 * loop clears its own stop flag instead of acting on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Valnelix.Util;

namespace ZenriLia
{
    class WatchDogThread : PWThread
    {
        /// <summary>
        /// Set by the constructor and cleared when the thread body exits; IsRunning depends on it.
        /// </summary>
        private static WatchDogThread Instance;
        static List<string> _appIds = new List<string>(2);
        private static int _timeout = 5;
        private static ProcessStartInfo _startInfo;
        private static bool _killingApp = false;
        private static string _ownId;
        private static string _logpath;

        internal static void RunThread(string ownid, List<string> apps, int timeout, string logpath)
        {
            try
            {
                WatchDogThread t = new WatchDogThread();
                _ownId = ownid;
                _appIds = apps;
                _timeout = timeout;
                _logpath = logpath + "\\watchdog_{0}.log";
                ProcessStartInfo pi;

                foreach (string appid in apps)
                {
                    pi = PWProcess.GetStartInfo(appid);
                    if (pi != null)
                    {
                        _startInfo = pi;
                        break;
                    }
                }

                // If no app id yields start info, the thread is never started and RunThread goes
                // straight to Stop.
                if (_startInfo != null)
                {
                    t.Start();

                    while (IsRunning)
                    {
                        // While apps are being stopped, the own stop flag is cleared before and
                        // after a 30 s sleep instead of being checked, so a stop flag raised in
                        // that window does not end the watchdog.
                        if (_killingApp)
                        {
                            PWProcess.ClearStopApplicationFlag(_ownId);
                            Thread.Sleep(30000);
                            PWProcess.ClearStopApplicationFlag(_ownId);
                        }
                        else
                        {
                            if (PWProcess.StopRequested(_ownId))
                            {
                                PWProcess.dbgWrite(_logpath, "WatchDogThreadRun {0}: Stop requested.", _ownId);
                                break;
                            }

                            Thread.Sleep(200);
                        }
                    }

                    // Tells a thread that ended on its own apart from a break on a stop request;
                    // in both cases Stop is called next.
                    if (!IsRunning)
                        PWProcess.dbgWrite(_logpath, "WatchDogThreadRun {0}: Thread not running.", _ownId);
                }

                t.Stop();
            }
            catch (Exception e)
            {
                PWProcess.dbgWrite(_logpath, "WatchDogThreadRun {0}: Exception={1}", _ownId, e.Message);
            }
        }    // RunThread

        public static bool IsRunning
        {
            get { return Instance != null && Instance.IsAlive; }
        }    // IsRunning

        public WatchDogThread()
        {
            Instance = this;
        }    // WatchDogThread

        protected override void _Thread()
        {
            int timeage, nextage;

            try
            {
                PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Started", _ownId);

                Wait(30000);

                while (!_stopThread)
                {
                    try
                    {
                        // Starts one above the timeout and keeps the smallest age, so one fresh
                        // app is enough: with _timeout 5 and ages 3 and 9, timeage is 3 and
                        // nothing happens, while with ages 7 and 9 it is 7 and all apps are
                        // restarted.
                        timeage = _timeout + 1;

                        foreach (string appid in _appIds)
                        {
                            nextage = PWProcess.GetHeartBeatAge(appid);

                            if (nextage < timeage)
                                timeage = nextage;
                        }

                        if (Program.IsShuttingDown)
                            break;

                        if (timeage > _timeout)
                        {
                            Wait(10 * 1000);     // wait an extra 10 seconds to be sure.

                            PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Timeout on application.", _ownId);

                            // Set before any stop call so the polling loop in RunThread stops
                            // honouring the own stop flag during the kill.
                            _killingApp = true;

                            foreach (string appid in _appIds)
                            {
                                PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Stopping application {1}", _ownId, appid);

                                PWProcess.StopApplication(appid);
                            }

                            Wait(30 * 1000);

                            PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Restarting application {1}", _ownId, _startInfo.FileName);

                            _killingApp = false;

                            // Only the single start info chosen in RunThread is launched, even
                            // when several app ids were stopped.
                            PWProcess.StartProgram(_startInfo);

                            Wait(60 * 1000);
                        }
                        else
                            Wait(1000);      // run every second.
                    }
                    catch(Exception e)
                    {
                        PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Exception={1}", _ownId, e.Message);
                        // Reset so an exception during the kill sequence does not leave the
                        // polling loop ignoring stop requests.
                        _killingApp = false;
                    }
                }
            }
            finally
            {
                // Cleared first so IsRunning turns false and the polling loop in RunThread can
                // end.
                Instance = null;

                if (_stopThread)
                    PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Normal termination.", _ownId);

                if (Environment.HasShutdownStarted)
                    PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Session end detected.", _ownId);

				PWProcess.dbgWrite(_logpath, "WatchDogThread {0}: Ending...", _ownId);
			}
        }   // _Thread
    }    // WatchDogThread
}
