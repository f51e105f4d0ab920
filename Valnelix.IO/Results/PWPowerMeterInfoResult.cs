using System;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Contains information about the power input and output
    /// </summary>
    public class PWPowerMeterInfoResult : PWCommandResult
    {
        /// <summary>
        /// Both readings are stored exactly as passed in; no unit conversion or averaging happens
        /// in this class.
        /// </summary>
        public double WattUsage1S { get; private set; }
        public double WattUsage8S { get; private set; }
        /// <summary>
        /// These tick counters are private and have no readers in this class, so callers only see
        /// the two watt values.
        /// </summary>
        UInt32 TotalTickCountConsumed { get; set; }
        UInt32 TotalTickCountProduced { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PWPowerMeterInfoResult"/> class.
        /// </summary>
        /// <param name="pvWattUsage1s">The current watt usage (for 1 sec)</param>
        /// <param name="pvWattUsage8s">The current watt usage (for 8 sec)</param>
        /// <param name="pvTickCountConsumed">The tick count consumed.</param>
        /// <param name="pvTickCountProduced">The tick count produced.</param>
        internal PWPowerMeterInfoResult(double pvWattUsage1s,
            double pvWattUsage8s,
            UInt32 pvTickCountConsumed,
            UInt32 pvTickCountProduced)
            : base()
        {
            WattUsage1S = pvWattUsage1s;
            WattUsage8S = pvWattUsage8s;
            TotalTickCountConsumed = pvTickCountConsumed;
            // A UInt32 counter keeps the value it is given; any wrap-around is handled by whoever
            // produced it.
            TotalTickCountProduced = pvTickCountProduced;
        }
    }
}
