using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and ISetClockAndFlash interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="ISetClockAndFlash"/>
    [DataProcessingInterfaceVersion(2.0)]
    [ReplyType(typeof(Results.PWCircleFlashClearInformationResult))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    internal interface ISetClockAndFlashRequest : ISendableCommand, IPWQueueable, ISetClockAndFlash
    {
        /// <summary>
        /// The Clock info to set.
        /// </summary>
        PWClockInfo Clock { get; }
        
        /// <summary>
        /// Flag to indicate if the circle clock should be reset before setting it.
        /// </summary>
        bool ResetFlash { get; }
    }
}
