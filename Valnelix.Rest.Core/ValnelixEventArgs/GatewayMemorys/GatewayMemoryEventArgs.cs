/*
 * Event data carrying one GatewayMemory; the parameterless constructor leaves it null, and only
 * this assembly can assign it.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.GatewayMemorys
{
    using System;

    public class GatewayMemoryEventArgs : EventArgs
    {
        public GatewayMemory GatewayMemory { get; internal set; }

        public GatewayMemoryEventArgs() { }
        public GatewayMemoryEventArgs(GatewayMemory gatewayMemory)
        {
            this.GatewayMemory = gatewayMemory;
        }
    }
}
