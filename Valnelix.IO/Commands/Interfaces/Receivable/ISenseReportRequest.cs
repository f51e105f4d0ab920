using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface ISenseReportRequest : IReceivableCommand, ISenseReport
    {
        /// <summary>
        /// The MAC ID of the Sense Module sending the report.
        /// </summary>
        ulong MacId { get; }

        /// <summary>
        /// The Sense Report Result.
        /// </summary>
        PWSenseReportResult Result { get; }
    }
}
