using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IPowerMeterLogDataByAbsReply : IReceivableCommand, IPowerMeterLogData
    {
        /// <summary>
        /// The Flash Log result.
        /// </summary>
        PWCircleLogDataFlashEntry Result { get; }
    }
}
