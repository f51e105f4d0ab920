using System;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IPopulateReply : IReceivableCommand, IPopulate
    {
        /// <summary>
        /// The Mac ID of the Module Populated.
        /// </summary>
        ulong MacId { get; }

        /// <summary>
        /// The index of the Module populated.
        /// </summary>
        ushort Index { get; }
    }
}
