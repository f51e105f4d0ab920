using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueuable Interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(ICircleGetSetUserOverloadProtectionReply))]
    [PWQueueable(true)]
    internal interface ICircleGetSetUserOverloadProtectionRequest : ISendableCommand, IPWQueueable
    {
    
        /// <summary>
        /// Is the Get if false then it is a Set.
        /// </summary>
        bool IsGet { get; }

        /// <summary>
        /// The Notice Threshold measured in 0.01 of the whole diggit power of 2 representation of Watts.
        /// </summary>
        ushort NoticeThreshold { get; }

        /// <summary>
        /// The Fire Threshold measured in 0.01 of the whole diggit power of 2 representation of Watts.
        /// </summary>
        uint FireThreshold { get; }
    }
}
