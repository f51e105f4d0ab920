using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and the IActivateSchedule interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IActivateSchedule"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(null)]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.ActivateScheduleDelay)]
    internal interface IActivateScheduleRequest : ISendableCommand, IPWQueueable, IActivateSchedule
    {
        /// <summary>
        /// Turns on or off the current Schedule.
        /// </summary>
        bool ScheduleOn { get; }
    }
    

}
