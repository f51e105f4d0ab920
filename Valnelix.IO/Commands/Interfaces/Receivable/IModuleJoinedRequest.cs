using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IModuleJoinedRequest : IReceivableCommand, IModuleJoined
    {
        /// <summary>
        /// The Mac ID of the Module joined to the network.
        /// </summary>
        ulong MacId { get; }
    }
}
