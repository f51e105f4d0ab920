using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IModuleInfoReply : IReceivableCommand, IModuleInfo
    {
        /// <summary>
        /// The Module Info result.
        /// </summary>
        PWModuleInfoResult Result { get; }
    }
}
