using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Gateways
{
    /// <summary>
    /// Result of an asynchronous gateway request; the base class carries the error, cancellation
    /// flag and user state.
    /// </summary>
    public class GatewaysReceivedEventArgs : AsyncCompletedEventArgs
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the gateways.
        /// </summary>
        public GatewayCollection Gateways { get; internal set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Gateways.GatewaysReceivedEventArgs"/> class.
        /// </summary>
        public GatewaysReceivedEventArgs()
            : base(null, false, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Gateways.GatewaysReceivedEventArgs"/> class.
        /// </summary>
        public GatewaysReceivedEventArgs(GatewayCollection gateways, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Stored as given; callers should check Error before relying on it.
            this.Gateways = gateways;
        }

        #endregion

    }
}
