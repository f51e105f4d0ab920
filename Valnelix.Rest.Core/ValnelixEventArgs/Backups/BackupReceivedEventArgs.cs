#region Usings

using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.Backups
{
    /// <summary>
    /// Event arguments for the BackupReceived event
    /// </summary>
    public class BackupReceivedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets the received Backup.
        /// </summary>
        /// <value>
        /// The received Backup.
        /// </value>
        public Backup Backup { get; internal set; }

        /// <summary>
        /// Initializes a new instance of BackupReceivedEventArgs.
        /// </summary>
        public BackupReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of BackupReceivedEventArgs.
        /// </summary>
        /// <param name="backup">The received Backup.</param>
        /// <param name="error">Any error that occurred during the asynchronous operation.</param>
        /// <param name="cancelled">A value indicating whether an asynchronous operation has been canceled.</param>
        /// <param name="userState">The unique user state.</param>
        public BackupReceivedEventArgs(Backup backup, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Backup may be null when Error is set or the operation was cancelled.
            Backup = backup;
        }
    }
}
