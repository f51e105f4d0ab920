using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueueable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 6)]
    [PostSendDelay(true, ConfigurationArgumentType.AddToGroupDelay)]
    internal interface IAddToGroupRequest : ISendableCommand, IPWQueueable, IAddToGroup
    {
        
        /// <summary>
        /// The Group MAC ID to which the module will be added.
        /// </summary>
        ulong  GroupMacId { get; }
        
        /// <summary>
        /// The task ID to set up in the group MAC table.
        /// </summary>
        byte TaskId { get; }
        
        /// <summary>
        /// The port mask to add to the group.
        /// </summary>
        PWPortMask PortMask { get; }
    }
}
