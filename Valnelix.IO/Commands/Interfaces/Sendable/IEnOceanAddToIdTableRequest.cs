using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IEnOceanAddToIdTable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IEnOceanAddToIdTable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.EnOceanAddToIdDelay)]
    internal interface IEnOceanAddToIdTableRequest : ISendableCommand, IPWQueueable, IEnOceanAddToIdTable
    {
        /// <summary>
        /// The id to add.
        /// </summary>
        uint Id { get; }
    }
}
