/*
 * Parses an incoming Celsius report into a PWCelsiusReportResult. The constructor stores the
 * network interface and the received protocol. ParseData then checks the payload length and splits
 * the payload into a MAC, a packed cycles/device-type word, an sbyte and a byte. It writes the MAC
 * back into the received protocol and builds the result. On a wrong length it only logs, leaving
 * MacId and Result unset.
 */
using System;
using Valnelix.IO.Communication;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;


namespace Valnelix.IO.Commands.V26
{
    internal class PWCelsiusReportV2_6 : ICelsiusReportRequest
    {
        #region ICelsiusReportRequest Members
        public ulong MacId { get; private set; }

        public PWCelsiusReportResult Result { get; private set; }

        #endregion
        #region IReceivableCommand Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public void ParseData()
        {
            // Any length other than 24 characters is rejected before parsing.
            if (ReceivedProtocol.Data.Length != 24)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                return;
            }

            // The zero-valued arguments only pick the type of each field, read in this order.
            var ret = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, (ulong)0, (ushort)0, (sbyte)0, (byte)0);
            ReceivedProtocol.ReceivedMac = (ulong)ret[0];
            // The 16-bit word packs cycles in its top 6 bits and the device type in its low 10:
            // 0x0C05 gives cycles 3 and device type 5.
            byte Cycles = (byte)(((ushort)ret[1]) >> 10);
            ushort DeviceType = (ushort)(((ushort)ret[1]) & 0x3FF);
            MacId = ReceivedProtocol.ReceivedMac;
            Result = new PWCelsiusReportResult(ReceivedProtocol.ReceivedMac, Cycles, DeviceType, (sbyte)ret[2], (byte)ret[3]);
        }

        #endregion

        #region IReceivableCommand Members


        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public string CommandNumber
        {
            // Looked up from the protocol definition by the report interface rather than stored
            // here.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICelsiusReportRequest)); }
        }

        #endregion

        public PWCelsiusReportV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
