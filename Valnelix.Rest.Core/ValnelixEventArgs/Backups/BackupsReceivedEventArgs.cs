#region Usings

using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.Backups
{
    /// <summary>
    /// Event arguments for the BackupsReceived event
    /// </summary>
    public class BackupsReceivedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets the received BackupCollection.
        /// </summary>
        /// <value>
        /// The received BackupCollection.
        /// </value>
        public BackupCollection Backups { get; internal set; }

        /// <summary>
        /// Initializes a new instance of BackupsReceivedEventArgs.
        /// </summary>
        public BackupsReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of BackupsReceivedEventArgs.
        /// </summary>
        /// <param name="backups">The received BackupCollection.</param>
        /// <param name="error">Any error that occurred during the asynchronous operation.</param>
        /// <param name="cancelled">A value indicating whether an asynchronous operation has been canceled.</param>
        /// <param name="userState">The unique user state.</param>
        public BackupsReceivedEventArgs(BackupCollection backups, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Backups may be null when Error is set or the operation was cancelled.
            Backups = backups;
        }
    }
}
