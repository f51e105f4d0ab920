/*
 * Wraps a reply received on a network interface. The constructor stores the interface and the
 * received protocol, and ParseData reads the protocol's Data string as a decimal 16-bit block
 * number into BlockNr. CommandNumber is looked up in the protocol definition by the IESWSendReply
 * interface type.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Data;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
    internal class PWEswImageSendReplyV1_0 : IESWSendReply
    {
        public PWEswImageSendReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        public UInt16 BlockNr { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            UInt16 blockNr = 0;
            // TryParse fails on null, empty, non-numeric or out-of-range text such as "70000". In
            // that case BlockNr keeps its previous value, which is 0 on a fresh instance.
            if (UInt16.TryParse(ReceivedProtocol.Data, out blockNr))
            {
                BlockNr = blockNr;
            }
        }

        public PWNetworkInterface NetworkInterface { get; private set; }
        public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IESWSendReply)); } }
        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
    }
}
