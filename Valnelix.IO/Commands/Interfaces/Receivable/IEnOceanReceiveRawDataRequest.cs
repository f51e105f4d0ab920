using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IEnOceanReceiveRawDataRequest : IReceivableCommand, IEnOceanReceiveRawData
    {
        /// <summary>
        /// The MAC ID of the Stealth sending the request.
        /// </summary>
        ulong MacId { get; }
        
        /// <summary>
        /// The length of the EnOcean data.
        /// </summary>
        ushort DataLength { get; }
       
        /// <summary>
        /// The Length of the EnOcean Optional Data.
        /// </summary>
        byte OptionalDataLength { get; }
        
        /// <summary>
        /// The type of EnOcean packet received.
        /// </summary>
        byte PacketType { get; }
        
        /// <summary>
        /// The EnOcean Data received.
        /// </summary>
        string Data { get; }
        
        /// <summary>
        /// The EnOcean optional data.
        /// </summary>
        string OptionalData { get; }
    }
}
