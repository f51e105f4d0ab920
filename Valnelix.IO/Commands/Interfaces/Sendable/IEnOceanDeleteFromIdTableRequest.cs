using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IEnOceanDeleteFromIdTable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IEnOceanDeleteFromIdTable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true,ConfigurationArgumentType.EnOceanDeleteFromIdDelay)]
    internal interface IEnOceanDeleteFromIdTableRequest : ISendableCommand, IPWQueueable, IEnOceanDeleteFromIdTable
    {
        /// <summary>
        /// The id to delete.
        /// </summary>
        uint Id { get; }
    }
}
