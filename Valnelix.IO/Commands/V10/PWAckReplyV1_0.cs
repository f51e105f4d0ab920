/*
 * Decodes a received acknowledgement into an ack code and an optional source MAC. The constructor
 * stores the network interface and the received protocol and then parses right away, so both
 * properties are set once construction ends. Data of 4 or 20 characters is parsed directly. For 8
 * or 24 characters the first four are dropped and the rest is parsed again. Any other length
 * leaves both properties at their defaults.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWAckReplyV1_0 : IAckReply
    {
        public AckCode Ack_Code
        {
            get;
            private set;
        }

        public ulong? SourceMac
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
            if (ReceivedProtocol.Data.Length == 4 || ReceivedProtocol.Data.Length == 20)
            {
                // The array holds typed placeholders that the factory fills from the data string:
                // four characters go to the code string and the rest, when present, to the MAC.
                var objArray = new object[] { new PWStringData(4), (ulong)0 };
                objArray = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, objArray);

                this.Ack_Code = (AckCode)((ushort)PWHexEncoding.HexStringToInt16(((PWStringData)objArray[0]).StringValue));
                // With 4-character data the MAC slot keeps its zero placeholder, so SourceMac
                // stays null and ReceivedMac on the received protocol is left unchanged.
                if ((ulong)objArray[1] != 0)
                {
                    this.SourceMac = (ulong)objArray[1];
                    ReceivedProtocol.ReceivedMac = this.SourceMac.Value;
                }
            }
            else if (ReceivedProtocol.Data.Length == 8 || ReceivedProtocol.Data.Length == 24)
            {
                // This overwrites Data on the shared received protocol. Example: 24 characters
                // become 20, which then takes the first branch on the recursive call.
                ReceivedProtocol.Data = ReceivedProtocol.Data.Substring(4, ReceivedProtocol.Data.Length - 4);
                ParseData();
            }
        }

        public void UndoParseData()
        {
            Ack_Code = AckCode.None;
            SourceMac = null;
        }

        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public string Checksum
        {
            get { return ReceivedProtocol.Crc; }
        }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IAckReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public ulong CommandHandle
        {
            get { return 0; }
        }

        public PWAckReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.ReceivedProtocol = pvReceivedProtocol;
            this.NetworkInterface = pvNetworkInterface;
            ParseData();
        }
    }
}
