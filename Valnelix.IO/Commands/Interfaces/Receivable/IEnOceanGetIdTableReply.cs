using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivable interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IEnOceanGetIdTableReply : IReceivableCommand, IEnOceanGetIdTable
    {
        /// <summary>
        /// Holds the module and its Id list; it stays null if parsing failed or the module is not a
        /// StealthZE.
        /// </summary>
        PWEnOceanGetIdTableResult Result { get; }

    }
}
