using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueuable Interface.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(ICircleGetSetInitialRelaisStateReply))]
    [PWQueueable(true)]
    internal interface ICircleGetSetInitialRelaisStateRequest : ISendableCommand, IPWQueueable
    {
        
        /// <summary>
        /// If then Get if false then Set.
        /// </summary>
        bool IsGet { get; }
        
        /// <summary>
        /// The Inital Relais State.
        /// </summary>
        PWInitialRelaisStateType InitialRelaisState { get; }
    }
}
