using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IStackStatusReply : IReceivableCommand, IStackStatus
    {
        /// <summary>
        /// The Mac Info Stack result.
        /// </summary>
        PWStackStatusResult Result { get; }
    }
}
