/*
 * Carries a received NetworkCollection to event handlers, together with the error, cancellation
 * flag and user state that AsyncCompletedEventArgs provides.
 */
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;
using System;
using System.ComponentModel;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Networks
{
    /// <summary>
    /// 
    /// </summary>
    public class NetworksReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public NetworkCollection Networks { get; internal set; }


        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public NetworksReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="networks"></param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public NetworksReceivedEventArgs(NetworkCollection networks, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The parameterless constructor leaves Networks null with no error or cancellation.
            // Reading Networks does not consult Error or Cancelled, so a handler should check them
            // first. The internal setter lets only this assembly assign it.
            Networks = networks;
        }

        #endregion Constructor

    }

}
