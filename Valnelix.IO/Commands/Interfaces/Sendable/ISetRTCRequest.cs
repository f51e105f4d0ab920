using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and the ISetRTC interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="ISetRTC"/>

    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(Results.PWClockInfoResult))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.ScanParseDelay)]
    internal interface ISetRTCRequest : ISendableCommand, IPWQueueable, ISetRTC
    {

        /// <summary>
        /// The ClockInfo to set.
        /// </summary>
        PWClockInfo Clock { get; }
    }
}
