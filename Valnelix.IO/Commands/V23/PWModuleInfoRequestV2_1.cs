using System;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V23
{
    /// <summary>
    /// Same request as the 2.0 version; it differs only in expecting the 2.1 reply type and
    /// reporting version 2.1.
    /// </summary>
    internal class PWModuleInfoRequestV2_1 : PWModuleInfoRequestV2_0
    {
        public PWModuleInfoRequestV2_1()
        {
        }

        /// <summary>
        /// Returns the type of reply command
        /// </summary>
        public override Type ReplyType
        {
            // Sets which reply class is built when the answer arrives.
            get { return typeof (PWModuleInfoReplyV2_1); }
        }

        /// <summary>
        /// Return the execution version
        /// </summary>
        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 1); }
        }
    }
}
