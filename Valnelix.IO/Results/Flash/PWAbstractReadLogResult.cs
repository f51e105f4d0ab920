/*
 * Splits a raw flash entry into four log records. Each record gets its timestamp decoded in one of
 * two layouts, and the subclass's ParseContent is applied to it. All four parsed records are then
 * appended to the result in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results.Flash
{
    public abstract class PWAbstractReadLogResult<T> : PWReadFlashResult<T> where T : PWLogDataFlashEntry
    {
        protected abstract T ParseContent(PWLogDataFlashEntry pvEntry);

        internal override void ParseAndAddData(PWFlashEntry pvEntry)
        {
            List<T> values = new List<T>();
            PWClockInfo YearMonthMinute;
            string rawData;
            bool OldDateFormat = false;
            // A is the record index and D is its character offset, in steps of 16. For example,
            // record A=2 starts at character 32 and at address FlashAddress+16, because each
            // record spans 8 address units.
            for (int A=0, D=0; A < 4; A++, D += 16)
            {
                object[] Data;
                // A record whose first two characters are '0' uses the older layout: a UInt32
                // clock followed by the raw data. This sets OldDateFormat for that record.
                if (pvEntry.Data[D] == '0' && pvEntry.Data[D + 1] == '0')
                {
                    Data = new object[] { (UInt32)0, new PWStringData(8) };
                    Data = PWCommandFactory.Instance.ParseData(pvEntry.Data.Substring(D), Data);
                    YearMonthMinute = new PWClockInfo((UInt32)Data[0]);
                    rawData = ((PWStringData)Data[1]).StringValue;
                    OldDateFormat = true;
                }
                else
                {
                    // Otherwise the clock is built from two byte fields and a UInt16 field, which
                    // precede the raw data.
                    Data = new object[] { (byte)0, (byte)0, (UInt16)0, new PWStringData(8) };
                    Data = PWCommandFactory.Instance.ParseData(pvEntry.Data.Substring(D), Data);
                    YearMonthMinute = new PWClockInfo((byte)Data[0], (byte)Data[1], (UInt16)Data[2]);
                    rawData = ((PWStringData)Data[3]).StringValue;
                    OldDateFormat = false;
                }
                // The record's own rawData is wrapped into an intermediate entry, and ParseContent
                // turns that entry into the concrete type T.
                values.Add(ParseContent(new PWLogDataFlashEntry(pvEntry.Module, (UInt32)(pvEntry.FlashAddress + (A * (8))), rawData, YearMonthMinute, OldDateFormat)));
            }
            AddEntry(values.ToArray());
        }
    }
}
