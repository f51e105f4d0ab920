/*
 * Exception that carries only a message, passed unchanged to SystemException; it adds nothing
 * else.
 */
using System;
using System.Net.Sockets;

namespace Valnelix.ExternalDevices.Exeptions
{
    public class DuplicateAddressException : SystemException
    {
        public DuplicateAddressException(string message)
            : base(message)
        { }
    }
}
