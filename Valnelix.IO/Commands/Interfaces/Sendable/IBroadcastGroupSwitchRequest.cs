using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable and IBroadcastGroupSwitch interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IBroadcastGroupSwitch"/>
    
    [DataProcessingInterfaceVersion(2.0)]
    [PWQueueable(true,PWRequestPriority.Normal,1)]
    [PostSendDelay(true, ConfigurationArgumentType.BroadcastGroupSwitchDelay)]
    internal interface IBroadcastGroupSwitchRequest :ISendableCommand, IPWQueueable, IBroadcastGroupSwitch
    {
        /// <summary>
        /// The relay state to set.
        /// </summary>
        bool RelayOpen { get; }

        /// <summary>
        /// THe MAC ID of the group to broadcast to.
        /// </summary>
        ulong GroupMac { get; }

        /// <summary>
        /// The port mask also know as relays.
        /// </summary>
        PWPortMask PortMask { get; }

    }
}
