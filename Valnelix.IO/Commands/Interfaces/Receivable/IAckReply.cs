using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IAckReply : IReceivableCommand, IAck
    {
        /// <summary>
        /// The Acknowledge Code send with the command.
        /// </summary>
        AckCode Ack_Code { get; }

        /// <summary>
        /// The source mac received with the command.
        /// </summary>
        ulong? SourceMac { get; }

        /// <summary>
        /// Allows the Ack Reply to be converted back to the original format.
        /// </summary>
        void UndoParseData();
    }
}
