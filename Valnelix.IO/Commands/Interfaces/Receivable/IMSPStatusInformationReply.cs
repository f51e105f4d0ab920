using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;


namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IMSPStatusInformationReply : IReceivableCommand, IPWMSPStatusInformation
    {
        /// <summary>
        /// The MSP Status Info result.
        /// </summary>
        PWMSPStatusInformationResult Result { get; }

    }
}
