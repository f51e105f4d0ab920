/*
 * Decodes the pulse count of one Circle flash log entry and wraps it, together with the entry's
 * module, address, data, timestamp and format flag, into a PWCircleLogDataFlashEntry.
 */
namespace Valnelix.IO.Results.Flash
{
    using Commands;
    using DataTypes;

    public class PWCircleLogDataResult : PWAbstractReadLogResult<PWCircleLogDataFlashEntry>
    {
        protected override PWCircleLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
        {
            PWCircleLogDataFlashEntry logEntry = null;
            long impulseCount;

            // Entries flagged PreEswR07 hold the count as an unsigned 32-bit value and the others
            // as a signed 32-bit int, so the same bytes can yield different counts; both are
            // widened to long.
            if (pvEntry.PreEswR07)
            {
                object[] impulseCountPre = new object[1] {(uint) 0};
                impulseCountPre = PWCommandFactory.Instance.ParseData(pvEntry.Data, impulseCountPre);
                impulseCount = (uint) impulseCountPre[0];
            }
            else
            {
                //Section Pulse Count
                object[] impulseCountPost = new object[1] {0};
                // The boxed int zero makes ParseData decode a signed 32-bit value.
                impulseCountPost = PWCommandFactory.Instance.ParseData(pvEntry.Data, impulseCountPost);
                impulseCount = (int) impulseCountPost[0];
            }

            logEntry = new PWCircleLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress,
                                                     pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07,
                                                     impulseCount);
            return logEntry;
        }
    }
}
