/*
 * Event data holding an appliance list, set through the constructor or inside this assembly; it is
 * null when built without arguments.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Appliances
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;

    public class AppliancesEventArgs : EventArgs
    {
        public ApplianceCollection Appliances { get; internal set; }

        public AppliancesEventArgs() { }

        public AppliancesEventArgs(ApplianceCollection appliances)
        {
            Appliances = appliances;
        }
    }
}
