/*
 * Get-clock request for version 1.1; it behaves like 1.0 except that replies are parsed with
 * PWGetClockReplyV1_1 and the reported version is 1.1.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.V10;

namespace Valnelix.IO.Commands.V20
{
    class PWGetClockRequestV1_1: PWGetClockRequestV1_0
    {
        public override Type ReplyType { get { return typeof(PWGetClockReplyV1_1); } }

        public override PWSimpleVersion Version { get { return new PWSimpleVersion(1, 1); } }
    }
}
