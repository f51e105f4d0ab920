/*
 * Holds an incoming EnOcean teach report. The constructor keeps the network interface and the
 * received protocol, and ParseData reads a MAC and a numeric id out of the received data string.
 * ParseData also writes the MAC back to ReceivedProtocol.ReceivedMac.
 */
using System;

namespace Valnelix.IO.Commands.V26
{
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Exceptions;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Utilities;

    internal class PWEnOceanTeachReportIdRequestV2_6 : IEnOceanTeachReportIdRequest
    {
        public ulong MacId { get; private set; }
        public uint Id { get; private set; }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // Exactly 24 characters are required, the 16 and 8 matching the ulong and uint slots
            // of the template below. Any other length is logged and returns, leaving MacId and Id
            // at zero.
            if (ReceivedProtocol.Data.Length != (16 + 8))
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                return;
            }
            // The zero values only fix the types that ParseData decodes into, in this order.
            object[] returnValues = new object[] { 0UL, 0U };
            returnValues = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, returnValues);
            ReceivedProtocol.ReceivedMac = (UInt64)returnValues[0];
            MacId = ReceivedProtocol.ReceivedMac;
            Id = (uint)returnValues[1];
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IEnOceanTeachReportIdRequest)); }
        }

        public PWEnOceanTeachReportIdRequestV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
