/*
 * Holds a received join-permission request and extracts the MAC of the node that sent it. The
 * constructor only stores its arguments, so ParseData must be called before MacId holds a value.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
   internal class PWJoinPermissionRequestV1_0 : IJoinPermissionRequest
    {
        public ulong MacId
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
            var objArray = new object[] { (ulong)0 };
            objArray = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, objArray);

            // An all-ones MAC counts as no value. In that case MacId keeps its previous value (0
            // unless set earlier) and ReceivedMac on the received protocol is not changed.
            if ((ulong)objArray[0] != ulong.MaxValue)
            {
                MacId = (ulong)objArray[0];
                ReceivedProtocol.ReceivedMac = MacId;
            }
        }

        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IJoinPermissionRequest)); }
        }

        public PWJoinPermissionRequestV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
