using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Holds the result of a set relay operation.
    /// </summary>
    public class PWSetRelayResult : PWCommandResult
    {
        /// <summary>
        /// Whether or not the device reported its relay is open.
        /// </summary>
        public bool RelayOpenReplied { get; private set; }

        /// <summary>
        /// Whether or not the client requested the relay to be opened.
        /// </summary>
        public bool RelayOpenRequested { get; private set; }

        /// <summary>
        /// Both flags are kept so a caller can compare the requested state with the state the
        /// device reported.
        /// </summary>
        internal PWSetRelayResult(bool pvRelayOpenReplied, bool pvRelayOpenRequested)
        {
            RelayOpenReplied = pvRelayOpenReplied;
            RelayOpenRequested = pvRelayOpenRequested;
        }
    }
}
