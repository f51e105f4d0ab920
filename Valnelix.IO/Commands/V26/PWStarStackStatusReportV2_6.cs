/*
 * Decodes a received star stack status report. When the payload is exactly 54 characters,
 * PWCommandFactory parses it into a UInt64 MAC, a byte status, two UInt64 values and a UInt16. The
 * MAC is stored on the received protocol, and the rest becomes a PWStarStackStatusReportResult. A
 * payload of any other length leaves Result null.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{
    internal class PWStarStackStatusReportV2_6 : IStarStackStatusReport
    {
        #region IPWReceivable
        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// Looked up from ProtocolDefinition by interface type on each read.
        /// </summary>
        public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IStarStackStatusReport)); } }

        public PWStarStackStatusReportResult Result { get; private set; }

        public PWStarStackStatusReportV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        public void ParseData()
        {
            if (ReceivedProtocol.Data.Length == 54)
            {
                // Typed zero values in the field order of the payload; the parsed array is read
                // back by the same positions.
                object[] returns = new object[] { (UInt64)0, (Byte)0, (UInt64)0, (UInt64)0, (UInt16)0 };
                returns = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, returns);

                // The constructor order differs from the parse order: field 2 comes first, and the
                // byte at field 1 is cast to the status enum.
                Result = new PWStarStackStatusReportResult((UInt64)returns[2], (PWStarStackStatusReportResult.StackStatusEnum)returns[1], (UInt64)returns[3], (UInt16)returns[4]);
                ReceivedProtocol.ReceivedMac = (UInt64)returns[0];
            }
            else
            {
                Result = null;
            }
        }
        #endregion  
    }
}
