using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and ISendableCommand Interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(ICelsiusSetReportingIntervalReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 8)]
    [PostSendDelay(true, ConfigurationArgumentType.CelsiusReportingIntervalDelay)]
    internal interface ICelsiusGetSetReportingIntervalRequest : ISendableCommand, IPWQueueable
    {

        /// <summary>
        /// If then Get (The returned state is unknown if the interval is changed on the device.).  If False then Set.
        /// </summary>
        bool IsGet { get; }

        /// <summary>
        /// The Interval to set.  Only valid Set request
        /// </summary>
        byte IntervalMinutes { get; }
    
    }
}
