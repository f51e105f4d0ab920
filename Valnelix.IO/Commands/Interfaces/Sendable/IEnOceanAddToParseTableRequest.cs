using System.Linq;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, ENOceanAddToParseTable interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <seealso cref="IEnOceanAddToParseTable"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.EnOceanAddToParseDelay)]
    internal interface IEnOceanAddToParseTableRequest : ISendableCommand, IPWQueueable, IEnOceanAddToParseTable
    {
        /// <summary>
        /// Id of the EnOcean device to which the entry applies. Use 0xFFFFFFFF as a wild card
        /// </summary>
        uint Id { get; }

        /// <summary>
        /// Expected data. When not equal, the commands are not executed
        /// </summary>
        byte ExpectedData { get; }

        /// <summary>
        /// Data mask. Use to include or exclude single bits from comparing the received data with the Expected Data.
        /// </summary>
        byte DataMask { get; }

        /// <summary>
        /// Expected status. When not equal, the commands are not executed
        /// </summary>
        byte ExpectedStatus { get; }

        /// <summary>
        /// Status mask. Use to include or exclude single bits from comparing the received data with the Expedted Status.
        /// </summary>
        byte StatusMask { get; }

        /// <summary>
        ///  Delay in milliseconds. Note that the stealth may go to sleep after a period of inactivity.
        /// </summary>
        byte Delay { get; }

        /// <summary>
        /// Port Id, 1 – 6
        /// </summary>
        byte PortId { get; }

        /// <summary>
        /// 0 – only report to the sending circle or unicast it to the broadcast end point,
        /// 1 when receiving this EnOcean Data directly broadcast the last known status of all modules that are part of the "master" broadcast towards port x. 
        /// </summary>
        byte BroadcastStatus { get; }

    }
}
