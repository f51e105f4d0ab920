/*
 * Anything placed in a queue exposes a 64-bit handle.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.IO.Queue
{
	interface IPWQueueable
	{
		UInt64 GetHandle();
	}
}
