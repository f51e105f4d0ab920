/*
 * Callback that receives a sendable command together with a bool result.
 */
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
	delegate void ProcessNextPartCallbackDelegate(ISendableCommand pvSubject, bool pvResult);
}
