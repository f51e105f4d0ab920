using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;


namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the  ISendableCommand and IPWQueueable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.EnOceanSendRawDelay)]
    internal interface IEnOceanSendRawDataRequest : ISendableCommand, IPWQueueable, IEnOceanSendRawData
    {
        /// <summary>
        /// EnOcean Header string
        /// </summary>
        string EnoceanHeader { get; }
        
        /// <summary>
        /// EnOcean Send data string
        /// </summary>
        string EnoceanSendData { get; }
        
        /// <summary>
        /// EnOcean Optional Data string
        /// </summary>
        string EnoceanOptionalData { get; }
    }
}
