using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IRoutedCommand interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IRoutedCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    [PWQueueable(true)]
    internal interface IRouteCommandReply : ISendableCommand, IPWQueueable, IRoutedCommand
    {
        /// <summary>
        /// The source MAC ID of the sender of the original command that had to be routed.
        /// </summary>
        ulong SourceMac { get; }

        /// <summary>
        /// The sequence number of the original request that had to be routed.
        /// </summary>
        UInt16 OriginalHandle { get; }

        /// <summary>
        /// The Reply command ID that the module would have responded with if a direct connection was available.
        /// </summary>
        UInt16 ReplyCommandId { get; }

        /// <summary>
        /// The Reply Command's payload that the module would have responded with if a direct connection was available.
        /// </summary>
        byte[] ReplyData { get; }
    }
}
