/*
 * Declares an empty subclass of PWThread with only a parameterless constructor, so it adds no
 * behavior of its own.
 */
using System.IO.Ports;

using Valnelix.Util;
using Valnelix.IO;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.Net;
using Valnelix.ExternalDevices;

namespace Valnelix.Core.Threads
{
    class BasicStretchThread : PWThread
    {
        public BasicStretchThread()
        {
        }
    }
}
