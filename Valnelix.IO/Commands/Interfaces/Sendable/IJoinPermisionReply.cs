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
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true)]
    internal interface IJoinPermisionReply : ISendableCommand, IPWQueueable, IJoinPermission
    {
        /// <summary>
        /// The setting of this propertie allows the module to be added to the network.
        /// </summary>
        bool AllowToJoin { get;  set; }
    }
}
