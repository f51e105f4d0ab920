using System;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Interface for modules, which support reading of logaccounting information
    /// </summary>
    public interface IReadLogdataSupport
    {
        /// <summary>
        /// blockNumber is a UInt16, so at most 65536 blocks can be addressed.
        /// </summary>
        UInt64 SendReadDefaultLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt16 blockNumber);
        PWModuleInterface Module { get; }
    }
}
