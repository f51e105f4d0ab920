/*
 * Event data holding one Appliance. The parameterless constructor leaves it null, and only code in
 * this assembly can set it afterwards.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Appliances
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;

    /// <summary>
    /// Carries one appliance to event handlers.
    /// </summary>
    public class ApplianceEventArgs : EventArgs
    {
        public Appliance Appliance { get; internal set; }

        public ApplianceEventArgs() { }

        public ApplianceEventArgs(Appliance appliance)
        {
            Appliance = appliance;
        }
    }
}
