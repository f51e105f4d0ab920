/*
 * Predicate over a 64-bit MAC that returns true or false.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.IO.Queue
{
	delegate bool SkipMacOnDequeueTestDelegate(UInt64 pvMac);
}
