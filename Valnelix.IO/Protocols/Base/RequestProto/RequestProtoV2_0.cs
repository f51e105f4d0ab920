using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Protocols.Base.RequestProto
{
    /// <summary>
    /// Sends one command for version 2.0 of the base protocol. The stick's acknowledgement carries
    /// the network handle it gave the frame; replies and acks for this command carry the same
    /// handle, which PWCommandFilterV2_0 matches on.
    /// </summary>
    internal class RequestProtoV2_0 : RequestProtoV1_0
    {
        public RequestProtoV2_0(PWModuleInterface pvSender, ISendableCommand pvCommand)
            : base(pvSender, pvCommand)
        {
        }

        /// <summary>
        /// The handle of the frame last sent, or null until the stick has acknowledged it.
        /// </summary>
        public ushort? NetworkHandle { get; private set; }

        protected override PWCommandFilterV1_0 CreateFilter()
        {
            return new PWCommandFilterV2_0(SendableCommand);
        }

        protected override void BeforeSend()
        {
            NetworkHandle = null;
        }

        protected override void OnStickAck(IReceivedProtocol pvReceived)
        {
            NetworkHandle = pvReceived.NetworkHandle;
        }
    }
}
