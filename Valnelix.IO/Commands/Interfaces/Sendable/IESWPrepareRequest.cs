using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;
using System.IO;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// This interface extends the ISendableCommand, IPWQueueable, and IESWPrepare interfaces.
    /// </summary>
    /// <see cref="ISendableCommand"/>
    /// <see cref="IPWQueueable"/>
    /// <see cref="IESWPrepare"/>

    [DataProcessingInterfaceVersion(1.0)]
    [PWQueueable(false)]
    [PostSendDelay(true,ConfigurationArgumentType.ESWPrepareDelay)]
    internal interface IESWPrepareRequest : ISendableCommand, IPWQueueable, IESWPrepare
    {
        /// <summary>
        /// A stream containing the image data to send.
        /// </summary>
        Stream Image { get; }
        
        /// <summary>
        /// Which request type class should be used to send the image.
        /// </summary>
        Type SendRequestType { get;  }
        
        /// <summary>
        /// Which reply type class should be used to send the image.
        /// </summary>
        Type SendReplyType { get;  }
    }
}
