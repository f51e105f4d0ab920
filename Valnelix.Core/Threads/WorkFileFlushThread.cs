/*
 * Periodically copies the work file over the database file on a lowest-priority thread. A static
 * instance lets StartThread, StopThread and KickThread act on the current thread. Each cycle waits
 * FlushInterval minutes, copies the work file to a .tmp file, moves the database to .old and
 * copies the .tmp into its place, putting .old back if that copy fails.
 */
using System;
using System.Threading;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    class WorkFileFlushThread : PWThread
    {
        static WorkFileFlushThread _instance = null;

        public static bool IsRunning
        {
            get
            {
                try
                {
                    // Any exception while checking counts as not running.
                    return (_instance != null && _instance.IsAlive);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public static void StartThread()
        {
            if (!IsRunning)
            {
                new WorkFileFlushThread();
            }
        }

        public static void StopThread()
        {
            if (IsRunning)
            {
                _instance.Stop();
            }
            // Cleared even when the thread wasn't running, so the next StartThread creates a new
            // one.
            _instance = null;
        }

        public static void KickThread()
        {
            if (!IsRunning)
            {
                StartThread();
                // A freshly started thread begins its own wait, so no kick is sent to it.
                return;
            }
            _instance.Kick();
        }

        internal WorkFileFlushThread()
        {
            // Set before Start so IsRunning and StopThread see the instance as soon as it runs.
            _instance = this;
            Start();
        }

        protected override void _Thread()
        {
            _thread.Priority = ThreadPriority.Lowest;

            while (!_stopThread)
            {
                // FlushInterval is in minutes; for example 5 gives 5 × 60 × 1000 = 300000 ms.
                Wait(Settings.PWSettings.FlushInterval * 60 * 1000);
                try
                {
                    System.IO.File.Copy(Settings.PWSettings.WorkFile, Settings.PWSettings.WorkFile + ".tmp", true);
                    // File.Move won't overwrite an existing file, so the previous backup must be
                    // removed first.
                    PWFile.Delete(Settings.PWSettings.DatabasePath + ".old");
                    System.IO.File.Move(Settings.PWSettings.DatabasePath, Settings.PWSettings.DatabasePath + ".old");
                    try
                    {
                        System.IO.File.Copy(Settings.PWSettings.WorkFile + ".tmp", Settings.PWSettings.DatabasePath, true);
                    }
                    catch
                    {
                        // Removes the partly written database before moving the backup back into
                        // place.
                        PWFile.Delete(Settings.PWSettings.DatabasePath);
                        System.IO.File.Move(Settings.PWSettings.DatabasePath + ".old", Settings.PWSettings.DatabasePath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
