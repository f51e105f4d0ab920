using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// Event arguments object for the RequestJoinPermission event
    /// </summary>
    public class PWRequestJoinPermissionEventArgs : EventArgs
    {
        internal PWRequestJoinPermissionEventArgs(PWNetworkInterface pvNetworkInterface, UInt64 pvModuleMacId)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ModuleMacId = pvModuleMacId;
            // Joining is refused unless an event handler sets AllowNodeToJoin to true.
            this.AllowNodeToJoin = false;
        }

        /// <summary>
        /// The network interface object to which the requester wishes to join
        /// </summary>
        public PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// The module MAC ID for the device that wishes to join this network.
        /// </summary>
        public UInt64 ModuleMacId { get; private set; }

        /// <summary>
        /// Allow the module to join
        /// </summary>
        public bool AllowNodeToJoin { get; set; }
    }
}
