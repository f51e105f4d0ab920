using System;
using System.Collections.Generic;
using System.Linq;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// This interface extends the IReceivableCommand interface.
    /// </summary>
    /// <see cref="IReceivableCommand"/>
    [DataProcessingInterfaceVersion(1.0)]
    internal interface IBroadcastGroupSwitchReply : IReceivableCommand, IBroadcastGroupSwitch
    {
        /// <summary>
        /// The Port and relay status from the request.
        /// </summary>
        Dictionary<PWPortMask, byte> Values { get; }

        /// <summary>
        /// The MAC ID of the group addresse.
        /// </summary>
        UInt64 GroupMacId { get; }
    }
}
