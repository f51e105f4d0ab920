/*
 * Parses an incoming raw-data packet holding a MAC, a data length, an optional-data length, a
 * packet type and a payload. ParseData logs and returns when the protocol data has fewer than 26
 * characters. Otherwise the command factory splits out the fixed fields from the first 24
 * characters and reads the rest as one string. That string is cut into Data and OptionalData using
 * the two lengths, counting two characters per byte.
 */
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V26
{
    class PWEnOceanReceiveRawDataRequestV2_6 : IEnOceanReceiveRawDataRequest
    {
        public ulong MacId { get; private set; }

        public ushort DataLength { get; private set; }

        public byte OptionalDataLength { get; private set; }

        public byte PacketType { get; private set; }

        public string Data { get; private set; }

        public string OptionalData { get; private set; }

        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            
            // Short data is only logged: the properties keep their previous values and ReceivedMac
            // is not set.
            if (ReceivedProtocol.Data.Length < 26)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                return;
            }

            //Create new data array
            object[] newData = { (ulong)0,
                                 (ushort)0,
                                 (byte)0,
                                 (byte)0,
                                new PWStringData(ReceivedProtocol.Data.Length - 24)
                                };

            //parse data
            newData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, newData);

            // The MAC is stored on the received protocol first, and MacId copies it from there.
            ReceivedProtocol.ReceivedMac = (ulong)newData[0];

            MacId = ReceivedProtocol.ReceivedMac;

            DataLength = (ushort)newData[1];

            OptionalDataLength = (byte)newData[2];

            PacketType = (byte)newData[3];
            
            // For example, a DataLength of 3 takes the first 6 characters as Data. If the string
            // is shorter than DataLength*2, Substring throws ArgumentOutOfRangeException.
            Data = ((PWStringData)newData[4]).StringValue.Substring(0, DataLength * 2);

            // OptionalData starts right after Data. For example, DataLength 3 and
            // OptionalDataLength 2 take characters 6 through 9 of the payload string.
            OptionalData = ((PWStringData)newData[4]).StringValue.Substring(DataLength * 2, OptionalDataLength * 2);
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IEnOceanReceiveRawDataRequest)); }
        }

        public PWEnOceanReceiveRawDataRequestV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
