/*
 * Event data carrying a LocationCollection to handlers. Because the setter is internal, code
 * outside this assembly can read the collection but cannot replace it.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Locations
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;

    /// <summary>
    /// The <b>LocationsEventArgs</b>
    /// </summary>
    public class LocationsEventArgs : EventArgs
    {
        /// <summary>
        /// The Locations
        /// </summary>
        public LocationCollection Locations { get; internal set; }

        /// <summary>
        /// Leaves Locations null, so handlers must allow for a missing collection.
        /// </summary>
        public LocationsEventArgs()
            : base()
        { }
        public LocationsEventArgs(LocationCollection locations)
            : base()
        {
            this.Locations = locations;
        }
    }
}
