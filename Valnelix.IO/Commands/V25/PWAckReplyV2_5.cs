#region
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

#endregion

namespace Valnelix.IO.Commands.V25
{
    /// <summary>
    /// Reply to a sent request, parsed as soon as it is built; it carries an ack code and, when
    /// non-zero, the MAC of the module that sent it.
    /// </summary>
    internal class PWAckReplyV2_5 : IAckReply
    {
        public AckCode Ack_Code { get; private set; }

        public ulong? SourceMac { get; private set; }

        /// <summary>
        /// Origin received data instance
        /// </summary>
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // The template fixes the field order and types: a 64-bit MAC, then a four-character
            // hex ack code.
            object[] args = new object[]{0UL,
                                         new PWStringData(4)};

            args = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, args);

            // The four hex characters are read as a 16-bit value and cast to AckCode, so an
            // unlisted code still parses as an unnamed enum value.
            this.Ack_Code = (AckCode)PWHexEncoding.HexStringToInt16(((PWStringData)args[1]).StringValue);
            // A zero MAC leaves SourceMac null and does not touch ReceivedMac on the received
            // protocol.
            if ((UInt64)args[0] != 0x0000000000000000)
            {
                this.SourceMac = (UInt64)args[0];
                //Set the received mac adress within te original sender protocol
                ReceivedProtocol.ReceivedMac = this.SourceMac.Value;
            }
        }

        /// <summary>
        /// Returns the PWNetworkInterface which belongs to the command
        /// </summary>
        public PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// Returns the command number
        /// </summary>
        public string CommandNumber
        {
            get { return "0100"; }
        }

        /// <summary>
        /// Return the execution version
        /// </summary>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 5); }
        }

        public PWAckReplyV2_5(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.ReceivedProtocol = pvReceivedProtocol;
            this.NetworkInterface = pvNetworkInterface;

            // Parsing runs in the constructor, so every property is filled before any caller sees
            // the instance.
            ParseData();
        }

        public void UndoParseData()
        {
            /* Nothing needed */
        }
    }
}
