/*
 * Carries the sleepy end device that announced it is awake and the reason it gave; the internal
 * constructor means only the library creates these.
 */
using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments
{
    public class PWAnnounceAwakeEventArgs : EventArgs
    {

        #region Properties
        
        public PWWakeupReason Reason { get; private set; }

        public PWSleepyEndDeviceInterface Module { get; private set; }

        #endregion

        #region c'tor

        internal PWAnnounceAwakeEventArgs(PWSleepyEndDeviceInterface pvSED, PWWakeupReason pvReason)
        {
            this.Module = pvSED;
            this.Reason = pvReason;
        }

        #endregion

    }
}
