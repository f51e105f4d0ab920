/*
 * Event data carrying one gateway, null when built without arguments, and settable afterwards only
 * within this assembly.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Gateways
{
    using System;
    using Valnelix.Rest.Core.DataModel.Clients.Gateways;

    public class GatewayEventArgs : EventArgs
    {
        public Gateway Gateway { get; internal set; }

        public GatewayEventArgs() { }

        public GatewayEventArgs(Gateway gateway)
        {
            Gateway = gateway;
        }
    }
}
