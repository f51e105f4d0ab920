/*
 * Carries one received frame to OnCommandReceived handlers, split into command number, data and
 * CRC, together with the protocol object it came from.
 */
using System;

using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.DataTypes.EventArguments
{
    public class CommandReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor and the property getters are internal, so code outside the assembly sees
        /// no members beyond those of EventArgs.
        /// </summary>
        internal CommandReceivedEventArgs(IReceivedProtocol pvCommand, string pvCommandNumber, string pvData, string pvCrc)
        {
            ReceivedProtocol = pvCommand;
            Data = pvData;
            Crc = pvCrc;
            Command = pvCommandNumber;
        }

        internal IReceivedProtocol ReceivedProtocol { get; private set; }   

        internal string Command { get; private set; }   

        internal string Data { get; private set; }

        internal string Crc { get; private set; }
    }
}
