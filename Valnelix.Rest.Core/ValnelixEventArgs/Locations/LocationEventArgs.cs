/*
 * Event data carrying one location that only this assembly can replace after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Locations
{
	public class LocationEventArgs : EventArgs
	{
		public Location Location { get; internal set; }

		public LocationEventArgs()
		{
		}

		public LocationEventArgs(Location location)
		{
			Location = location;
		}
	}
}
