using System;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Networks
{
	/// <summary>
	/// Plain event data carrying a network collection, with no error or cancellation state.
	/// </summary>
	public class NetworksEventArgs : EventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the networks.
		/// </summary>
		public NetworkCollection Networks { get; internal set; }

		#endregion

		#region -- ctor --

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Networks.NetworksEventArgs"/> class.
		/// </summary>
		public NetworksEventArgs() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Networks.NetworksEventArgs"/> class.
		/// </summary>
		/// <param name="networks">The networks.</param>
		public NetworksEventArgs(NetworkCollection networks) { this.Networks = networks; }

		#endregion

	}
}
