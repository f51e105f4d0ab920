/*
 * Result types for schedule requests, both built on PWCelsiusDispatcherResult. The index result
 * stores only whether the number of schedules was requested and parses nothing. The entry result
 * decodes ResponseData, which must be exactly 8 hex characters, into either a count of entries or
 * a single schedule entry. Any other input sets MSPResult to Parse_Error.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Provides information on the schedule.
    /// </summary>
    internal class PWCelsiusScheduleIndexResult : PWCelsiusDispatcherResult
    {
        internal bool NumberOfSchedulesRequest
        {
            get;
            private set;
        }

        #region Constructor

        internal PWCelsiusScheduleIndexResult(bool pvNumberOfSchedulesRequest, PWCommandResultHandler pvResultHandler, PWCommandResultHandler pvDispatchedHandler, PWRequestPriority pvPriority)
            : base(pvResultHandler, pvDispatchedHandler, pvPriority)
        {
            NumberOfSchedulesRequest = pvNumberOfSchedulesRequest;
        }

        #endregion

        /// <summary>
        /// Parses nothing; the base result data is left as it is.
        /// </summary>
        protected override void ParseResultData()
        {
        }
    }

    public class PWCelsiusScheduleEntryResult : PWCelsiusDispatcherResult
    {
        public byte NumberOfEntries { get; internal set; }

        public byte Day { get; private set; }

        public UInt16 TotalMinutes { get; private set; }

        public UInt16 TimeRaw { get; private set; }

        public byte RawTemperature { get; private set; }

        /// <summary>
        /// Raw value divided by 10, plus 4. For example, raw 180 gives 22.0.
        /// </summary>
        public double Temperature { get { return (RawTemperature / 10.0 + 4.0); } }

        public byte ValvePosition { get; private set; }

        internal bool NumberOfSchedulesRequest
        {
            get;
            private set;
        }

        #region Constructor

        internal PWCelsiusScheduleEntryResult(bool pvNumberOfSchedulesRequest, PWCommandResultHandler pvResultHandler, PWCommandResultHandler pvDispatchedHandler, PWRequestPriority pvPriority)
            : base(pvResultHandler, pvDispatchedHandler, pvPriority)
        {
            NumberOfSchedulesRequest = pvNumberOfSchedulesRequest;
        }

        #endregion

        protected override void ParseResultData()
        {
            // Fields are reset first, so a failed parse leaves TimeRaw at 0xFFFF and everything
            // else at zero.
            NumberOfEntries = 0;
            TimeRaw = 0xFFFF;
            Day = 0;
            TotalMinutes = 0;
            RawTemperature = 0;
            ValvePosition = 0;


            // Null, empty or any length other than 8 is a parse error.
            if (!String.IsNullOrEmpty(ResponseData) && ResponseData.Length == 8)
            {
                try
                {
                    if (NumberOfSchedulesRequest == false)
                    {
                        NumberOfEntries = 1;
                        TimeRaw = Convert.ToUInt16(ResponseData.Substring(0, 4), 16);
                        // The top 4 bits give the day and the low 12 bits the minutes. For
                        // example, "21E0B432" gives TimeRaw 0x21E0, Day 2, TotalMinutes 480,
                        // RawTemperature 180 and ValvePosition 50.
                        Day = (byte)(TimeRaw >> 12);
                        TotalMinutes = (UInt16)(TimeRaw & 0xFFF);
                        RawTemperature = Convert.ToByte(ResponseData.Substring(4, 2), 16);
                        ValvePosition = Convert.ToByte(ResponseData.Substring(6, 2), 16);
                    }
                    else
                    {
                        // Only the first 2 characters are read as the count; the remaining 6 are
                        // ignored.
                        NumberOfEntries = Convert.ToByte(ResponseData.Substring(0, 2), 16);
                    }
                }
                catch (Exception)
                {
                    // Non-hex text makes Convert throw, and the result is flagged here. Fields
                    // already set before the throw, such as NumberOfEntries = 1, are kept.
                    this.MSPResult = MSP_Result.Parse_Error;
                }
            }
            else
            {
                this.MSPResult = MSP_Result.Parse_Error;
            }
        }
    }
}
