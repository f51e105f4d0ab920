using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Features;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Features
{
    /// <summary>
    /// Result of an asynchronous feature request; the base class carries the error, cancellation
    /// flag and user state.
    /// </summary>
    public class FeaturesReceivedEventArgs : AsyncCompletedEventArgs
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        public FeatureCollection Features { get; internal set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Features.FeaturesReceivedEventArgs"/> class.
        /// </summary>
        public FeaturesReceivedEventArgs()
            : base(null, false, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Features.FeaturesReceivedEventArgs"/> class.
        /// </summary>
        public FeaturesReceivedEventArgs(FeatureCollection features, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Stored as given and may be null when Error is set.
            this.Features = features;
        }

        #endregion

    }
}
