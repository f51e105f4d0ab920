using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using System;
namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// PWSenseLogDataResult is a command result specialisation for successfull requests of sense log data. The command PWCSenseReadLog returns this.
    /// </summary>
    public class PWSenseLogDataResult : PWAbstractReadLogResult<PWSenseLogDataFlashEntry>
    {
        #region Owner overrides

        /// <summary>
        /// The entry's raw data is split into two ushort values; the zero arguments only give the
        /// types to parse.
        /// </summary>
        protected override PWSenseLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            // Parse data into two ushort values...
            object[] lvReply = PWCommandFactory.Instance.ParseData(pvEntry.Data, (ushort)0, (ushort)0);

            // Module, address, data and timestamp are copied from the raw entry so the parsed
            // entry stays traceable to its flash location.
            return new PWSenseLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07, (UInt16)lvReply[0], (UInt16)lvReply[1]);
        }

        #endregion
    }
}
