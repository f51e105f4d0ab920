using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivable interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IGetFeatureSetReply : IReceivableCommand, IGetFeatureSet
    {
        /// <summary>
        /// The feature set result that is parsed from this reply.
        /// </summary>
        PWGetFeatureSetResult Result { get; }
    }
}
