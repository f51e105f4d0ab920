namespace Valnelix.Rest.Core.ValnelixEventArgs.Features
{
    using System;
    using DataModel.Features;

    /// <summary>
    /// The <b>FeatureEventArgs</b>
    /// </summary>
    public class FeatureEventArgs : EventArgs
    {

        /// <summary>
        /// The Feature
        /// </summary>
        public Feature Feature { get; internal set; }


        /// <summary>
        /// Initializes a new instance of the FeatureEventArgs class.
        /// </summary>
        public FeatureEventArgs()
            : base()
        { }


        /// <summary>
        /// Initializes a new instance of the FeatureEventArgs class.
        /// </summary>
        public FeatureEventArgs(Valnelix.Rest.Core.DataModel.Features.Feature feature)
            : base()
        {
            // Stored as given, including null.
            this.Feature = feature;
        }
    }
}
