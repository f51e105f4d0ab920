/*
 * An internal PWThread subclass whose only member is an empty constructor.
 */
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core.Remote;

namespace Valnelix.Core.Threads
{
    class RemoteDalThread :PWThread
    {
        public RemoteDalThread()
        {
        }
    }//end of RemoteDalThread
}
