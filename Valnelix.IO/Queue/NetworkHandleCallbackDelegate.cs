/*
 * Callback that IRequestProtocol.ProcessNextPart invokes right before it sends the next part.
 */
using System.Collections.Generic;

namespace Valnelix.IO.Queue
{
	delegate void NetworkHandleCallbackDelegate();
}
