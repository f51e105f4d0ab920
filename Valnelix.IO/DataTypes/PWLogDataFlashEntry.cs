/*
 * Holds one log record read from flash together with its decoded clock, and flags records whose
 * timestamp is implausible. The log result classes build these per record, and subclasses add the
 * parsed content.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.DataTypes
{
    public class PWLogDataFlashEntry : PWFlashEntry
    {
        public UInt16 BlockNr
        {
            // The block number is derived from the inherited flash address on every read, so it
            // always matches FlashAddress.
            get { return PowerLogFlash.FlashAddressToBlockNumber(base.FlashAddress); }
        }

        public bool SuspectedError
        {
            get;
            private set;
        }

        public bool PreEswR07
        {
            get;
            private set;
        }


        public PWLogDataFlashEntry(Network.PWModuleInterface pvModule, UInt32 pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat)
            :base(pvModule, pvStartAddress, pvData)
        {
            SuspectedError = false;
            // A record is suspected when its clock is missing, earlier than
            // GlobalSettings.ValnelixEpoch, or more than one day later than the current UTC time.
            // For example, a clock two days ahead of now is flagged.
            SuspectedError = (pvClock == null || pvClock.Value < GlobalSettings.ValnelixEpoch || pvClock.Value> DateTime.Now.ToUniversalTime().AddDays(1)) ? true : false;
            PreEswR07 = pvOldDateFormat;
            YearMonthMinute = pvClock;
        }
        public PWClockInfo YearMonthMinute
        {
            get;
            private set;
        }
    }
}
