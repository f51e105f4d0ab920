/*
 * Parses a version 2.6 Celsius status information reply from received protocol data into a
 * PWCelsiusStatusInformationResult. ParseData reads the fields through the shared command factory,
 * writes the sender MAC back onto the received protocol, and resolves the module through the
 * network interface indexer. Data shorter than 30 characters sets the result to null, so readers
 * of CelsiusStatusInformation must check for null.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{
    class PWCelsiusStatusInformationReplyV2_6 : ICelsiusStatusInformationReply
    {
        public PWCelsiusStatusInformationReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
        #region IReceivableCommand Members
        public virtual void ParseData()
        {
            if (ReceivedProtocol.Data.Length >= 30)
            {
                // Default values in the order and types that the casts below unbox from the
                // returned array: MAC, a flag, a packed word, a signed byte and four bytes.
                Object[] lParseData = { 0UL, false, (ushort)0, (sbyte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
                lParseData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lParseData);

                ReceivedProtocol.ReceivedMac = (ulong)lParseData[0];
                // The packed word holds node type in its top 6 bits and firmware version in its
                // low 10 bits; for 0x0C05 the node type is 3 and the firmware version is 5.
                byte lNodeType = (byte)((ushort)lParseData[2] >> 10);
                ushort lFirmwareVersion = (ushort)((ushort)lParseData[2] & 0x03FF);
                CelsiusStatusInformation = new PWCelsiusStatusInformationResult(NetworkInterface[ReceivedProtocol.ReceivedMac], (bool)lParseData[1],
                    lNodeType, lFirmwareVersion, (sbyte)lParseData[3],  (byte)lParseData[4], (byte)lParseData[5], 
                    (PWCelsiusStatusInformationResult.MSPStatusFlags)lParseData[6], (PWCelsiusStatusInformationResult.OverrideStatusFlags)lParseData[7]);
            }
            else
                CelsiusStatusInformation = null;
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
        #endregion

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }
        #endregion
        #region IHasCommandNumber Members

        public string CommandNumber 
        {  
            // Looked up from the protocol definition by reply interface type on every read rather
            // than stored.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICelsiusStatusInformationReply)); }
        }
        #endregion
        #region ICelsiusStatusInformation Members

        public PWCelsiusStatusInformationResult CelsiusStatusInformation { get; private set; }

        #endregion
    }
}
