using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand Interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IApplicationMessageReply : IReceivableCommand, IApplicationMessage
    {
        /// <summary>
        /// The application message result returned with the send message.
        /// </summary>
        PWApplicationMessageResult Result { get; }
    }
}
