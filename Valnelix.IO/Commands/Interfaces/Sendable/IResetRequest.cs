using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IReset interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IReset"/>
    [DataProcessingInterfaceVersion(1.0)]
    [PWQueueable(false)]
    [PostSendDelay(true, ConfigurationArgumentType.ResetDelay)]
    internal interface IResetRequest : ISendableCommand , IPWQueueable, IReset
    {

        /// <summary>
        /// The timeout in seconds before the stick is reset.  Range is [3-10].
        /// </summary>
        byte TimeOut { get; }
    }
}
