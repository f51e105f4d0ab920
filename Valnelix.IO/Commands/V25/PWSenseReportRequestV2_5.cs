/*
 * Turns a received sense report packet into a PWSenseReportResult. The network layer builds the
 * object from the interface and the received packet. ParseData then checks the payload length and
 * decodes a ulong followed by two ushorts through PWCommandFactory. It stores the ulong as the
 * packet's received MAC and as MacId.
 */
namespace Valnelix.IO.Commands.V25
{
    using Commands.Interfaces;
    using Commands.Interfaces.Receivable;
    using DataTypes;
    using Network;
    using Results;
    using Utilities;

    internal class PWSenseReportRequestV2_5 : ISenseReportRequest
    {
        public PWSenseReportRequestV2_5(PWNetworkInterface pvNetworkInterface, Protocols.Interfaces.IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        public ulong MacId { get; private set; }
        public PWSenseReportResult Result { get; private set; }

        public PWSimpleVersion Version
        {
            get
            {
                return new PWSimpleVersion(2, 5);
            }
        }

        public Protocols.Interfaces.IReceivedProtocol ReceivedProtocol { get; private set; }

        /// <summary>
        /// This function is called by the protocol after a succesfull data transfer, so the sub classes
        /// can resolve the information in the protocol and generate an instance off it self containing the information from the protocol
        /// </summary>
        public void ParseData()
        {
            // Any payload whose length is not 24 is logged and left unparsed, so Result and MacId
            // keep whatever values they had before the call; callers must allow for that.
            if (this.ReceivedProtocol.Data.Length != 24)
            {
                this.NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);

                return;
            }

            // The zero-valued slots only tell ParseData the type and order of each field to
            // decode; the returned array holds the parsed values in the same order.
            object[] objects = new object[] { (ulong)0, (ushort)0, (ushort)0 };
            objects = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, objects);

            // Writing the decoded MAC back onto ReceivedProtocol makes it visible to code that
            // compares the packet's ReceivedMac with the request's sender.
            this.ReceivedProtocol.ReceivedMac = (ulong)objects[0];
            this.MacId = this.ReceivedProtocol.ReceivedMac;

            this.Result = new PWSenseReportResult(this.ReceivedProtocol.ReceivedMac, (ushort)objects[1], (ushort)objects[2]);
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get
            {
                return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ISenseReportRequest));
            }
        }
    }
}
