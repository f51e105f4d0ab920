/*
 * Result of setting a reporting interval: the module it applies to and the interval in minutes,
 * both fixed at construction by code inside this assembly.
 */
namespace Valnelix.IO.Results
{
    public class PWCelsiusSetReportingIntervalResult : PWCommandResult
    {

        public Valnelix.IO.Network.PWModuleInterface Module { get; private set; }

        public byte IntervalMinutes { get; private set; }

        internal PWCelsiusSetReportingIntervalResult(Valnelix.IO.Network.PWModuleInterface pvModule, byte pvIntervalMinutes)
        {
            Module = pvModule;
            IntervalMinutes = pvIntervalMinutes;
        }
    }
}
