/*
 * Decodes a feature-set reply into a MAC id and a PWFeatureSet. A payload of the wrong length
 * marks the sent command as failed instead of producing a result.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V22
{
    internal class PWGetFeatureSetReplyV1_0 : IGetFeatureSetReply
    {
        public PWGetFeatureSetReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        #region IReceivableCommand Members
        public PWGetFeatureSetResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // Only a 32-character payload, holding two UInt64 fields, is accepted. Anything else
            // is logged, and the error is placed on the sent command, which must therefore be
            // present.
            if (ReceivedProtocol.Data.Length != 32)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            object[] lvResult = { UInt64.MinValue, UInt64.MinValue };
            lvResult = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvResult);

            // The reported value is bit-inverted before the cast. For example, a received
            // 0xFFFFFFFFFFFFFFFE becomes 0x1, so a bit cleared in the reply is a flag set in the
            // result.
            var lvFeatureSet = (~(UInt64)lvResult[1]);
            ReceivedProtocol.ReceivedMac = (UInt64)lvResult[0];

            Result = new PWGetFeatureSetResult((PWFeatureSet)lvFeatureSet);
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IGetFeatureSetReply)); }
        }

        #endregion

        #region IVersionable Members

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion
    }
}
