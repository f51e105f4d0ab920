/*
 * Completion data carrying a location collection, with the error, cancellation flag and user state
 * passed through to the base class.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;


namespace Valnelix.Rest.Core.ValnelixEventArgs.Locations
{
	public class LocationsReceivedEventArgs : AsyncCompletedEventArgs
	{
		public LocationCollection Locations { get; internal set; }

		/// <summary>
		/// Reports no error and no cancellation, with null Locations.
		/// </summary>
		public LocationsReceivedEventArgs() : base (null, false, null) { }

		public LocationsReceivedEventArgs(LocationCollection locations, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			Locations = locations;
		}
	}
}
