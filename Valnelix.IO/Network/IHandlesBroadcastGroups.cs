/*
 * Requests to add a module to a group MAC, to remove it from one, or to clear the group MAC table.
 * Each call takes a tag, a result handler and a priority, and returns a UInt64, the same type as
 * the command handle the handler later receives.
 */
using System;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Network
{
    public interface IHandlesBroadcastGroups
    {
        UInt64 SendAddToBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt64 groupMac, Byte taskId, PWPortMask portMask);

        UInt64 SendClearGroupMacTableRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, Byte taskId);
        
        UInt64 SendRemoveFromBroadcastGroupRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt64 groupMac, Byte taskId);
    }
}
