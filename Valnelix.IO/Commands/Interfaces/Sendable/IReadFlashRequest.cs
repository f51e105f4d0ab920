using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable and IReadFlash interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
   [ReplyType(typeof(IReadFlashReply))]
    [PWQueueable(true)]
    internal interface IReadFlashRequest : ISendableCommand, IPWQueueable, IReadFlash
    { 
        /// <summary>
        /// The starting point in flash.
        /// </summary>
        uint StartFlash { get; }   
    }
}
