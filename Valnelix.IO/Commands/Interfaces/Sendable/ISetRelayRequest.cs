/*
 * Sendable, queueable relay command contract whose SwitchOn property carries the requested relay
 * position.
 */
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
	internal interface ISetRelayRequest : ISendableCommand, IPWQueueable, ISetRelais
	{
		bool SwitchOn { get; }
	}
}
