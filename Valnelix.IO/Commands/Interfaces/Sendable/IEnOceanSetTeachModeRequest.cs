using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
     /// <summary>
    /// This interface extends the ISendableCommand and the IPWQueueable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.EnOceanTeachModeDelay)]
    internal interface IEnOceanSetTeachModeRequest : ISendableCommand, IPWQueueable, IEnOceanSetTeachMode
    {
        /// <summary>
        /// True disables CCA on Celsius and also increases the TX power to the max. Prevents collisions. False re-enables CCA and sets the TX power back to the minimum.
        /// </summary>
        bool IsEnabled { get; }
    }
}
