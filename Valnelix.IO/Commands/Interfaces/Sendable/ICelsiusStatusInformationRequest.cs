using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueueable interfaces and the command's marker.
    /// </summary>
    internal interface ICelsiusStatusInformationRequest : ISendableCommand, IPWQueueable, ICelsiusStatusInformation
    {
    }
}
