using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISenableCommand, IPWQueueable, and IPowerMeterLogData Interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IPowerMeterLogData"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IPowerMeterLogDataByAbsReply))]
    [PWQueueable(true)]
    internal interface IPowerMeterLogDataByAbsRequest : ISendableCommand, IPWQueueable, IPowerMeterLogData
    {
     
        /// <summary>
        /// The offset starting point.
        /// </summary>
        uint FromAbs { get; }
        
        /// <summary>
        /// The offset ending point.
        /// </summary>
        uint ToAbs { get; }
         
    }
}
