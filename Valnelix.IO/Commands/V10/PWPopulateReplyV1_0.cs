/*
 * Parses a received reply into the MAC id and index of a node. ParseData passes the protocol's
 * Data to the command factory's parser and expects three values back. The first is the MAC that
 * sent the reply and is stored on the received protocol. The second becomes MacId and the third
 * becomes Index.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
    internal class PWPopulateReplyV1_0 : IPopulateReply
    {
        public UInt64 MacId { get; private set; }
        public UInt16 Index { get; private set; } 
        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public void ParseData()
        {
            List<object> results;

            const int numResults = 3;

            // The argument types 0UL, 0UL and a byte tell the parser how to split Data. A count
            // other than three only trips the assertion in debug builds, and a shorter list then
            // throws when indexed below.
            results = new List<object>(PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, 0UL, 0UL, (byte)0));

            // assert that the correct number of results was returned
            System.Diagnostics.Debug.Assert(results.Count == numResults, "Number of parsed results not equal to expected value");

            MacId = (UInt64)results[1];
            Index = (byte)results[2];
            ReceivedProtocol.ReceivedMac = (UInt64)results[0];
        }
        public PWNetworkInterface NetworkInterface { get; private set; }
        public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPopulateReply)); } }
        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
        public PWPopulateReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
