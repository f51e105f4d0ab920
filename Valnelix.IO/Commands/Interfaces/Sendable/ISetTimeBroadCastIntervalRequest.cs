/*
 * Sendable, queueable command contract that turns time broadcasting on or off and sets its byte
 * interval.
 */
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
	internal interface ISetTimeBroadCastIntervalRequest : ISendableCommand, IPWQueueable, ISetTimeBroadCastInterval
	{

        bool On { get; }

        byte Interval { get; }
    }
}
