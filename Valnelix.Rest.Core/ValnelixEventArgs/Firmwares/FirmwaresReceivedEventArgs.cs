using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Firmwares
{
    /// <summary>
    /// Result of an asynchronous firmware request; the base class carries the error, cancellation
    /// flag and user state.
    /// </summary>
    public class FirmwaresReceivedEventArgs : AsyncCompletedEventArgs
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the firmwares.
        /// </summary>
        /// <value>
        /// The firmwares.
        /// </value>
        public FirmwareCollection Firmwares { get; internal set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Firmwares.FirmwaresReceivedEventArgs"/> class.
        /// </summary>
        public FirmwaresReceivedEventArgs()
            : base(null, false, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Firmwares.FirmwaresReceivedEventArgs"/> class.
        /// </summary>
        public FirmwaresReceivedEventArgs(FirmwareCollection firmwares, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The collection is stored as given and may be null when the request failed.
            this.Firmwares = firmwares;
        }

        #endregion

    }
}
