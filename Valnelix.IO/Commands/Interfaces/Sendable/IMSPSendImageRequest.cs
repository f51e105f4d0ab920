using System;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IMSPSendImage interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IMSPSendImage"/>
    [DataProcessingInterfaceVersion(1.0)]
    [ReplyType(typeof(IAckReply))]
    [PWQueueable(true, PWRequestPriority.Normal, 1)]
    [PostSendDelay(true, ConfigurationArgumentType.MSPSendImageDelay)]
    internal interface IMSPSendImageRequest : ISendableCommand, IPWQueueable, IMSPSendImage
    {           
        
        /// <summary>
        /// The Bootload Version.
        /// </summary>
        byte BootloadVersion { get; }
        
        /// <summary>
        /// Target Device
        /// </summary>
        MSPDevices DeviceId { get;}
        
        /// <summary>
        /// The program offset.
        /// </summary>
        ushort ProgramOffset { get;}
        
        /// <summary>
        /// The program data.
        /// </summary>
        byte[] ProgamData { get;}
        
        /// <summary>
        /// The vector offset.
        /// </summary>
        ushort VectorOffset { get;}
        
        /// <summary>
        /// The vector Data.
        /// </summary>
        byte[] VectorData { get;}

    }
}
