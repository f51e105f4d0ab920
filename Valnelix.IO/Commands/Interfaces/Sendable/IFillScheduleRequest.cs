using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IFillSchedule interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IFillSchedule"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.FillScheduleDelay)]
    internal interface IFillScheduleRequest : ISendableCommand, IPWQueueable, IFillSchedule
    {
        /// <summary>
        /// The switch value to place in the PW Schedule.
        /// </summary>
        int SwitchValue { get; }

    }
}
