/*
 * Version 2.2 of the power meter info request, inheriting the 2.1 behaviour and overriding only
 * the reply type it expects and the version it reports.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.V21;

namespace Valnelix.IO.Commands.V23
{
    internal class PWPowerMeterInfoRequestV2_2 : PWPowerMeterInfoRequestV2_1
    {
        public PWPowerMeterInfoRequestV2_2() { }

        public override Type ReplyType { get { return typeof(PWPowerMeterInfoReplyV2_2); } }

        public override PWSimpleVersion Version { get { return new PWSimpleVersion(2, 2); } }

    }
}
