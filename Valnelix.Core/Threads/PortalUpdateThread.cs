/*
 * Runs a single background thread that checks the portal for software and firmware updates on
 * request and then triggers a data upload. SetCheckUpdate raises the shared _doCheckUpdate flag
 * and starts or kicks the thread. The thread waits out a startup delay unless a check is already
 * requested, handles a request whenever it finds the flag set, and otherwise waits the upload
 * interval between rounds. The static _instance points at the running thread and is cleared when
 * it ends.
 */
using System;

using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    public class PortalUpdateThread : PWThread
    {
        /// <summary>
        /// _doCheckUpdate is the request flag shared by callers and the thread; the thread clears
        /// it after each check.
        /// </summary>
        protected static bool _doCheckUpdate = false;
        protected static bool _updateChecked = false;

        private static PortalUpdateThread _instance = null;

        internal PortalUpdateThread() : base()
        {
            _instance = this;

            Start();
        }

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
        /// <summary>
        /// Reading this property has side effects: it clears a stale request when no thread is
        /// running, and otherwise kicks the thread.
        /// </summary>
        public static bool IsCheckingForUpdate
        {
            get
            {
                if (!IsRunning)
                    _doCheckUpdate = false;
                else
                    _instance.Kick();

                return _doCheckUpdate;
            }
        }
        /// <summary>
        /// Resets the known update type before raising the flag, so any value seen afterwards comes
        /// from the new check.
        /// </summary>
        public static void SetCheckUpdate()
        {
            PWPortal.AvailableUpdateType = PWEnum.UpdateType.None;
            _updateChecked = false;
            _doCheckUpdate = true;
            if (!IsRunning)
                StartThread();
            else
                _instance.Kick();
        }
        public static void StartThread()
        {
            if (!IsRunning)
                new PortalUpdateThread();
        }
        public static void StopThread()
        {
            if (IsRunning)
                _instance.Stop();
            _instance = null;
        }

        protected override void _Thread()
        {
            try
            {
                //wait a bit longer at start up for system to settle
                if (!_doCheckUpdate)
                    Wait(Constant.UPLOAD_DATA_DELAY_MINUTES * 60000);
                while (!_stopThread)
                {
                    //wait until we should perform another update request
                    while (!_stopThread && _doCheckUpdate)
                    {
                        Clear();
                        try
                        {
                            // Firmware is checked only when no software update is available.
                            if (PWPortal.CheckForSoftwareUpdate(null) == PWEnum.UpdateType.None)
                                PWPortal.CheckForFirmwareUpdate(null, true);

                            PortalUploadThread.TriggerUpload();
                        }
                        catch (Exception) { }
                        // The flag is cleared even when a check threw, so a failed check is not
                        // repeated until requested again.
                        _updateChecked = true;
                        _doCheckUpdate = false;
                    }

                    if (_stopThread)
                        return;
                    Wait(Constant.UPLOAD_DATA_INTERVAL_MINUTES * 60000);
                }
            }
            catch (Exception) { }
            finally
            {
                // Clearing the flag and the instance on exit makes IsRunning false and lets
                // StartThread create a new thread.
                _doCheckUpdate = false;
                _instance = null;
            }
        }
    }
}
