using System.IO.Ports;

using Valnelix.Util;
using Valnelix.Protocol;
using Valnelix.IO;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.Net;
using Valnelix.Net.Reply;
using Valnelix.ExternalDevices;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Empty worker with no thread body of its own.
    /// </summary>
    class BasicStretchThread : PWThread
    {
        public BasicStretchThread()
        {
        }
    }
}
