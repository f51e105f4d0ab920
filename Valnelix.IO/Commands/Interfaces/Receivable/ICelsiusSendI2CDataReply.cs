using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>

    [DataProcessingInterfaceVersion(1.0)]
    internal interface ICelsiusSendI2CDataReply : IReceivableCommand, ICelsiusSendI2CData
    {
        /// <summary>
        /// The raw Celsius I2C Data.
        /// </summary>
        PWCelsiusBasicI2CResult CelsiusI2CResult { get; }
    }
}
