/*
 * Event data carrying an access point list; only code in this assembly can replace the list, and
 * the parameterless form leaves it null.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints
{
    using System;
    using Valnelix.Rest.Core.DataModel.Configuration.Wifi;

    public class AccessPointsEventArgs : EventArgs
    {
        public AccessPointCollection AccessPoints { get; internal set; }

        public AccessPointsEventArgs() { }

        public AccessPointsEventArgs(AccessPointCollection accessPoints)
        {
            AccessPoints = accessPoints;
        }
    }
}
