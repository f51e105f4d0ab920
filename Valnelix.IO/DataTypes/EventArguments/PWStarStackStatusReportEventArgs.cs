/*
 * Carries a star interface and its stack status report result to event subscribers; only code in
 * the same assembly can create it, and both values stay fixed afterwards.
 */
namespace Valnelix.IO.DataTypes.EventArguments
{
    using System;
    using Valnelix.IO.Network;
    using Valnelix.IO.Results;

    public class PWStarStackStatusReportEventArgs : EventArgs
    {
        internal PWStarStackStatusReportEventArgs(PWStarInterface pvStar, PWStarStackStatusReportResult pvResult)
        {
            Result = pvResult;
            this.Star = pvStar;
        }

        public PWStarInterface Star { get; private set; }
        public PWStarStackStatusReportResult Result { get; private set; }
    }
}
