using Valnelix.IO.Protocols.Interfaces;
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
    [PWQueueable(true)]
    internal interface IAllowNewNodesToJoinRequest : ISendableCommand, IPWQueueable, IAllowNewNodesToJoin
    {
        /// <summary>
        /// Is the request to allow other modules to join.
        /// </summary>
        bool AllowToJoin { get; }
    }
}
