#region Usings

using System;
using System.ComponentModel;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.GatewayMemorys
{
    /// <summary>
    /// Event arguments for the GatewayMemoryReceived event
    /// </summary>
    public class GatewayMemoryReceivedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets the received GatewayMemory.
        /// </summary>
        /// <value>
        /// The received GatewayMemory.
        /// </value>
        public GatewayMemory GatewayMemory { get; internal set; }

        /// <summary>
        /// Initializes a new instance of GatewayMemoryReceivedEventArgs.
        /// </summary>
        public GatewayMemoryReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of GatewayMemoryReceivedEventArgs.
        /// </summary>
        /// <param name="gatewayMemory">The received GatewayMemory.</param>
        /// <param name="error">Any error that occurred during the asynchronous operation.</param>
        /// <param name="cancelled">A value indicating whether an asynchronous operation has been canceled.</param>
        /// <param name="userState">The unique user state.</param>
        public GatewayMemoryReceivedEventArgs(GatewayMemory gatewayMemory, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The base AsyncCompletedEventArgs holds the error, cancel flag and user state;
            // GatewayMemory may be null when Error is set.
            this.GatewayMemory = gatewayMemory;
        }
    }
}
