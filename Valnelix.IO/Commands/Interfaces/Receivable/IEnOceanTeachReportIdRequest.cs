using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IEnOceanTeachReportIdRequest : IReceivableCommand, IEnOceanTeachReportId
    {
        /// <summary>
        /// The MAC ID of the Stealth sending the request.
        /// </summary>
        ulong MacId { get; }

        /// <summary>
        /// The Id that was taught to the Stealth sending the request.
        /// </summary>
        uint Id { get; }
    }
}
