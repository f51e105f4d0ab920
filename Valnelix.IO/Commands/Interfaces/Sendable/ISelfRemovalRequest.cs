using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueueable interfaces.
    /// </summary>
    internal interface ISelfRemovalRequest : ISendableCommand, IPWQueueable
    {
    }
}
