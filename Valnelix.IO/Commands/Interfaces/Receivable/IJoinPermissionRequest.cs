using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IJoinPermissionRequest : IReceivableCommand, IJoinPermission
    {
        /// <summary>
        /// The MAC ID of the module requesting to join the network.
        /// </summary>
        ulong MacId { get; }
    }
}
