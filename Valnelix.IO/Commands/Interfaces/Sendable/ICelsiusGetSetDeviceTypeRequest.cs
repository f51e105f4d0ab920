using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand and IPWQueueable Interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(ICelsiusSetDeviceTypeReply))]
    [PWQueueable(true)]
    [PostSendDelay(true, ConfigurationArgumentType.CelsiusGetSetDeviceTypeDelay)]
    internal interface ICelsiusGetSetDeviceTypeRequest : ISendableCommand, IPWQueueable
    {
        /// <summary>
        /// If then Get if False then it is a Set
        /// </summary>
        bool IsGet { get; }

        /// <summary>
        /// The device type to set.  Not valid for Get request.
        /// </summary>
        PWDeviceType DeviceType { get; }

        /// <summary>
        /// If then will override the Star Timer Sync so the value persist until the timer is fired again.  Not valid for Get request.
        /// </summary>
        bool IsForced { get; }
    }
}
