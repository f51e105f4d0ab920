/*
 * Completion data carrying a gateway, plus the error, cancellation flag and user state held by the
 * base class.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Gateways
{
	public class GatewayReceivedEventArgs : AsyncCompletedEventArgs
	{
		public Gateway Gateway { get; internal set; }

		/// <summary>
		/// Reports no error and no cancellation, with a null gateway.
		/// </summary>
		public GatewayReceivedEventArgs() : base (null, false, null) { }

		public GatewayReceivedEventArgs(Gateway gateway, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			Gateway = gateway;
		}
	}
}
