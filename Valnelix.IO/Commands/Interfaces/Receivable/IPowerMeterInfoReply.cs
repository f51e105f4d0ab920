using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the  IReceivable Command interface.
    /// </summary>
    ///<see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IPowerMeterInfoReply : IReceivableCommand, IPowerMeterInfo
    {
        /// <summary>
        /// The power meter information that is parsed from this reply.
        /// </summary>
        PWPowerMeterInfoResult Result { get; }
    }
}
