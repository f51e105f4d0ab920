using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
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
    [PWQueueable(true, PWRequestPriority.Normal, 8)]
    internal interface IClearGroupMacTableRequest : ISendableCommand, IPWQueueable, IClearGroupMacTable
    {
        /// <summary>
        /// The task ID to set in the group MAC table.
        /// </summary>
        byte TaskId { get; }
    }
}
