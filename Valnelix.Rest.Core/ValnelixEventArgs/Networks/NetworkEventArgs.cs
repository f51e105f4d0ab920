/*
 * Event data holding one Network, null after the parameterless constructor and settable only
 * inside this assembly.
 */
using System;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Networks
{
	public class NetworkEventArgs : EventArgs
	{
		public Network Network { get; internal set; }

		public NetworkEventArgs() { }

		public NetworkEventArgs(Network network) { this.Network = network; }
	}
}
