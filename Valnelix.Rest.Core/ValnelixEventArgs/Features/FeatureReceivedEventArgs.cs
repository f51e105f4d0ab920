/*
 * Carries a received Feature to event handlers, together with the error, cancellation flag and
 * user state that AsyncCompletedEventArgs provides.
 */
using Valnelix.Rest.Core.DataModel.Features;
using System;
using System.ComponentModel;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Features
{
    /// <summary>
    /// 
    /// </summary>
    public class FeatureReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public Feature Feature { get; internal set; }


        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public FeatureReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public FeatureReceivedEventArgs(Feature feature, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The parameterless constructor reports no error, no cancellation and no state, and
            // leaves Feature null. Reading Feature does not check Error or Cancelled, so a handler
            // should test them before using it. The internal setter lets only this assembly assign
            // it.
            Feature = feature;
        }

        #endregion Constructor

    }

}
