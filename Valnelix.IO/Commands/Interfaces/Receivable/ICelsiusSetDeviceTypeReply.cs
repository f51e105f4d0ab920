using System;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the ICelsiusSendI2CData interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    internal interface ICelsiusSetDeviceTypeReply : IReceivableCommand, ICelsiusSendI2CData
    {
        /// <summary>
        /// The Celsius Set Device Type Result.
        /// </summary>
        PWCelsiusSetDeviceTypeResult CelsiusSetDeviceTypeResult { get; }
    }
}
