using System;
using Valnelix.Rest.Core.DataModel.System.Status;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Status
{
    /// <summary>
    /// Encapsulates an Status message.
    /// </summary>
    public class SystemStatusEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemStatusEventArgs"/> class.
        /// </summary>
        public SystemStatusEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemStatusEventArgs"/> class.
        /// </summary>
        /// <param name="status">The <see cref="SystemStatus"/> message to encapsulate.</param>
        public SystemStatusEventArgs(SystemStatus status)
        {
            // Stored without a null check.
            Status = status;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="SystemStatus"/> message encapsulated by <see cref="SystemStatusEventArgs"/>.
        /// </summary>
        public SystemStatus Status { get; internal set; }

        #endregion
    }
}
