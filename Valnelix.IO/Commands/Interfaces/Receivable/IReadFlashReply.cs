using System.Linq;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReadFlash and IReceivableCommand interfaces.
    /// </summary>
    /// <see cref="IReadFlash"/>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IReadFlashReply : IReadFlash, IReceivableCommand
    {
        /// <summary>
        /// The flash entry returned from the read flash request.
        /// </summary>
        PWFlashEntry ReceivedFlash { get; }
    }
}
