using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.System.Status;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Status
{
    /// <summary>
    /// Result of an asynchronous system status request; the base class carries the error,
    /// cancellation flag and user state.
    /// </summary>
    public class SystemStatusReceivedEventArgs : AsyncCompletedEventArgs
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the system status.
        /// </summary>
        public SystemStatus Status { get; internal set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Status.SystemStatusReceivedEventArgs"/> class.
        /// </summary>
        public SystemStatusReceivedEventArgs()
            : base(null, false, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Status.SystemStatusReceivedEventArgs"/> class.
        /// </summary>
        public SystemStatusReceivedEventArgs(SystemStatus status, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Stored as given and may be null when Error is set.
            this.Status = status;
        }

        #endregion

    }
}
