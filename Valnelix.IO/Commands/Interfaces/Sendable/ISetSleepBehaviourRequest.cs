/*
 * Sendable, queueable command contract that carries sleep settings: a byte active time, ushort
 * sleep and maintenance intervals, a clock flag and a ushort clock sync interval.
 */
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
	internal interface ISetSleepBehaviourRequest : ISendableCommand, IPWQueueable, ISetSleepBehaviour
	{

        byte StayActive { get; }

        ushort SleepFor { get; }

        ushort MaintenanceInterval { get; }

        bool GetClockNow { get; }

        ushort ClockSynchronizationInterval { get; }
    }
}
