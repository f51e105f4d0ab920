using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments{
    /// <summary>
    /// For EnOcean devices
    /// </summary>
    public class PWEnOceanReceiveRawDataEventArgs : System.EventArgs {
        /// <summary>The module</summary>
        public PWStealthZEInterface Module { get; private set; }

        /// <summary>The part of the data received from the enocean device</summary>
        public string Data { get; private set; }

        /// <summary>The optional data from the device</summary>
        public string OptionalData { get; private set; }

        /// <summary>
        /// Internal so only this library raises the event; the strings are stored as given, with no
        /// copy or check, so either may be null or empty.
        /// </summary>
        internal PWEnOceanReceiveRawDataEventArgs(PWStealthZEInterface pvModule,string pvData,string pvOptionalData){
            Module = pvModule;
            Data = pvData;
            OptionalData = pvOptionalData;
        }
    }
}
