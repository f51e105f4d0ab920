/*
 * Extends a log record with the parsed switching action and light level of a scan module. It also
 * marks whether the record used the older date layout.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Network;

namespace Valnelix.IO.Results.Flash
{
    public class PWScanLogDataFlashEntry : PWLogDataFlashEntry
    {
        internal PWScanLogDataFlashEntry(PWModuleInterface pvModule, UInt32 pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, PWScanLoggedAction pvLoggedAction, UInt16 pvLightLevel)
            : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            LoggedAction = pvLoggedAction;
            // This takes the same value as the inherited PreEswR07.
            DateNotSynced = pvOldDateFormat;
            LightLevel = pvLightLevel;
        }

        public PWScanLoggedAction LoggedAction
        {
            get;
            private set;
        }

        public UInt16 LightLevel
        {
            get;
            private set;
        }

        public bool DateNotSynced
        {
            get;
            private set;
        }
    }
}
