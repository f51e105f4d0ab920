using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// Reply that carries the public network information reported by the network.
    /// </summary>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IPublicNetworkInfoReply : IReceivableCommand, IPublicNetwokInfo
    {
        /// <summary>
        /// The State of Public Network Info Result.
        /// </summary>
        PWPublicNetworkInfo Result { get; }
    }
}
