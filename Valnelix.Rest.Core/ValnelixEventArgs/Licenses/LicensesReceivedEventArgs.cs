/*
 * Carries a received LicenseCollection to event handlers, together with the error, cancellation
 * flag and user state that AsyncCompletedEventArgs provides.
 */
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using System;
using System.ComponentModel;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Licenses
{
    /// <summary>
    /// 
    /// </summary>
    public class LicensesReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public LicenseCollection Licenses { get; internal set; }


        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public LicensesReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="licenses"></param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public LicensesReceivedEventArgs(LicenseCollection licenses, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Callers may leave error, cancellation and state at their defaults of null, false and
            // null. Reading Licenses does not check Error or Cancelled, so a handler should test
            // them first, because Licenses may be null after a failure.
            Licenses = licenses;
        }

        #endregion Constructor

    }

}
