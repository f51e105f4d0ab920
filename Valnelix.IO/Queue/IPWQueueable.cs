/*
 * Gives queued items the ulong handle that PWGenericQueue uses to find and remove them.
 */
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
    public interface IPWQueueable { ulong GetHandle(); }
}
