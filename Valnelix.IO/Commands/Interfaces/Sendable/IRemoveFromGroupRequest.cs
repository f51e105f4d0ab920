using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IRemoveFromGroup interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IRemoveFromGroup"/> 
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 8)]
    internal interface IRemoveFromGroupRequest : ISendableCommand, IPWQueueable, IRemoveFromGroup
    {
        /// <summary>
        /// The Group MAC ID that will be removed.
        /// </summary>
        ulong  GroupMacId { get; }

        /// <summary>
        /// The task ID.
        /// </summary>
        byte TaskId { get; }

    }
}
