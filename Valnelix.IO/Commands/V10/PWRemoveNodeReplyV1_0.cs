/*
 * Parses a reply reporting that a node was removed from the network. ParseData splits Data into
 * three values with the factory parser and looks the first value up as a MAC in NetworkInterface
 * to find the node. It records that node's MAC as the received MAC, then builds a
 * PWRemoveNodeFromNetworkResult from the node, the second value and the third byte.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
    internal class PWRemoveNodeReplyV1_0 : IRemoveNodeReply
    {
        public PWRemoveNodeFromNetworkResult Result { get; private set; }
        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public void ParseData()
        {
            List<object> results;
            PWModuleInterface node;

            const int numResults = 3;

            results = new List<object>(PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, 0UL, 0UL, (byte)0));

            // assert that the correct number of results was returned
            System.Diagnostics.Debug.Assert(results.Count == numResults, "Number of parsed results not equal to expected value");

            // The lookup relies on NetworkInterface having been set by the constructor.
            // ReceivedMac is then read from the found node rather than taken from the parsed
            // value.
            node = this.NetworkInterface[(UInt64)results[0]];
            ReceivedProtocol.ReceivedMac = node.MacId;

            Result = new PWRemoveNodeFromNetworkResult(node, (UInt64)results[1], (byte)results[2]);
        }
        public PWNetworkInterface NetworkInterface { get; private set; }
        public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IRemoveNodeReply)); } }
        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
        public PWRemoveNodeReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
