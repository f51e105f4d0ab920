using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extedns the ISendeableCommand, IPWQueueable, and INCOwnership interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="INCOwnership"/>

    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(INCOwnershipReply))]
    [PWQueueable(true)]
    internal interface INCOwnershipRequest : ISendableCommand, IPWQueueable, INCOwnership
    {

        /// <summary>
        /// The public network information.
        /// </summary>
        PWPublicNetworkInfo NetworkInfo { get; }

        /// <summary>
        /// The ownership key.
        /// </summary>
        PWOwnershipKey Key { get; }

    }
}
