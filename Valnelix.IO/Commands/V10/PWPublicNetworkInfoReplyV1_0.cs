namespace Valnelix.IO.Commands.V10
{
    using Commands.Interfaces;
    using Commands.Interfaces.Receivable;
    using DataTypes;
    using Network;
    using Results;
    using Utilities;

    internal class PWPublicNetworkInfoReplyV1_0 : IPublicNetworkInfoReply
    {
        public PWPublicNetworkInfo Result { get; private set; }

        public Protocols.Interfaces.IReceivedProtocol ReceivedProtocol { get; private set; }

        /// <summary>
        /// This function is called by the protocol after a succesfull data transfer, so the sub classes
        /// can resolve the information in the protocol and generate an instance off it self containing the information from the protocol
        /// </summary>
        public void ParseData()
        {
            // Layout: byte, four 64-bit values, a 16-bit value, a byte; the fourth 64-bit value is
            // the plus mac.
            object[] objects = new object[] { (byte)0, (ulong)0, (ulong)0, (ulong)0, (ulong)0, (ushort)0, (byte)0 };
            objects = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, objects);

            //Validate circle plus mac
            ulong plusMac = (ulong)objects[4];
            string plusMacHex = PWHexEncoding.UInt64ToHexString(plusMac);
            // Forces the first hex byte of the plus mac to "00" and keeps the rest. For example, a
            // value whose hex string starts with "1A" becomes the same string starting with "00".
            if (!plusMacHex.StartsWith("00", System.StringComparison.Ordinal))
            {
                plusMacHex = "00" + plusMacHex.Substring(2);
                plusMac = PWHexEncoding.HexStringToUInt64(plusMacHex);
            }

            this.Result = new PWPublicNetworkInfo((byte)objects[0], (ulong)objects[1], (ulong)objects[2], (ulong)objects[3], plusMac, (ushort)objects[5], (byte)objects[6]);
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get
            {
                return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPublicNetworkInfoReply));
            }
        }

        public PWSimpleVersion Version
        {
            get
            {
                return new PWSimpleVersion(1, 0);
            }
        }

        public PWPublicNetworkInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, Protocols.Interfaces.IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
