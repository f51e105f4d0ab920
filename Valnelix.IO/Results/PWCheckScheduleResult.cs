/*
 * Holds the schedule string given at construction and a ScheduleOK flag that only code in this
 * assembly can set.
 */
namespace Valnelix.IO.Results
{
    public class PWCheckScheduleResult : PWCommandResult
    {
        public string ScheduleString { get; private set; }
        public bool ScheduleOK { get; internal set; }

        internal PWCheckScheduleResult(string pvSchedule)
        {
            this.ScheduleString = pvSchedule;
        }
    }
}
