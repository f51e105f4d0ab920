/*
 * Carries a Celsius interface and its report result to event handlers; only code in this assembly
 * can create it, and both values are fixed after construction.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
    public class PWCelsiusReportEventArgs : EventArgs
    {
        internal PWCelsiusReportEventArgs(PWCelsiusInterface pvCelsius, PWCelsiusReportResult pvResult)
        {
            Result = pvResult;
            Celsius = pvCelsius;
        }

        public PWCelsiusInterface Celsius { get; private set; }
        public PWCelsiusReportResult Result { get; private set; }
    }
}
