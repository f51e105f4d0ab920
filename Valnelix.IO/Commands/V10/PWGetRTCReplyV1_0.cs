/*
 * Decodes a received real-time-clock reply into a clock result. The constructor stores the network
 * interface and received protocol. ParseData reads the protocol data as a ulong followed by seven
 * BCD fields and builds the result, then copies the result's MacId back onto the received
 * protocol.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;


namespace Valnelix.IO.Commands.V10
{
    class PWGetRTCReplyV1_0 : IGetRTCReply
    {
        public PWClockInfoResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public void ParseData()
        {
            object[] _params;

            // The element types in this template tell PWCommandFactory how to read each field in
            // order.
            _params = new object[] { 0ul, new BCD(), new BCD(), new BCD(), new BCD(), new BCD(), new BCD(), new BCD() };

            _params = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, _params);

            // The parsed fifth field is passed as the last argument. Each unboxing cast throws if
            // the factory did not return a ushort.
            this.Result = new PWClockInfoResult((ulong)_params[0], new PWClockInfo((ushort)_params[1], (ushort)_params[2], (ushort)_params[3], (ushort)_params[5], (ushort)_params[6], (ushort)_params[7], (ushort)_params[4]));
            
            // This line must run after Result is set, because it reads MacId from the new result.
            ReceivedProtocol.ReceivedMac = this.Result.MacId;
        }
                
        public Network.PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the command.
        /// </summary>
        /// <value>The type of the command.</value>
        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IGetRTCReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public PWGetRTCReplyV1_0(Network.PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
