using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IEnOceanGetParseTableEntries interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <seealso cref="IPWQueueable"/>
    /// <seealso cref="IEnOceanGetParseTableEntries"/>
    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(IEnOceanGetParseTableEntriesReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.EnOceanGetParseDelay)]
    internal interface IEnOceanGetParseTableEntriesRequest : ISendableCommand, IPWQueueable, IEnOceanGetParseTableEntries
    {
        /// <summary>
        /// Index (1 – 32) for which the data must be returned
        /// </summary>
        byte Index { get; }
    }
}
