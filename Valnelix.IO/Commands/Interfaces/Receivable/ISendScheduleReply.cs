using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(2.0)]
    internal interface ISendScheduleReply : IReceivableCommand, ISendSchedule
    {
        /// <summary>
        /// The block index of the current part of the schedule.
        /// </summary>
        byte BlockIndex { get; }
    }
}
