#region Usings

using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.Diagnostics;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.Diagnostics
{
    /// <summary>
    /// Event arguments for the DiagnosticReceived event
    /// </summary>
    public class DiagnosticReceivedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets the received Diagnostic.
        /// </summary>
        /// <value>
        /// The received Diagnostic.
        /// </value>
        public Diagnostic Diagnostic { get; internal set; }

        /// <summary>
        /// Initializes a new instance of DiagnosticReceivedEventArgs.
        /// </summary>
        public DiagnosticReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of DiagnosticReceivedEventArgs.
        /// </summary>
        /// <param name="diagnostic">The received Diagnostic.</param>
        /// <param name="error">Any error that occurred during the asynchronous operation.</param>
        /// <param name="cancelled">A value indicating whether an asynchronous operation has been canceled.</param>
        /// <param name="userState">The unique user state.</param>
        public DiagnosticReceivedEventArgs(Diagnostic diagnostic, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Error, Cancelled and UserState are set by the base constructor; handlers should
            // check Error before reading Diagnostic.
            Diagnostic = diagnostic;
        }
    }
}
