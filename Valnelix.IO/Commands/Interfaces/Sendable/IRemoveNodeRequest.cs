using System.Linq;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and the IRemoveNode interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IRemoveNode"/> 
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IRemoveNodeReply))]
    [PWQueueable(true)]
    internal interface IRemoveNodeRequest : ISendableCommand, IPWQueueable, IRemoveNode
    {
        /// <summary>
        /// The MAC ID of the module that will be removed from network.
        /// </summary>
        ulong MacId { get; }
    }
}
