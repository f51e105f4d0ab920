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
    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true)]
    internal interface IApplicationMessageRequest : ISendableCommand, IPWQueueable, IApplicationMessage
    {
        /// <summary>
        /// If then message is a broadcast message.
        /// </summary>
        bool Broadcast { get; }
  
        /// <summary>
        /// The message to send.
        /// </summary>
        byte[] Message { get; }
    }
}
