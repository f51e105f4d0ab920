/*
 * Turns a received get-clock reply into a clock result. ParseData gives the protocol's data string
 * and a template of one ulong and five bytes to the command factory. It builds a PWClockInfoResult
 * from the ulong and a PWClockInfo from the bytes, then writes the result's MacId back to the
 * received protocol. ParseData must therefore run before anything reads ReceivedMac or Result.
 */
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
    class PWGetClockReplyV1_0: IGetClockReply
    {
        #region param

        public PWClockInfoResult Result { get; protected set; }
        #endregion

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        /// <summary>
        /// The template array is passed to the factory and replaced by the array it returns. Each
        /// element is then cast back to the type it was created with, so changing a template
        /// entry's type needs the matching cast changed below.
        /// </summary>
        public virtual void ParseData()
        {
                //Create new data array
            object[] newData = { (ulong)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };

            //parse data
            newData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, newData);

            // Each byte is widened to ushort for PWClockInfo. They are taken from indices 3, 2, 1
            // and 4 in that order, not in the order they were parsed.
            Result = new PWClockInfoResult((ulong)newData[0],
                new PWClockInfo((ushort)(byte)newData[3],
                                    (ushort)(byte)newData[2],
                                    (ushort)(byte)newData[1],
                                    (ushort)(byte)newData[4]));

            //Set the received mac
            ReceivedProtocol.ReceivedMac = Result.MacId;
        }
        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IGetClockReply)); }
        }

        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
        #endregion

        /// <summary>
        /// Only stores both references; nothing is parsed until ParseData is called.
        /// </summary>
        public PWGetClockReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

    }
}
