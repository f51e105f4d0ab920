using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    ///<see cref="IReceivableCommand"/> 
    [DataProcessingInterfaceVersion(1.0)]
    internal interface ICelsiusReportRequest : IReceivableCommand, ICelsiusReport
    {
        /// <summary>
        /// The Mac Id of the Celsius module.
        /// </summary>
        ulong MacId { get; }

        /// <summary>
        /// The Celsius Report result.
        /// </summary>
        PWCelsiusReportResult Result { get; }
    }
}
