using System.Linq;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// AnnouceAwakeRequest message received from the USB stick.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IAnnounceAwakeRequest : IReceivableCommand, IAnnounceAwake
    {
        /// <summary>
        /// Gets the MAC ID.
        /// </summary>
        ulong MacId { get; }
        
        /// <summary>
        /// Gets the reason for the waking up of the Node.
        /// </summary>
        PWWakeupReason Reason { get; }
    }
}
