/*
 * Completion data carrying one network, plus the error, cancellation flag and user state kept by
 * the base class.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Networks
{
	public class NetworkReceivedEventArgs : AsyncCompletedEventArgs
	{
		public Network Network { get; internal set; }

		/// <summary>
		/// Reports no error and no cancellation, with a null Network.
		/// </summary>
		public NetworkReceivedEventArgs() : base(null, false, null) { }

		public NetworkReceivedEventArgs(Network network, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			Network = network;
		}
	}
}
