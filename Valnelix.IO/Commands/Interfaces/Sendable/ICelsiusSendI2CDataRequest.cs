using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the the ISendableCommand and IPWQueueable Interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(ICelsiusSendI2CDataReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.CelsiusSendI2CDelay)]
    internal interface ICelsiusSendI2CDataRequest : ISendableCommand, IPWQueueable,ICelsiusSendI2CData
    {
        /// <summary>
        /// The data to send to the Celsius.
        /// </summary>
        string CelsiusI2CData { get; }
    }
}
