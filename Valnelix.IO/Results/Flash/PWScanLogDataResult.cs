/*
 * Parses each log record's raw data into a scan action and a light level. It produces scan entries
 * that keep the record's address, data, clock and date format.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;

namespace Valnelix.IO.Results.Flash
{
    public class PWScanLogDataResult: PWAbstractReadLogResult<PWScanLogDataFlashEntry>
    {
        protected override PWScanLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            object[] Data = new object[] { (byte)0, (UInt16)0 }; ;
            // The raw record data is read as a byte action code followed by a UInt16 light level.
            Data = PWCommandFactory.Instance.ParseData(pvEntry.Data, Data);
            byte loggedAction = (byte)Data[0];
            UInt16 lightLevel = (UInt16)Data[1];
            PWScanLoggedAction ParsedLoggedAction = PWScanLoggedAction.NotSet;

            // Codes 0, 1 and 2 map to SwitchedOff, SwitchedOn and LightCalibration. Any other
            // value becomes NotSet rather than failing.
            switch (loggedAction)
            {
                case 1:
                    ParsedLoggedAction = PWScanLoggedAction.SwitchedOn;
                    break;
                case 0:
                    ParsedLoggedAction = PWScanLoggedAction.SwitchedOff;
                    break;
                case 2:
                    ParsedLoggedAction = PWScanLoggedAction.LightCalibration;
                    break;
                default:
                    ParsedLoggedAction = PWScanLoggedAction.NotSet;
                    break;

            }
            return new PWScanLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07, ParsedLoggedAction, lightLevel);
        }
    }
}
