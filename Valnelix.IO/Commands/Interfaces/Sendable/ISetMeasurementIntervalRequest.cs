using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and ISetMeasurementInterval interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="ISetMeasurementInterval"/>
    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.SetMeasurementDelay)]
    internal interface ISetMeasurementIntervalRequest : ISendableCommand, IPWQueueable, ISetMeasurementInterval
    {
        /// <summary>
        /// Consumption interval (1 or 60 minutes) 
        /// </summary>
        ushort ConsumptionInterval { get; }

        /// <summary>
        /// Production interval (Consumption MODULUS production) 
        /// </summary>
        ushort ProductionInterval { get; }
    }
}
