/*
 * Wraps a gateway collection for an event. The one-argument constructor chains to the empty one
 * and then stores the collection, whose setter is internal to this assembly.
 */
using System;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Gateways
{
    public class GatewaysEventArgs : EventArgs
    {
        public GatewayCollection Gateways { get; internal set; }

        public GatewaysEventArgs()
            : base()
        {
            // no-op
        }

        public GatewaysEventArgs(GatewayCollection gateways)
            : this()
        {
            this.Gateways = gateways;
        }
    }
}
