using System;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// This class holds information about a runtime error that has occurred.
    /// </summary>
    public class PWErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the exception describing the error
        /// </summary>
        public Exception Exception;

        /// <summary>
        /// The network interface the error happened on; the constructors store it as given.
        /// </summary>
        public Network.PWNetworkInterface Network;


        /// <summary>
        /// Initializes a new instance of the <see cref="PWErrorEventArgs" /> class.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public PWErrorEventArgs(Exception ex, Network.PWNetworkInterface netw)
        {
            // Keeps the caller's exception as it is, including its type and stack trace.
            this.Exception = ex;
            this.Network = netw;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PWErrorEventArgs" /> class.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public PWErrorEventArgs(string msg, Network.PWNetworkInterface netw)
        {
            // A bare message is wrapped in a plain Exception, so handlers always read the same
            // field.
            this.Exception = new Exception(msg);
            this.Network = netw;
        }
    }
}
