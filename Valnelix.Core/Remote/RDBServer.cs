/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using Valnelix.IO;
using Valnelix.IO.Remote;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO.Network;

namespace Valnelix.Core.Remote
{
    class RDBServer
    {
        public RDBServer()
        {

        }


    }
}
