/*
 * Decodes an application message reply into the sender's MAC and the message text that follows it.
 * ParseData and Version are virtual, so a derived reply can replace them.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V26
{
    internal class PWApplicationMessageReplyV2_6 : IApplicationMessageReply
    {
        public PWApplicationMessageReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }  
      
        public virtual void ParseData()
        {
            // Data shorter than 18 characters clears Result, and no MAC is recorded.
            if (ReceivedProtocol.Data.Length < 18)
            {
                Result = null;
                return;
            }
            // The first 16 characters hold the UInt64 MAC, and the string field takes the rest.
            // For example, 40 characters of data give a PWStringData of length 24.
            object[] lvReturnVal = { UInt64.MinValue, new PWStringData(ReceivedProtocol.Data.Length - 16)};
            lvReturnVal = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvReturnVal);
            ReceivedProtocol.ReceivedMac = (UInt64)lvReturnVal[0];
            Result = new PWApplicationMessageResult((UInt64)lvReturnVal[0], (PWStringData)lvReturnVal[1]);
        }

        #region IVersionable Members

        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

        #endregion

        #region IReceivableCommand Members
        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public PWNetworkInterface NetworkInterface { get; private set; }
        public String CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IApplicationMessageReply)); }
        }

        #endregion

        #region IApplicationMessageReply Members
        public PWApplicationMessageResult Result { get; private set; }

        #endregion
    }
}
