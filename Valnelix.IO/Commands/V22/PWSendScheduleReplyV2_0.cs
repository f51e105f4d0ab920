/*
 * Parses a send-schedule reply that carries a MAC and a block index. ParseData rejects data that
 * is not exactly 18 characters long. It then lets the command factory split the data into a ulong
 * and a byte. The byte becomes BlockIndex and the ulong is written back as the received protocol's
 * MAC.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V22
{
    class PWSendScheduleReplyV2_0: ISendScheduleReply
    {
        public byte BlockIndex { get; private set; }


        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // Any other length throws FormatException before parsing starts, so BlockIndex and
            // ReceivedMac keep their previous values.
            if (ReceivedProtocol.Data.Length != 18)
            {
                throw new FormatException();
            }

            //Create new data array
            object[] newData = {(ulong)0, (byte)0 };

            //parse data
            newData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, newData);

            //set data
            BlockIndex = (byte)newData[1];
            ReceivedProtocol.ReceivedMac = (ulong)newData[0];
         }

        public PWNetworkInterface NetworkInterface {get;private set;}

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ISendScheduleReply)); }
        }

        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 0); } }
        #endregion

        
        /// <summary>
        /// Only stores the references; ParseData must be called to fill BlockIndex.
        /// </summary>
        public PWSendScheduleReplyV2_0(PWNetworkInterface pvNetworkInterface,IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
