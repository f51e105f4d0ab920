/*
 * Version 2.1 of the power meter info request, reusing all of the 2.0 behaviour and changing only
 * the reply type it expects and the version it reports.
 */
using System;

using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.V20;

namespace Valnelix.IO.Commands.V21
{

    internal class PWPowerMeterInfoRequestV2_1 : PWPowerMeterInfoRequestV2_0
    {
        public PWPowerMeterInfoRequestV2_1() { }

        public override Type ReplyType { get { return typeof(PWPowerMeterInfoReplyV2_1); } }

        public override PWSimpleVersion Version { get { return new PWSimpleVersion(2, 1); } }

    }
}
