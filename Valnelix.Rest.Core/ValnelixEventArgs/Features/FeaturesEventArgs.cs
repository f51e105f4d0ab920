/*
 * Event data carrying a feature collection that only this assembly can replace after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.Features;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Features
{
	public class FeaturesEventArgs : EventArgs
	{
		public FeatureCollection Features { get; internal set; }

		public FeaturesEventArgs()
		{
		}

		public FeaturesEventArgs(FeatureCollection features)
		{
			Features = features;
		}
	}
}
