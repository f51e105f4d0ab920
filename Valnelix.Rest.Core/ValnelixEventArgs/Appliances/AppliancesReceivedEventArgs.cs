/*
 * Carries the result of asynchronous appliance requests, either a whole collection or a single
 * appliance. Alongside it are the error, cancellation flag and user state that
 * AsyncCompletedEventArgs holds. The parameterless constructors leave the payload null with no
 * error and no cancellation. The payload setters are internal, so only this assembly fills them
 * after construction.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Appliances
{
    public class AppliancesReceivedEventArgs : AsyncCompletedEventArgs
    {
        public ApplianceCollection Appliances { get; internal set; }

        public AppliancesReceivedEventArgs()
            : base(null, false, null)
        {
            // no-op
        }

        public AppliancesReceivedEventArgs(
            ApplianceCollection appliances, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            Appliances = appliances;
        }
    }
    
    public class ApplianceReceivedEventArgs : AsyncCompletedEventArgs
    {
        public Appliance Appliance { get; internal set; }

        public ApplianceReceivedEventArgs()
            : base(null, false, null)
        {
            // no-op
        }

        public ApplianceReceivedEventArgs(
            Appliance appliance, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            Appliance = appliance;
        }
    }
}
