using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.Queue
{
    /// <summary>
    /// Central class containing connectionless ( global ) methods
    /// </summary>
    public static class PWRequestQueueManager
    {
        /// <summary>
        /// Returns the result from the command
        /// </summary>
        /// <param name="commandHandle">Handle instance</param>
        /// <returns>Result instance</returns>
        public static PWCommandResultEventArgs GetRequestStatus(UInt64 commandHandle)
        {
            // Looks up the status through the static method on PWNetworkInterface, so no
            // connection instance is needed.
            return PWNetworkInterface.GetRequestStatus(commandHandle);
        }

        /// <summary>
        /// Cancels the given request including all its child requests
        /// </summary>
        /// <param name="commandHandle">Handle instance</param>
        /// <returns>False if cancellation failed</returns>
        public static Boolean CancelRequest(UInt64 commandHandle)
        {
            // Passes the handle to the shared queue; the result of the cancellation comes from
            // PWRequestQueue.
            return PWRequestQueue.CancelRequest(commandHandle);
        }

        /// <summary>
        /// Cancels all pending requests
        /// </summary>
        /// <returns>False if cancellation failed</returns>
        public static Boolean CancelAll()
        {
            // Covers every interface, not only one connection.
            return PWRequestQueue.CancelAll();
        }

        /// <summary>
        /// Cancels all pending requests for the given network interface
        /// </summary>
        /// <param name="networkInterface">Network interface</param>
        /// <returns>False if cancellation failed</returns>
        public static Boolean CancelAll(PWNetworkInterface networkInterface)
        {
            // Limited to requests that belong to the given interface.
            return PWRequestQueue.CancelAll(networkInterface);
        }
    }
}
