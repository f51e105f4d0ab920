/*
 * Decodes a received ownership reply into one 16-bit result. The constructor does not parse. When
 * ParseData runs, a payload of any length other than four characters is logged. It also marks the
 * command that caused this reply as failed and sets that command's error message, instead of
 * throwing.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V10
{
   internal class PWNcOwnershipReplyV1_0 : INCOwnershipReply
    {
        public ushort Result
        {
            get;
            private set;
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public void ParseData()
        {
            if (ReceivedProtocol.Data.Length != 4)
            {
                NetworkInterface.LogMessage("Length of received packet invalid", PWMessageType.IOException);
                // The error is reported on the sent command that this reply belongs to, so its
                // caller sees the failure through that command's state.
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            else
            {
                
                // The single UInt16 placeholder tells the factory what to read from the four
                // characters. The filled value is read back as Result.
                object[] objArray = new object[] { (UInt16)0 };
                objArray = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, objArray);

                Result = (UInt16)objArray[0];
            }
        }

        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(INCOwnershipReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public PWNcOwnershipReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

    }
}
