using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Locations
{
	/// <summary>
	/// Result of an asynchronous location request; Error, Cancelled and UserState come from the
	/// AsyncCompletedEventArgs base.
	/// </summary>
	public class LocationReceivedEventArgs : AsyncCompletedEventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>
		/// The location.
		/// </value>
		public Location Location { get; internal set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Locations.LocationReceivedEventArgs"/> class.
		/// </summary>
		public LocationReceivedEventArgs()
            : base(null, false, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Locations.LocationReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="error">The error.</param>
		/// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
		/// <param name="userState">State of the user.</param>
		public LocationReceivedEventArgs(Location location, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
		{
			// Location is assigned even when an error is passed, so it may be null on failure.
			Location = location;
		}

		#endregion
	}
}
