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
    [PostSendDelay(true, ConfigurationArgumentType.ESWActivateDelay)]
    internal interface IESWActivateRequest : ISendableCommand, IPWQueueable, IESWActivate
    {
        /// <summary>
        /// The minimum time the Stealth waits firing the image.
        /// </summary>
        byte Delay { get; }
    }
}
