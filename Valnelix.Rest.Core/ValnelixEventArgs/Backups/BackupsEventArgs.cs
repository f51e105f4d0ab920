using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Backups
{
    /// <summary>
    /// Eventarguments carrying a backupcollection
    /// </summary>
    public class BackupsEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the backupcollection
        /// </summary>
        public BackupCollection Backups { get; internal set; }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BackupsEventArgs()
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="backups">The backups</param>
        public BackupsEventArgs(BackupCollection backups)
        {
            // The collection reference is stored as given. There is no null check, and the
            // parameterless constructor leaves Backups null.
            Backups = backups;
        }
        #endregion
    }
}
