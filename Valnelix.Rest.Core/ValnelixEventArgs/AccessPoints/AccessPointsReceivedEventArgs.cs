namespace Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints
{
    using System;
    using System.ComponentModel;
    using Valnelix.Rest.Core.DataModel.Configuration.Wifi;

    /// <summary>
    /// The <b>AccessPointsReceivedEventArgs</b>
    /// </summary>
    public class AccessPointsReceivedEventArgs : AsyncCompletedEventArgs
    {

        /// <summary>
        /// The AccessPoints
        /// </summary>
        public AccessPointCollection AccessPoints { get; internal set; }


        /// <summary>
        /// Initializes a new instance of the AccessPointsReceivedEventArgs class.
        /// </summary>
        public AccessPointsReceivedEventArgs()
            : base(null, false, null)
        { }


        /// <summary>
        /// Initializes a new instance of the AccessPointsReceivedEventArgs class.
        /// </summary>
        public AccessPointsReceivedEventArgs(AccessPointCollection accessPoints, Exception error = null, bool cancelled = false, Object userState = null)
            : base(error, cancelled, userState)
        {
            // Error, cancelled and user state are handed to AsyncCompletedEventArgs; the
            // parameterless form reports success with no state and null AccessPoints.
            this.AccessPoints = accessPoints;
        }

    }
}
